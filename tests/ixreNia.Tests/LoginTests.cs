/*
 * Registers a new phone on Login by typing the key, phone, name, CPF and CNPJ, then checks what
 * registration stores in SecureStorage and SQLite. A second test checks that an empty key, a lost
 * network and a refused key each leave nothing stored.
 */
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using Xamarin.Essentials;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>A new phone registers on the Login page with a key from the server stand-in's data.</summary>
    [Collection(Sozinho.Nome)]
    public class LoginTests
    {
        static void Preenche(string cChave)
        {
            ChavesSeguranca.removeTodasChaves();
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("== Login");
            // The CPF and CNPJ typed are the ones ConsistenciaTests accepts, so only the key
            // decides the outcome.
            foreach (var cCampo in new[] { "type 1 " + cChave, "type 2 11988887777", "type 3 Jose da Silva", "type 4 52998224725", "type 5 11222333000181" })
                Phone.Send(cCampo);
        }

        [Fact]
        public async Task RegistroGuardaAsChavesECarregaDocumentosEMetadados()
        {
            Preenche("teste1");
            Phone.Send("tap 6");
            string cTela = Phone.WaitFor("COLETA DE DOCUMENTOS");
            Assert.StartsWith("== ListaDocumentos", cTela);
            Assert.Contains("► ENTREGA NOTA FISCAL", cTela);
            // The key typed as teste1 is stored upper-cased, together with client 1001, the CNPJ
            // and the access key returned for it.
            Assert.Equal("TESTE1", await SecureStorage.GetAsync("chave"));
            Assert.Equal("1001", await ChavesSeguranca.getcliente());
            Assert.Equal("11222333000181", await ChavesSeguranca.getcnpjcliente());
            Assert.Equal("STANDINTESTE1", ClasseAssessoria.getaccessKey());
            Assert.Contains("NUMERO NOTA", SqlLiteDadosMetadados.GetDadosMetadados(101).Select(m => m.cNomeCampo));
            Assert.Single(SqlLiteDadosOcorrencia.GetDadosOcorrencia("101", 1));
            ChavesSeguranca.removeTodasChaves();
        }

        [Fact]
        public async Task CampoVazioChaveRecusadaOuSemRedeNaoGuardaNada()
        {
            Preenche("");
            // An empty key is refused at once, in the output of the tap itself. The server's
            // refusal further down uses a different message, in lower case.
            Assert.Contains("Chave de Acesso Inválida", Phone.Send("tap 6"));
            Phone.Send("type 1 teste1");
            Phone.Send("network off");
            Phone.Send("tap 6");
            Assert.Contains("NÃO FOI POSSÍVEL CONECTAR AO SERVIDOR", Phone.WaitFor("NÃO FOI POSSÍVEL CONECTAR"));
            Phone.Send("network on");
            Assert.Null(await SecureStorage.GetAsync("chave"));
            Phone.Send("answer FECHAR");
            Phone.Send("type 1 errada");
            Phone.Send("tap 6");
            Assert.Contains("Chave de acesso inválida", Phone.WaitFor("Chave de acesso inválida"));
            Assert.StartsWith("== Login", Phone.Screen);
            Assert.Null(await SecureStorage.GetAsync("chave"));
            Assert.Null(await SecureStorage.GetAsync("accessKey"));
        }
    }
}
