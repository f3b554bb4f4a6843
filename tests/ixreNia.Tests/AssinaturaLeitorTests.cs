using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ixreNia.Droid;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;

namespace ixreNia.Tests
{
    /// <summary>The receiver's signature and the barcode scanner, over the document list of a registered phone.</summary>
    [Collection(Sozinho.Nome)]
    public class AssinaturaLeitorTests
    {
        static async Task<T> AbrePagina<T>(Func<T> cCria) where T : Page
        {
            await ChavesSeguranca.chave("TESTE1");
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("== ListaDocumentos");
            T cPagina = null;
            Phone.Run(() => Application.Current.MainPage.Navigation.PushAsync(cPagina = cCria()));
            return cPagina;
        }

        /// <summary>The number the screen gives the element whose line holds the text.</summary>
        static string Numero(string cTexto) => Phone.WaitFor(cTexto).Split('\n').First(l => l.Contains(cTexto) && l.StartsWith("[")).Split(']')[0].TrimStart('[');

        [Fact]
        public async Task AssinaturaEmBrancoPedeAssinarETracoGravaAImagemCombinada()
        {
            var cGravada = new TaskCompletionSource<string>();
            try
            {
                var cPagina = await AbrePagina(() => new Assinatura(new List<string> { "{\"NUMERO_NOTA\":\"4711\"}" }, "01 - ENTREGA REALIZADA", 1, new List<DadosMetadados> { new DadosMetadados { cNomeCampo = "NUMERO_NOTA" } }));
                cPagina.FotoAssinatura += (s, e) => cGravada.TrySetResult(e);
                Phone.Send("tap " + Numero("button: Salvar"));
                Assert.Contains("## IMPORTANTE: FAVOR ASSINAR O DOCUMENTO", Phone.WaitFor("FAVOR ASSINAR"));
                Phone.Send("answer ASSINAR");
                Phone.Send("sign " + Numero("SignaturePadView"));
                Phone.Send("tap " + Numero("button: Salvar"));
                string cArquivo = await cGravada.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.EndsWith(".cnt", cArquivo);
                using (var cImagem = SKBitmap.Decode(cArquivo))
                {
                    Assert.True(cImagem.Height > 200, "caption stacked over the 200-high pad");
                    Assert.Contains(cImagem.Pixels, p => p.Blue > 100 && p.Red < 60 && p.Green < 60);
                }
                Assert.False(File.Exists(Path.Combine(Paramsettings.cPastaTemp, "assinatura.jpg")));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }

        [Fact]
        public async Task CodigoFotografadoChegaAoBarcodeReaded()
        {
            const string cChave = "35200114200166000187550010000000071123456780";
            string cFoto = Path.Combine(TestPhone.Home, "itf.png");
            var cPixels = new BarcodeWriterPixelData { Format = BarcodeFormat.ITF, Options = new EncodingOptions { Width = 800, Height = 200, Margin = 20 } }.Write(cChave);
            using (var cBitmap = new SKBitmap(new SKImageInfo(cPixels.Width, cPixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            using (var cArquivo = File.Create(cFoto))
            {
                Marshal.Copy(cPixels.Pixels, 0, cBitmap.GetPixels(), cPixels.Pixels.Length);
                cBitmap.Encode(cArquivo, SKEncodedImageFormat.Png, 100);
            }
            var cLido = new TaskCompletionSource<string>();
            try
            {
                var cPagina = await AbrePagina(() => new Barcode(0, false));
                cPagina.BarcodeReaded += (s, e) => cLido.TrySetResult(e);
                Assert.Contains("Centralize o Código para leitura", Phone.WaitFor("== Barcode"));
                Phone.Send("camera " + cFoto);
                Assert.Equal(cChave, await cLido.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.StartsWith("== ListaDocumentos", Phone.WaitFor("== ListaDocumentos"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_CAMERA", null);
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
