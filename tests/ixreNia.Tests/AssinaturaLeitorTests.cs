using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The receiver's signature, over the document list of a registered phone.</summary>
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
    }
}
