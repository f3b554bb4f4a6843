/*
 * Checks ChavesSeguranca when the secure store can't be written. SemCofre turns HOME into a plain
 * file, and cpf still reports success, writing cpf.kys into cPastaAssess with the value
 * enciphered. getcpf reads the value back after HOME is restored, and removeTodasChaves deletes
 * the file. HOME is put back in finally, so later tests see the usual store.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The phone's credential store: ChavesSeguranca over SecureStorage, with its encrypted file fallback.</summary>
    [Collection(Sozinho.Nome)]
    public class ChavesTests
    {
        // Points HOME at a file, so the phone's key store can't be written; returns the HOME to put back.
        static string SemCofre()
        {
            Directory.CreateDirectory(Paramsettings.cPastaAssess);
            string cHome = Environment.GetEnvironmentVariable("HOME");
            string cSemCofre = Path.Combine(TestPhone.Home, "sem-cofre");
            // HOME becomes an empty file rather than a folder, so nothing can be created beneath
            // it.
            File.WriteAllText(cSemCofre, "");
            Environment.SetEnvironmentVariable("HOME", cSemCofre);
            return cHome;
        }

        [Fact]
        public async Task SemSecureStorageAChaveVaiCifradaParaArquivo()
        {
            string cHome = SemCofre();
            try
            {
                Assert.True(await ChavesSeguranca.cpf("12345678900"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", cHome);
            }
            string cArquivo = Path.Combine(Paramsettings.cPastaAssess, "cpf.kys");
            Assert.DoesNotContain("12345678900", File.ReadAllText(cArquivo));
            // The value is recovered from the file even though HOME is back to normal.
            Assert.Equal("12345678900", await ChavesSeguranca.getcpf());

            ChavesSeguranca.removeTodasChaves();
            Assert.False(File.Exists(cArquivo));
            Assert.Null(await ChavesSeguranca.getcpf());
        }

        [Fact]
        public async Task ArquivoDeChaveMudaACadaGravacaoEOGravadoAntesAindaSeLe()
        {
            string cHome = SemCofre();
            string cArquivo = Path.Combine(Paramsettings.cPastaAssess, "cpf.kys");
            try
            {
                Assert.True(await ChavesSeguranca.cpf("12345678900"));
                string cPrimeira = File.ReadAllText(cArquivo);
                Assert.True(await ChavesSeguranca.cpf("12345678900"));
                // Writing the same CPF twice gives different file text, so the stored form changes
                // on each write.
                Assert.NotEqual(cPrimeira, File.ReadAllText(cArquivo));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", cHome);
            }
            Assert.Equal("12345678900", await ChavesSeguranca.getcpf());
            File.WriteAllText(cArquivo, "rYVMjZh+FI6WAfiYfZMkiQ=="); // as the earlier versions wrote it
            // The fixed text written above must still read back as the same CPF.
            Assert.Equal("12345678900", await ChavesSeguranca.getcpf());
            ChavesSeguranca.removeTodasChaves();
        }
    }
}
