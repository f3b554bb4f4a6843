/*
 * Opens the Entrega/Coleta pages from the launched app. The first test picks a composite document
 * type. It checks that the Em Trânsito, Embarcados and Realizadas tabs list their rows and that
 * the three counts after the Realizadas button read 2, 1, 1. The second test pushes
 * ColetaEntregaShell2 with cPastaTemp removed, so the first queue write fails. It then checks that
 * a second tap leaves exactly one COLETA REALIZADA record.
 */
using System.IO;
using System.Linq;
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
            // Status 0 puts 4713 among the Embarcados next to 4711, which makes that count 2.
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4713\"}", 101, 11, 0);
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                Phone.Send("pick 3 0");
                string cTela = Phone.WaitFor("[Em Trânsito]");
                Assert.StartsWith("== ColetaEntregaShell \"Entrega/Coleta\"", cTela);
                Assert.Contains("NUMERO_NOTA: 4712", cTela);
                // The counts follow the button in tab order: Embarcados 2, Em Trânsito 1,
                // Realizadas 1.
                Assert.Contains("button: Realizadas\n    2\n    1\n    1\n", cTela);
                cTela = Phone.Send("tap " + Phone.Numero(cTela, "button: Embarcados"));
                Assert.Contains("button: [Embarcados]", cTela);
                Assert.Contains("NUMERO_NOTA: 4711", cTela);
                Assert.Contains("NUMERO_NOTA: 4713", cTela);
                // 4799 belongs to Realizadas and must not show up in the Embarcados list.
                Assert.DoesNotContain("4799", cTela);
                Phone.Send("tap " + Phone.Numero(cTela, "button: Realizadas"));
                Assert.Contains("NUMERO_NOTA: 4799", Phone.WaitFor("[Realizadas]"));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }

        [Fact]
        public async Task PaginaDeBotoesEmTransitoGravaAColetaQueNaoGravou()
        {
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4711\"}", 101, 11, 0);
            // A local function, so the queue can be rescanned after each step; it keeps only the
            // files that name the COLETA REALIZADA occurrence.
            string[] Coletas() => Directory.GetFiles(Paramsettings.cPastaEnviarWork, "*.json").Where(f => File.ReadAllText(f).Contains("00 - COLETA REALIZADA")).ToArray();
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                Phone.Run(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new ColetaEntregaShell2(101, 11, "ENTREGA NOTA FISCAL", SqlLiteDadosMetadados.GetDadosMetadados(101))));
                // The phone's storage refuses the first write of the queue.
                Directory.Delete(Paramsettings.cPastaTemp, true);
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("button: Iniciar Viagem"), "button: Em Trânsito"));
                Phone.Send("wait 2");
                // The folder is restored only after the first tap, so that tap meets the missing
                // folder and the second one can write.
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("EM TRÂNSITO\n"), "button: Em Trânsito"));
                Phone.Send("wait 2");
                // Single() fails if the first attempt also left a record; in the queue the note
                // sits under the lower-case key numero_nota.
                Assert.Contains("\"numero_nota\":\"4711\"", File.ReadAllText(Coletas().Single()));
            }
            finally
            {
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                // Queued records are removed so that later tests in the collection don't count
                // them.
                foreach (string cArquivo in Coletas())
                    File.Delete(cArquivo);
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
