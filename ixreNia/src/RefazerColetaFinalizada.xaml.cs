/*
 * Shows a list of finished deliveries or collections that the user can filter by text and pick one
 * from to redo. The constructor stores the document context in fields and shared statics. If no
 * records are passed in, it shows a red notice instead of loading the XAML layout. Typing in the
 * search bar sets a text-matching filter on the list. The redo button sets the first selected
 * record's status to 1 in SQLite, reloads the document's metadata, opens ColetaEntregaShell and
 * removes the page beneath it from the navigation stack.
 */
using Acr.UserDialogs;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class RefazerColetaFinalizada : ContentView
    {
        List<string> listadedados = new List<string>();
        SearchBar searchBar;
        /// <summary>
        /// Static, so every instance shares it and the latest constructor call wins; the redo
        /// handler reads it to reload metadata and build the next shell.
        /// </summary>
        private static int cdocumentoAtivo { get; set; }
        int idpasta { get; set; }
        string cnomedocumento { get; set; }
        List<DadosMetadados> clistan { get; set; }
        int cgrid { get; set; }
        bool csuporte { get; set; }
        string tipocoleta { get; set; }
        public static bool retornanomenuentrega { get; set; }


        public RefazerColetaFinalizada(int cDocumentoAtivo, int IdPasta, string cNomeDocumento,
            List<DadosMetadados> cListan, List<DadosColetaEntrega> cDadosEmTransito,
        int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta"
            )
        {
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListan;
            cgrid = cGrid;
            csuporte = suporte;
            tipocoleta = TipoColeta;
            // These static writes come before the empty check, so they happen even when only the
            // notice is shown.
            ColetaEntregaShell.cdocumentoAtivo = cDocumentoAtivo;
            ClasseAssessoria.cBotaoClick = 3;

            // With no records, the return skips InitializeComponent, so the XAML layout and its
            // listView are never created; the notice is built on the main thread.
            if (cDadosEmTransito.Count == 0)
            {
                this.Content = null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    var stackLayout = new StackLayout { Padding = new Thickness(5, 10) };
                    var titulo = new Label
                    {
                        Text = "NÃO EXISTE(M) ENTREGA(S)/COLETA(S) REALIZADA(S)",
                        TextColor = Color.DarkRed,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    stackLayout.Children.Add(titulo);
                    Content = stackLayout;
                });

                return;
            }
            InitializeComponent();
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // The sender is kept so FilterColetas can read the current text. The filter is set
            // again on each change, and RefreshFilter re-runs it over the data source.
            searchBar = sender as SearchBar;
            if (listView.DataSource != null)
            {
                listView.DataSource.Filter = FilterColetas;
                listView.DataSource.RefreshFilter();
            }
        }

        private bool FilterColetas(object obj)
        {
            // A missing search bar or null text lets every item through.
            if (searchBar == null || searchBar.Text == null)
                return true;

            // Case-insensitive substring test on the item's ToString, e.g. text "ab" matches an
            // item printing as "XABY".
            if (obj.ToString().ToLower().Contains(searchBar.Text.ToLower()))
                return true;

            else
                return false;
        }



        private async void brefazentrega_Clicked(object sender, EventArgs e)
        {
            // With nothing selected, the user is alerted and no status or navigation change
            // happens.
            if (listView.SelectedItems.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert("FAVOR SELECIONAR A ENTREGA/COLETA PARA PROSSEGUIR", null, "FECHAR");
                });

                return;
            }

            List<string> dados = new List<string>();

            for (int i = 0; i < listView.SelectedItems.Count; i++)
            {
                // Every selected item is cleaned with FixApiResponseString, but only the first
                // entry, dados[0], is passed to the status update.
                dados.Add(GetDados.FixApiResponseString(listView.SelectedItems[i].ToString()));
            }

            //aqui atualiza o status do item da coleta
            SqlLiteDadosColetaEntrega.AlterarStatusColeta(dados[0], 1);

            // Metadata is read after the status change and handed to the new shell.
            List<DadosMetadados> cRetornoDoc = SqlLiteDadosMetadados.GetDadosMetadados(cdocumentoAtivo);


            // Pushes directly when already on the UI thread, otherwise queues the push there.
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(
               new ColetaEntregaShell(cdocumentoAtivo, idpasta, cnomedocumento, cRetornoDoc), false).ConfigureAwait(true);

            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(
                    new ColetaEntregaShell(cdocumentoAtivo, idpasta, cnomedocumento, cRetornoDoc), false).ConfigureAwait(true);
                });
            }

            
            // Removes the entry second from the top of the stack, which after the push is the page
            // below the new shell.
            if (MainThread.IsMainThread)
            {
                Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                });
            }


        }

        /// <summary>
        /// Builds the same notice as the constructor but sets Content directly with no thread
        /// switch, so it must be called on the UI thread.
        /// </summary>
        void mostraavisosemregistros()
        {
            var stackLayout = new StackLayout { Padding = new Thickness(5, 10) };
            var titulo = new Label
            {
                Text = "NÃO EXISTE(M) ENTREGA(S)/COLETA(S) REALIZADA(S)",
                TextColor = Color.DarkRed,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            stackLayout.Children.Add(titulo);
            Content = stackLayout;
        }
    }
}
