/*
 * Logs out from the home menu. A wrong key is refused and the stored one kept; the right key,
 * typed in lower case, is accepted. After confirming, the phone is back on Login with the key, the
 * database file and the work folder all gone.
 */
using System.IO;
using System.Threading.Tasks;
using ixreNia.Droid;
using Xamarin.Essentials;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>Logout from the home screen's menu: the typed key is checked, the phone reset and Login shown again.</summary>
    [Collection(Sozinho.Nome)]
    public class LogoutTests
    {
        [Fact]
        public async Task ChaveConferidaZeraOTelefoneEVoltaAoLogin()
        {
            await ListaDocumentosTests.Registrado();
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                Phone.Send("tap 1");
                Phone.Send("pick 2 1");
                Phone.WaitFor("== logout");
                Phone.Send("type 2 outra");
                Phone.Send("tap 3");
                Assert.Contains("Chave de Acesso Inválida", Phone.WaitFor("Inválida"));
                Assert.Equal("TESTE1", await SecureStorage.GetAsync("chave"));
                // Accepted even though it is typed in lower case against the stored TESTE1.
                Phone.Send("type 2 teste1");
                Phone.Send("tap 3");
                Phone.WaitFor("DESEJA REALMENTE REINICIAR");
                Phone.Send("answer SIM");
                Phone.WaitFor("REINICIADA COM SUCESSO");
                Phone.Send("answer FECHAR");
                Assert.StartsWith("== Login ", Phone.WaitFor("== Login"));
                Assert.Null(await SecureStorage.GetAsync("chave"));
                Assert.False(File.Exists(Path.Combine(Paramsettings.cPastaBanco, "easydoc.db")));
                Assert.False(Directory.Exists(Paramsettings.cPastaEnviarWork));
            }
            finally
            {
                // Logout deletes the database and folders the other tests expect, so they are
                // recreated whatever the outcome.
                Ambiente.CriaBancoePastas();
            }
        }
    }
}
