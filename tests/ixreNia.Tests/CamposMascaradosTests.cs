/*
 * Drives two pages with data built in the test. MetadadosDocumentos, built from four field
 * definitions of document 601, is typed into and saved, and the stored row's JSON is compared.
 * ColetaTransito is shown over two stored rows of document 602, and its search box must hide the
 * row that doesn't match. Each test recreates the database and folders first.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The Syncfusion views as the pages use them: a metadata form typed through its masked fields, and the Em Trânsito filter.</summary>
    [Collection(Sozinho.Nome)]
    public class CamposMascaradosTests
    {
        /// <summary>
        /// Builds an editable TEXTO field of document 601, where the mask and consistency decide
        /// how typed digits are shown and checked.
        /// </summary>
        static DadosMetadados Campo(string cNome, string cMascara, string cConsistencia, string cObrigatorio) =>
            new DadosMetadados { cIdDocumento = 601, cNomeCampo = cNome, cMascara = cMascara, cConsistencia = cConsistencia, cObrigatorio = cObrigatorio, cTipo = "TEXTO", ceditavel = true };

        [Fact]
        public void FormularioSalvaOsValoresDosCamposMascarados()
        {
            Assert.True(Ambiente.CriaBancoePastas());
            var cCampos = new List<DadosMetadados>
            {
                Campo("NUMERO_NOTA", "999999999", "", "true"),
                Campo("CNPJ_EMITENTE", "00.000.000/0000-00", "CNPJ", "true"),
                Campo("CPF_RECEBEDOR", "000.000.000-00", "CPF", "false"),
                Campo("OBSERVACAO", "", "", "false"),
            };
            var cDados = new List<DadosColeta> { new DadosColeta { cIdDocumento = 601, quebracode = "ALL" } };
            Phone.Show(() => new NavigationPage(new ContentPage { Title = "raiz" }));
            Phone.Run(() => Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(601, 61, "NOTA", cCampos, cDados, 0, 0, false, true, "coletar", new List<string>(), 1)));
            // Digits are typed bare, and the mask adds the punctuation on screen.
            Phone.Send("type 2 000004711");
            Phone.Send("type 3 11222333000181");
            string cTela = Phone.Send("type 4 52998224725");
            // The screen shows the CNPJ masked, while the saved JSON below keeps the bare 14
            // digits.
            Assert.Contains("\"11.222.333/0001-81\"", cTela);
            Phone.Send("tap " + Phone.Numero(cTela, "button: Salvar"));
            // The root page reappearing shows that the form closed after saving.
            Phone.WaitFor("\"raiz\"");
            var cLinhas = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(601, 0, 999);
            // Every field is stored under its upper-case name, and OBSERVACAO is stored as an
            // empty string.
            Assert.Equal("{\"NUMERO_NOTA\":\"000004711\",\"CNPJ_EMITENTE\":\"11222333000181\",\"CPF_RECEBEDOR\":\"52998224725\",\"OBSERVACAO\":\"\"}", Assert.Single(cLinhas).jsonColeta);
        }

        [Fact]
        public void FiltroEmTransitoEscondeAsLinhasQueNaoCombinam()
        {
            Assert.True(Ambiente.CriaBancoePastas());
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4711\"}", 602, 62, 1, "RUA A, 10");
            SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"4712\"}", 602, 62, 1, "RUA A, 10");
            // This is a static, so the value stays set for later code in the same process.
            ColetaEntregaShell.cdocumentoAtivo = 602;
            var cDados = new List<DadosColeta> { new DadosColeta { cIdDocumento = 602, tipoendereco = 1 } };
            Phone.Show(() => new ContentPage { Content = new ColetaTransito(602, 62, "NOTA", null, SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(602, 1, 999), null, cDados, 0, 0, false, "transito") });
            // Waiting for the second row makes sure both rows are listed before filtering.
            string cTela = Phone.WaitFor("NUMERO_NOTA: 4712");
            Assert.Contains("NUMERO_NOTA: 4711", cTela);
            cTela = Phone.Send("type " + Phone.Numero(cTela, "search:") + " 4712");
            Assert.Contains("NUMERO_NOTA: 4712", cTela);
            // Searching 4712 drops the 4711 row entirely, so no part of the screen may still show
            // it.
            Assert.DoesNotContain("4711", cTela);
        }
    }
}
