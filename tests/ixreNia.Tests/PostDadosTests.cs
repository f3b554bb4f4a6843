/*
 * Checks that an S3 upload with a client built on wrong keys returns false and leaves the file in
 * the work folder, where the test then deletes it.
 */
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
        /// <summary>
        /// Creates the folders and stores the phone number, client code and CNPJ before the upload
        /// runs.
        /// </summary>
        static async Task Cliente()
        {
            Ambiente.CriaPastas();
            await ChavesSeguranca.nrocelular("11988887777");
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
        }

        [Fact]
        public async Task ChaveRecusadaPeloS3DeixaOArquivoNaFila()
        {
            await Cliente();
            string cArquivo = Path.Combine(Paramsettings.cPastaEnviarWork, Guid.NewGuid() + ".json");
            File.WriteAllText(cArquivo, "{}");
            var cConfig = new Amazon.S3.AmazonS3Config { RegionEndpoint = Amazon.RegionEndpoint.USEast1 };
            using (var cRecusado = new Amazon.S3.AmazonS3Client("CHAVEERRADA", "x", cConfig))
                Assert.False(PostDados.s3trasmite(cArquivo, cRecusado, true));
            Assert.True(File.Exists(cArquivo));
            // Removes the file so it doesn't stay queued for later tests.
            File.Delete(cArquivo);
        }
    }
}
