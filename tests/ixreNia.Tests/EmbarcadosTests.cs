using System.Threading.Tasks;
using ixreNia.Droid;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>A document's pickups on the Embarcados tab, reached from the home screen.</summary>
    [Collection(Sozinho.Nome)]
    public class EmbarcadosTests
    {
        [Fact]
        public async Task EmbarcadosListaAsColetasDoDocumentoEmStatus0()
        {
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4711\"}", 101, 11, 0);
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4712\"}", 101, 11, 0);
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4799\"}", 101, 11, 3);
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                Phone.Send("pick 3 0");
                string cTela = Phone.WaitFor("[Embarcados]");
                Assert.Contains("NUMERO_NOTA: 4711", cTela);
                Assert.Contains("NUMERO_NOTA: 4712", cTela);
                Assert.DoesNotContain("4799", cTela);
                Assert.Contains("Iniciar Viagem", cTela);
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
