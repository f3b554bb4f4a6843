/*
 * Drives a list screen of collection and delivery records for one active document. It shows or
 * hides its action buttons depending on whether records exist, and keeps a text filter and the
 * current selection in sync. It hands the chosen record off to other pages for editing, deletion,
 * new capture by barcode, or trip start. Selection changes fill listadedados, which the edit and
 * delete handlers require, and the filter's FilterChanged event fills filtroDadosColeta, which
 * Select All uses while a filter is active. The static ctapped flag makes button handlers drop
 * taps while one is running, and the static cdocumentoAtivo is overwritten by each new instance
 * and read by the static prepararentrega.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using System.Collections.Specialized;
using Syncfusion.DataSource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

#pragma warning disable CS0246 // O nome do tipo ou do namespace 'typenamespace' não pôde ser encontrado (você está esquecendo um using ou uma referência de assembly?)
#pragma warning disable IDE0044 // Adicionar modificador somente leitura
namespace ixreNia
{
    [DesignTimeVisible(false)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColetaEntrega : ContentView
    {
        /// <summary>
        /// Static, so each new ColetaEntrega overwrites the value, and prepararentrega, which is
        /// static, reads whichever instance was built last.
        /// </summary>
        private static int cdocumentoAtivo { get; set; }
        private int idpasta { get; set; }
        private string cnomedocumento { get; set; }
        /// <summary>
        /// Passed unchanged into the MetadadosDocumentos and ConfirmaDeColetaEntregaParaTransitoAux
        /// pages this view opens.
        /// </summary>
        private List<DadosMetadados> clistan { get; set; }
        private List<DadosColeta> dadoscoleta { get; set; }
        private int cinibi { get; set; }

        private int cgrid { get; set; }
        private bool csuporte { get; set; }
        private string tipocoleta { get; set; }
        public static bool retornanomenuentrega { get; set; }
        /// <summary>
        /// Passed to the Barcode page constructor in bIncluir_Clicked.
        /// </summary>
        private int tipobarcode;

        /// <summary>
        /// Fields of the single selected record, parsed from its JSON text. It is empty whenever
        /// zero or several records are selected, and the edit and delete handlers refuse to open a
        /// page while it is empty.
        /// </summary>
        private List<string> listadedados = new List<string>();
        /// <summary>
        /// Set by OnFilterTextChanged to the bar that raised the event; FilterColetas reads its
        /// text, so it stays null until the first keystroke.
        /// </summary>
        private SearchBar searchBar;
        /// <summary>
        /// Normalized text of the records left visible by the current filter, rebuilt on each
        /// FilterChanged event and matched against ItemsSource when selecting all under a filter.
        /// </summary>
        private List<string> filtroDadosColeta = new List<string>();

        /// <summary>
        /// Scanner page currently pushed by bIncluir_Clicked, kept so its handler can be detached
        /// before a new page replaces it.
        /// </summary>
        Barcode barcode;
        public ColetaEntrega(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListaC, List<DadosColetaEntrega> cDadosColetados, List<DadosColeta> cDados, int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta", int TipoBarcode = 0)
        {
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListaC;
            dadoscoleta = cDados;
            cinibi = cInibi;
            cgrid = cGrid;
            csuporte = suporte;
            tipocoleta = TipoColeta;
            tipobarcode = TipoBarcode;

            InitializeComponent();
            if (ClasseAssessoria.ehtablet)
            {
                bselecionartodos.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button));
                bExcluir.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
                bAlterar.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)); 
                bincluir.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));              
            }
            // With no records, only the alternate include button bincluir2 is shown; with records,
            // the full toolbar and the filter appear and bincluir takes its place.
            if (cDadosColetados.Count == 0)
            {
                bselecionartodos.IsVisible = false;
                filterText.IsVisible = false;
                bExcluir.IsVisible = false;
                bAlterar.IsVisible = false;
                biniciarentrega.IsVisible = false;
                bincluir2.IsVisible = true;
                bincluir.IsVisible = false;
            }
            else
            {
                bselecionartodos.IsVisible = true;
                filterText.IsVisible = true;
                bExcluir.IsVisible = true;
                bAlterar.IsVisible = true;
                biniciarentrega.IsVisible = true;
                bincluir2.IsVisible = false;
                bincluir.IsVisible = true;
            }
        }


        /// <summary>
        /// Toggles a tapped frame between the light green highlight and white; the check compares
        /// against the same hex colour it sets, so any other starting colour turns green on the
        /// first tap.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            Frame cFrame = (Frame)sender;
            if (cFrame.BackgroundColor == Color.FromHex("#98FB98"))
            {
                cFrame.BackgroundColor = Color.White;
            }
            else
            {
                cFrame.BackgroundColor = Color.FromHex("#98FB98");
            }
        }

        /// <summary>
        /// Shared by the button handlers of every instance: a handler returns at once while it is
        /// true, which drops repeated taps during navigation.
        /// </summary>
        public static bool ctapped { get; set; }
        async void biniciarentrega_Clicked(object sender, EventArgs e)
        {
            if (ctapped) return;
            ctapped = true;

            // Loads the document's records with arguments 0 and 999; when exactly one comes back
            // it is selected automatically, so the user need not tap it.
            var todosregistros = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 999);
            if (todosregistros.Count == 1)
            {
                listViewcoleta.SelectAll();
            }

            ObservableCollection<Object> selectedItems = listViewcoleta.SelectedItems;
            // The alert is posted to the main thread and not awaited, so the flag is cleared and
            // the method returns immediately.
            if (selectedItems.Count == 0)
            {           
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("INICIAR VIAGEM", "SELECIONE AO MENOS UMA ENTREGA/COLETA PARA INCIAR A VIAGEM", "FECHAR").ConfigureAwait(false);
                    });                
                ctapped = false;
                return;
            }

            // Same query with 1 instead of 0; any result triggers an address warning, also not
            // awaited, so the trip start continues while it is shown.
            var emrota = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 1, 999);
            if (emrota.Count > 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("IMPORTANTE", "CERTIFIQUE-SE QUE O ENDEREÇO DESTA ENTREGA/COLETA É O MESMO DA QUE JÁ SE ENCONTRA EM ROTA", "FECHAR").ConfigureAwait(true);
                    });                
            }
            // Sums coletatrasmitida over all records, and a total that differs from the record
            // count starts a transmission. Example: three records with 1, 0, 1 sum to 2, which
            // differs from 3, so prepararentrega runs if the second query came back empty.
            int todosregistrosgravados = 0;
            for (int i = 0; i < todosregistros.Count; i++)
            {
                todosregistrosgravados = todosregistrosgravados + todosregistros[i].coletatrasmitida;
            }
            if (todosregistros.Count != todosregistrosgravados)
            {
                if (emrota.Count == 0)
                {
                    // Blocks here until the transmission task finishes, since prepararentrega
                    // waits on it.
                    prepararentrega(cdocumentoAtivo.ToString());
                }
            }
               
            // Each selected item's normalized text identifies the record whose status is set to 9
            // before the confirmation page opens.
            for (int i = 0; i < selectedItems.Count; i++)
            {
                SqlLiteDadosColetaEntrega.AlterarStatusColeta(GetDados.FixApiResponseString(listViewcoleta.SelectedItems[i].ToString()), 9);
            }

            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new ConfirmaDeColetaEntregaParaTransitoAux(cdocumentoAtivo, idpasta, cnomedocumento,clistan, 0, 0,csuporte, "coleta", 0), false).ConfigureAwait(false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ConfirmaDeColetaEntregaParaTransitoAux(cdocumentoAtivo, idpasta, cnomedocumento,clistan, 0, 0,csuporte, "coleta", 0), false).ConfigureAwait(false);
                });
            } 
            // Static flag set after the page push has been awaited or posted to the main thread.
            retornanomenuentrega = true;
            ctapped = false;
        }
        /// <summary>
        /// Keeps listadedados and the edit and delete buttons consistent with the selection count.
        /// More than one selected item disables both buttons and empties the list, and exactly one
        /// parses the selected item into the list. None empties the list but leaves both buttons
        /// enabled.
        /// </summary>
        void ListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {           
            var coletaselecionada = listViewcoleta.SelectedItems;
            if (coletaselecionada.Count > 1)
            {
                listadedados.Clear();
                bAlterar.IsEnabled = false;
                bExcluir.IsEnabled = false;
            }
            if (coletaselecionada.Count == 1)
            {
                listadedados.Clear();
                listadedados = JsonApoio.convertJsontoList(GetDados.FixApiResponseString(listViewcoleta.SelectedItem.ToString()));
                bAlterar.IsEnabled = true;
                bExcluir.IsEnabled = true;
            }
            if (coletaselecionada.Count == 0)
            {
                listadedados.Clear();
                bAlterar.IsEnabled = true;
                bExcluir.IsEnabled = true;
            }
       }

        /// <summary>
        /// Opens MetadadosDocumentos in exclusao mode with the selected record's fields and the
        /// same document context this view was built with.
        /// </summary>
        async void bexcluir_Clicked(object sender, EventArgs e)
        {
            if (ctapped) return;
            ctapped = true;

            // Empty means no single record is selected, because the selection handler fills the
            // list only for exactly one item.
            if (listadedados.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("AVISO - ALTERAÇÃO", "NÃO FOI SELECIONADA ENTREGA/COLETA PARA EXCLUSÃO", "FECHAR").ConfigureAwait(false);
                    });
                ctapped = false;
                return;
            }
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte, false, "exclusao", listadedados, 0), false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte, false, "exclusao", listadedados, 0), false).ConfigureAwait(true);
                });
            }
        }
        /// <summary>
        /// Same flow as the delete handler, but it opens the page in alteracao mode.
        /// </summary>
        async void balterar_Clicked(object sender, EventArgs e)
        {
            if (ctapped) return;
            ctapped = true;

            if (listadedados.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("AVISO - ALTERAÇÃO", "NÃO FOI SELECIONADA NENHUMA ENTREGA/COLETA PARA ALTERAÇÃO", "FECHAR").ConfigureAwait(false);
                    });  
                ctapped = false;
                return;
            }
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte, false, "alteracao", listadedados, 0), false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte, false, "alteracao", listadedados, 0), false).ConfigureAwait(true);
                });
            }
        }
        /// <summary>
        /// Uses the button's own label as the toggle state, so the label text must match these
        /// literals exactly.
        /// </summary>
        void bSelecionarTodos_Clicked(object sender, EventArgs e)
        {
            if (bselecionartodos.Text == "Desmarcar Todos")
            {
                listViewcoleta.SelectedItems.Clear();
                bselecionartodos.Text = "Selecionar Todos";
                bAlterar.IsEnabled = true;
                bExcluir.IsEnabled = true;
            }
            else
            {
                // With an active filter, only items whose normalized text appears in
                // filtroDadosColeta are assigned to SelectedItem, so hidden records are skipped.
                // This compares every source item with every filtered entry.
                if (filterText.Text != null && filterText.Text.Length != 0)
                {
                    listViewcoleta.SelectedItems.Clear();
                    var itens = viewmodel.ItemsSource;
                    for (int i = 0; i < itens.Count; i++)
                    {
                        for (int u = 0; u < filtroDadosColeta.Count; u++)
                        {
                            if (GetDados.FixApiResponseString(itens[i].ToString()) == filtroDadosColeta[u])
                            {
                                listViewcoleta.SelectedItem = viewmodel.ItemsSource[i];
                            }
                        }
                    }
                }
                else
                {
                    listViewcoleta.SelectAll();
                }                
                bselecionartodos.Text = "Desmarcar Todos";               
                // Edit and delete stay enabled only when at most one item ended up selected,
                // matching the rule in ListView_SelectionChanged.
                if (listViewcoleta.SelectedItems.Count > 1)
                {
                    bAlterar.IsEnabled = false;
                    bExcluir.IsEnabled = false;
                }
                else
                {
                    bAlterar.IsEnabled = true;
                    bExcluir.IsEnabled = true;
                }
             }
        }
        
        /// <summary>
        /// Normalizes with FixApiResponseString so entries compare equal to the normalized
        /// ItemsSource text used in bSelecionarTodos_Clicked.
        /// </summary>
        private void DataSource_FilterChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            filtroDadosColeta.Clear();
            foreach (var item in (sender as DataSource).DisplayItems)
            {
                filtroDadosColeta.Add(GetDados.FixApiResponseString(item.ToString()));
            }      
        }
        
        /// <summary>
        /// Sends every record returned for the static active document (arguments 0 and 0) as one
        /// JSON array under the key dadosindexacao, then flags the document's records as
        /// transmitted.
        /// </summary>
        public static void prepararentrega(string nrodocumento)
        {
            var listadedados = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 0);
            
            string jsonexport = "[";
            for (int i = 0; i < listadedados.Count; i++)
            {
                // The string equals "[" only before any content has been appended, which keeps a
                // leading comma out. Example: jsonColeta values {a} and {b} give [{a},{b} and,
                // after the closing bracket, "dadosindexacao":[{a},{b}]; no records give
                // "dadosindexacao":[].
                if (jsonexport == "[")
                {
                    jsonexport = "[" + listadedados[i].jsonColeta;
                }
                else
                {
                    jsonexport = jsonexport + "," + listadedados[i].jsonColeta;
                }
            }
            // The closing bracket is appended after ClasseAssessoria.minusculajson runs, so that
            // call sees the array without it.
            jsonexport = ClasseAssessoria.minusculajson(jsonexport) + "]";         
            jsonexport = "\"dadosindexacao\":" + jsonexport;
            // Wait() on Task.Run keeps the calling thread blocked until Transmitir returns. When
            // the post fails the records stay untransmitted, so the next trip start sends them.
            Task.Run(async () =>
            {
                try
                {
                    await PostDados.Transmitir("00 - COLETA REALIZADA", "EMBARQUE INICIADO", "INDISPONIVEL", jsonexport, null, null, null, nrodocumento, "", true, "APROVADO MANUAL").ConfigureAwait(true);
                    // Reached only when Transmitir completes without throwing.
                    SqlLiteDadosColetaEntrega.AlterarColetaTransmitida(cdocumentoAtivo, 1);
                }
                catch
                {
                }
            }).Wait();           
        }
        /// <summary>
        /// Reinstalls the predicate and clears filtroDadosColeta before RefreshFilter, so
        /// DataSource_FilterChanged rebuilds the list from the new result instead of adding to the
        /// old one.
        /// </summary>
        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;
            if (listViewcoleta.DataSource!=null)
            {              
                listViewcoleta.DataSource.Filter = FilterColetas;
                filtroDadosColeta.Clear();
                listViewcoleta.DataSource.RefreshFilter();

            }         

        }
        /// <summary>
        /// Called for each item during a refresh. Missing or empty search text matches everything
        /// and detaches the FilterChanged handler, which leaves filtroDadosColeta empty.
        /// </summary>
        bool FilterColetas(object obj)
        {
            if (searchBar == null || searchBar.Text == null || searchBar.Text.Length == 0)
            {
                listViewcoleta.DataSource.FilterChanged -= DataSource_FilterChanged;
                return true;
            }
            // Detaching before attaching keeps exactly one subscription even though this runs once
            // per item; removing a handler that is not attached has no effect.
            try
            {
                listViewcoleta.DataSource.FilterChanged -= DataSource_FilterChanged;
            }
            catch
            {
            }
            listViewcoleta.DataSource.FilterChanged += DataSource_FilterChanged;

            // Case-insensitive substring match against the item's raw text, without
            // FixApiResponseString.
            if (obj.ToString().ToLower().Contains(searchBar.Text.ToLower())) 
            {
                return true;
            }
            return false;
         
        }

        /// <summary>
        /// Replaces any earlier scanner page and its subscription, so a read from an old page no
        /// longer reaches this view.
        /// </summary>
        async void bIncluir_Clicked(object sender, EventArgs e)
        {
            if (ctapped) return;
            ctapped = true;
            if (barcode != null)
            {
                barcode.BarcodeReaded -= ZXingViewC_BarcodeReaded;
            }
            barcode = new Barcode(tipobarcode, true);
            barcode.BarcodeReaded += ZXingViewC_BarcodeReaded;
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(barcode, false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(barcode, false).ConfigureAwait(true);
                });
            }
        }
        /// <summary>
        /// Pops the scanner, then splits the read code into fields by the document's quebracode
        /// rule and opens MetadadosDocumentos in coletar mode with them. An empty read or a failed
        /// split opens the page with an empty list after a red toast.
        /// </summary>
        async void ZXingViewC_BarcodeReaded(object sender, string e)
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
            barcode.BarcodeReaded -= ZXingViewC_BarcodeReaded;
            bool cfalha = false;
            // Takes the first record for the active document, so the query must return at least
            // one.
            string cquebracode = SqlLiteDadosColeta.GetDadosDocumentoSelecionado(cdocumentoAtivo)[0].quebracode;
            List<string> cdadosexistentes = new List<string>();
            if (e != null&&e.Trim().Length!=0)
            {
                // Any value other than ALL, compared upper-cased, is read as start:length pairs
                // separated by semicolons; each number is parsed with Convert.ToInt32, which
                // throws on non-numeric text.
                if (cquebracode.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "ALL")
                {
                    string[] cquebra = cquebracode.Split(';');
                    for (int i = 0; i < cquebra.Length; i++)
                    {
                        string[] cquebratemp = cquebra[i].Split(':');
                        // Example: quebracode 1:3;4:2 makes two calls, Mid(code,1,3) and
                        // Mid(code,4,2); if both return text, the list becomes those two pieces
                        // followed by the whole trimmed code.
                        string retorno = ClasseAssessoria.Mid(e.Trim(), Convert.ToInt32(cquebratemp[0], System.Globalization.CultureInfo.CurrentCulture), Convert.ToInt32(cquebratemp[1], System.Globalization.CultureInfo.CurrentCulture));
                        if (retorno.Length == 0)
                        {
                            // Jumping i to the end stops the loop at the first empty piece.
                            i = cquebra.Length;
                            cfalha = true;
                        }
                        else
                        {
                            cdadosexistentes.Add(retorno);

                        }
                    }
                    if (cfalha)
                    {
                        // Discards pieces already taken so the page opens with no prefilled
                        // fields.
                        cdadosexistentes.Clear();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Acr.UserDialogs.ToastConfig cconfig = new ToastConfig("USE O LEITOR DE CÓDIGO DE BARRAS OU DIGITE OS CAMPOS");
                            cconfig.BackgroundColor = System.Drawing.Color.DarkRed;
                            cconfig.SetDuration(3000);
                            UserDialogs.Instance.Toast(cconfig);
                        });
                    }
                }
                else
                {
                    // With ALL, the trimmed code is added here and again by the next step, so the
                    // list holds it twice.
                    cdadosexistentes.Add(e.Trim());
                }
                if (!cfalha)
                {
                    // Appends the full trimmed code after the split pieces.
                    cdadosexistentes.Add(e.Trim());
                }
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte,true, "coletar", cdadosexistentes, 1), true).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte,true, "coletar", cdadosexistentes, 1), true).ConfigureAwait(true);
                    });
                }
            }
            else
            {
                // Empty or blank read: the toast is shown and the page still opens, with an empty
                // list and no push animation.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Acr.UserDialogs.ToastConfig cconfig = new ToastConfig("USE O LEITOR DE CÓDIGO DE BARRAS OU DIGITE OS CAMPOS");
                    cconfig.BackgroundColor = System.Drawing.Color.DarkRed;
                    cconfig.SetDuration(3000);
                    UserDialogs.Instance.Toast(cconfig);
                });
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte,true, "coletar", cdadosexistentes, 1), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new MetadadosDocumentos(cdocumentoAtivo, idpasta, cnomedocumento, clistan, dadoscoleta, 0, 0, csuporte,true, "coletar", cdadosexistentes, 1), false).ConfigureAwait(true);
                    });
                }
            }
        }
    }
}
#pragma warning restore IDE0044 // Adicionar modificador somente leitura
#pragma warning restore CS0246 // O nome do tipo ou do namespace 'typenamespace' não pôde ser encontrado (você está esquecendo um using ou uma referência de assembly?)
