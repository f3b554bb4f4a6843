/*
 * Builds the page where a delivery record is finished. The constructor reads the occurrence
 * categories stored for the document under codes 1, 2 and 3. It compares the chosen type against
 * them to show, hide and recolor the receiver fields, the signature button and the photo buttons.
 * It also copies the document id, list data and type into ClasseAssessoria, seeds the carousel
 * with a placeholder image and empties the temp folder. Capture then runs through IncluirImagem
 * and IncluirImagemAdicional, which share the cTapped guard and lead to fcamera2h, an orientation
 * hint or the signature page, whose result comes back through View_Assinatura.
 */
using Syncfusion.XForms.MaskedEdit;
using Acr.UserDialogs;
using ixreNia;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.IO;
using Rg.Plugins.Popup.Pages;

namespace ixreNia
{
    [FFImageLoading.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizacaoSemOcorrencia : ContentPage
    {
        /// <summary>
        /// Path of the carousel item currently shown, taken from ListaFotos by
        /// Handle_PositionSelected at the index that appeared.
        /// </summary>
        string imagemativa;
        /// <summary>
        /// Re-entry guard shared by the back and capture handlers. Once set, later taps are ignored
        /// until it is cleared, which in this code happens only on the photo-limit paths.
        /// </summary>
        bool cTapped;
        /// <summary>
        /// Photo paths in carousel order. It starts with one placeholder entry, and both capture
        /// limits compare against the full Count, so that entry counts while it remains.
        /// </summary>
        private List<string> ListaFotos = new List<string>();
        ObservableCollection<View> Views = new ObservableCollection<View>();
        List<DadosMetadados> cListaCampos = new List<DadosMetadados>();
        SfMaskedEdit[] cListaDados;
         public static TaskFactory taskFactory { get; set; }
         public static CancellationTokenSource cts { get; set; }
         public static string cevento { get; set; }
        /// <summary>
        /// Static, so every instance shares one value. The constructor sets it to the string
        /// "false" each time a page is built.
        /// </summary>
        public static string cFinalizado0 { get; set; }

        public event EventHandler<string> cFinalizado;
        List<GeoList> cGeoLocalizacao;
        string ctipoocorrencia;

        public static string extensao { get; set; }
        string iddocumento;
        List<string> dadosdolist;
        Assinatura cassinatura;
        AlertaCustom1 calertacustom1;
        AlertaCustom2 calertacustom2;
        /// <summary>
        /// cOcr starts from the constructor argument. It is forced to false for signature pages and
        /// for the RESSALVA case, and stays false for the rest of the page's life.
        /// </summary>
        bool verdadeassinatura; bool cOcr; int cContadorTentativasOCR;
        bool cDocumentoValidado;
        bool cChamouCamera;
        bool confirmouOCR = true;
        List<DadosOcorrencia> itemSemOcorrencia = new List<DadosOcorrencia>();
        List<DadosOcorrencia> itemComOcorrencia = new List<DadosOcorrencia>();
        List<DadosOcorrencia> itemDevolvida = new List<DadosOcorrencia>();
        Action OkActionEntrega = () => { return; };

        public FinalizacaoSemOcorrencia(List<string> DadosdoList, string cTipoOcorrencia, string IdDocumento, bool Ocr, bool Assinatura)
        {
            InitializeComponent();
            SfButton1.IsEnabled = true;
            cChamouCamera = false;
            ClasseAssessoria.iddocumento = IdDocumento;
            ClasseAssessoria.dadosdolist = DadosdoList;
            ClasseAssessoria.ctipoocorrencia = cTipoOcorrencia;
            iddocumento = IdDocumento;
            dadosdolist = DadosdoList;
            cFinalizado0 = "false";
            ctipoocorrencia = cTipoOcorrencia;
            cOcr = Ocr;
            verdadeassinatura = Assinatura;
            if (verdadeassinatura == false)
            {
                SfButton1.IsVisible = true;
                bAssinatura.IsVisible = false;
                DemaisFotos.IsVisible = true;
                FotoComprovanteOcorrencia.IsVisible = false;
            }
            else
            {
               
                SfButton1.IsVisible = false;
                bAssinatura.IsVisible = true;
                DemaisFotos.IsVisible = false;
                FotoComprovanteOcorrencia.IsVisible = true;
            }

            ctitulo.Text = cTipoOcorrencia;
            // Loads the category rows for the three codes. The checks below read [0] of the code 1
            // and code 3 lists, so each must hold at least one row or the constructor throws
            // ArgumentOutOfRangeException.
            itemSemOcorrencia = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 1);
            itemComOcorrencia = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 2);
            itemDevolvida = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 3);
            // A type equal to the first code 1 row shows the receiver name and RG/CPF inputs and
            // hides the comment box.
            if (cTipoOcorrencia == itemSemOcorrencia[0].item)
            {
                brg.IsVisible = true;
                bcpf.IsVisible = true;
                cNomeRecebedor.IsVisible = true;
                cRGRecebedor.IsVisible = true;
                couou.IsVisible = true;
                cComentario.IsVisible = false;
                titulodados.IsVisible = true;
                DemaisFotos.Text = "FOTOS ADICIONAIS";
            }
            // A match with any code 2 row, or with the first code 3 row, hides the receiver inputs
            // and shows the comment box. Because this block runs after the code 1 block, it wins
            // if a type matches both.
            if (itemComOcorrencia.Any(l => l.item == cTipoOcorrencia) || cTipoOcorrencia == itemDevolvida[0].item)
            {
                brg.IsVisible = false;
                bcpf.IsVisible = false;
                cNomeRecebedor.IsVisible = false;
                cRGRecebedor.IsVisible = false;
                couou.IsVisible = false;
                cComentario.IsVisible = true;
                titulodados.IsVisible = true;
                FotoComprovanteOcorrencia.Text = "FOTOS DA OCORRÊNCIA";

            }
            // Code 3 and code 2 types hide both the signature button and SfButton1 whatever the
            // Assinatura argument was, and each gets its own colors: dark red for code 3, and
            // yellow with a red border and red camera icon for code 2.
            if (cTipoOcorrencia == itemDevolvida[0].item)
            {
                bAssinatura.IsVisible = false;
                SfButton1.IsVisible = false;
                DemaisFotos.BackgroundColor = Color.DarkRed;
                DemaisFotos.TextColor = Color.White;
                FotoComprovanteOcorrencia.Text = "FOTOS DA OCORRÊNCIA";
                FotoComprovanteOcorrencia.BackgroundColor = Color.DarkRed;
                FotoComprovanteOcorrencia.TextColor = Color.White;
            }
            if (itemComOcorrencia.Any(l => l.item == cTipoOcorrencia))
            {
                bAssinatura.IsVisible = false;
                SfButton1.IsVisible = false;
                DemaisFotos.BackgroundColor = Color.Yellow;
                DemaisFotos.TextColor = Color.Black;
                DemaisFotos.BorderColor = Color.DarkRed;
                DemaisFotos.ImageSource = "cameravermelha.png";
                FotoComprovanteOcorrencia.BackgroundColor = Color.Yellow;
                FotoComprovanteOcorrencia.TextColor = Color.Black;
                FotoComprovanteOcorrencia.BorderColor = Color.DarkRed;
                FotoComprovanteOcorrencia.ImageSource = "cameravermelha.png";
                // On non-tablet devices the code 2 title drops to the small font size.
                if (ClasseAssessoria.ehtablet==false)
                {
                    ctitulo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
            }
            // Runs last, so for this key and type it overrides every block above: the receiver
            // inputs and SfButton1 return, the photo button is relabeled and OCR is turned off.
            if (ChavesSeguranca.Chchave == "A6NEP7" && cTipoOcorrencia == "000-RESSALVA")
            {
                SfButton1.IsVisible = true;
                brg.IsVisible = true;
                bcpf.IsVisible = true;
                cNomeRecebedor.IsVisible = true;
                cRGRecebedor.IsVisible = true;
                couou.IsVisible = true;
                cComentario.IsVisible = false;
                titulodados.IsVisible = true;
                DemaisFotos.Text = "FOTO DA RESSALVA";
                cOcr = false;
            }

            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            });

            // Gives the carousel one item to show before any photo exists.
            ListaFotos.Add("imagemnaodisponivel.png");
            Views.Add(imagecache(ListaFotos[0]));
            carouselv.ItemsSource = Views;
            // Deletes every file left in the temp folder before new photos are taken on this page.
            foreach (var file in Directory.EnumerateFiles(Paramsettings.cPastaTemp))
            {
                File.Delete(file);
            }
        }

        void Handle_PositionSelected(object sender, PanCardView.EventArgs.ItemAppearedEventArgs e)
        {
            try
            {
               // An index outside ListaFotos throws here and the exception is swallowed, so
               // imagemativa keeps its previous value.
               imagemativa = ListaFotos[e.Index];
            }
            catch
            {

            }
        }
        /// <summary>
        /// Switches receiver identification to CPF. It highlights the CPF button and clears the RG
        /// text, so only one of the two documents holds a value.
        /// </summary>
        void command_cpf(object sender, EventArgs e)
        {
            bcpf.BackgroundColor = Color.DarkGray;
            bcpf.TextColor = Color.White;
            bcpf.BorderColor = Color.Black;
            brg.BorderColor = Color.Transparent;
            brg.BackgroundColor = Color.LightGray;
            brg.TextColor = Color.Black;
            cRGRecebedor.IsVisible = false; cCPFLayout.IsVisible = true;
            crgrecebedor.Text = "";
            

        }
        /// <summary>
        /// Mirror of command_cpf: selects RG, shows its input and clears the CPF value.
        /// </summary>
        void command_rg(object sender, EventArgs e)
        {
            bcpf.BackgroundColor = Color.LightGray;
            bcpf.TextColor = Color.Black;
            bcpf.BorderColor = Color.Transparent;
            brg.BorderColor = Color.Black;
            brg.BackgroundColor = Color.DarkGray;
            brg.TextColor = Color.White;
            cRGRecebedor.IsVisible = true; cCPFLayout.IsVisible = false;
            cCPF.Value = "";
        }
        private async void btnvoltar(object sender, EventArgs args)
        {
            // cTapped is not cleared after the pop, so each instance can be popped only once
            // through this handler.
            if (cTapped) return;
            cTapped = true;
            // Navigation must run on the main thread. From another thread the pop is queued, and
            // the method returns before it completes.
            if (MainThread.IsMainThread == true)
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

            return;
           
        }
    private async void IncluirImagem(object sender, EventArgs args)
    {
        if (cTapped) return;
        cTapped = true;
        // When OCR is on, SfButton1 is disabled as capture starts.
        if (cOcr == true)
        {
            SfButton1.IsEnabled = false;
        }
        else
        {
            SfButton1.IsEnabled = true;
        }
            // Main photos are limited to 10. cTapped is cleared on this path so the buttons keep
            // working after the alert is closed.
            if (ListaFotos.Count >= 10)
        {
            #pragma warning disable CS4014 // Como esta chamada não é aguardada, a execução do método atual continua antes de a chamada ser concluída
            cTapped = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await (Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Limite de Capturas Atingido", "O Número Máximo de Capturas é de 10 Imagens.", "Fechar")).ConfigureAwait(false); 
            }); 
            return;
        }
        // Signature pages never use OCR. With cOcr false and verdadeassinatura true, neither
        // camera branch below runs, so these pages go only to the Assinatura page.
        if (verdadeassinatura == true)
        {
            cOcr = false;
        }
        if (cOcr == true)
        {
            // Each OCR capture starts with a zeroed attempt counter and marks that the camera was
            // called.
            cContadorTentativasOCR = 0;
            cChamouCamera = true;

            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {

                // In portrait, a hint to hold the phone sideways is shown unless the mensagem.moc
                // marker exists in cPastaAssess. Landscape, or an existing marker, opens the
                // camera directly.
                if (File.Exists(Path.Combine(Paramsettings.cPastaAssess, "mensagem.moc")) == false)
                {
                    // Unhooks the previous alert before replacing it, so an older popup cannot
                    // open the camera a second time.
                    if (calertacustom1 != null)
                    {
                        calertacustom1.eventoalerta -= View_Alerta;
                    }
                    calertacustom1 = new AlertaCustom1("moc", "Favor tirar a foto com o Celular deitado, para a validação do documento!.", "canhotodeitado.png");
                    // View_Alerta opens the camera once the alert raises its event.
                    calertacustom1.eventoalerta += View_Alerta;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(calertacustom1, false).ConfigureAwait(true);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await fcamera2h(0).ConfigureAwait(true);
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await fcamera2h(0).ConfigureAwait(true);
                });
            }

        }
        else if (verdadeassinatura == false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await fcamera2h(0).ConfigureAwait(true);
            });
        }

        if (verdadeassinatura == true)
        {
                // Convert.ToInt32 throws FormatException if iddocumento is not numeric, both here
                // and in the Assinatura constructor call.
                List<DadosMetadados> itemMetadado2 = SqlLiteDadosMetadados.GetDadosMetadados(Convert.ToInt32(iddocumento));
                // Same unhook-then-replace pattern as the alert, so only the newest signature page
                // reaches View_Assinatura.
                if (cassinatura != null)
                {
                    cassinatura.FotoAssinatura -= View_Assinatura;
                }
                cassinatura = new Assinatura(dadosdolist, ctipoocorrencia, Convert.ToInt32(iddocumento), itemMetadado2);
            cassinatura.FotoAssinatura += View_Assinatura;
            // IsBusy covers the push only when it is awaited on the main thread. On the queued
            // path it is cleared before navigation happens. Navigation errors are swallowed.
            IsBusy = true;
            try
            {
                if (MainThread.IsMainThread == true)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(cassinatura, false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(cassinatura, false).ConfigureAwait(true);
                    });
                }
            }
            catch
            {


            }

            IsBusy = false;
            return;

        }

            return;

    }
        private async void OnMainDisplayChangedFoto(object sender, DisplayInfoChangedEventArgs e)
        {
            // Closes the top popup, if any (such as the orientation hint), before opening the
            // camera with argument 0.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                if (MainThread.IsMainThread == true)
                {
                    await PopupNavigation.Instance.PopAsync(false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PopAsync(false).ConfigureAwait(true);
                    });
                }
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                await fcamera2h(0).ConfigureAwait(true);
            });
        }
        private void View_Alerta(object sender, string e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await fcamera2h(0).ConfigureAwait(true);
            });
        }
        private void View_Assinatura(object sender, string e)
        {

            // The string raised by the signature page is handled by Camera2Retorno.
            Camera2Retorno(e);

        }
        private void IncluirImagemAdicional(object sender, EventArgs args)
        {
            if (cTapped) return;
            cTapped = true;
            // Additional photos share ListaFotos with the main ones, so this limit of 5 counts
            // every entry already in the list, main photos included.
            if (ListaFotos.Count >= 5)
            {
                #pragma warning disable CS4014 // Como esta chamada não é aguardada, a execução do método atual continua antes de a chamada ser concluída
                cTapped = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await (Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Limite de Capturas Atingido", "O Número Máximo de Capturas é de 5 Imagens.", "Fechar")).ConfigureAwait(false);
                });
                return;
            }
            
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Calls fcamera2h with argument 1, where every main capture path passes 0.
                await fcamera2h(1).ConfigureAwait(true);
            });

        }
      
    }
}
