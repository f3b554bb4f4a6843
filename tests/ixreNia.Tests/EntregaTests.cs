/*
 * Drives the app on the test phone through the deliveries in transit: changing the address by CEP
 * online, by hand and offline, searching the selection list, finishing with a receipt photo
 * checked by OCR, returning a delivery, and Refazer. Most tests set their starting state with
 * EmTransito, which loads the database directly through the app's own classes. They then act only
 * through Phone commands and read the results back from the JSON queue folders and SQLite. Each
 * test undoes its changes in finally through Limpa, because this class shares the phone, folders
 * and key storage with the other classes of its xUnit collection, which run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The deliveries in transit: their address, their close-out with the receipt photo, and Refazer.</summary>
    [Collection(Sozinho.Nome)]
    public class EntregaTests
    {
        /// <summary>
        /// Taps the element whose screen line contains cInicio. With cEspera it first waits until
        /// that text appears, then looks for cInicio on the screen it waited for, so a tap never
        /// lands on the page that was showing before.
        /// </summary>
        internal static void Toca(string cInicio, string cEspera = null) => Phone.Send("tap " + Phone.Numero(cEspera == null ? Phone.Screen : Phone.WaitFor(cEspera), cInicio));

        // A phone registered with the key, with the invoices (their fields as the document type has them) in transit to the same address, started with or without network, on the Em Trânsito tab.
        internal static async Task EmTransito(string cChave, bool cRede, params string[] cNotas)
        {
            // All tests share one set of folders and one database, so setup has to succeed before
            // anything is loaded into them.
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave(cChave);
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            // Type 101's occurrences are cleared first, so the ones loaded on the next line are
            // the only ones, whatever earlier tests left.
            SqlLiteDadosOcorrencia.LimpaDadosOcorrencia("101");
            GetDados.InsertOcorrencias(await GetDados.GetOcorrencias("1001", "101"));
            // Each invoice is stored as collection JSON with status 1, the status the home page
            // counts as in transit. All share one CEP-only address, the same form the app itself
            // stores when finishing offline in SemInternetOEnderecoVemDoCepDigitado.
            foreach (string cNota in cNotas)
                SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO NOTA\":\"" + cNota + "\",\"CNPJ EMITENTE\":\"11222333000181\",\"DATA EMISSAO\":\"15032024\",\"CPF RECEBEDOR\":\"\",\"OBSERVACAO\":\"\"}", 101, 11, 1, "CEP 01310-100 100-");
            // The network is set before Launch so the app starts in that state. Online, Alterar o
            // Endereço opens ConfirmaEndereco; offline, it opens SocilitaCEP.
            Phone.Send(cRede ? "network on" : "network off");
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("► ENTREGA NOTA FISCAL");
            // Picks the first document type of the home list, once that list has appeared; the
            // tests expect its page to open on the Em Trânsito tab.
            Phone.Send("pick 3 0");
            Phone.WaitFor("[Em Trânsito]");
        }

        // The receipt as the camera sees it: the invoice number printed on it.
        static string Canhoto(string cNota)
        {
            // The file is named after the invoice number, so a later photo of the same number
            // overwrites the earlier one. The tests hand the returned path to the camera command.
            string cFoto = Path.Combine(TestPhone.Home, "canhoto" + cNota + ".jpg");
            using (var cBitmap = new SKBitmap(1200, 600))
            using (var cTela = new SKCanvas(cBitmap))
            using (var cPincel = new SKPaint { Color = SKColors.Black, TextSize = 60, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("DejaVu Sans") })
            {
                // Black 60-point text is drawn once at (60, 300) on a white 1200x600 canvas and
                // saved as a JPEG at quality 95, so the invoice line is the only thing in the
                // picture.
                cTela.Clear(SKColors.White);
                cTela.DrawText("CANHOTO NF-e No " + cNota, 60, 300, cPincel);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            return cFoto;
        }

        // The address of CEP 01310-100, number 100, confirmed on ConfirmaEndereco, up to the navigator prompt.
        static void ConfirmaEnderecoDoCep()
        {
            // The CEP goes into the CEP entry found on ConfirmaEndereco. The number is typed only
            // once "Bela Vista" shows, so it lands in the first entry still empty after the lookup
            // has filled the others.
            Toca("button: Alterar o Endereço");
            Phone.Send("type " + Phone.Numero(Phone.WaitFor("== ConfirmaEndereco"), "entry: \"\"  (CEP)") + " 01310100");
            Phone.Send("type " + Phone.Numero(Phone.WaitFor("Bela Vista"), "entry: \"\"") + " 100");
            Toca("button: Confirma");
            Phone.WaitFor("Deseja abrir o Navegador");
        }

        /// <summary>
        /// Single throws unless the folder holds exactly one JSON file. Each test must therefore
        /// start from queue folders that Limpa has emptied and produce exactly one record.
        /// </summary>
        internal static JObject Registro(string cPasta) => JObject.Parse(File.ReadAllText(Directory.GetFiles(cPasta, "*.json").Single()));

        internal static void Limpa()
        {
            // Limpa returns the shared phone to its defaults: the three queue folders are emptied,
            // the network is turned on, the camera command is sent with no picture, and every
            // stored key is removed.
            foreach (string cPasta in new[] { Paramsettings.cPastaEnviar, Paramsettings.cPastaEnviarWork, Paramsettings.cPastaErroOCR })
                foreach (string cArquivo in Directory.GetFiles(cPasta))
                    File.Delete(cArquivo);
            Phone.Send("network on");
            Phone.Send("camera");
            ChavesSeguranca.removeTodasChaves();
        }

        [Fact]
        public async Task CepConhecidoPreencheOEnderecoEConfirmaEnfileiraEOfereceOMapa()
        {
            await EmTransito("TESTE1", true, "4711");
            try
            {
                ConfirmaEnderecoDoCep();
                Phone.Send("answer Sim");
                Assert.Contains("(the phone opens the map at -23.5631,-46.6544 (Driving))", Phone.WaitFor("opens the map"));
                // The two stored addresses differ only by a comma: the queued JSON has "LADO PAR,
                // 100-", while SQLite keeps "LADO PAR 100-".
                Assert.Equal("AVENIDA PAULISTA DE 612 A 1510 - LADO PAR, 100-BELA VISTA-SAO PAULO-SP- CEP 01310100", (string)Registro(Paramsettings.cPastaEnviarWork)["dadosintegracao"][0]["endereco"]);
                Assert.Equal("AVENIDA PAULISTA DE 612 A 1510 - LADO PAR 100-BELA VISTA-SAO PAULO-SP- CEP 01310100", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(101));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task CepDesconhecidoSeDigitaAMaoEONavegadorNaoAcha()
        {
            await EmTransito("TESTE1", true, "4711");
            try
            {
                Toca("button: Alterar o Endereço");
                // 99999999 is a CEP the lookup does not know, which leads to the offer to type the
                // address by hand.
                Phone.Send("type " + Phone.Numero(Phone.WaitFor("== ConfirmaEndereco"), "entry: \"\"  (CEP)") + " 99999999");
                Phone.WaitFor("CEP não disponível em nosso Sistema");
                // Street, number, district and city go into entries 3, 5, 7 and 8, and the first
                // state is picked from list 9. The stored address below shows that state as SP.
                foreach (string cPasso in new[] { "answer Digitar manualmente o Endereço", "type 3 Rua Nova", "type 5 10", "type 7 Centro", "type 8 Campinas", "pick 9 0" })
                    Phone.Send(cPasso);
                Toca("button: Confirma");
                Phone.WaitFor("Deseja abrir o Navegador");
                // The output of the answer is joined with two more seconds of phone output, so a
                // map that opened late would still be caught.
                Assert.DoesNotContain("opens the map", Phone.Send("answer Sim") + Phone.Send("wait 2"));
                Assert.Equal("RUA NOVA 10-CENTRO-CAMPINAS-SP- CEP 99999999", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(101));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task NavegadorPedidoSemRedeNaoDerrubaOApp()
        {
            await EmTransito("TESTE1", true, "4711");
            // Console.Error is redirected into a StringWriter so that an unhandled exception
            // printed by the app can be checked. The real stream is restored in finally for the
            // tests that follow.
            var cErros = new StringWriter();
            var cSaida = System.Console.Error;
            System.Console.SetError(cErros);
            try
            {
                ConfirmaEnderecoDoCep();
                // The network goes off after the address is confirmed and before Sim, so only the
                // navigator's request is made without a connection.
                Phone.Send("network off");
                Phone.Send("answer Sim");
                Phone.Send("wait 2");
                Assert.DoesNotContain("Unhandled exception", cErros.ToString());
            }
            finally
            {
                System.Console.SetError(cSaida);
                Limpa();
            }
        }

        [Fact]
        public async Task LocalizarNaSelecaoDeEntregaMarcaAsDoTextoDigitado()
        {
            await EmTransito("TESTE1", true, "4711", "5800");
            try
            {
                Toca("button: Finalizar a Entrega");
                Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                // With two invoices listed, typing 5800 in the search box alone must leave that
                // row marked [x], with no tap on it.
                string cTela = Phone.Send("type " + Phone.Numero(Phone.WaitFor("button: Confirma"), "search:") + " 5800");
                Assert.Contains("tap: [x] | NUMERO NOTA: 5800", cTela);
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task SemInternetOEnderecoVemDoCepDigitado()
        {
            // Starting offline makes Alterar o Endereço open SocilitaCEP, where the CEP and number
            // are typed and no lookup happens.
            await EmTransito("TESTE1", false, "4711");
            try
            {
                Toca("button: Alterar o Endereço");
                string cTela = Phone.WaitFor("== SocilitaCEP");
                Phone.Send("type " + Phone.Numero(cTela, "entry: \"\"  (CEP)") + " 01310100");
                Phone.Send("type " + Phone.Numero(cTela, "entry: \"\"  (Número)") + " 200");
                Toca("button: Confirma");
                Assert.Contains("-: CEP 01310-100 200-", Phone.WaitFor("-: CEP 01310-100 200-"));
                // Without a lookup, the address stays the typed CEP and number. It shows the same
                // comma difference as online: "CEP 01310-100, 200-" in the JSON and no comma in
                // SQLite.
                Assert.Equal("CEP 01310-100, 200-", (string)Registro(Paramsettings.cPastaEnviarWork)["dadosintegracao"][0]["endereco"]);
                Assert.Equal("CEP 01310-100 200-", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(101));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task FinalizarComCanhotoValidadoVaiARealizadasESegundoErroFicaPendenteDeOCR()
        {
            // Two invoices are in transit. 4711 is finished with a photo showing its own number
            // and passes OCR; 4712 gets a photo showing 999888 and uses up its retries.
            await EmTransito("UM76KB", true, "4711", "4712");
            // Sets the camera picture, takes the receipt photo, and closes the AlertaCustom1 popup
            // that follows it.
            void Fotografa(string cNota)
            {
                Phone.Send("camera " + Canhoto(cNota));
                Toca("button: FOTO DO COMPROVANTE DE ENTREGA", "button: FOTO DO COMPROVANTE DE ENTREGA");
                Toca("button: FECHAR", "-- popup AlertaCustom1");
            }
            // Waits up to 40 for the finishing page, then types a name and 123456789, each into
            // the first empty entry. Once the first entry is filled, the next empty one is the
            // second field.
            void Finaliza()
            {
                Phone.WaitFor("tool: <- (back arrow)", 40);
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " Maria Souza");
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " 123456789");
                Toca("button: FINALIZAR");
            }
            try
            {
                Toca("button: Finalizar a Entrega");
                Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                // Only 4711 is marked, which leaves 4712 in transit for the second half of the
                // test.
                Toca("tap: [ ] | NUMERO NOTA: 4711", "button: Confirma");
                Toca("button: Confirma");
                Fotografa("4711");
                Phone.WaitFor("DOCUMENTO VALIDADO", 40);
                Finaliza();
                // A count of one remaining confirms that only 4711 was finished.
                Phone.WaitFor("EXISTE(M) 1 ENTREGAS/COLETAS");
                // The queued record must carry OCR approval, exactly one indexed invoice (4711)
                // and exactly one image, stored as a file ending in cnt.webp.
                var cValidado = Registro(Paramsettings.cPastaEnviarWork);
                Assert.Equal("APROVADO OCR", (string)cValidado["statusImagem"]);
                Assert.Equal("4711", (string)cValidado["dadosindexacao"].Single()["numero_nota"]);
                Assert.EndsWith("cnt.webp", (string)cValidado["imagens"].Single());
                Toca("tool: <- (back arrow)");
                Assert.Contains("ENDEREÇO DE ENTREGA", Phone.WaitFor("[Em Trânsito]"));

                Toca("button: Finalizar a Entrega");
                Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                // With only 4712 left, Confirma is tapped as soon as its row is listed, without
                // marking the row first.
                Toca("button: Confirma", "NUMERO NOTA: 4712");
                Fotografa("999888");
                // The photo shows 999888 instead of 4712. The second attempt is the last (2 DE 2);
                // after it, the error popup showing ocrerroleitura.png is closed and the delivery
                // is finished anyway.
                Phone.WaitFor("TENTAR NOVAMENTE (2 DE 2)", 40);
                Phone.Send("answer TENTAR NOVAMENTE (2 DE 2)");
                Toca("button: FECHAR", "ocrerroleitura.png");
                Finaliza();
                Phone.WaitFor("[Embarcados]");
                // The unvalidated record goes to the OCR error folder as PENDENTE. SQLite ends
                // with 4711 in status 3 and 4712 in status 7, the status PendenciasTests gives
                // deliveries whose OCR was not confirmed.
                Assert.Equal("PENDENTE", (string)Registro(Paramsettings.cPastaErroOCR)["statusImagem"]);
                Assert.StartsWith("{\"NUMERO NOTA\":\"4711\",", SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 3).Single().jsonColeta);
                Assert.StartsWith("{\"NUMERO NOTA\":\"4712\",", SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 7).Single().jsonColeta);
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task RefazerLevaARealizadaDeVoltaAoTransito()
        {
            // Registrado stores 4799 in status 3, a finished delivery, which Refazer must send
            // back to transit next to 4712.
            await ListaDocumentosTests.Registrado();
            try
            {
                Phone.Launch(typeof(MainActivity));
                Toca("button: REFAZER ENTREGA/COLETA", "► ENTREGA NOTA FISCAL");
                Toca("button: FECHAR", "-- popup AlertaCustom1");
                Toca("tap: [ ] | NUMERO_NOTA: 4799");
                Toca("button: Refazer a Entrega/Coleta");
                string cTela = Phone.WaitFor("[Em Trânsito]");
                Assert.Contains("NUMERO_NOTA: 4799", cTela);
                Assert.Contains("NUMERO_NOTA: 4712", cTela);
                // No status 3 row may remain for type 101 once 4799 is back in transit.
                Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 3));
            }
            finally
            {
                // Only the keys are removed, because this test changes neither the network, the
                // camera nor the queue folders.
                ChavesSeguranca.removeTodasChaves();
            }
        }

        [Fact]
        public async Task FinalizacaoSemEnviarSoAvisaAoSairQueNaoFinalizou()
        {
            await EmTransito("TESTE1", true, "4711");
            var cAvisos = new List<string>();
            try
            {
                Toca("button: Finalizar a Entrega");
                Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                Toca("button: Confirma", "NUMERO NOTA: 4711");
                Phone.WaitFor("== FinalizacaoSemOcorrencia");
                // The cFinalizado handler is attached to the page that is already on the
                // navigation stack, so every notice the page raises from this point on is
                // recorded.
                Phone.Run(() => Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<FinalizacaoSemOcorrencia>().Single().cFinalizado += (s, e) => cAvisos.Add(e));
                Phone.Send("camera " + Canhoto("4711"));
                Toca("button: FOTO DO COMPROVANTE DE ENTREGA");
                // Waits until the photo's cnt.cnt file name is shown, then two seconds more,
                // before finishing without the required fields.
                Phone.WaitFor("cnt.cnt");
                Phone.Send("wait 2");
                Toca("button: FINALIZAR");
                Assert.Contains("Não foram preenchidas informações válidas e obrigatórias", Phone.WaitFor("Informações Obrigatórias"));
                Phone.Send("answer FECHAR");
                // Visualizar opens VisualizarImagem2, and two back arrows lead through
                // FinalizacaoSemOcorrencia back to GridSelecaoEntregaAux.
                Toca("button: Visualizar");
                Toca("tool: <- (back arrow)", "== VisualizarImagem2");
                Toca("tool: <- (back arrow)", "== FinalizacaoSemOcorrencia");
                Assert.StartsWith("== GridSelecaoEntregaAux", Phone.WaitFor("== GridSelecaoEntregaAux"));
                // Exactly one notice, "false", must have been raised over the refused FINALIZAR
                // and the way back.
                Assert.Equal(new[] { "false" }, cAvisos);
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task DevolvidaSemFotoQueNaoGravouAvisaDeNovoEAFotoSeguinteVaiNoEnvio()
        {
            await EmTransito("TESTE1", true, "4711");
            try
            {
                Toca("button: Finalizar a Entrega");
                // The DEVOLVIDA path asks for a reason in the first empty entry and takes its
                // photos through FOTOS DA OCORRÊNCIA.
                Toca("button: Entrega/Coleta DEVOLVIDA", "== RegistroEntrega");
                Toca("button: Confirma", "NUMERO NOTA: 4711");
                Phone.WaitFor("tool: <- (back arrow)", 40);
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " RECUSADA NA PORTARIA");
                // The phone's storage refuses the writes of the queue, twice.
                Directory.Delete(Paramsettings.cPastaTemp, true);
                Toca("button: FINALIZAR");
                Phone.WaitFor("FAVOR TENTAR NOVAMENTE");
                Phone.Send("answer FECHAR");
                // A second FINALIZAR must show the same warning again, rather than go ahead or
                // stay silent.
                Toca("button: FINALIZAR");
                Assert.Contains("FAVOR TENTAR NOVAMENTE", Phone.WaitFor("FAVOR TENTAR NOVAMENTE"));
                Phone.Send("answer FECHAR");
                // The temp folder is restored before the photo is taken, so the next finishing
                // attempt can write its files.
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Phone.Send("camera " + Canhoto("4711"));
                Toca("button: FOTOS DA OCORRÊNCIA");
                Phone.Send("wait 2");
                Toca("button: FINALIZAR");
                Phone.WaitFor("[Embarcados]");
                // The record's only image must be the occurrence photo, ending in tmp.webp; the
                // two failed attempts added nothing to it.
                Assert.EndsWith("tmp.webp", (string)Registro(Paramsettings.cPastaEnviarWork)["imagens"].Single());
            }
            finally
            {
                // The folder is created again in case the test failed between deleting it and
                // restoring it.
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Limpa();
            }
        }

        [Fact]
        public async Task FinalizacaoMostraAsOcorrenciasEAvisaQueNaoFinalizouOQueFalhou()
        {
            await ListaDocumentosTests.Registrado();
            var cAvisos = new List<string>();
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("► ENTREGA NOTA FISCAL");
                // The captured photo and the fields, with no position, so finishing fails.
                Phone.Run(() =>
                {
                    // The page is built directly with one photo, an empty metadata list and no
                    // masked fields, then pushed without animation. The handler is attached before
                    // the push, so no notice can be missed.
                    var cPagina = new finalizacao(new List<string> { Canhoto("4711") }, new List<DadosMetadados>(), new Syncfusion.XForms.MaskedEdit.SfMaskedEdit[0], null);
                    cPagina.cFinalizado += (s, e) => cAvisos.Add(e);
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cPagina, false);
                });
                Toca("button: OCORRÊNCIA", "== finalizacao");
                Assert.StartsWith("== ocorrencias", Phone.WaitFor("== ocorrencias"));
                Phone.Send("answer ENTENDI");
                Phone.Send("back");
                Phone.WaitFor("== finalizacao");
                // The first FINALIZAR ENTREGA, without a name and number, is refused for missing
                // required data. The second, with both filled, fails and offers a VOLTAR button.
                Toca("button: ENTREGUE");
                Toca("button: FINALIZAR ENTREGA");
                Assert.Contains("Não foram preenchidas informações obrigatórias", Phone.WaitFor("Informações Obrigatórias"));
                Phone.Send("answer Fechar");
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " Maria Souza");
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " 123456789");
                Toca("button: FINALIZAR ENTREGA");
                Assert.Contains("] button: VOLTAR", Phone.WaitFor("NÃO FOI POSSÍVEL FINALIZAR"));
                Phone.Send("answer FECHAR");
                Toca("button: VOLTAR");
                Assert.StartsWith("== ListaDocumentos", Phone.WaitFor("== ListaDocumentos"));
                // Only one notice, "false", is raised, for the finishing that failed.
                Assert.Equal(new[] { "false" }, cAvisos);
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
