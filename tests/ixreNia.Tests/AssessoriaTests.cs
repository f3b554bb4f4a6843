/*
 * Checks ClasseAssessoria's text helpers, JsonApoio's conversions between JSON, value lists and
 * label layouts, and the SQLite loaders for documents and pickups, each against fixed inputs and
 * expected outputs. The second class joins the Sozinho collection, and tests in one collection run
 * one after another. Its tests change process-wide state: environment variables, the time zone,
 * static fields of the shell, secure storage, or the database and folders themselves. Most of them
 * put back what they changed in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>ClasseAssessoria's rules and the loaders and queries that rest on it.</summary>
    public class AssessoriaTests
    {
        [Fact]
        public void ChavesDoJsonIndexadoFicamMinusculasEAcentosSaem()
        {
            // Keys come out lowercased with spaces turned into underscores, for example "NUMERO
            // NOTA" gives numero_nota, and the values are left as they are.
            Assert.Equal("{\"numero_nota\":\"123\",\"valor_total\":\"10\"}", ClasseAssessoria.minusculajson("{\"NUMERO NOTA\":\"123\",\"Valor Total\":\"10\"}"));
            // The text is trimmed and uppercased, and the accents, comma and period are dropped.
            // The hyphen and its spaces stay.
            Assert.Equal("RUA SAO JOAO 10 - APTO 2", ClasseAssessoria.RemoverAcentos(" Rua São João, 10 - apto. 2 "));
            // "&" becomes the word E, so the name still reads as two words joined.
            Assert.Equal("CONCEICAO E FILHOS", ClasseAssessoria.RemoverAcentos("Conceição & Filhos"));
        }

        [Fact]
        public void ListaDoJsonTrazOsValoresEOJsonLimpoEDoCabecalhoDeEnderecoSoOPrimeiroObjeto()
        {
            // The list holds the object's values in key order, followed by the object's JSON
            // exactly as given.
            Assert.Equal(new[] { "000004711", "52998224725", "{\"NUMERO NOTA\":\"000004711\",\"CPF\":\"52998224725\"}" },
                JsonApoio.convertJsontoList("[{\"NUMERO NOTA\":\"000004711\",\"CPF\":\"52998224725\"}]"));
            // Only the first object is used when it is the delivery-address header. Its blank
            // value " " is kept, and so is the accented key in the JSON text.
            Assert.Equal(new[] { " ", "RUA A 10", "{\"ENDEREÇO DE ENTREGA\":\" \",\"-\":\"RUA A 10\"}" },
                JsonApoio.convertJsontoList("[{\"ENDEREÇO DE ENTREGA\":\" \",\"-\":\"RUA A 10\"},{\"NUMERO NOTA\":\"000004711\"}]"));
        }

        [Fact]
        public void ValorComDoisPontosVirgulaOuNuloFicaInteiro()
        {
            // Values holding colons, a time or a URL, must not be split at those colons.
            Assert.Equal("{\"hora\":\"10:30\",\"site\":\"http://a.b\"}", ClasseAssessoria.minusculajson("{\"HORA\":\"10:30\",\"SITE\":\"http://a.b\"}"));
            // A comma inside a value must not end it.
            Assert.Equal("{\"obs\":\"PORTAO 2, FUNDOS\",\"numero_nota\":\"1\"}", ClasseAssessoria.minusculajson("{\"OBS\":\"PORTAO 2, FUNDOS\",\"NUMERO NOTA\":\"1\"}"));
            // A null value shows as "" in the list, while the JSON text keeps null.
            Assert.Equal(new[] { "1", "", "{\"NUMERO NOTA\":\"1\",\"OBS\":null}" }, JsonApoio.convertJsontoList("[{\"NUMERO NOTA\":\"1\",\"OBS\":null}]"));
            // The labels read "KEY: value", and the second starts with a newline. The expected
            // JSON has no newline and keeps each value whole.
            var cItem = new Xamarin.Forms.StackLayout { Children = { new Xamarin.Forms.Label { Text = "HORA: 10:30" }, new Xamarin.Forms.Label { Text = "\nSITE: http://a.b" } } };
            Assert.Equal("{\"HORA\":\"10:30\",\"SITE\":\"http://a.b\"}", JsonApoio.DocumentoConvertButtonClicktoJson(cItem));
        }

        [Fact]
        public void ColetaPassaDeNovaAEmTransitoComEndereco()
        {
            // Documents 905 and 906 are used by no other test here, so rows left behind do not
            // collide.
            SqlLiteDadosColetaEntrega.CriaTabelaDadosColetaEntrega();
            string cColeta = "{\"NUMERO_NOTA\":\"4711\"}";
            Assert.True(SqlLiteDadosColetaEntrega.InserirDadosColeta(cColeta, 905, 11, 0));
            // Inserting the same pickup JSON a second time is refused.
            Assert.False(SqlLiteDadosColetaEntrega.InserirDadosColeta(cColeta, 905, 11, 0));
            var cNova = Assert.Single(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(905, 0));
            Assert.Equal(0, cNova.coletatrasmitida);
            // New rows record today's local date as yyyyMMdd in jsonAdicional.
            Assert.Equal("{\"datainclusao\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\"}", cNova.jsonAdicional);

            Assert.True(SqlLiteDadosColetaEntrega.AlterarStatusColeta(cColeta, 1));
            // The count comes back as a string.
            Assert.Equal("1", SqlLiteDadosColetaEntrega.GetContagemColetaEntrega(905, 1));
            // A document with no delivery address reads INDISPONIVEL.
            Assert.Equal("INDISPONIVEL", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(906));
            Assert.True(SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(905, "Rua São João, 10"));
            // The stored address is expected in RemoverAcentos form, uppercase and without accents
            // or the comma.
            Assert.Equal("RUA SAO JOAO 10", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(905));

            Assert.True(SqlLiteDadosColetaEntrega.AlterarColetaTransmitida(905));
            // This query may return other rows, so only the row of document 905 must appear
            // exactly once.
            Assert.Single(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(-1, 1, 1), c => c.cIdDocumento == 905);
        }
    }

    /// <summary>What changes the phone's settings or replaces its data runs alone.</summary>
    [Collection(Sozinho.Nome)]
    public class AssessoriaSozinhoTests
    {
        [Fact]
        public void SemRedeVerificaInternetRespondeZero()
        {
            try
            {
                Environment.SetEnvironmentVariable("PHONE_NETWORK", "off");
                // With PHONE_NETWORK set to off, both checks answer 0.
                Assert.Equal(0, ClasseAssessoria.VerificaInternet(1));
                Assert.Equal(0, ClasseAssessoria.VerificaInternetWork(1));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
            }
            // The variable is cleared first, in finally, so the check runs with the network back.
            Assert.Equal(2, ClasseAssessoria.VerificaInternet(1));
        }

        [Fact]
        public void ListaDeDocumentosSegueAOrdemDoServidor()
        {
            SqlLiteDadosColeta.CriaTabelaDadosDocumentos();
            Assert.True(SqlLiteDadosColeta.InserirDadosDocumentos("{\"Status\":{\"Retorno\":\"true\"},\"Resultado\":["
                + "{\"id\":102,\"idcomposto\":\"1020\",\"name\":\"COLETA\",\"composite\":false,\"listamobile\":true,\"subid\":12,\"suporte\":false,\"scan\":1,\"telaentrega\":false,\"quebracode\":\"ALL\",\"filtro\":\"\",\"whatsapp\":false,\"nrowhatsapp\":\"\",\"tipoendereco\":3,\"file_required\":\"false\"},"
                + "{\"id\":101,\"idcomposto\":\"1011\",\"name\":\"ENTREGA\",\"composite\":true,\"listamobile\":true,\"subid\":11,\"suporte\":false,\"scan\":0,\"telaentrega\":true,\"quebracode\":\"0:9\",\"filtro\":\"\",\"whatsapp\":false,\"nrowhatsapp\":\"\",\"tipoendereco\":1,\"file_required\":\"true\"}]}"));
            // The server's order is kept, 102 before 101. The composite entry gets the "► "
            // prefix.
            Assert.Equal(new[] { "COLETA", "► ENTREGA" }, SqlLiteDadosColeta.GetDadosDocumentos().Select(d => d.cNomeDocumento));
            var cEntrega = Assert.Single(SqlLiteDadosColeta.GetDadosDocumentoSelecionado(101));
            // The folder id is taken from subid.
            Assert.Equal(11, cEntrega.cIdPasta);
            Assert.True(cEntrega.telaentrega);

            // A reply whose Retorno is "false" is refused and leaves the stored list untouched.
            Assert.False(SqlLiteDadosColeta.InserirDadosDocumentos("{\"Status\":{\"Retorno\":\"false\"},\"Resultado\":[]}"));
            Assert.Equal(2, SqlLiteDadosColeta.GetDadosDocumentos().Count);
        }

        [Fact]
        public void ComplementoDoNomeTrazAHoraDaTarde()
        {
            // Worked example: at 09h UTC, (9 - 15 + 36) % 24 - 12 = -6, which gives Etc/GMT-6,
            // that is UTC+6, where it is 15h. Adding 36 keeps the operand of % positive.
            string cTZ = Environment.GetEnvironmentVariable("TZ");
            // The phone is in a zone where it is 15h now.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + ((DateTime.UtcNow.Hour - 15 + 36) % 24 - 12).ToString("+0;-0"));
            // Without this, TimeZoneInfo keeps the zone it read before TZ changed.
            TimeZoneInfo.ClearCachedData();
            try
            {
                string cComplemento = ClasseAssessoria.getComplementoGuid();
                // The name ends in a 14-character yyyyMMddHHmmss stamp. At 15h a 24-hour HH reads
                // 15, so a 12-hour 03 would parse to a time about 12 hours off and fail the range
                // below.
                var cHora = DateTime.ParseExact(cComplemento.Substring(cComplemento.Length - 14), "yyyyMMddHHmmss", null);
                Assert.InRange((DateTime.Now - cHora).TotalMinutes, 0, 1);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", cTZ);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void EmTransitoSemEnderecoListaAsColetas()
        {
            SqlLiteDadosColetaEntrega.CriaTabelaDadosColetaEntrega();
            string cColeta = "{\"NUMERO_NOTA\":\"4721\"}";
            Assert.True(SqlLiteDadosColetaEntrega.InserirDadosColeta(cColeta, 908, 11, 1));
            // These statics steer which list DadosColetaViewModel loads, so they are saved here
            // and put back in finally.
            int cDocumento = ColetaEntregaShell.cdocumentoAtivo, cBotao = ClasseAssessoria.cBotaoClick;
            bool cTelaEntrega = ColetaEntregaShell.teladeentrega;
            (ColetaEntregaShell.cdocumentoAtivo, ClasseAssessoria.cBotaoClick, ColetaEntregaShell.teladeentrega) = (908, 1, false);
            try
            {
                // With document 908 active, button 1 and no delivery screen, ItemsSource is
                // expected to be the JSON array of that document's stored pickups.
                Assert.Equal("[" + cColeta + "]", ((Newtonsoft.Json.Linq.JToken)new DadosColetaViewModel().ItemsSource).ToString(Newtonsoft.Json.Formatting.None));
            }
            finally
            {
                (ColetaEntregaShell.cdocumentoAtivo, ClasseAssessoria.cBotaoClick, ColetaEntregaShell.teladeentrega) = (cDocumento, cBotao, cTelaEntrega);
                SqlLiteDadosColetaEntrega.ExcluiRegistroColeta(cColeta);
            }
        }

        [Fact]
        public async Task ArquivoGeoGuardaONomeComAspas()
        {
            Ambiente.CriaPastas();
            // The stored full name, quotes included, is what the .geo file must carry.
            Assert.True(await ChavesSeguranca.nomecompleto("Jose \"Zeca\" da Silva"));
            try
            {
                Assert.True(await GeoLocalizacaoModelo.CriaArquivoModGeo("-23.56,-46.65", "", "909"));
                string cArquivo = Assert.Single(Directory.GetFiles(Paramsettings.cPastaAssess, "909_*.geo"));
                string cGeo = File.ReadAllText(cArquivo);
                // The file is deleted before the assertion, so a failed check does not leave it
                // for the next run.
                File.Delete(cArquivo);
                Assert.Equal("Jose \"Zeca\" da Silva", (string)Newtonsoft.Json.Linq.JObject.Parse(cGeo)["dadosintegracao"][0]["nomecompleto"]);
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }

        [Fact]
        public async Task CriaBancoePastasRecomecaDoZero()
        {
            Ambiente.CriaPastas();
            SqlLiteDadosColetaEntrega.CriaTabelaDadosColetaEntrega();
            Assert.True(SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"1\"}", 907, 1, 0));
            File.WriteAllText(Path.Combine(Paramsettings.cPastaTemp, "foto.cnt"), "");
            await ChavesSeguranca.chave("UM76KB");

            // Before this call the test leaves a row, a temp file and a stored key, so that the
            // result can show all three were wiped.
            Assert.True(Ambiente.CriaBancoePastas());
            Assert.All(new[] { Paramsettings.cPastaEnviarWork, Paramsettings.cPastaEnviar, Paramsettings.cPastaEnviados, Paramsettings.cPastaErroOCR,
                Paramsettings.cPastaOCRPendente, Paramsettings.cPastaAssess, Paramsettings.cPastaTemp, Paramsettings.cPastaLog,
                Paramsettings.cPastaAtualizacao, Paramsettings.cPastaOCRTemp, Paramsettings.cPastaVerificarTemp }, p => Assert.True(Directory.Exists(p)));
            Assert.Empty(Directory.GetFiles(Paramsettings.cPastaTemp));
            Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(907, 0));
            // The key saved under "chave" is expected to be gone from secure storage.
            Assert.Null(await SecureStorage.GetAsync("chave"));
        }
    }
}
