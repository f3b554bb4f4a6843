using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The upload queue's way to S3.</summary>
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
