/*
 * Exercises the pickups of document type 101 through the launched app. Abre builds the database,
 * credentials and server data, inserts pickups in one status and opens the Entrega/Coleta page on
 * the matching tab. Codigo renders an ITF barcode picture that the camera command hands to the
 * scanner. Fila and Registros read the queue folders back as JSON grouped by occurrence. Each test
 * checks screen text, rows read by status through GetDadosColetaEntrega and queued records, and
 * calls Limpa in finally so the queue and credentials are empty for the next test.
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
    /// <summary>The pickups of a composite document type: included by barcode, edited, deleted, filtered, taken on the trip and back.</summary>
    [Collection(Sozinho.Nome)]
    public class ColetaEntregaTests
    {
        // An ITF picture of the code, as the scanner reads it.
        static string Codigo(string cCodigo)
        {
            // ITF encodes digits in pairs, so a code needs an even count of digits; the 44-digit
            // codes used here qualify.
            var cEscritor = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.ITF, Options = new ZXing.Common.EncodingOptions { Width = 800, Height = 200, Margin = 40 } };
            var cPixels = cEscritor.Write(cCodigo);
            string cFoto = Path.Combine(TestPhone.Home, cCodigo + ".png");
            using (var cBitmap = new SKBitmap(new SKImageInfo(cPixels.Width, cPixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                // The writer's pixel bytes are copied as they are into a Bgra8888 bitmap of the
                // same width and height, so the byte counts must match.
                System.Runtime.InteropServices.Marshal.Copy(cPixels.Pixels, 0, cBitmap.GetPixels(), cPixels.Pixels.Length);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            return cFoto;
        }

        // The Entrega/Coleta page of ENTREGA NOTA FISCAL, from the home screen, with the given pickups (no CPF) in the status.
        static async Task<string> Abre(int cStatus, params string[] cNotas)
        {
            // Every call starts from a recreated database and folders, then loads the document
            // list and the metadata of document 101 for client 1001.
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            foreach (string cNota in cNotas)
                SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO NOTA\":\"" + cNota + "\",\"CNPJ EMITENTE\":\"11222333000181\",\"DATA EMISSAO\":\"15032024\",\"CPF RECEBEDOR\":\"\",\"OBSERVACAO\":\"A\"}", 101, 11, cStatus, cStatus == 1 ? "AVENIDA PAULISTA, 1000" : "");
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("► ENTREGA NOTA FISCAL");
            Phone.Send("pick 3 0");
            // Status 1 opens on Em Trânsito and any other status on Embarcados; the returned
            // screen text is what Phone.Numero searches for element numbers.
            return Phone.WaitFor(cStatus == 1 ? "[Em Trânsito]" : "[Embarcados]");
        }

        // The queued records (the folders start empty), by occurrence.
        static string[] Fila() => Directory.GetFiles(Paramsettings.cPastaEnviar, "*.json").Concat(Directory.GetFiles(Paramsettings.cPastaEnviarWork, "*.json")).ToArray();

        /// <summary>
        /// Groups records by the tipoocorrencia of their first dadosintegracao entry; the tests
        /// call Single() on a group to require exactly one file per occurrence.
        /// </summary>
        static ILookup<string, JObject> Registros() => Fila().Select(f => JObject.Parse(File.ReadAllText(f))).ToLookup(o => (string)o["dadosintegracao"][0]["tipoocorrencia"]);

        static void Limpa()
        {
            // Records left in the queue would break the Single() checks of the next test.
            foreach (string cArquivo in Fila())
                File.Delete(cArquivo);
            Phone.Send("camera");
            ChavesSeguranca.removeTodasChaves();
        }

        [Fact]
        public async Task IncluirLeCodigoDeBarrasDivideOsCamposESalvaUmaVez()
        {
            string cTela = await Abre(0);
            try
            {
                // The 44-digit code carries the note number, CNPJ and CPF that the form must show,
                // each in its mask.
                Phone.Send("camera " + Codigo("00000471111222333000181150320245299822472501"));
                Phone.Send("tap " + Phone.Numero(cTela, "button: Incluir"));
                cTela = Phone.WaitFor("button: Salvar");
                Assert.Contains("entry: \"000004711\"", cTela);
                Assert.Contains("entry: \"11.222.333/0001-81\"", cTela);
                Assert.Contains("entry: \"529.982.247-25\"", cTela);
                Phone.Send("tap " + Phone.Numero(cTela, "button: Salvar"));
                cTela = Phone.WaitFor("button: Iniciar Viagem");
                Assert.Contains("NUMERO NOTA: 000004711", cTela);
                // The camera still holds the same picture, so this second inclusion reads the same
                // code and is refused as already registered.
                Phone.Send("tap " + Phone.Numero(cTela, "button: Incluir"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("button: Salvar"), "button: Salvar"));
                Assert.Contains("ENTREGA/COLETA JÁ CADASTRADA", Phone.WaitFor("JÁ CADASTRADA"));
                // Neither save moved a pickup to status 1.
                Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 1, 999));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task AlterarGravaOCampoMudadoEExcluirApaga()
        {
            string cTela = await Abre(0, "000004711");
            try
            {
                // Tapping a row toggles its box; the row is found by its label.
                Phone.Send("tap " + Phone.Numero(cTela, "tap: [ ] | NUMERO NOTA: 000004711"));
                cTela = Phone.Send("tap " + Phone.Numero(cTela, "button: Alterar"));
                Assert.Contains("Salvar as alterações nesta coleta?", cTela);
                // 12345678900 fails the CPF check, so Sim must show INFORMAÇÃO INVÁLIDA and no
                // success message.
                Phone.Send("type 5 12345678900");
                // The Alterar screen also carries the confirmation, so the number of Sim is taken
                // from that screen here and again below.
                string cRecusa = Phone.Send("tap " + Phone.Numero(cTela, "button: Sim"));
                Assert.Contains("INFORMAÇÃO INVÁLIDA", cRecusa);
                Assert.DoesNotContain("ALTERAÇÃO REALIZADA", cRecusa);
                Phone.Send("answer FECHAR");
                // After the error is closed, the form is still open for correction.
                Assert.StartsWith("== MetadadosDocumentos", Phone.Screen);
                Phone.Send("type 5 52998224725");
                Phone.Send("type 6 B");
                Phone.Send("tap " + Phone.Numero(cTela, "button: Sim"));
                // Waiting for OBSERVACAO: B confirms that the list reloaded with the edited value.
                Assert.Contains("ALTERAÇÃO REALIZADA COM SUCESSO", Phone.WaitFor("OBSERVACAO: B"));
                // OBSERVACAO is still the last key, as it was when inserted.
                Assert.EndsWith("\"OBSERVACAO\":\"B\"}", SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999).Single().jsonColeta);
                Phone.Send("answer FECHAR");
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "tap: [ ] | NUMERO NOTA: 000004711"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Excluir"));
                Phone.Send("answer FECHAR");
                // Exclusion asks for confirmation; after Sim, no status 0 row is left.
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Deseja excluir esta coleta?"), "button: Sim"));
                Assert.Contains("EXCLUSÃO REALIZADA COM SUCESSO", Phone.WaitFor("EXCLUSÃO"));
                Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task FiltroESelecionarTodosMarcamSoAsQueCombinam()
        {
            string cTela = await Abre(0, "000004711", "000004712", "000005800");
            try
            {
                // The filter 471 keeps 000004711 and 000004712 and hides 000005800.
                cTela = Phone.Send("type " + Phone.Numero(cTela, "search:") + " 471");
                Assert.DoesNotContain("5800", cTela);
                cTela = Phone.Send("tap " + Phone.Numero(cTela, "button: Selecionar Todos"));
                Assert.Contains("button: Desmarcar Todos", cTela);
                // A blank search shows every row again, which reveals that 5800 stayed unmarked.
                cTela = Phone.Send("type " + Phone.Numero(cTela, "search:") + " ");
                Assert.Contains("tap: [x] | NUMERO NOTA: 000004711", cTela);
                Assert.Contains("tap: [x] | NUMERO NOTA: 000004712", cTela);
                Assert.Contains("tap: [ ] | NUMERO NOTA: 000005800", cTela);
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task IniciarViagemNaoDeixaEmbarcadosESimLevaAoTransitoEEnfileira()
        {
            string cTela = await Abre(0, "000004711", "000004712");
            try
            {
                Phone.Send("tap " + Phone.Numero(cTela, "button: Selecionar Todos"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Iniciar Viagem"));
                // Answering Não keeps both pickups in status 0 and the page on Embarcados.
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início de Viagem"), "button: Não"));
                Assert.Contains("[Embarcados]", Phone.WaitFor("[Embarcados]"));
                Assert.Equal(2, SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999).Count);
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Selecionar Todos"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Iniciar Viagem"));
                string cConfirma = Phone.WaitFor("Confirma o Início de Viagem");
                // Everything printed before this point is skipped, so the counts checked below
                // come from after the Sim.
                int cMarca = Phone.Printed.Length;
                Phone.Send("tap " + Phone.Numero(cConfirma, "button: Sim"));
                // The trip has no address yet, so the address page opens over the Em Trânsito tab.
                Phone.WaitFor("== ConfirmaEndereco");
                // After confirming, Embarcados counts 0 and Em Trânsito counts 2.
                Assert.Contains("button: Realizadas\n    0\n    2\n", Phone.Printed.Substring(cMarca));
                Assert.Equal(2, SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 1, 999).Count);
                var cFila = Registros();
                // There is one record per occurrence, and each lists both notes in insertion order
                // under the lower-case key numero_nota.
                Assert.Equal(new[] { "000004711", "000004712" }, cFila["00 - COLETA REALIZADA"].Single()["dadosindexacao"].Select(d => (string)d["numero_nota"]));
                Assert.Equal(new[] { "000004711", "000004712" }, cFila["88 - EM TRANSITO"].Single()["dadosindexacao"].Select(d => (string)d["numero_nota"]));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task IniciarViagemQueNaoGravouAColetaAGravaNaVezSeguinte()
        {
            string cTela = await Abre(0, "000004711", "000004712");
            try
            {
                // The phone's storage refuses the first write of the queue.
                Directory.Delete(Paramsettings.cPastaTemp, true);
                Phone.Send("tap " + Phone.Numero(cTela, "button: Selecionar Todos"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Iniciar Viagem"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início de Viagem"), "button: Não"));
                // The folder comes back before the second attempt, which is confirmed with Sim.
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("[Embarcados]"), "button: Selecionar Todos"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Iniciar Viagem"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início de Viagem"), "button: Sim"));
                Phone.WaitFor("[Em Trânsito]");
                // Exactly one COLETA REALIZADA record with both notes means the failed attempt
                // left none and the retry wrote one.
                Assert.Equal(new[] { "000004711", "000004712" }, Registros()["00 - COLETA REALIZADA"].Single()["dadosindexacao"].Select(d => (string)d["numero_nota"]));
            }
            finally
            {
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Limpa();
            }
        }

        [Fact]
        public async Task ConfirmarViagemQueNaoGravouOEmTransitoFicaNaConfirmacao()
        {
            string cTela = await Abre(0, "000004711");
            try
            {
                // The phone's storage refuses the writes of the queue.
                Directory.Delete(Paramsettings.cPastaTemp, true);
                Phone.Send("tap " + Phone.Numero(cTela, "button: Selecionar Todos"));
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Iniciar Viagem"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início de Viagem"), "button: Sim"));
                // With the folder missing, Sim ends in the retry message instead of starting the
                // trip.
                Phone.WaitFor("FAVOR TENTAR NOVAMENTE");
                Phone.Send("answer FECHAR");
                // No pickup reached status 1, so a failed queue write leaves the trip unstarted.
                Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 1, 999));
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                // The confirmation is still on screen after the message closes, so the same Sim
                // can be tried again.
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início de Viagem"), "button: Sim"));
                Phone.WaitFor("[Em Trânsito]");
                // There is only one EM TRANSITO record, and it comes from the retry.
                Assert.Equal("000004711", (string)Registros()["88 - EM TRANSITO"].Single()["dadosindexacao"][0]["numero_nota"]);
            }
            finally
            {
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
                Limpa();
            }
        }

        [Fact]
        public async Task CancelarAEntregaVoltaAosEmbarcadosEEnfileiraReinicio()
        {
            string cTela = await Abre(1, "000004711", "000004712");
            try
            {
                // Cancelling from the 4712 row also returns 4711, so both pickups go back to
                // status 0.
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("NUMERO NOTA: 000004712"), "button: Cancelar a Entrega"));
                Phone.Send("answer Sim");
                // The counts now read Embarcados 2 and Em Trânsito 0.
                Assert.Contains("button: Realizadas\n    2\n    0\n", Phone.WaitFor("[Embarcados]"));
                Assert.Equal(2, SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999).Count);
                var cReinicio = Registros()["89 - COLETA REINICIADA"].Single();
                // One COLETA REINICIADA record lists both cancelled notes.
                Assert.Equal(new[] { "000004711", "000004712" }, cReinicio["dadosindexacao"].Select(d => (string)d["numero_nota"]));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task LerCodigoNaTelaDaColetaTrocaOsCampos()
        {
            string cTela = await Abre(0);
            try
            {
                Phone.Send("camera " + Codigo("00000471111222333000181150320245299822472501"));
                Phone.Send("tap " + Phone.Numero(cTela, "button: Incluir"));
                cTela = Phone.WaitFor("button: Salvar");
                // This code differs from the first only in the note number, so reading it must
                // replace 000004711 with 000004712 in the open form.
                Phone.Send("camera " + Codigo("00000471211222333000181150320245299822472501"));
                // The label has two spaces after the colon, and the match needs both.
                Phone.Send("tap " + Phone.Numero(cTela, "button:  Ler Código de Barras"));
                Phone.WaitFor("== Barcode");
                Assert.Contains("entry: \"000004712\"", Phone.WaitFor("entry: \"000004712\""));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task CampoDeListaNaoImpedeALeituraNemOEnvio()
        {
            await Abre(0, "000004711");
            // The server's fields and a list field with a default, which the code's last slice names.
            var cCampos = SqlLiteDadosMetadados.GetDadosMetadados(101);
            // A LISTA field with choices A|B and default A, added only to this test's field list.
            cCampos.Add(new DadosMetadados { cIdDocumento = 101, cNomeCampo = "TIPO", cTipo = "LISTA", cObrigatorio = "false", cConsistencia = "", cMascara = "", ccombo = "A|B", cvalorpadrao = "A" });
            var cDados = SqlLiteDadosColeta.GetDadosDocumentos();
            cDados[0].quebracode += ";0:1";
            string cColeta = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999).Single().jsonColeta;
            // The stored pickup's values, used below to reopen it in transito mode.
            var cExistentes = JsonApoio.convertJsontoList(cColeta);
            try
            {
                Phone.Run(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(101, 11, "► ENTREGA NOTA FISCAL", cCampos, cDados, 0, 0, false, true, "coletar", new List<string>(), 1), false));
                Phone.Send("camera " + Codigo("00000471311222333000181150320245299822472501"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("button:  Ler Código de Barras"), "button:  Ler Código de Barras"));
                Phone.WaitFor("== Barcode");
                // The CNPJ shown masked proves the code was still split into the fields with the
                // list field present.
                Assert.Contains("entry: \"11.222.333/0001-81\"", Phone.WaitFor("entry: \"000004713\""));
                // Saved with the list field empty.
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "button: Salvar"));
                Phone.WaitFor("button: Iniciar Viagem");
                // The saved row keeps TIPO empty rather than filling in its default A.
                Assert.Contains(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 0, 999), d => d.jsonColeta.Contains("000004713") && d.jsonColeta.Contains("\"TIPO\":\"\""));
                // Starting the trip of the stored pickup sends it with the list field empty.
                Phone.Run(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(101, 11, "► ENTREGA NOTA FISCAL", cCampos, cDados, 0, 0, false, false, "transito", cExistentes, 0), false));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Confirma o Início da Viagem?"), "button: Sim"));
                var cRelogio = System.Diagnostics.Stopwatch.StartNew();
                // The queue is polled because the record may appear after the tap returns; polling
                // gives up after 10 seconds.
                while (!Registros().Contains("88 - EM TRANSITO") && cRelogio.Elapsed.TotalSeconds < 10)
                    System.Threading.Thread.Sleep(100);
                var cIndexacao = Registros()["88 - EM TRANSITO"].Single()["dadosindexacao"][0];
                Assert.Equal("000004711", (string)cIndexacao["numero_nota"]);
                // The list field is sent as an empty string under the lower-case key tipo.
                Assert.Equal("", (string)cIndexacao["tipo"]);
            }
            finally
            {
                Limpa();
            }
        }
    }
}
