/*
 * Tests the home page's pending button: uploading queued files to S3, failing without a network or
 * without a usable S3 client, and revalidating by OCR the deliveries queued without confirmed OCR.
 * Finaliza queues each delivery through PostDados.Transmitir with a generated receipt photo, so
 * the number printed on the photo can match its record or not. Uploaded files appear in cS3. Limpa
 * clears the camera variable, the keys and the verification folders after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The home button's pending uploads and OCR revalidation, with deliveries queued as FinalizacaoSemOcorrencia queues them.</summary>
    [Collection(Sozinho.Nome)]
    public class PendenciasTests
    {
        /// <summary>
        /// Folder next to the phone's home where uploads for CNPJ 11222333000181 appear; the tests
        /// look up each uploaded file there by its queued name.
        /// </summary>
        static readonly string cS3 = Path.Combine(TestPhone.Home + "-s3", "prd-jalroto-mobile", "11222333000181");

        /// <summary>
        /// Unlike ListaDocumentosTests.Registrado, this stores both the S3 access key and its
        /// secret so that uploads can succeed, and it queues no deliveries.
        /// </summary>
        static async Task Registrado()
        {
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave("TESTE1");
            await ChavesSeguranca.accessKey("STANDINTESTE1");
            await ChavesSeguranca.secretKey("teste1-segredo");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
        }

        /// <summary>A receipt photo with the invoice number printed on it.</summary>
        static string Canhoto(string cNumero)
        {
            // A Guid keeps each photo's name unique in the temp folder. The name ends in cnt.cnt,
            // and Finaliza passes the photo on as the receipt image.
            string cFoto = Path.Combine(Paramsettings.cPastaTemp, Guid.NewGuid() + "cnt.cnt");
            using (var cBitmap = new SKBitmap(640, 120))
            using (var cTela = new SKCanvas(cBitmap))
            using (var cPincel = new SKPaint { Color = SKColors.Black, TextSize = 40, IsAntialias = true })
            {
                cTela.Clear(SKColors.White);
                cTela.DrawText("NF-e No " + cNumero, 20, 75, cPincel);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            return cFoto;
        }

        /// <summary>
        /// cNota goes into the record and cImpresso onto the photo, so different values produce a
        /// delivery whose photo cannot be validated. cConfirmouOCR chooses status 3 or 7 and is
        /// also passed on to Transmitir.
        /// </summary>
        static async Task Finaliza(string cNota, string cImpresso, bool cConfirmouOCR)
        {
            // As MetadadosDocumentos stores it: the server's field name, then the value.
            string cColeta = "{\"" + SqlLiteDadosMetadados.GetDadosMetadados(101)[0].cNomeCampo + "\":\"" + cNota + "\"}";
            SqlLiteDadosColetaEntrega.InserirDadosColeta(cColeta, 101, 11, cConfirmouOCR ? 3 : 7);
            // The record's JSON, passed through minusculajson, goes into dadosindexacao, sent with
            // the single photo and status PENDENTE.
            await PostDados.Transmitir("01 - ENTREGA REALIZADA NORMALMENTE", "ENTREGA FINALIZADA", "ENTREGUE SEM OCORRENCIA", "\"dadosindexacao\":[" + ClasseAssessoria.minusculajson(cColeta) + "]",
                null, null, new List<string> { Canhoto(cImpresso) }, "101", "", cConfirmouOCR, "PENDENTE");
        }

        // The receipt's photo, taken on the list, is read with another number three times; the popup for typing it opens.
        static void TresLeiturasFalham()
        {
            // tap 5 takes the photo from PHONE_CAMERA, which the tests set to show 000005555, a
            // number no queued delivery has. Each failed read offers a retry, up to the third, and
            // then the popup opens.
            Phone.Send("tap 5");
            Phone.WaitFor("(2 DE 3)", 30);
            Phone.Send("answer TENTAR NOVAMENTE (2 DE 3)");
            Phone.WaitFor("(3 DE 3)", 30);
            Phone.Send("answer TENTAR NOVAMENTE (3 DE 3)");
            Phone.WaitFor("-- popup AlertaCustom2", 30);
        }

        static void Limpa()
        {
            Environment.SetEnvironmentVariable("PHONE_CAMERA", null);
            ChavesSeguranca.removeTodasChaves();
            // Files are removed from both folders so the next test starts with no verification
            // pending.
            foreach (string cArquivo in Directory.GetFiles(Paramsettings.cPastaVerificarTemp).Concat(Directory.GetFiles(Paramsettings.cPastaOCRPendente)))
                File.Delete(cArquivo);
        }

        [Fact]
        public async Task PendenciasMostraAFotoETransmitirEnviaAoS3()
        {
            await Registrado();
            await Finaliza("000004731", "000004731", true);
            try
            {
                Phone.Launch(typeof(MainActivity));
                // Status 3 with confirmed OCR puts the delivery straight into the work folder with
                // a webp image, and the home button reports files to send.
                Phone.WaitFor("[2] button: PENDÊNCIAS - EXISTEM ARQUIVOS A SEREM ENVIADOS");
                string cFoto = Directory.GetFiles(Paramsettings.cPastaEnviarWork, "*.webp").Single();
                Assert.Contains("image: " + cFoto, Phone.Send("tap 2"));
                Assert.Contains("== VisualizarImagem2", Phone.Send("tap 6"));
                Assert.Contains("image: " + cFoto, Phone.Screen);
                // Its way out is the navigation bar's back arrow; the hardware key is swallowed.
                Assert.Contains("== PendenciaAquivosNaoTransmitidos", Phone.Send("tap 2"));
                // Offline, Transmitir must keep the file and send nothing to S3. Once the network
                // is back, the same tap sends it, the button reports nothing pending, and the file
                // reaches cS3 under its own name.
                Phone.Send("network off");
                Phone.Send("tap 7");
                Assert.Contains("INTERNET INDISPONÍVEL: NÃO FOI POSSÍVEL REALIZAR A TRANSMISSÃO!", Phone.WaitFor("INTERNET INDISPONÍVEL"));
                Assert.True(File.Exists(cFoto));
                Assert.False(File.Exists(Path.Combine(cS3, Path.GetFileName(cFoto))));
                Phone.Send("answer FECHAR");
                Phone.Send("network on");
                Phone.Send("tap 7");
                Assert.Contains("[2] button: NÃO EXISTEM PENDÊNCIAS DE ENVIO DE ARQUIVOS", Phone.WaitFor("ENVIO FINALIZADO"));
                Assert.True(File.Exists(Path.Combine(cS3, Path.GetFileName(cFoto))));
                Phone.Send("answer FECHAR");
            }
            finally
            {
                Phone.Send("network on");
                Limpa();
            }
        }

        [Fact]
        public async Task TransmitirQueNaoCriaOClienteS3AvisaAFalha()
        {
            // The S3 key id is stored without its secret, so the S3 client cannot be created.
            await ListaDocumentosTests.Registrado();
            await ChavesSeguranca.accessKey("STANDINTESTE1");
            // A bare "{}" JSON in the work folder is enough to make the pending button appear.
            string cPendente = Path.Combine(Paramsettings.cPastaEnviarWork, Guid.NewGuid() + ".json");
            File.WriteAllText(cPendente, "{}");
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("PENDÊNCIAS - EXISTEM ARQUIVOS"), "button: PENDÊNCIAS"));
                Phone.Send("tap " + Phone.Numero(Phone.WaitFor("Transmitir as Pendências"), "button: Transmitir"));
                // The failure is reported, and the file stays queued for a later attempt.
                Assert.Contains("## FALHA DE TRANSMISSÃO", Phone.WaitFor("-> [FECHAR]"));
                Assert.True(File.Exists(cPendente));
                Phone.Send("answer FECHAR");
            }
            finally
            {
                File.Delete(cPendente);
                Limpa();
            }
        }

        [Fact]
        public async Task ValidacaoEnviaOConfirmadoEORecusadoSaiPeloNumeroDigitado()
        {
            await Registrado();
            // 4732's photo shows its own number and 4733's shows 9999, so only 4733 should reach
            // the revalidation list.
            await Finaliza("000004732", "000004732", false);
            await Finaliza("000004733", "000009999", false);
            // Every camera picture taken from here on shows 5555, so all three reads fail.
            Environment.SetEnvironmentVariable("PHONE_CAMERA", Canhoto("000005555"));
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("[2] button: PENDÊNCIAS - VALIDAÇÃO DE DOCUMENTOS");
                Phone.Send("tap 2");
                string cTela = Phone.WaitFor("== RevalidarOCRAux", 60);
                Assert.Contains("[4] tap: [ ] | NUMERO NOTA: 000004733", cTela);
                Assert.DoesNotContain("000004732", cTela);
                TresLeiturasFalham();
                // The number is typed as 4733, without the leading zeros of 000004733, and is
                // accepted.
                Phone.Send("type 6 4733");
                Phone.Send("tap 7");
                Assert.Contains("[7] button: FINALIZAR", Phone.WaitFor("DOCUMENTO ACEITO"));
                Phone.Send("tap 7");
                Phone.WaitFor("[2] button: NÃO EXISTEM PENDÊNCIAS DE ENVIO DE ARQUIVOS", 30);
                // Both deliveries end in status 3 and both are uploaded, with 4733's record marked
                // APROVADO MANUAL.
                Assert.Equal(2, SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 3, 999).Count);
                var cEnviados = Directory.GetFiles(cS3, "*.json").Select(File.ReadAllText).ToList();
                Assert.Contains(cEnviados, j => j.Contains("000004732"));
                Assert.Contains(cEnviados, j => j.Contains("000004733") && j.Contains("\"statusImagem\":\"APROVADO MANUAL\""));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task NumeroDigitadoQueNaoENumeroRecusaSemDerrubarOAppEAVoltaNaoPrendeALista()
        {
            await Registrado();
            await Finaliza("000004734", "000009999", false);
            Environment.SetEnvironmentVariable("PHONE_CAMERA", Canhoto("000005555"));
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("[2] button: PENDÊNCIAS - VALIDAÇÃO DE DOCUMENTOS");
                Phone.Send("tap 2");
                Phone.WaitFor("== RevalidarOCRAux", 60);
                WeakReference cLista = null;
                // A weak reference to the single child of conteudosolicitado, the list view, lets
                // the test see whether that view is released without keeping it alive.
                Phone.Run(() => cLista = new WeakReference(((Xamarin.Forms.StackLayout)Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<RevalidarOCRAux>().Single().FindByName("conteudosolicitado")).Children.Single()));
                TresLeiturasFalham();
                // 4.734 is refused when compared with 4734, the invoice 000004734 without its
                // leading zeros, and the app stays on the same photo page.
                Phone.Send("type 6 4.734");
                Phone.Send("tap 7");
                Assert.Contains("O Número digitado 4.734 é DIFERENTE do número da Nota Fiscal 4734", Phone.WaitFor("A IMAGEM NÃO FOI VALIDADA"));
                Phone.Send("answer ENTENDI");
                Assert.Contains("] button: FOTO DO COMPROVANTE DE ENTREGA", Phone.Screen);
                // Back on the list page, a new list view takes the place of the first one, which is released.
                Phone.Send("tap " + Phone.Numero(Phone.Screen, "tool: <- (back arrow)"));
                Phone.WaitFor("== RevalidarOCRAux");
                // Two collections with a finalizer pass between them run first, so an object held
                // only weakly is gone by the time IsAlive is read.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Assert.False(cLista.IsAlive);
            }
            finally
            {
                Limpa();
            }
        }
    }
}
