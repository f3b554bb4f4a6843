/*
 * Checks the home page of a phone set up by Registrado: its counts by status, the update button
 * driven by files in the update folder, the side menu, and that taps opening no page leave the
 * list usable. Registrado is also the starting state for LogoutTests, PendenciasTests and two of
 * the EntregaTests.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ixreNia.Droid;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The home screen of a registered phone: its counts, update button and side menu.</summary>
    [Collection(Sozinho.Nome)]
    public class ListaDocumentosTests
    {
        /// <summary>A registered phone (key TESTE1, the server's document types) with pickups 4711 (0), 4712 (1, with address) and 4799 (3).</summary>
        internal static async Task Registrado()
        {
            // Statuses 0, 1 and 3 are counted on the home page as embarked, in transit and done.
            // Only 4712 carries an address.
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4711\"}", 101, 11, 0);
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4712\"}", 101, 11, 1, "AVENIDA PAULISTA, 1000");
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4799\"}", 101, 11, 3);
        }

        [Fact]
        public async Task InicioContaMostraMenuEAtualiza()
        {
            await Registrado();
            // Today's store check is done and found a newer version.
            File.Create(Path.Combine(Paramsettings.cPastaAtualizacao, DateTime.Now.ToString("yy00MMdd") + ".atu")).Dispose();
            // atualizar.sim marks that a newer version exists. Tapping the update button must
            // delete it and hide the button.
            string cSinal = Path.Combine(Paramsettings.cPastaAtualizacao, "atualizar.sim");
            File.Create(cSinal).Dispose();
            try
            {
                Phone.Launch(typeof(MainActivity));
                string cTela = Phone.WaitFor("[2] button: ATUALIZAR O APLICATIVO");
                Assert.StartsWith("== ListaDocumentos \"Tipos de Documentos\"", cTela);
                // 4711 (status 0) and 4712 (status 1) make one each; 4799, with status 3, is in
                // neither count.
                Assert.Contains("1 ENTREGA/COLETA EMBARCADAS / 1 EM TRÂNSITO", cTela);
                Assert.Contains("(the phone opens market://", Phone.Send("tap 2"));
                Assert.False(File.Exists(cSinal));
                Assert.DoesNotContain("ATUALIZAR", Phone.Screen);

                // tap 1 opens the side menu. Picks 2 0, 2 2 and 2 3 are its version, support
                // e-mail and step-by-step entries, while entry 2 1, logout, is left to
                // LogoutTests.
                Assert.StartsWith("== ListaDocumentos \"Menu de Opções\"", Phone.Send("tap 1").Trim());
                Assert.Contains("## VERSÃO DO EASY DOC MOBILE: " + Xamarin.Essentials.AppInfo.VersionString, Phone.Send("pick 2 0"));
                Phone.Send("answer FECHAR");
                Assert.Contains("e-mail to suporte@capturaapp.example: \"Suporte Captura Mobile\"", Phone.Send("pick 2 2"));
                Assert.Contains("## PASSO A PASSO: Disponível em breve", Phone.Send("pick 2 3"));
                Phone.Send("answer FECHAR");
                Phone.Send("tap 1");
            }
            finally
            {
                File.Delete(cSinal);
                ChavesSeguranca.removeTodasChaves();
            }
        }

        [Fact]
        public async Task ToqueQueNaoAbrePaginaDeixaOutroToqueAbrir()
        {
            await Registrado();
            // Type 102's metadata is stored empty, so picking that type reports the information as
            // unavailable until its real fields are loaded.
            SqlLiteDadosMetadados.InserirDadosMetadados("{\"Resultado\":[]}", "102");
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                // COLETA DE DOCUMENTOS without its fields stored, then stored: a type that is not composite opens no page.
                Phone.Send("pick 3 1");
                Phone.WaitFor("Informação não disponível");
                Phone.Send("answer FECHAR");
                GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "102"), "102");
                Phone.Send("pick 3 1");
                // pick 3 0 must still open ColetaEntregaShell after the two taps on type 102 that
                // opened nothing.
                Phone.Send("pick 3 0");
                Assert.StartsWith("== ColetaEntregaShell", Phone.WaitFor("== ColetaEntregaShell"));
            }
            finally
            {
                // Type 102 is set back to empty metadata, so later tests start from the same
                // state.
                SqlLiteDadosMetadados.InserirDadosMetadados("{\"Resultado\":[]}", "102");
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
