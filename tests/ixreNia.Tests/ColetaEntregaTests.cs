using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The pickups of a composite document type: included by barcode, edited, deleted, taken on the trip and back.</summary>
    [Collection(Sozinho.Nome)]
    public class ColetaEntregaTests
    {
        // An ITF picture of the code, as the scanner reads it (the type's quebracode splits it into its five fields).
        static string Codigo(string cCodigo)
        {
            var cEscritor = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.ITF, Options = new ZXing.Common.EncodingOptions { Width = 800, Height = 200, Margin = 40 } };
            var cPixels = cEscritor.Write(cCodigo);
            string cFoto = Path.Combine(TestPhone.Home, cCodigo + ".png");
            using (var cBitmap = new SKBitmap(new SKImageInfo(cPixels.Width, cPixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                System.Runtime.InteropServices.Marshal.Copy(cPixels.Pixels, 0, cBitmap.GetPixels(), cPixels.Pixels.Length);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            return cFoto;
        }

        // The Embarcados tab of ENTREGA NOTA FISCAL, from the home screen, with the given pickups (status 0).
        static async Task<string> Embarcados(params string[] cNotas)
        {
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            foreach (string cNota in cNotas)
                SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO NOTA\":\"" + cNota + "\",\"CNPJ EMITENTE\":\"11222333000181\",\"DATA EMISSAO\":\"15032024\",\"CPF RECEBEDOR\":\"52998224725\",\"OBSERVACAO\":\"A\"}", 101, 11, 0);
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("► ENTREGA NOTA FISCAL");
            Phone.Send("pick 3 0");
            return Phone.WaitFor("[Embarcados]");
        }

        [Fact]
        public async Task IncluirLeCodigoDeBarrasDivideOsCamposESalvaUmaVez()
        {
            string cCodigo = "00000471111222333000181150320245299822472501";
            await Embarcados();
            try
            {
                Phone.Send("camera " + Codigo(cCodigo));
                Phone.Send("tap 3");
                string cTela = Phone.WaitFor("button: Salvar");
                Assert.Contains("entry: \"000004711\"", cTela);
                Assert.Contains("entry: \"11.222.333/0001-81\"", cTela);
                Phone.Send("tap 8");
                cTela = Phone.WaitFor("button: Iniciar Viagem");
                Assert.Contains("NUMERO NOTA: 000004711", cTela);
                Phone.Send("tap 9");
                Phone.WaitFor("button: Salvar");
                Phone.Send("tap 8");
                Assert.Contains("ENTREGA/COLETA JÁ CADASTRADA", Phone.WaitFor("JÁ CADASTRADA"));
            }
            finally
            {
                File.WriteAllText("/tmp/pickup-scratch/printed.txt", Phone.Printed); Phone.Send("camera");
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
