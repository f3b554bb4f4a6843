using System.Threading.Tasks;
using ixreNia.Droid;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The program's start: MainActivity loads App, whose first page depends on the stored access key.</summary>
    [Collection(Sozinho.Nome)]
    public class InicioTests
    {
        [Fact]
        public void SemChaveGuardadaAbreLogin()
        {
            ChavesSeguranca.removeTodasChaves();
            Phone.Launch(typeof(MainActivity));
            Assert.StartsWith("== Login ", Phone.WaitFor("== Login"));
        }

        [Fact]
        public async Task ComChaveGuardadaAbreOsTiposDeDocumento()
        {
            await ChavesSeguranca.chave("TESTE1");
            try
            {
                Phone.Launch(typeof(MainActivity));
                Assert.StartsWith("== ListaDocumentos ", Phone.WaitFor("== ListaDocumentos"));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
