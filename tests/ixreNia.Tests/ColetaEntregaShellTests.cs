using System.Threading.Tasks;
using ixreNia.Droid;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>A composite document type opens the Entrega/Coleta page: three tabs over the counts of their rows.</summary>
    [Collection(Sozinho.Nome)]
    public class ColetaEntregaShellTests
    {
        [Fact]
        public async Task TipoCompostoAbreEmTransitoComAsTresAbasEContagens()
        {
            await ListaDocumentosTests.Registrado();
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4713\"}", 101, 11, 0);
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                Phone.Send("pick 3 0");
                string cTela = Phone.WaitFor("[Em Trânsito]");
                Assert.StartsWith("== ColetaEntregaShell \"Entrega/Coleta\"", cTela);
                Assert.Contains("NUMERO_NOTA: 4712", cTela);
                Assert.Contains("button: Realizadas\n    2\n    1\n    1\n", cTela);
                cTela = Phone.Send("tap " + Phone.Numero(cTela, "button: Embarcados"));
                Assert.Contains("button: [Embarcados]", cTela);
                Assert.Contains("NUMERO_NOTA: 4711", cTela);
                Assert.Contains("NUMERO_NOTA: 4713", cTela);
                Assert.DoesNotContain("4799", cTela);
                Phone.Send("tap " + Phone.Numero(cTela, "button: Realizadas"));
                Assert.Contains("NUMERO_NOTA: 4799", Phone.WaitFor("[Realizadas]"));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
