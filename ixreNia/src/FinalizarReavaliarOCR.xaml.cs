/*
 * Drives a page that re-captures the photo of a delivery document, checks it with OCR against the
 * delivery's own number, and then queues it for sending. The constructor shows the delivery data
 * and a placeholder image. The camera handlers call fcamera2h, which passes the captured file path
 * to Camera2Retorno. There, OCR, up to three attempts and a final typed number decide whether the
 * photo is accepted. Once it is accepted, ListaFoto holds its path, and btnentregaefetuada
 * rewrites the matching pending JSON and its images into the work folder, updates the delivery
 * status and transmits. The cTapped flag is shared by the tap handlers so only one flow runs at a
 * time, and cChamouCamera keeps OnAppearing from restarting the camera while a capture is being
 * handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfListView.XForms;
using PanCardView;
using PanCardView.Controls;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizarReavaliarOCR : ContentPage
    {
        /// <summary>
        /// Items shown by the carousel. The constructor binds this collection as its ItemsSource,
        /// and later code swaps its contents instead of replacing the collection, so it holds
        /// either the placeholder or the accepted photo.
        /// </summary>
        ObservableCollection<Xamarin.Forms.View> Views = new ObservableCollection<Xamarin.Forms.View>();
        /// <summary>
        /// Reentrancy guard checked first by the tap handlers. It is set while a capture, viewing
        /// or finish is running, and cleared when that flow ends or fails.
        /// </summary>
        bool cTapped;
        /// <summary>
        /// Counts failed OCR matches for the current document. IncluirImagem and the automatic
        /// capture in OnAppearing reset it to 0. After two failures the third goes to manual entry,
        /// which sets it to 99.
        /// </summary>
        int cContadorTentativasOCR;
        /// <summary>
        /// Becomes true only when OCR or the typed number confirms the current capture. It decides
        /// whether ListaFoto and the carousel take the new photo.
        /// </summary>
        bool cDocumentoValidado;
        /// <summary>
        /// True from the moment a capture is started until Camera2Retorno settles it. OnAppearing
        /// reads it so it does not launch a second capture.
        /// </summary>
        bool cChamouCamera;
        /// <summary>
        /// False when the last capture was processed without internet. In that case the number
        /// comparison is skipped and the document is shown as not validated.
        /// </summary>
        bool confirmouOCR = true;
        AlertaCustom1 calertacustom1;
        AlertaCustom2 calertacustom2;
        /// <summary>
        /// Raw delivery data passed to the constructor. Its first value, converted to an integer,
        /// is the document number that OCR results and typed numbers are compared against.
        /// </summary>
        String cDadosNota;
        /// <summary>
        /// Path of the accepted photo, or the placeholder name "imgemnaodisponivel.png" while none
        /// is accepted. VerImagem and OnAppearing compare it against that literal, and
        /// btnentregaefetuada reads the file it points to.
        /// </summary>
        String ListaFoto;
        /// <summary>
        /// Takes the delivery data string that the rest of the page parses and compares. Building
        /// the page also clears the OCR temp folder and formats that string for display.
        /// </summary>
        public FinalizarReavaliarOCR(String cdadosNota)
        {
            InitializeComponent();

            ToolbarItem tlLogo = new ToolbarItem { IconImageSource = "logoico.png", Order = ToolbarItemOrder.Primary };

            this.ToolbarItems.Add(tlLogo);

            // Empties the OCR temp folder so files from an earlier capture do not remain.
            // Directory.EnumerateFiles throws if the folder does not exist, so the folder must be
            // created before this page is built.
            foreach (var cItemArquivo in Directory.EnumerateFiles(Paramsettings.cPastaOCRTemp))
            {
                File.Delete(cItemArquivo);
            }

            // Starts with the view, retake and finish buttons hidden. Because DemaisFotos is
            // hidden and no photo is set, OnAppearing then opens the camera by itself.
            SfButton0.IsVisible = false;
            DemaisFotos.IsVisible = false;
            SfButton4.IsVisible = false;

            cDadosNota = cdadosNota;

            cTapped = false;

            // Turns the delivery JSON into one line per field by splitting on commas and stripping
            // braces and quotes. For example, {"nota":"123","cliente":"A"} becomes " nota : 123 "
            // and " cliente : A " on two lines. A comma inside a value also starts a new line.
            var json = cdadosNota.Split(',');
            String cdados = "";
            for (int i = 0; i < json.Length; i++)
            {
                json[i] = json[i].Replace("{", "").Replace("}", "").Replace("\"", " ");
                if (i != 0)
                {
                    cdados = cdados + Environment.NewLine + json[i];
                }
                else
                {
                    cdados = json[i];
                }
            }

            dadosrecebimento.Text = cdados;

            // Placeholder name: until a photo is accepted, ListaFoto holds this literal rather
            // than a path.
            ListaFoto = "imgemnaodisponivel.png";

            Views.Add(FinalizacaoSemOcorrencia.imagecache("imgemnaodisponivel.png"));

            carouselv.ItemsSource = this.Views;

            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Starts a fresh capture for this document. It resets the attempt counter so OCR gets
        /// three tries again, and marks the camera as called so OnAppearing does not start another
        /// one.
        /// </summary>
        private void IncluirImagem(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;
            cContadorTentativasOCR = 0;
            cChamouCamera = true;

            // The capture is queued on the main thread, so the handler returns at once while the
            // camera flow continues.
            Device.BeginInvokeOnMainThread(async () =>
            {

                await fcamera2h(0).ConfigureAwait(true);

            });

        }

        /// <summary>
        /// Opens the camera, stores the photo through Imagem.LoadPhotoAsync with the ".cnt"
        /// extension, and hands either the resulting path or "ERRO" to Camera2Retorno. It returns
        /// true in every case, so callers learn the outcome only through what Camera2Retorno does.
        /// Camera2Retorno is async void and is not awaited, so this method returns once
        /// Camera2Retorno reaches its first await.
        /// </summary>
        private async Task<bool> fcamera2h(int cmaisfotos)
        {
            try
            {

                string cretornocamera;

                // The extension reaches LoadPhotoAsync both as an argument and through this static
                // field on FinalizacaoSemOcorrencia.
                FinalizacaoSemOcorrencia.extensao = ".cnt";

                // Static flag raised only for the duration of the capture. The inner catch
                // swallows capture failures, so the reset below runs whether or not a photo was
                // taken.
                ClasseAssessoria.CameraTirandoFoto = true;

                cretornocamera = "ERRO";

                try
                {

                    if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                    {
                        // Any exception from the camera or from storing the photo becomes "ERRO".
                        // Camera2Retorno also handles a null or empty path the same way.
                        cretornocamera = await Imagem.LoadPhotoAsync(await MediaPicker.CapturePhotoAsync(), FinalizacaoSemOcorrencia.extensao).ConfigureAwait(true);
                    }
                    else
                    {
                        cretornocamera = await Imagem.LoadPhotoAsync(await MediaPicker.CapturePhotoAsync(), FinalizacaoSemOcorrencia.extensao).ConfigureAwait(true);
                    }

                }
                catch
                {
                    cretornocamera = "ERRO";
                }

                ClasseAssessoria.CameraTirandoFoto = false;

                Camera2Retorno(cretornocamera);

            }
            catch
            {
                // Shows a red retry toast for three seconds, queued on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToastConfig cToastConfig = new ToastConfig("POR FAVOR TENTAR NOVAMENTE");
                    cToastConfig.BackgroundColor = System.Drawing.Color.DarkRed;
                    cToastConfig.SetDuration(3000);
                    UserDialogs.Instance.Toast(cToastConfig);
                });
            }

            return true;
        }

        /// <summary>
        /// Retake button handler. Unlike IncluirImagem, it keeps the attempt counter and
        /// cChamouCamera as they are, so a retake continues the current count. For example, after a
        /// failed manual entry the counter stays at 99.
        /// </summary>
        private void IncluirImagemAdicional(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;

            Device.BeginInvokeOnMainThread(async () =>
            {

                await fcamera2h(0).ConfigureAwait(true);

            });
        }

        /// <summary>
        /// Finishes the delivery. It finds the pending JSON whose indexing key matches this
        /// delivery, moves its images and the new compressed photo into the work folder, and
        /// rewrites the status and file name in the JSON. It then updates the delivery status,
        /// transmits, and leaves the page. cTapped stays set on success because the page is popped,
        /// and any exception clears it so the user can tap again.
        /// </summary>
        async void btnentregaefetuada(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;

            try
            {

                // The loading dialog is disposed at the end of the using block, on success or on
                // exception.
                using (UserDialogs.Instance.Loading("Analisando Documento"))
                {
                    // Gives the loading dialog a moment to appear before the synchronous file work
                    // below.
                    await Task.Delay(500).ConfigureAwait(true);

                    DirectoryInfo rootDir = new DirectoryInfo(Paramsettings.cPastaOCRPendente);
                    FileInfo[] ArquivosEnviar = rootDir.GetFiles("*.*");

                    for (int i = 0; i < ArquivosEnviar.Length; i++)
                    {

                        // Only JSON descriptors are processed here. The image files they list are
                        // moved through their image list.
                        if (Path.GetExtension(ArquivosEnviar[i].ToString()) == ".json")
                        {
                            dynamic item;
                            String cjsonnew = "";
                            using (var reader = new StreamReader(ArquivosEnviar[i].ToString()))
                            {

                                cjsonnew = reader.ReadToEnd();

                                item = JsonConvert.DeserializeObject<dynamic>(cjsonnew);

                            }

                            // Both keys pass through Convert.ToInt32, so leading zeros do not
                            // matter. For example, "000123" and "123" both become "123". A value
                            // that is not numeric throws, and the outer catch leaves the page
                            // open.
                            var cdadosindexacao = item.dadosindexacao[0];
                            String cdadosindexacaojson = GetDados.FixApiResponseString(cdadosindexacao.ToString());
                            String cChaveOCR = Convert.ToInt32(JsonApoio.convertJsontoList(cdadosindexacaojson)[0]).ToString();
                            String cChaveNota = Convert.ToInt32(JsonApoio.convertJsontoList(cDadosNota)[0]).ToString();

                            if (cChaveOCR == cChaveNota)
                            {

                                String cfileAntigo = "";
                                String cfileincluido = "";

                                var cimagens = item.imagens;

                                for (int x = 0; x < cimagens.Count; x++)
                                {

                                    String cnomearquivo = cimagens[x].ToString();

                                    try
                                    {
                                        // Removes any earlier copy in the work folder, because
                                        // File.Move throws when the destination already exists.
                                        File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, cnomearquivo));
                                    }
                                    catch
                                    {
                                    }

                                    // Decides by the last three letters of the base name. For
                                    // example, "foto01cnt.jpg" has the base "foto01cnt", so it is
                                    // deleted and remembered as the old capture, while
                                    // "foto02.jpg" is moved to the work folder. If several names
                                    // end in "cnt", the last one listed is remembered.
                                    if (ClasseAssessoria.Right(Path.GetFileNameWithoutExtension(cnomearquivo), 3) != "cnt")
                                    {
                                        File.Move(Path.Combine(Paramsettings.cPastaOCRPendente, cnomearquivo), Path.Combine(Paramsettings.cPastaEnviarWork, cnomearquivo));
                                    }
                                    else
                                    {
                                        File.Delete(Path.Combine(Paramsettings.cPastaOCRPendente, cnomearquivo));
                                        cfileAntigo = Path.GetFileName(cnomearquivo);
                                    }

                                }

                                using FileStream cfilestream = File.OpenRead(ListaFoto);

                                // CompressImage returns the path of the compressed copy of the
                                // accepted photo. That copy is moved into the work folder named
                                // after the photo with a .webp extension. For example,
                                // ".../abc.cnt" becomes "abc.webp".
                                cfileincluido = Imagem.CompressImage(cfilestream, 0, Path.GetExtension(ListaFoto), "", false);

                                try
                                {
                                    // Clears an earlier .webp of the same name so the move below
                                    // can succeed.
                                    File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileNameWithoutExtension(ListaFoto) + ".webp"));
                                }
                                catch
                                {
                                }

                                File.Move(cfileincluido, Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileNameWithoutExtension(ListaFoto) + ".webp"));
                                // The using declaration above also disposes this stream at the end
                                // of the block. The extra Dispose call has no further effect on a
                                // FileStream.
                                cfilestream.Dispose();

                                // This is a plain text replace of the old file name inside the
                                // JSON. If no "cnt" image was listed, cfileAntigo stays "" and the
                                // JSON keeps its image list.
                                if (cfileAntigo.Length > 0)
                                {
                                    // Points the JSON at the new .webp wherever the old file name
                                    // appears.
                                    cjsonnew = cjsonnew.Replace(cfileAntigo, Path.GetFileNameWithoutExtension(ListaFoto) + ".webp");
                                }

                                // "DOCUMENTO ACEITO" is set only by the manual-entry path in
                                // Camera2Retorno, so a typed confirmation becomes APROVADO MANUAL
                                // and anything else becomes APROVADO OCR. The replace matches the
                                // exact text with no spaces around the colon, so other formatting
                                // of that field is left unchanged.
                                if ((lnaovalidado.Text == "DOCUMENTO ACEITO") && (lnaovalidado.IsVisible))
                                {
                                    cjsonnew = cjsonnew.Replace("\"statusImagem\":\"APROVADO OCR\"", "\"statusImagem\":\"APROVADO MANUAL\"");
                                    cjsonnew = cjsonnew.Replace("\"statusImagem\":\"PENDENTE\"", "\"statusImagem\":\"APROVADO MANUAL\"");
                                }
                                else
                                {
                                    cjsonnew = cjsonnew.Replace("\"statusImagem\":\"APROVADO MANUAL\"", "\"statusImagem\":\"APROVADO OCR\"");
                                    cjsonnew = cjsonnew.Replace("\"statusImagem\":\"PENDENTE\"", "\"statusImagem\":\"APROVADO OCR\"");
                                }

                                // The rewritten JSON replaces the pending file in place and is
                                // then moved to the work folder, which replaces any copy already
                                // there.
                                File.Delete(ArquivosEnviar[i].ToString());

                                File.WriteAllText(ArquivosEnviar[i].ToString(), cjsonnew);

                                try
                                {
                                    File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                                }
                                catch
                                {
                                }

                                File.Move(ArquivosEnviar[i].ToString(), Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                            }

                            // Sits outside the key comparison, so the status update and
                            // transmission run once for each JSON file in the pending folder,
                            // whether or not its key matched.
                            SqlLiteDadosColetaEntrega.AlterarStatusColeta(GetDados.FixApiResponseString(cDadosNota), 3);
                            
                            // Passes the label text, which is "DOCUMENTO ACEITO" after a manual
                            // confirmation, along with the transmission.
                            await ListaDocumentos.transmitependendias(lnaovalidado.Text, true).ConfigureAwait(true);
                            
                        }

                    }

                    // When this query returns no rows, the page beneath this one is removed too,
                    // so the pop below goes back two levels. NavigationStack[Count - 2] is the
                    // page directly under this one.
                    if (SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(-1, 7, 999).Count == 0)
                    {

                        if (Xamarin.Essentials.MainThread.IsMainThread)
                        {
                            Application.Current.MainPage.Navigation.RemovePage(

                                Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);

                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                Application.Current.MainPage.Navigation.RemovePage(

                                Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);

                            });
                        }
                    }

                    // Leaves this page. Off the main thread, the pop is queued and not awaited.
                    if (Xamarin.Essentials.MainThread.IsMainThread)
                    {

                        await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);

                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);

                        });
                    }

                }

            }
            catch
            {
                // Clears the guard so the finish button can be tapped again. No message is shown.
                cTapped = false;
            }

        }

        /// <summary>
        /// Handles the result of a capture and settles it in one of four ways: no photo, a rejected
        /// photo that is retaken, manual entry after repeated failures, or an accepted photo. The
        /// back button is re-enabled at both the start and the end, and is disabled only while the
        /// validation branch runs.
        /// </summary>
        async void Camera2Retorno(String cCaminhoFoto)
        {

            actInd.IsVisible = false;
            lnaovalidado.FontSize = Device.GetNamedSize(NamedSize.Medium, (typeof(Label)));

            NavigationPage.SetHasBackButton(this, true);

            // A null or empty path means no photo was stored. The overlay is hidden and the retake
            // button is shown, so the user must tap again.
            if (cCaminhoFoto == null || cCaminhoFoto.Length == 0)
            {
                cTapped = false;
                cChamouCamera = false;

                actInd.IsVisible = false;

                cBoxAguarde.IsVisible = false;
                cValid1.IsVisible = false;
                cValid2.IsVisible = false;

                Device.BeginInvokeOnMainThread(async () =>
                {

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("A IMAGEM NÃO FOI CAPTURADA", null, "FECHAR");

                });

                SfButton0.IsVisible = false;
                DemaisFotos.IsVisible = true;
                SfButton4.IsVisible = false;

            }
            else
            {

                // "ERRO" is the marker fcamera2h passes when the capture or storage threw. It is
                // handled the same way as no photo.
                if (cCaminhoFoto == "ERRO")
                {
                    cTapped = false;
                    cChamouCamera = false;

                    actInd.IsVisible = false;

                    cBoxAguarde.IsVisible = false;
                    cValid1.IsVisible = false;
                    cValid2.IsVisible = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("A IMAGEM NÃO FOI CAPTURADA", null, "FECHAR");

                    });

                    SfButton0.IsVisible = false;
                    DemaisFotos.IsVisible = true;
                    SfButton4.IsVisible = false;

                }

                else
                {
                    // Validation branch: the overlay is shown and retakes are disabled while OCR
                    // runs.
                    cDocumentoValidado = false;

                    cBoxAguarde.IsVisible = true;
                    cValid1.IsVisible = true;
                    cValid2.IsVisible = true;
                    actInd.IsVisible = true;

                    DemaisFotos.IsEnabled = false;

                    // OnBackButtonPressed reads this flag, so the hardware back button is blocked
                    // here as well as the toolbar one.
                    NavigationPage.SetHasBackButton(this, false);

                    String cRetornoOCR = "ERRO";

                    if (ClasseAssessoria.possuiInternet)
                    {
                        confirmouOCR = true;
                        cRetornoOCR = await GetDados.GetOCRDocumentos(cCaminhoFoto).ConfigureAwait(true);
                    }
                    else
                    {
                        // Without internet, OCR is skipped for this capture only; the next capture
                        // with internet is checked again.
                        confirmouOCR = false;
                    }

                    String numero_nota_fiscal = null;

                    String cImagemOCR = null;

                    List<String> ListaDadosNota = JsonApoio.convertJsontoList(cDadosNota);

                    // Normalises the delivery key. For example, a first value of "000789" becomes
                    // "789".
                    String cdadoprocurar = Convert.ToInt32(ListaDadosNota[0]).ToString();

                    if ((cRetornoOCR != "ERRO") && confirmouOCR)
                    {

                        // The OCR reply carries the read number in data.numero_nota and a
                        // processed image, as base64, in data.image.
                        dynamic item = JsonConvert.DeserializeObject<dynamic>(cRetornoOCR);

                        var cDadosOCR = item.data;

                        numero_nota_fiscal = cDadosOCR.numero_nota;

                        cImagemOCR = cDadosOCR.image;

                        int cNumeroInf = 0;

                        // Normalises the read number the same way as the key. For example, "0789"
                        // becomes "789", while "78A9" becomes null. Null never equals the key, so
                        // it counts as a failed attempt.
                        if (int.TryParse(numero_nota_fiscal, out cNumeroInf))
                        {
                            numero_nota_fiscal = Convert.ToInt32(numero_nota_fiscal).ToString();
                        }
                        else
                        {
                            numero_nota_fiscal = null;
                        }

                    }

                    // An OCR call that returned "ERRO" while online also leaves the number null
                    // and lands here as a failed attempt.
                    if ((numero_nota_fiscal != cdadoprocurar) && confirmouOCR)
                    {
                        // Worked trace: the first failure raises the counter from 0 to 1 and
                        // offers "2 DE 3". The second raises it from 1 to 2 and offers "3 DE 3".
                        // The third finds the counter at 2 and goes to manual entry.
                        if (cContadorTentativasOCR < 2)
                        {

                            cBoxAguarde.IsVisible = false;
                            cValid1.IsVisible = false;
                            cValid2.IsVisible = false;
                            actInd.IsVisible = false;
                            NavigationPage.SetHasBackButton(this, false);
                            cContadorTentativasOCR++;

                            String cRetornoTexto = "";

                            // When OCR read no number, the alert title is left empty.
                            if (numero_nota_fiscal != null)
                            {
                                cRetornoTexto = "A NOTA " + numero_nota_fiscal + " É DIFERENTE DA ENTREGA";
                            }

                            try
                            {
                                // The rejected capture is deleted before the retake.
                                File.Delete(cCaminhoFoto);
                            }
                            catch
                            {
                                // ignored
                            }
                            // Awaiting the alert holds the retake until the user closes it.
                            await Application.Current.MainPage.DisplayAlert(cRetornoTexto, "O DOCUMENTO NÃO FOI VALIDADO", "TENTAR NOVAMENTE (" + (cContadorTentativasOCR + 1) + " DE 3)").ConfigureAwait(true);

                            // The overlay stays up and the buttons stay hidden while the camera
                            // reopens. fcamera2h does not reset the counter, so the attempt count
                            // carries over.
                            cBoxAguarde.IsVisible = true;
                            cValid1.IsVisible = true;
                            cValid2.IsVisible = true;
                            actInd.IsVisible = true;
                            SfButton0.IsVisible = false;
                            DemaisFotos.IsVisible = false;
                            SfButton4.IsVisible = false;

                            NavigationPage.SetHasBackButton(this, true);

                            Device.BeginInvokeOnMainThread(async () =>
                            {

                                await fcamera2h(0).ConfigureAwait(true);

                            });

                        }
                        else
                        {

                            cBoxAguarde.IsVisible = false;
                            cValid1.IsVisible = false;
                            cValid2.IsVisible = false;
                            actInd.IsVisible = false;

                            // Setting the counter to 99 marks that manual entry was reached. The
                            // checks ">= 2" and "> 2" further down then show the retake button.
                            cContadorTentativasOCR = 99;

                            // The popup runs on the main thread, and its Disappearing event
                            // releases this handle once it closes.
                            var waitHandle = new ManualResetEvent(false);

                            calertacustom2 = new AlertaCustom2();

                            calertacustom2.Disappearing += (sender2, e2) =>
                            {

                                waitHandle.Set();

                            };

                            Device.BeginInvokeOnMainThread(async () =>
                            {

                                await PopupNavigation.Instance.PushAsync(calertacustom2, false);
                            });

                            // Waiting on a thread-pool thread keeps the UI thread free to show and
                            // run the popup. The continuation then returns to the captured
                            // context.
                            await Task.Run(() => waitHandle.WaitOne()).ConfigureAwait(true);

                            waitHandle.Dispose();

                            var cdocumentodigitado = AlertaCustom2.AlertaNroDocumento;

                            // Clears the shared static field so the next popup does not start with
                            // the previous answer.
                            AlertaCustom2.AlertaNroDocumento = "";

                            // This compares numerically, so typing "0042" matches a delivery key
                            // of "42"; text that is not a whole number never matches.
                            if (int.TryParse(cdocumentodigitado, out int cNumeroDigitado) && Convert.ToInt32(cdadoprocurar) == cNumeroDigitado)
                            {

                                // When OCR returned a processed image, it overwrites the captured
                                // file at the same path.
                                if (cImagemOCR != null)
                                {
                                    Imagem.ConvertBase64toImage(cImagemOCR, cCaminhoFoto);
                                }

                                bvalidado.IsVisible = false;

                                // This exact text is what btnentregaefetuada checks to mark the
                                // JSON as APROVADO MANUAL.
                                lnaovalidado.Text = "DOCUMENTO ACEITO";
                                bnaovalidado.IsVisible = true;
                                lvalidado.IsVisible = false;
                                lnaovalidado.IsVisible = true;

                                cDocumentoValidado = true;

                                SfButton0.IsVisible = true;
                                DemaisFotos.IsVisible = false;
                                SfButton4.IsVisible = true;

                            }
                            else
                            {

                                try
                                {
                                    // On a wrong typed number, the capture is deleted and the page
                                    // goes back to the placeholder with the retake button shown.
                                    File.Delete(cCaminhoFoto);
                                }
                                catch
                                {
                                    // ignored
                                }

                                DemaisFotos.IsEnabled = true;

                                Device.BeginInvokeOnMainThread(async () =>
                                {

                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("A IMAGEM NÃO FOI VALIDADA", "O Número digitado " + cdocumentodigitado + " é DIFERENTE do número da Nota Fiscal " + cdadoprocurar, "ENTENDI").ConfigureAwait(false);

                                });

                                cTapped = false;

                                actInd.IsVisible = false;
                                cBoxAguarde.IsVisible = false;
                                cValid1.IsVisible = false;
                                cValid2.IsVisible = false;
                                SfButton0.IsVisible = false;
                                DemaisFotos.IsVisible = true;
                                SfButton4.IsVisible = false;

                                cChamouCamera = false;

                                // Views.Clear afterwards leaves the collection empty, whatever
                                // this loop removed, before the placeholder is added. The carousel
                                // bound in the constructor watches this same collection.
                                for (int i = 0; i < this.Views.Count; i++)
                                {
                                    try
                                    {
                                        this.Views.RemoveAt(0);
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                 }

                                Views.Clear();

                                this.Views.Add(FinalizacaoSemOcorrencia.imagecache("imgemnaodisponivel.png"));

                                this.carouselv = null;

                                this.carouselv = new PanCardView.CarouselView();

                                this.carouselv.ItemsSource = this.Views;

                            }
                        }
                    }
                    else
                    {

                        // Reached when OCR matched the key, or when no check was made because
                        // there was no internet.
                        if (cImagemOCR != null)
                        {
                            Imagem.ConvertBase64toImage(cImagemOCR, cCaminhoFoto);
                        }

                        // Only a confirmed OCR match shows the validated badge and the view
                        // button. The finish button stays hidden until the validated block below.
                        if (confirmouOCR)
                        {

                            bvalidado.IsVisible = true;

                            bnaovalidado.IsVisible = false;
                            lvalidado.IsVisible = true;
                            lnaovalidado.IsVisible = false;

                            cDocumentoValidado = true;
                            SfButton0.IsVisible = true;
                            DemaisFotos.IsVisible = false;
                            SfButton4.IsVisible = false;
                        }
                        else
                        {
                            bvalidado.IsVisible = false;

                            bnaovalidado.IsVisible = true;
                            lvalidado.IsVisible = false;
                            // Without internet, the photo is not accepted, so ListaFoto keeps the
                            // placeholder.
                            lnaovalidado.Text = "DOCUMENTO NÃO VALIDADO";
                            lnaovalidado.IsVisible = true;

                            SfButton0.IsVisible = false;
                            // The retake button appears here only after two failed attempts. With
                            // fewer attempts it stays hidden.
                            if (cContadorTentativasOCR >= 2)
                            {
                                DemaisFotos.IsVisible = true;
                            }
                            else
                            {
                                DemaisFotos.IsVisible = false;
                            }
                            SfButton4.IsVisible = false;

                            cDocumentoValidado = false;
                        }

                        this.IsBusy = false;

                    }

                    // An accepted photo becomes ListaFoto, replaces the carousel image, and
                    // enables the view and finish buttons.
                    if (cDocumentoValidado)
                    {

                        // From here on, VerImagem, OnAppearing and btnentregaefetuada use this
                        // path instead of the placeholder.
                        ListaFoto = cCaminhoFoto;

                        for (int i = 0; i < this.Views.Count; i++)
                        {
                            try
                            {
                                this.Views.RemoveAt(0);
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        Views.Clear();

                        this.Views.Add(FinalizacaoSemOcorrencia.imagecache(ListaFoto));

                        this.carouselv = null;

                        this.carouselv = new PanCardView.CarouselView();

                        this.carouselv.ItemsSource = this.Views;

                        // The overlay stays up for one more second before the buttons appear.
                        await Task.Delay(1000).ConfigureAwait(true);

                        cTapped = false;

                        actInd.IsVisible = false;
                        cBoxAguarde.IsVisible = false;
                        cValid1.IsVisible = false;
                        cValid2.IsVisible = false;
                        SfButton0.IsVisible = true;
                        DemaisFotos.IsVisible = false;
                        SfButton4.IsVisible = true;
                        cChamouCamera = false;

                    }
                    else
                    {
                        // Covers the retake path, a capture without internet, and a failed manual
                        // entry. "> 2" is true only for the counter value 99 set by manual entry.
                        SfButton0.IsVisible = false;
                        if (cContadorTentativasOCR > 2)
                        {
                            DemaisFotos.IsVisible = true;
                        }
                        SfButton4.IsVisible = false;
                        cTapped = false;
                    }

                }

            }

            // Restores the back button for every outcome, including the retake path where the
            // camera is already being reopened.
            NavigationPage.SetHasBackButton(this, true);

        }

        /// <summary>
        /// Opens the full-screen viewer for the accepted photo, or alerts when only the placeholder
        /// is set. The view button is hidden while the viewer is pushed. When the push is awaited
        /// on the main thread, the button comes back after the push completes; otherwise it comes
        /// back immediately.
        /// </summary>
        async void VerImagem(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;

            if (ListaFoto == "imgemnaodisponivel.png")
            {
                cTapped = false;

                Device.BeginInvokeOnMainThread(async () =>
                {

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("NÃO EXISTE IMAGEM CAPTURADA", null, "FECHAR").ConfigureAwait(false);

                });

                return;
            }

            SfButton0.BackgroundColor = Color.LightGray;
            SfButton0.IsVisible = false;

            if (Xamarin.Essentials.MainThread.IsMainThread)
            {

                await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(ListaFoto, 0), false).ConfigureAwait(true);

            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                    await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(ListaFoto, 0), false).ConfigureAwait(true);

                });
            }

            SfButton0.IsVisible = true;
            SfButton0.BackgroundColor = Color.Transparent;
            cTapped = false;

        }

        /// <summary>
        /// Pushes the viewer for ListaFoto directly. Unlike VerImagem, it has no tap guard and no
        /// placeholder check.
        /// </summary>
        async void AbrirVisualizador()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(ListaFoto, 0), false).ConfigureAwait(true);

        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override void OnDisappearing()
        {

            base.OnDisappearing();

        }

        /// <summary>
        /// Runs every time the page appears. If no capture is in progress, it clears the tap guard
        /// and, on the first appearance (placeholder still set and retake hidden), opens the camera
        /// by itself. While a capture is still being handled, it keeps the tap guard set so the
        /// buttons stay blocked. After a failed capture the retake button is visible, so no
        /// automatic capture happens and the user must tap.
        /// </summary>
        protected override async void OnAppearing()
        {

            base.OnAppearing();

            if (!cChamouCamera)
            {

                cTapped = false;

                if ((ListaFoto == "imgemnaodisponivel.png") && (!DemaisFotos.IsVisible))
                {
                    cContadorTentativasOCR = 0;
                    cChamouCamera = true;

                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        await fcamera2h(0).ConfigureAwait(true);

                    });
                }
            }
            else
            {
                cTapped = true;
            }

        }

        /// <summary>
        /// Returning true consumes the hardware back press. It does this exactly while the toolbar
        /// back button is hidden, which is during OCR validation in Camera2Retorno.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            if (!NavigationPage.GetHasBackButton(this))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
