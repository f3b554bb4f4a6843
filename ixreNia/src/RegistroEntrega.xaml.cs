/*
 * Shows a page that displays how many delivery/collection records are still waiting to be finished
 * and offers three outcome buttons. Two of the buttons read occurrence data for the document (code
 * 3 or 1), fetch a security key to set two flags, and open GridSelecaoEntregaAux with the first
 * item. The third button opens the ocorrencias page. The page content is enabled in OnAppearing
 * and disabled in OnDisappearing, and the count text is rebuilt each time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistroEntrega : ContentPage
    {
        /// <summary>
        /// Document id given to the constructor. It is passed as a string to the occurrence queries
        /// and converted to int in OnAppearing, so a non-numeric id makes that conversion throw and
        /// the count text is left unset.
        /// </summary>
        private string iddocumento;
        private string myStringProperty;
        /// <summary>
        /// Bound text that shows the pending count. The setter raises the change notification so
        /// the view updates when OnAppearing assigns a new value.
        /// </summary>
        public string MyStringProperty
        {
            get => myStringProperty;
            set
            {
                myStringProperty = value;
                OnPropertyChanged("MyStringProperty");
            }
        }
        public RegistroEntrega(string IdDocumento)
        {
            iddocumento = IdDocumento;
            InitializeComponent();
            // The page is its own binding context, which lets the XAML bindings reach
            // MyStringProperty.
            BindingContext = this;

            ToolbarItem vItem = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            };

            ToolbarItems.Add(vItem);

            // On tablets the three outcome buttons get margins of 10 left and right and 20 at the
            // bottom, plus the medium named font size. On other devices the values from the XAML
            // stay in place.
            if (ClasseAssessoria.ehtablet)
            {
                bsemocorrencia.Margin = new Thickness(10, 0, 10, 20);
                bcomocorrencia.Margin = new Thickness(10, 0, 10, 20);
                bcomodevolvida.Margin = new Thickness(10, 0, 10, 20);

                bsemocorrencia.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));
                bcomocorrencia.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));
                bcomodevolvida.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));
            }


        }
        /// <summary>
        /// Returned outcome: loads the occurrence data for this document with code 3 and opens the
        /// selection screen with the first item. If the list is empty, the driver is told and stays
        /// on this page.
        /// </summary>
        private async void comodevolvida(object sender, System.EventArgs args)
        {
            try
            {
                List<DadosOcorrencia> itemColetaDevolvida = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 3);
                if (itemColetaDevolvida.Count == 0)
                {
                    await DisplayAlert("FAVOR REINICIAR A APLICAÇÃO!", "Infelizmente a Lista de ocorrências não foi carregada corretamente.", "ENTENDI").ConfigureAwait(true);
                    return;
                }

                // The key sets two separate flags that are passed to the next screen. One fixed
                // list of codes turns on cocrfim and another turns on verdadeassinatura. The two
                // lists share no code, so at most one flag is true, and a key in neither list
                // leaves both false.
                string chaveseguranca = await ChavesSeguranca.getchave();

                bool cocrfim = false;
                bool verdadeassinatura = false;
                if (chaveseguranca == "UM76KB" || chaveseguranca == "A6NEP7" || chaveseguranca == "ZABEP7" || chaveseguranca == "ZYAEP7")
                {
                    cocrfim = true;
                }
                else
                {
                    cocrfim = false;
                }

                if (chaveseguranca == "DU76KB" || chaveseguranca == "LUD461" || chaveseguranca == "Z387HG" || chaveseguranca == "Z387H1" || chaveseguranca == "Z387H2")
                {
                    verdadeassinatura = true;
                }
                else
                {
                    verdadeassinatura = false;
                }

                // When already on the UI thread the push is awaited directly. Otherwise it is
                // queued onto the UI thread, and this handler returns without waiting for the push
                // to finish.
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, itemColetaDevolvida[0].item, cocrfim, verdadeassinatura), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, itemColetaDevolvida[0].item, cocrfim, verdadeassinatura), false).ConfigureAwait(true);
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// No-occurrence outcome. It follows the same flow as comodevolvida but uses occurrence
        /// code 1 and reads the key before the list, so the key is fetched even when the list turns
        /// out to be empty.
        /// </summary>
        private async void semocorrencia(object sender, System.EventArgs args)
        {
            try
            {
                string chaveseguranca = await ChavesSeguranca.getchave();

                bool cocrfim = false;
                bool verdadeassinatura = false;
                if (chaveseguranca == "UM76KB" || chaveseguranca == "A6NEP7" || chaveseguranca == "ZABEP7" || chaveseguranca == "ZYAEP7")
                {
                    cocrfim = true;
                }
                else
                {
                    cocrfim = false;
                }

                if (chaveseguranca == "DU76KB" || chaveseguranca == "LUD461" || chaveseguranca == "Z387HG" || chaveseguranca == "Z387H1" || chaveseguranca == "Z387H2")
                {
                    verdadeassinatura = true;
                }
                else
                {
                    verdadeassinatura = false;
                }
                List<DadosOcorrencia> itens = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 1);
                if (itens.Count == 0)
                {
                    await DisplayAlert("FAVOR REINICIAR A APLICAÇÃO!", "Infelizmente a Lista de ocorrências não foi carregada corretamente.", "ENTENDI").ConfigureAwait(true);
                    return;
                }

                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, itens[0].item, cocrfim, verdadeassinatura), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, itens[0].item, cocrfim, verdadeassinatura), false).ConfigureAwait(true);
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// With-occurrence outcome. It opens the ocorrencias page for this document without reading
        /// occurrence data or the key.
        /// </summary>
        private async void comocorrencia(object sender, System.EventArgs args)
        {
            try
            {
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ocorrencias(iddocumento), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new ocorrencias(iddocumento), false).ConfigureAwait(true);
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Turns the content back on after OnDisappearing disabled it, so the buttons respond
            // again when the user returns to this page.
            Content.IsEnabled = true;
            try
            {
                BindingContext = this;
                // Counts the records for this document using the arguments 1 and 999. For example,
                // 2 records give "EXISTE(M) 2 ENTREGAS/COLETAS PARA FINALIZAR". If the query or
                // the conversion throws, the text keeps its previous value.
                int retornaqtd = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(iddocumento), 1, 999).Count;
                MyStringProperty = "EXISTE(M) " + retornaqtd.ToString() + " ENTREGAS/COLETAS PARA FINALIZAR";
            }
            catch
            {

            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // While another page covers this one, the disabled content takes no input until
            // OnAppearing enables it again.
            Content.IsEnabled = false;
        }
    }
}
