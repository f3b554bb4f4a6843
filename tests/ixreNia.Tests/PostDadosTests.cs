using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The upload queue: each step's record and photos, and their way to S3.</summary>
    [Collection(Sozinho.Nome)]
    public class PostDadosTests
    {
        static async Task Cliente()
        {
            Ambiente.CriaPastas();
            await ChavesSeguranca.nrocelular("11988887777");
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
        }

        // A finalization as FinalizacaoSemOcorrencia sends it: one receipt photo, the receiver's data, OCR state given.
        static async Task<string> Finaliza(bool cConfirmouOCR, string cPasta)
        {
            string cFoto = Path.Combine(Paramsettings.cPastaTemp, ClasseAssessoria.getComplementoGuid() + Guid.NewGuid() + "cnt.cnt");
            using (var cBitmap = new SKBitmap(40, 30))
            using (var cImagem = SKImage.FromBitmap(cBitmap))
                File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            var cAntes = Directory.GetFiles(cPasta, "*.json");
            var cRecebedor = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("nomerecebedor", "JOSE"), new KeyValuePair<string, string>("comentarios", "-") };
            await PostDados.Transmitir("01 - ENTREGA REALIZADA NORMALMENTE", "ENTREGA FINALIZADA", "ENTREGUE SEM OCORRENCIA",
                "\"dadosindexacao\":[" + ClasseAssessoria.minusculajson("{\"NUMERO_NOTA\":\"004711\",\"SERIE\":\"1\"}") + "]",
                cRecebedor, null, new List<string> { cFoto }, "101", "", cConfirmouOCR, "PENDENTE");
            return Assert.Single(Directory.GetFiles(cPasta, "*.json").Except(cAntes));
        }

        [Fact]
        public async Task FinalizacaoSemOCRConfirmadoVaiParaErroOCRComoValidaOCRLe()
        {
            await Cliente();
            string cJson = await Finaliza(false, Paramsettings.cPastaErroOCR);
            string cTexto = File.ReadAllText(cJson);
            dynamic o = JsonConvert.DeserializeObject<dynamic>(cTexto);
            // ListaDocumentos.validaOCR: the expected number is the first indexing value, the receipt the image ending in cnt.
            Assert.Equal(4711, Convert.ToInt32(JsonApoio.convertJsontoList(GetDados.FixApiResponseString(o["dadosindexacao"][0].ToString()))[0]));
            string cImagem = Assert.Single(((IEnumerable<dynamic>)o["imagens"]).Select(m => (string)m));
            Assert.EndsWith("cnt", Path.GetFileNameWithoutExtension(cImagem));
            using (var cWebp = SKCodec.Create(Path.Combine(Paramsettings.cPastaErroOCR, cImagem)))
                Assert.Equal(SKEncodedImageFormat.Webp, cWebp.EncodedFormat);
            // FinalizarReavaliarOCR swaps the status by plain text.
            Assert.Contains("\"statusImagem\":\"PENDENTE\"", cTexto);
            Assert.Equal("JOSE", (string)o.dadosintegracao[0].nomerecebedor);
            Assert.Equal("11222333000181", (string)o.indiceadicional[0].cnpjcliente);

            string cConfirmado = await Finaliza(true, Paramsettings.cPastaEnviarWork);
            Assert.True(File.Exists(Path.Combine(Paramsettings.cPastaEnviarWork, (string)JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(cConfirmado)).imagens[0])));
            foreach (string cFila in Directory.GetFiles(Paramsettings.cPastaErroOCR).Concat(Directory.GetFiles(Paramsettings.cPastaEnviarWork)))
                File.Delete(cFila);
        }

        [Fact]
        public async Task ArquivoEnviadoAoS3VaiParaVerificacaoEOWorkerOAcha()
        {
            await Cliente();
            string cArquivo = Path.Combine(Paramsettings.cPastaEnviarWork, Guid.NewGuid() + ".json");
            File.WriteAllText(cArquivo, "{}");
            var cConfig = new Amazon.S3.AmazonS3Config { RegionEndpoint = Amazon.RegionEndpoint.USEast1 };
            using (var cRecusado = new Amazon.S3.AmazonS3Client("CHAVEERRADA", "x", cConfig))
                Assert.False(PostDados.s3trasmite(cArquivo, cRecusado, true));
            Assert.True(File.Exists(cArquivo));

            using (var cS3 = new Amazon.S3.AmazonS3Client("STANDINTESTE1", "teste1-segredo", cConfig))
            {
                Assert.True(PostDados.s3trasmite(cArquivo, cS3, true));
                string cVerificar = Path.Combine(Paramsettings.cPastaVerificarTemp, Path.GetFileName(cArquivo));
                Assert.False(File.Exists(cArquivo));
                Assert.True(File.Exists(cVerificar));
                Assert.True(PostDados.existeFileS3(cVerificar, cS3));
                Assert.False(PostDados.existeFileS3(Path.Combine(Paramsettings.cPastaVerificarTemp, "nunca-enviado.json"), cS3));
                File.Delete(cVerificar);
            }
        }
    }
}
