/*
 * Handles two steps of a delivery-finalization page: the return from a document photo capture, and
 * the final tap that sends the delivery. Camera2Retorno can send a .cnt capture for OCR. It
 * compares the recognized note number with the delivery's number, allowing one retry, then sets
 * the validated or not-validated labels and rebuilds the photo carousel from ListaFotos.
 * btnentregaefetuada checks for required images and recipient fields, builds the payload, and
 * transmits it with ListaFotos. It then updates local record status and navigates back. The two
 * handlers share cTapped as a re-entry guard, ListaFotos, confirmouOCR and the lnaovalidado label,
 * whose text and visibility later decide the sent status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PanCardView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using FFImageLoading.Config;
using FFImageLoading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace ixreNia
{
    public partial class FinalizacaoSemOcorrencia : ContentPage
    {
        /// <summary>
        /// Receives the capture path. A null, empty or "ERRO" path means the capture failed and
        /// goes to the branch at the end. cDocumentoValidado decides whether this capture is added
        /// to ListaFotos. Only the first OCR mismatch leaves it false.
        /// </summary>
        private async void Camera2Retorno(string cCaminhoFoto)
        {
            actInd.IsVisible = false;
            // Starts true on every capture. It is cleared below only when there is no internet,
            // and that marks the document as not validated.
            confirmouOCR = true;
            // With OCR on, the finish button is disabled here. This method only re-enables it when
            // the capture is empty or failed.
            if (cOcr)
            {
                SfButton1.IsEnabled = false;
            }
            else
            {
                SfButton1.IsEnabled = true;
            }

            lnaovalidado.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            NavigationPage.SetHasBackButton(this, true);
            if (cCaminhoFoto != null && cCaminhoFoto.Length > 0 && cCaminhoFoto != "ERRO")
            {
                // Only .cnt captures taken while OCR is on are validated. Any other capture is
                // accepted directly in the else branch.
                if (cOcr && Path.GetExtension(cCaminhoFoto) == ".cnt")
                {
                    // Stays false while the OCR check runs, so a rejected first attempt is not
                    // added to the photo list.
                    cDocumentoValidado = false;
                    cBoxAguarde.IsVisible = true;
                    cValid1.IsVisible = true;
                    cValid2.IsVisible = true;
                    actInd.IsVisible = true;
                    // The back button is hidden while the OCR request is outstanding and restored
                    // on every exit path.
                    NavigationPage.SetHasBackButton(this, false);

                    // Starting at "ERRO" makes the offline path skip JSON parsing entirely.
                    var jsonRetorno = "ERRO";
                    if (ClasseAssessoria.possuiInternet)
                    {
                        jsonRetorno = await GetDados.GetOCRDocumentos(cCaminhoFoto).ConfigureAwait(true);
                    }
                    else
                    {
                        // Offline: nota stays null, but because confirmouOCR is false the mismatch
                        // branch is skipped. The capture is then shown as not validated.
                        confirmouOCR = false;
                    }

                    string nota = null;
                    string image = null;
                    string dNotaAtual;
                    // The expected number comes from the first record of dadosdolist and goes
                    // through an int, so leading zeros drop, for example "000123" becomes "123".
                    // This needs a non-empty list whose first value is numeric, or Convert.ToInt32
                    // throws.
                    var cNumeroNota = Convert.ToInt32(JsonApoio.convertJsontoList(dadosdolist[0])[0]);
                    dNotaAtual = cNumeroNota.ToString();
                    if (jsonRetorno != "ERRO" && confirmouOCR)
                    {
                        try
                        {
                            // The response is read as JSON with data.numero_nota and data.image.
                            // Concatenating with "" turns each token into text.
                            var json = JsonConvert.DeserializeObject<dynamic>(jsonRetorno);
                            var dados = json.data;
                            nota = dados.numero_nota + "";
                            image = dados.image + "";
                            int parsedValue;
                            // The OCR number is normalized the same way as the expected one, so
                            // "00123" matches "123". Non-numeric text becomes null, and null never
                            // equals dNotaAtual, so it counts as a mismatch.
                            if (int.TryParse(nota, out parsedValue))
                            {
                                cNumeroNota = Convert.ToInt32(nota);
                                nota = cNumeroNota.ToString();
                            }
                            else
                            {
                                nota = null;
                            }
                        }
                        catch
                        {
                            // An unreadable response leaves nota as it was, normally null, so it
                            // is handled as a mismatch.
                            jsonRetorno = "ERRO";
                        }
                    }

                    // A mismatch only counts when OCR actually answered. cContadorTentativasOCR
                    // holds failed attempts. At 0 the user gets one retry. At 1 the document is
                    // accepted as not validated and the counter resets.
                    if (nota != dNotaAtual && confirmouOCR)
                    {
                        if (cContadorTentativasOCR < 1)
                        {
                            cBoxAguarde.IsVisible = false;
                            cValid1.IsVisible = false;
                            cValid2.IsVisible = false;
                            actInd.IsVisible = false;
                            NavigationPage.SetHasBackButton(this, false);

                            // Trace: the counter goes from 0 to 1, and the alert button then reads
                            // "TENTAR NOVAMENTE (2 DE 2)", because it shows the counter plus one.
                            cContadorTentativasOCR = cContadorTentativasOCR + 1;
                            string mensagemerro = "";
                            if (nota != null)
                            {
                                // With no readable number the alert title stays empty and only the
                                // message explains the failure.
                                mensagemerro = "A NOTA " + nota + " É DIFERENTE DA ENTREGA";
                            }

                            try
                            {
                                // The rejected photo file is removed. cDocumentoValidado is still
                                // false, so nothing is added to ListaFotos for this capture.
                                File.Delete(cCaminhoFoto);
                            }
                            catch
                            {
                            }

                            await Application.Current.MainPage.DisplayAlert(mensagemerro, "O DOCUMENTO NÃO FOI VALIDADO", "TENTAR NOVAMENTE (" + (cContadorTentativasOCR + 1) + " DE 2)").ConfigureAwait(true);
                            // The wait overlay comes back before the camera reopens, and the back
                            // button is shown again.
                            cBoxAguarde.IsVisible = true;
                            cValid1.IsVisible = true;
                            cValid2.IsVisible = true;
                            actInd.IsVisible = true;
                            NavigationPage.SetHasBackButton(this, true);

                            // The new capture is started on the main thread through fcamera2h with
                            // argument 0.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await fcamera2h(0).ConfigureAwait(true);
                            });
                        }
                        else
                        {
                            // Second mismatch: the photo is kept, but the page shows "DOCUMENTO
                            // NÃO VALIDADO". btnentregaefetuada reads that label text and
                            // visibility to send status PENDENTE and set local status 7 or 8.
                            cBoxAguarde.IsVisible = false;
                            cValid1.IsVisible = false;
                            cValid2.IsVisible = false;
                            actInd.IsVisible = false;

                            bvalidado.IsVisible = false;
                            bnaovalidado.IsVisible = true;
                            lvalidado.IsVisible = false;
                            limagempadrao.IsVisible = false;
                            lnaovalidado.Text = "DOCUMENTO NÃO VALIDADO";
                            lnaovalidado.IsVisible = true;
                            // Set true so the capture is still added to ListaFotos even though the
                            // document failed validation.
                            cDocumentoValidado = true;
                            // The informational popup is shown only while a mensagem.dov file is
                            // absent from Paramsettings.cPastaAssess. The file's presence
                            // suppresses it.
                            if (!File.Exists(Path.Combine(Paramsettings.cPastaAssess, "mensagem.dov")))
                            {
                                calertacustom1 = new AlertaCustom1("dov", "DOCUMENTO NÃO VALIDADO.\n Finalize Normalmente.\n Posteriormente valide na Tela Inicial.", "ocrerroleitura.png");
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await PopupNavigation.Instance.PushAsync(calertacustom1, false).ConfigureAwait(true);
                                });
                            }

                            // Reset so a later capture again gets one retry before being accepted
                            // as not validated.
                            cContadorTentativasOCR = 0;
                        }
                    }
                    else
                    {
                        // On a match, the image text returned by OCR, when present, is passed with
                        // the capture path to Imagem.ConvertBase64toImage.
                        if (image != null)
                        {
                            Imagem.ConvertBase64toImage(image, cCaminhoFoto);
                        }

                        limagempadrao.IsVisible = false;
                        // Here confirmouOCR is true only for a matching number. False means the
                        // device was offline, which gets the same not-validated display as a
                        // second mismatch.
                        if (confirmouOCR)
                        {
                            bvalidado.IsVisible = true;
                            bnaovalidado.IsVisible = false;
                            lvalidado.IsVisible = true;
                            lnaovalidado.IsVisible = false;
                            cDocumentoValidado = true;
                        }
                        else
                        {
                            limagempadrao.IsVisible = false;
                            bvalidado.IsVisible = false;
                            bnaovalidado.IsVisible = true;
                            lvalidado.IsVisible = false;
                            lnaovalidado.Text = "DOCUMENTO NÃO VALIDADO";
                            lnaovalidado.IsVisible = true;
                            cDocumentoValidado = true;
                            if (!File.Exists(Path.Combine(Paramsettings.cPastaAssess, "mensagem.dov")))
                            {
                                calertacustom1 = new AlertaCustom1("dov", "DOCUMENTO NÃO VALIDADO.\n Finalize Normalmente.\n Posteriormente valide na Tela Inicial.", "ocrerroleitura.png");
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await PopupNavigation.Instance.PushAsync(calertacustom1, false).ConfigureAwait(true);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Captures that are not checked by OCR are accepted as they are.
                    cDocumentoValidado = true;
                }

                base.IsBusy = false;
                // False only after a first OCR mismatch. In that case the tap guard is released
                // and the photo list and carousel stay unchanged.
                if (cDocumentoValidado)
                {
                    // The placeholder image takes the first slot while no real photo exists. The
                    // first real capture replaces it instead of being added after it; a list left
                    // empty by a failed send gets the capture added.
                    if (ListaFotos.Count > 0 && ListaFotos[0] == "imagemnaodisponivel.png")
                    {
                        ListaFotos[0] = cCaminhoFoto;
                    }
                    else
                    {
                        // A missing or zero-length file counts as a failed capture. It is deleted,
                        // the button is re-enabled and the user is told to try again.
                        var fl = File.Exists(cCaminhoFoto) ? new FileInfo(cCaminhoFoto).Length : 0;
                        if (File.Exists(cCaminhoFoto) && fl != 0)
                        {
                            ListaFotos.Add(cCaminhoFoto);
                        }
                        else
                        {
                            try
                            {
                                File.Delete(cCaminhoFoto);
                            }
                            catch
                            {
                            }

                            SfButton1.IsEnabled = true;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("A IMAGEM NÃO FOI CAPTURADA", "FAVOR TENTAR NOVAMENTE", "FECHAR");
                            });
                        }
                    }

                    // Views is emptied and then rebuilt from ListaFotos, one CachedImage per entry
                    // in the same order, so the carousel matches the list, including a placeholder
                    // in slot 0.
                    for (var c1 = 0; c1 < Views.Count; c1++)
                    {
                        try
                        {
                            Views.RemoveAt(0);
                        }
                        catch
                        {
                        }
                    }

                    Views.Clear();
                    for (var c1 = 0; c1 < ListaFotos.Count; c1++)
                    {
                        Views.Add(imagecache(ListaFotos[c1]));
                    }

                    // A new carousel is created with Views as its item source.
                    carouselv = null;
                    carouselv = new PanCardView.CarouselView();
                    carouselv.ItemsSource = Views;
                    // The wait overlay and the tap guard stay in place for one second after the
                    // rebuild before being released.
                    await Task.Delay(1000).ConfigureAwait(true);
                    cTapped = false;
                    actInd.IsVisible = false;
                    cBoxAguarde.IsVisible = false;
                    cValid1.IsVisible = false;
                    cValid2.IsVisible = false;
                    cChamouCamera = false;
                }
                else
                {
                    cTapped = false;
                }
            }
            else
            {
                // Failed-capture path: clears the guards and the overlay, re-enables the finish
                // button and tells the user no image was captured.
                cTapped = false;
                cChamouCamera = false;
                actInd.IsVisible = false;
                cBoxAguarde.IsVisible = false;
                cValid1.IsVisible = false;
                cValid2.IsVisible = false;
                SfButton1.IsEnabled = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("A IMAGEM NÃO FOI CAPTURADA", null, "FECHAR");
                });
            }

            // The back button is shown on every exit from this method, including after the OCR
            // wait hid it.
            NavigationPage.SetHasBackButton(this, true);
        }

        /// <summary>
        /// Builds a centered 300x300 image view for a file path or resource name. It downsamples to
        /// the view size, caches for 30 ms and does not retry failed loads. It is static, so it
        /// needs no page state.
        /// </summary>
        public static CachedImage imagecache(string cArquivo)
        {
            return new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = 300,
                CacheDuration = TimeSpan.FromMilliseconds(30),
                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,
                BitmapOptimizations = true,
                Source = cArquivo
            };
        }

        /// <summary>
        /// Shows the recipient name and RG fields, empty and without error marks. It returns at
        /// once while cTapped is set by another running operation.
        /// </summary>
        private void btnentregue(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;
            cNomeRecebedor.HasError = false;
            cRGRecebedor.HasError = false;
            cnomerecebedor.Text = null;
            crgrecebedor.Text = null;
            cNomeRecebedor.IsVisible = true;
            cRGRecebedor.IsVisible = true;
            cTapped = false;
        }

        /// <summary>
        /// Final submit. Checks run in order: required images, visible fields and CPF. Then the
        /// payload is built, sent, local statuses are updated and the page navigates back. Every
        /// validation failure and a failed send release cTapped. A successful send leaves it set
        /// and pops pages instead.
        /// </summary>
        private async void btnentregaefetuada(object sender, EventArgs args)
        {
            if (cTapped)
            {
                return;
            }

            cTapped = true;
            var existesemimagem = true;
            if (cOcr)
            {
                SfButton1.IsEnabled = false;
            }
            else
            {
                SfButton1.IsEnabled = true;
            }

            try
            {
                cNomeRecebedor.HasError = false;
                cRGRecebedor.HasError = false;
                cCPFLayout.HasError = false;
                // Images are required only for the no-occurrence item, the first entry of
                // itemSemOcorrencia, or for "000-RESSALVA".
                if (ctipoocorrencia == itemSemOcorrencia[0].item || ctipoocorrencia == "000-RESSALVA")
                {
                    // Verifica se exite alguma imagem, caso tenha obrigatoriamente tenho que ter foto
                    string[] pastatemp = Directory.GetFiles(Paramsettings.cPastaTemp);
                    bool semimagem = true;
                    // Any .cnt file in Paramsettings.cPastaTemp counts as a delivery-receipt
                    // image. An empty folder leaves semimagem true.
                    foreach (string file in pastatemp)
                    {
                        if (Path.GetExtension(file) == ".cnt")
                        {
                            semimagem = false;
                        }
                    }

                    // Only when the key is "A6NEP7" and the type is "000-RESSALVA" is a .tmp file
                    // also required. existesemimagem stays true until one is found, and in every
                    // other case it is cleared. Example: that key with a ressalva, one .cnt and no
                    // .tmp gives semimagem false and existesemimagem true, so the user sees the
                    // ressalva-photo alert.
                    string cChave = ChavesSeguranca.Chchave;
                    if (cChave == "A6NEP7" && ctipoocorrencia == "000-RESSALVA")
                    {
                        foreach (string file in pastatemp)
                        {
                            if (Path.GetExtension(file) == ".tmp")
                            {
                                existesemimagem = false;
                            }
                        }
                    }
                    else
                    {
                        existesemimagem = false;
                    }

                    if (semimagem || existesemimagem)
                    {
                        cTapped = false;
                        SfButton1.IsEnabled = true;
                        bAssinatura.IsEnabled = true;
                        // When verdadeassinatura is set, the signature message replaces both image
                        // messages, whichever flag caused the block.
                        if (!verdadeassinatura)
                        {
                            if (semimagem)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.DisplayAlert("Imagens Obrigatórias", "É obrigatória a captura da imagem do(s) Comprovante(s) de Entrega", "FECHAR");
                                });
                                return;
                            }
                            else if (cChave == "A6NEP7" && ctipoocorrencia == "000-RESSALVA" && existesemimagem)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.DisplayAlert("Foto da Ressalva", "É OBRIGATÓRIA A FOTO DA RESSALVA", "FECHAR");
                                });
                                return;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.DisplayAlert("Imagens Obrigatórias", "É obrigatória a captura da imagem do(s) Comprovante(s) de Entrega", "FECHAR");
                                });
                                return;
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert(null, "A ASSINATURA DO RECEBEDOR É OBRIGATÓRIA", "FECHAR");
                            });
                            return;
                        }
                    }
                }

                // Each visible field is an error if it is null or only whitespace. A hidden field
                // has its error cleared, so hidden fields never block sending.
                if (cComentario.IsVisible)
                {
                    if (ccomentario.Text == null || ccomentario.Text.Trim().Length == 0)
                    {
                        cComentario.HasError = true;
                    }
                    else
                    {
                        cComentario.HasError = false;
                    }
                }
                else
                {
                    cComentario.HasError = false;
                }

                if (cNomeRecebedor.IsVisible)
                {
                    if (cnomerecebedor.Text == null || cnomerecebedor.Text.Trim().Length == 0)
                    {
                        cNomeRecebedor.HasError = true;
                    }
                    else
                    {
                        cNomeRecebedor.HasError = false;
                    }
                }
                else
                {
                    cNomeRecebedor.HasError = false;
                }

                if (cRGRecebedor.IsVisible)
                {
                    if (crgrecebedor.Text == null || crgrecebedor.Text.Trim().Length == 0)
                    {
                        cRGRecebedor.HasError = true;
                    }
                    else
                    {
                        cRGRecebedor.HasError = false;
                    }
                }
                else
                {
                    cRGRecebedor.HasError = false;
                }

                // A null or blank CPF is an error. A non-blank CPF must pass
                // ConsistenciaValidacao.ValidarCPF, and a failure also sets the error text. The
                // flag was cleared at the start of the try, so an earlier error does not linger.
                if (cCPFLayout.IsVisible)
                {
                    if (cCPF.Value == null)
                    {
                        cCPFLayout.HasError = true;
                    }
                    else if (cCPF.Value.ToString().Trim().Length != 0)
                    {
                        if (!ConsistenciaValidacao.ValidarCPF(cCPF.Value.ToString()))
                        {
                            cCPFLayout.HasError = true;
                            cCPFLayout.ErrorText = "CPF INVÁLIDO";
                        }
                    }
                    else
                    {
                        cCPFLayout.HasError = true;
                    }
                }

                // The CPF check comes first, so its specific message wins when other fields are
                // also wrong.
                if (cCPFLayout.HasError)
                {
                    cTapped = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Informações Obrigatórias", "CPF Inválido", "FECHAR");
                    });
                    return;
                }
                else if (cNomeRecebedor.HasError == true || cRGRecebedor.HasError == true || cCPFLayout.HasError == true
                    || cComentario.HasError == true)
                {
                    // This branch does not return. Execution goes on to the endereco.nao deletion
                    // at the end of the method.
                    cTapped = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Informações Obrigatórias", "Não foram preenchidas informações válidas e obrigatórias", "FECHAR");
                    });
                }
                else
                {
                    // Each value is uppercased and trimmed, except the CPF, then passed through
                    // RemoverAcentos. It is cut to 40 (name), 15 (RG) or 60 (comment) characters
                    // when longer. An empty result becomes "-". Example: a hidden CPF field with a
                    // null value gives "" and then "-".
                    var cNome1 = "";
                    var cRG1 = "";
                    var cCPF1 = "";
                    var cComentario1 = "";
                    if (cnomerecebedor.Text != null)
                    {
                        cNome1 = cnomerecebedor.Text.ToUpper().Trim();
                    }

                    if (crgrecebedor.Text != null)
                    {
                        cRG1 = crgrecebedor.Text.ToUpper().Trim();
                    }

                    if (cCPF.Value != null)
                    {
                        cCPF1 = cCPF.Value.ToString();
                    }

                    if (ccomentario.Text != null)
                    {
                        cComentario1 = ccomentario.Text.ToUpper().Trim();
                    }

                    cNome1 = ClasseAssessoria.RemoverAcentos(cNome1);

                    cRG1 = ClasseAssessoria.RemoverAcentos(cRG1);

                    cComentario1 = ClasseAssessoria.RemoverAcentos(cComentario1);
                    if (cNome1.Length > 40)
                    {
                        cNome1 = ClasseAssessoria.Left(cNome1, 40);
                    }

                    if (cRG1.Length > 15)
                    {
                        cRG1 = ClasseAssessoria.Left(cRG1, 15);
                    }

                    if (cComentario1.Length > 60)
                    {
                        cComentario1 = ClasseAssessoria.Left(cComentario1, 60);
                    }

                    if (cNome1.Length == 0)
                    {
                        cNome1 = "-";
                    }

                    if (cRG1.Length == 0)
                    {
                        cRG1 = "-";
                    }

                    if (cCPF1.Length == 0)
                    {
                        cCPF1 = "-";
                    }

                    if (cComentario1.Length == 0)
                    {
                        cComentario1 = "-";
                    }

                    // These four keyed pairs go to Transmitir alongside the record data.
                    List<KeyValuePair<string, string>> DadosTransmissaoComplemento = new List<KeyValuePair<string, string>>();
                    DadosTransmissaoComplemento.Add(new KeyValuePair<string, string>("nomerecebedor", cNome1));
                    DadosTransmissaoComplemento.Add(new KeyValuePair<string, string>("rgrecebedor", cRG1));
                    DadosTransmissaoComplemento.Add(new KeyValuePair<string, string>("cpfrecebedor", cCPF1));
                    DadosTransmissaoComplemento.Add(new KeyValuePair<string, string>("comentarios", cComentario1));
                    var DadosTransmissao = "";
                    // Each record goes through minusculajson and the results are joined with
                    // commas, then wrapped as the property fragment "dadosindexacao":[...] with no
                    // outer braces. Two records a and b give "dadosindexacao":[a,b]. An empty list
                    // gives "dadosindexacao":[].
                    for (int cc = 0; cc < dadosdolist.Count; cc++)
                    {
                        if (DadosTransmissao.Length == 0)
                        {
                            DadosTransmissao = ClasseAssessoria.minusculajson(dadosdolist[cc]);
                        }
                        else
                        {
                            DadosTransmissao = DadosTransmissao + "," + ClasseAssessoria.minusculajson(dadosdolist[cc]);
                        }
                    }

                    DadosTransmissao = "\"dadosindexacao\":[" + DadosTransmissao + "]";
                    // The loading dialog closes when this block ends, including on the early
                    // return after a failed send.
                    using (UserDialogs.Instance.Loading("Preparando os dados para envio"))
                    {
                        await Task.Delay(500).ConfigureAwait(true);
                        // The placeholder is dropped before sending, so only real photos are
                        // uploaded. If no photo was taken, the list is then empty, also when the
                        // user taps again after a failed send.
                        if (ListaFotos.Count > 0 && ListaFotos[0] == "imagemnaodisponivel.png")
                        {
                            ListaFotos.RemoveAt(0);
                        }

                        // The default is "ENTREGUE COM OCORRENCIA". It becomes "DEVOLVIDO" when
                        // the type matches the first entry returned by GetDadosOcorrencia with
                        // argument 3, which needs a non-empty result. The no-occurrence check runs
                        // last, so it wins if both match.
                        string sufixo = "ENTREGUE COM OCORRENCIA";
                        var listaocorrencia = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 3);
                        if (ctipoocorrencia == listaocorrencia[0].item)
                        {
                            sufixo = "DEVOLVIDO";
                        }

                        if (ctipoocorrencia == itemSemOcorrencia[0].item)
                        {
                            sufixo = "ENTREGUE SEM OCORRENCIA";
                        }

                        // cErroEnvio records a failed send. The user stays on this screen, both the tap
                        // guard and the button are released, and nothing changes locally.
                        var cErroEnvio = 0;
                        try
                        {
                            // The values from Camera2Retorno are overwritten here. Any other
                            // occurrence gives PENDENTE and true. No occurrence with the
                            // not-validated label showing gives PENDENTE and false. No occurrence
                            // otherwise gives "APROVADO OCR" and true. With OCR off, PENDENTE and
                            // true apply in every case.
                            string gstatus = "PENDENTE";
                            if (ctipoocorrencia != itemSemOcorrencia[0].item)
                            {
                                gstatus = "PENDENTE";
                                confirmouOCR = true;
                            }
                            else if (lnaovalidado.Text == "DOCUMENTO NÃO VALIDADO" && lnaovalidado.IsVisible)
                            {
                                gstatus = "PENDENTE";
                                confirmouOCR = false;
                            }
                            else
                            {
                                gstatus = "APROVADO OCR";
                                confirmouOCR = true;
                            }

                            if (!cOcr)
                            {
                                gstatus = "PENDENTE";
                                confirmouOCR = true;
                            }

                            // Any exception from Transmitir, whatever its cause, is treated as a
                            // failed send.
                            await PostDados.Transmitir(ctipoocorrencia, "ENTREGA FINALIZADA", sufixo, DadosTransmissao, DadosTransmissaoComplemento, null, ListaFotos, iddocumento, "", confirmouOCR,
                                gstatus);
                        }
                        catch
                        {
                            cErroEnvio = 1;
                        }

                        if (cErroEnvio == 1)
                        {
                            cTapped = false;
                            SfButton1.IsEnabled = true;
                            await this.DisplayAlert("INTERNET INSTÁVEL", "FAVOR TENTAR NOVAMENTE", "FECHAR");
                            return;
                        }

                        // Each record gets a local status. It is 7 when the document is not
                        // validated, has no occurrence and the device is online at this moment.
                        // Otherwise it is 3 when confirmouOCR is true, and 8 when there is no
                        // occurrence. Any other case gets 3. Example: not validated, no
                        // occurrence, offline: the first test fails and confirmouOCR was set false
                        // above, so the status is 8.
                        for (int ci = 0; ci < dadosdolist.Count; ci++)
                        {
                            if (lnaovalidado.Text == "DOCUMENTO NÃO VALIDADO" && lnaovalidado.IsVisible
                                && ctipoocorrencia == itemSemOcorrencia[0].item && ClasseAssessoria.possuiInternet)
                            {
                                SqlLiteDadosColetaEntrega.AlterarStatusColeta(dadosdolist[ci], 7);
                            }
                            else if (confirmouOCR)
                            {
                                SqlLiteDadosColetaEntrega.AlterarStatusColeta(dadosdolist[ci], 3);
                            }
                            else if (ctipoocorrencia == itemSemOcorrencia[0].item)
                            {
                                SqlLiteDadosColetaEntrega.AlterarStatusColeta(dadosdolist[ci], 8);
                            }
                            else
                            {
                                SqlLiteDadosColetaEntrega.AlterarStatusColeta(dadosdolist[ci], 3);
                            }
                        }

                        cFinalizado0 = "true";
                        // The document is complete when the query with arguments 1 and 999 returns
                        // no records. Its .geo files, whose name before the first '_' equals
                        // iddocumento (for example "123_x.geo" for "123"), are then deleted, and
                        // the page pops back to ColetaEntregaShell. Otherwise it pops back to
                        // RegistroEntrega.
                        if (SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(iddocumento), 1, 999).Count == 0)
                        {
                            // TODOS OS GEO DESSE DOCUMENTO TEM QUE SEREM APAGADOS POIS O DOCUMENTO TODO FOI COMPLEMENTADO
                            DirectoryInfo di = new DirectoryInfo(Paramsettings.cPastaAssess);
                            FileInfo[] cArquivosGeo = di.GetFiles("*.geo");
                            for (int i = 0; i < cArquivosGeo.Length; i++)
                            {
                                if (cArquivosGeo[i].Name.Split('_')[0].Trim() == iddocumento)
                                {
                                    File.Delete(Path.Combine(Paramsettings.cPastaAssess, cArquivosGeo[i].Name));
                                }
                            }

                            ClasseAssessoria.cBotaoClick = 0;
                            PopUntilDestination(typeof(ColetaEntregaShell));
                        }
                        else
                        {
                            PopUntilDestination(typeof(RegistroEntrega));
                        }
                    }
                }
            }
            catch
            {
                cTapped = false;
            }

            // endereco.nao is removed after a successful send, after a generic validation failure
            // and after an exception. The early returns before this point skip it.
            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(Paramsettings.cPastaAssess, "endereco.nao"));
            }
            catch
            {
                cTapped = false;
            }
        }

    }
}
