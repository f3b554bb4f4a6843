/*
 * Shows the pending-upload work folder and uploads its contents to Amazon S3. The constructor
 * lists the folder's .webp images into a carousel, with a placeholder image when there are none,
 * and checks for .json files to pick a status message. The carousel's item event records the shown
 * image's path in imagemativa, and VerImagem opens that path in a viewer page.
 * transmitirpendencias uses the shared ClasseAssessoria.WorkFuncionando flag so only one upload
 * runs at a time. It uploads every file in the folder, then closes this page and reports the
 * result.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Acr.UserDialogs;
using PanCardView;
using PanCardView.Controls;
using PanCardView.EventArgs;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfDataGrid.XForms;
using Newtonsoft.Json;
using Amazon.S3.Transfer;
using FFImageLoading.Forms;
using System.Threading.Tasks;

namespace ixreNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendenciaAquivosNaoTransmitidos : ContentPage
    {
        /// <summary>
        /// Path of the carousel item last reported by Handle_PositionSelected. VerImagem reads it.
        /// It stays null until the first item-appeared event.
        /// </summary>
        private string imagemativa;
        /// <summary>
        /// Set while VerImagem is opening the viewer, so repeated taps in that window are ignored.
        /// </summary>
        private bool cTapped;
        /// <summary>
        /// Kept in the same order as Views, so a carousel index can be used directly as an index
        /// into this list.
        /// </summary>
        private List<string> ListaFotos = new List<string>();
        private ObservableCollection<View> Views = new ObservableCollection<View>();

        public PendenciaAquivosNaoTransmitidos()
        {
            InitializeComponent();

            cTapped = false;

            // The constructor reads the folder synchronously, so the page is filled before it is
            // shown.
            DirectoryInfo dinfo = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
            FileInfo[] Arquivosfotos = dinfo.GetFiles("*.webp");

            // Sorts by file name without regard to case. For example, "a2.webp" comes before
            // "B1.webp".
            Array.Sort(Arquivosfotos, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name));

            for (int i = 0; i < Arquivosfotos.Length; i++)
            {
                ListaFotos.Add(Path.Combine(Paramsettings.cPastaEnviarWork, Arquivosfotos[i].Name));
            }

            // With no images, the carousel still gets one item. VerImagem recognises that item by
            // this exact file name.
            if (Arquivosfotos.Length == 0)
            {
                ListaFotos.Add("imgemnaodisponivel.png");
            }

            // Builds one view per entry, so Views[i] shows ListaFotos[i].
            for (int i = 0; i < ListaFotos.Count; i++)
            {
                Views.Add(imagecache(ListaFotos[i]));
            }

            carouselvpendenciaenvio.ItemsSource = Views;

            // The .json files only decide the status message. They are not shown in the carousel.
            FileInfo[] ArquivosJson = dinfo.GetFiles("*.json");

            List<string> MontaListViewPendencias = new List<string>();

            if (ArquivosJson.Length != 0)
            {
                MontaListViewPendencias.Add("EXISTEM Pendências de envio");
            }
            else
            {
                MontaListViewPendencias.Add("NÃO existem Pendências");
            }

            // The transmit button is hidden only when the folder has neither images nor .json
            // files.
            if (Arquivosfotos.Length == 0 && ArquivosJson.Length == 0)
            {
                SfTransmitir.IsVisible = false;
            }

            lsDocPendencias.ItemsSource = MontaListViewPendencias;

            for (int i = 0; i < Arquivosfotos.Length; i++)
            {
                ListaFotos.Add(Path.Combine(Paramsettings.cPastaEnviarWork, Arquivosfotos[i].Name));
            }
        }

        /// <summary>
        /// Builds a 300x300 FFImageLoading view centred on the screen. The image is downsampled to
        /// that size.
        /// </summary>
        private CachedImage imagecache(string cArquivo)
        {
            var imagem = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            //- Ajusta tamanho da imagem na tela.
            imagem.WidthRequest = 300;
            imagem.HeightRequest = 300;

            // A cached copy is kept for only 30 milliseconds, so each load goes back to the file.
            imagem.CacheDuration = TimeSpan.FromMilliseconds(30);
            imagem.DownsampleToViewSize = true;
            // With zero retries there is a single load attempt, so the 250 ms retry delay is never
            // used.
            imagem.RetryCount = 0;
            imagem.RetryDelay = 250;
            imagem.BitmapOptimizations = true;

            imagem.Source = cArquivo;

            return imagem;
        }

        /// <summary>
        /// Maps the carousel index to a path. An index outside ListaFotos throws inside the try,
        /// and imagemativa keeps its previous value.
        /// </summary>
        void Handle_PositionSelected(object sender, ItemAppearedEventArgs e)
        {
            try
            {
                imagemativa = ListaFotos[e.Index];
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Upload flow: check the shared busy flag, show a loading dialog, check the connection,
        /// gather files into the work folder, get keys, upload on the thread pool, close this page,
        /// then alert the result.
        /// </summary>
        private async void transmitirpendencias(object sender, EventArgs args)
        {
            string accessKey;
            string cChave;

            // If another upload is already running, the user is told and this page is closed. The
            // flag is left untouched, because it belongs to the running upload.
            if (ClasseAssessoria.WorkFuncionando)
            {
                await UserDialogs.Instance.AlertAsync("Seu dados pendentes já estão sendo permitidos.", "POR FAVOR AGUARDE", "FECHAR").ConfigureAwait(true);

                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);                    
                }
                else
                {
                    if (MainThread.IsMainThread)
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

                return;
            }

            // Set before the first await, so a second tap during this run takes the early-exit
            // branch above. The no-internet return, the missing-key return and the normal end of
            // the method each clear it again.
            ClasseAssessoria.WorkFuncionando = true;

            bool transmitiuTodasasImagens = true;

            // The loading dialog stays open until this block ends, which is after the page is
            // closed and the 2.5 second wait.
            using (UserDialogs.Instance.Loading("Transmitindo os dados pendentes", null, null, true, null))
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(true);

                // A result of 0 is treated as no connection. In that case nothing is moved or
                // sent.
                if (ClasseAssessoria.VerificaInternet(1) == 0)
                {
                    ClasseAssessoria.WorkFuncionando = false;
                    
                    await UserDialogs.Instance.AlertAsync("NÃO FOI POSSÍVEL REALIZAR A TRANSMISSÃO!", "INTERNET INDISPONÍVEL", "FECHAR").ConfigureAwait(true);

                    return;
                }

                // Runs before the folder is listed, so the moved files are included in this
                // upload.
                PostDados.MoveTodosArquivosEnviarParaWork(); // Move todas as imagens de EnviarAws para EnviarWork.

                //- AWSSDK.
                try
                {
                    cChave = ClasseAssessoria.getchave();

                    // With no key, the method returns without any alert. The loading dialog then
                    // closes and the page stays open.
                    if (cChave == null || cChave.Length == 0)
                    {
                        ClasseAssessoria.WorkFuncionando = false; // Desbloqueia Envio Work.
                        return;
                    }

                    accessKey = ClasseAssessoria.getaccessKey();
                    cChave = ClasseAssessoria.getsecretKey();

                    DirectoryInfo dinfo = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
                    // Lists every file, not just images, so the .json files are uploaded as well.
                    FileInfo[] Arquivos = dinfo.GetFiles("*.*");

                    Array.Sort(Arquivos, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name));

                    if (Arquivos.Length != 0) // Existe imagens para enviar na pasta EnviarWork tenta transmistir. 
                    {
                        // The upload loop runs on the thread pool and is awaited here, so the
                        // screen keeps running and its errors reach the catch below. Any file that
                        // s3trasmite reports as failed clears transmitiuTodasasImagens.
                        await Task.Run(() =>
                        {
                            Amazon.S3.AmazonS3Config s3config = new Amazon.S3.AmazonS3Config()
                            {
                                RegionEndpoint = Amazon.RegionEndpoint.USEast1
                            };

                            using (var s3Client = new Amazon.S3.AmazonS3Client(accessKey, cChave, s3config))
                            {
                                for (int i = 0; i < Arquivos.Length; i++)
                                {
                                    if (!PostDados.s3trasmite(Path.Combine(Paramsettings.cPastaEnviarWork, Arquivos[i].Name), s3Client, true, ""))
                                    {
                                        transmitiuTodasasImagens = false;
                                    }
                                }
                            }
                        }).ConfigureAwait(true);
                    }
                }
                catch (Exception ex) // Utilizado somente para tratar exceção caso não exista plano de internet do cliente.
                {
                    transmitiuTodasasImagens = false;
                }

                // Closes this page while the loading dialog is still shown. The 2.5 second wait
                // that follows delays the result alert until after that.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);                    
                });

                await Task.Delay(TimeSpan.FromMilliseconds(2500)).ConfigureAwait(true);
            }

            // The alert is posted to the main thread and is shown on whatever page is now on top.
            if (transmitiuTodasasImagens)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("ENVIO FINALIZADO", null, "FECHAR").ConfigureAwait(false);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("FALHA DE TRANSMISSÃO", "FAVOR TENTAR NOVAMENTE!", "FECHAR").ConfigureAwait(false);
                });
            }

            ClasseAssessoria.WorkFuncionando = false;
        }

        /// <summary>
        /// Opens the viewer for the current carousel item. For the placeholder, it shows a notice
        /// instead.
        /// </summary>
        private async void VerImagem(object sender, EventArgs args)
        {
            if (imagemativa == "imgemnaodisponivel.png")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("NÃO EXISTEM IMAGENS PENDENTES DE ENVIO", null, "FECHAR").ConfigureAwait(false);
                });

                return;
            }

            // Returns at once if an earlier tap is still pushing the viewer.
            if (cTapped)
            { return; }

            cTapped = true;

            if (MainThread.IsMainThread)
            {
                // Passes the image path and 0 to the viewer page.
                await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);                
            }
            else
            {
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);
                    });
                }
            }

            // In the posted branch, this runs before the push happens, so the guard only covers
            // the awaited branches.
            cTapped = false;
        }

        /// <summary>
        /// Disables the content while another page covers this one, so its controls ignore input
        /// until OnAppearing enables them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content.IsEnabled = true;
        }
    }
}
