using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The background sender: WatchDogWorker as WorkManager runs it on the `work` command.</summary>
    [Collection(Sozinho.Nome)]
    public class WatchDogWorkerTests
    {
        [Fact]
        public async Task WorkEnviaOPendenteAoS3EARodadaSeguinteOConfere()
        {
            Ambiente.CriaPastas();
            await ChavesSeguranca.chave("TESTE1");
            await ChavesSeguranca.accessKey("STANDINTESTE1");
            await ChavesSeguranca.secretKey("teste1-segredo");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            string cNome = Guid.NewGuid() + ".json";
            File.WriteAllText(Path.Combine(Paramsettings.cPastaEnviar, cNome), "{}");
            string cVerificar = Path.Combine(Paramsettings.cPastaVerificarTemp, cNome);
            try
            {
                // BootCompleteReceiver enqueues the worker, as MainActivity does at start.
                Phone.Send("boot");
                Phone.Send("work");
                // s3trasmitework moves the file to vertemp only once S3 has it.
                Assert.True(Espera(() => File.Exists(cVerificar)));
                Phone.Send("work");
                // excluiarquivos finds it in S3 and deletes the local copy.
                Assert.True(Espera(() => !File.Exists(cVerificar)));
                Assert.False(File.Exists(Path.Combine(Paramsettings.cPastaEnviarWork, cNome)));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }

        static bool Espera(Func<bool> cCondicao)
        {
            var cRelogio = Stopwatch.StartNew();
            while (!cCondicao() && cRelogio.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(50);
            }
            return cCondicao();
        }
    }
}
