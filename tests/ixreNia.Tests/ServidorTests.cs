using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The app's API and OCR calls (GetDados) against the server stand-in that TestPhone starts.</summary>
    [Collection(Sozinho.Nome)]
    public class ServidorTests
    {
        [Fact]
        public async Task DocumentosDoClienteSaoCarregadosNoSQLite()
        {
            SqlLiteDadosColeta.CriaTabelaDadosDocumentos();
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            var cDocs = SqlLiteDadosColeta.GetDadosDocumentos();
            Assert.Equal(new[] { "► ENTREGA NOTA FISCAL", "COLETA DE DOCUMENTOS" }, cDocs.Select(d => d.cNomeDocumento));
            Assert.True(cDocs[0].cComposite);
        }

        [Fact]
        public async Task CepDesconhecidoEhORegistroNaoExisteQueConfirmaEnderecoCompara()
        {
            await ChavesSeguranca.cliente("1001");
            dynamic cEndereco = JsonConvert.DeserializeObject<dynamic>(await GetDados.GetEnderecoCompleto("01310100"));
            Assert.Equal("Avenida Paulista", (string)cEndereco.logradouro);
            Assert.Equal(await MensagensAPI.RegistroNaoExiste(), await GetDados.GetEnderecoCompleto("99999999"));
        }

        [Fact]
        public async Task OcrLeONumeroImpressoNoCanhoto()
        {
            string cFoto = Path.Combine(TestPhone.Home, "canhotocnt.png");
            using (var cBitmap = new SKBitmap(640, 120))
            using (var cTela = new SKCanvas(cBitmap))
            using (var cPincel = new SKPaint { Color = SKColors.Black, TextSize = 40, IsAntialias = true })
            {
                cTela.Clear(SKColors.White);
                cTela.DrawText("NF-e No 000.123.456", 20, 75, cPincel);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            dynamic cRetorno = JsonConvert.DeserializeObject<dynamic>(await GetDados.GetOCRDocumentos(cFoto));
            Assert.Equal("000123456", (string)cRetorno.data.numero_nota);
        }
    }
}
