/*
 * Lets the user pick which collections or deliveries of one document an occurrence applies to,
 * then opens the finalization page with the chosen entries. The constructor styles the list and
 * confirm button from the occurrence text and chooses single or multiple selection. The search box
 * drives a Syncfusion data source filter whose FilterChanged handler keeps filtroDadosEntrega
 * holding the normalized text of the rows still shown, and OnFilterTextChanged uses that list to
 * reselect matching rows. The select-all button toggles between selecting everything and clearing,
 * and bconfirma gathers the selection, falls back to the only record when nothing is chosen, and
 * navigates on the main thread.
 */
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [System.ComponentModel.DesignTimeVisible(false)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridSelecaoEntrega : ContentView
    {
        /// <summary>
        /// Normalized entry texts handed to FinalizacaoSemOcorrencia; bconfirma rebuilds it from
        /// the current selection before navigating.
        /// </summary>
        List<string> listaEntregasSelecionadas;
        /// <summary>
        /// Normalized text of the rows the data source displays after the last filter pass,
        /// refilled by DataSource_FilterChanged.
        /// </summary>
        List<string> filtroDadosEntrega;
        string iddocumento;
        string cocorrencia;
        bool cocr, VerdadeAssinatura;
        /// <summary>
        /// Last search bar that raised a text change; FilterColetas reads its text, so it stays
        /// null until the first change.
        /// </summary>
        SearchBar searchBar;

        public GridSelecaoEntrega(string IdDocumento,string cOcorrencia,bool cOcrFim, bool cAssinatura)
        {
            listaEntregasSelecionadas = new List<string>();
            filtroDadosEntrega = new List<string>();
            cocorrencia = cOcorrencia;
            iddocumento = IdDocumento;
            cocr = cOcrFim;
            VerdadeAssinatura = cAssinatura;
            ClasseAssessoria.cBotaoClick = 1;
            InitializeComponent();
            // A returned delivery gets a red selection and confirm button, and any occurrence
            // other than returned or normal delivery gets yellow, so a normal delivery keeps the
            // colors set in XAML.
            if (cOcorrencia == "80 - COLETA ENTREGA DEVOLVIDA") {
                listViewEntrega.SelectionBackgroundColor = Color.FromHex("#f9cdd4");
                bConfirma.BackgroundColor = Color.DarkRed;
            }
            if(cOcorrencia != "80 - COLETA ENTREGA DEVOLVIDA" && cOcorrencia != "01 - ENTREGA REALIZADA NORMALMENTE")
            {

                listViewEntrega.SelectionBackgroundColor = Color.FromHex("#ffee58");
                bConfirma.BackgroundColor = Color.Yellow;
                bConfirma.TextColor = Color.Black;
                bConfirma.BorderColor = Color.DarkRed;
                bConfirma.BorderWidth = 1;
            }
            // Only a normal delivery with cocr set restricts the choice to one row and hides
            // select-all; every other combination allows several rows.
            if (cocr && cOcorrencia == "01 - ENTREGA REALIZADA NORMALMENTE")
            {
                bselecionartodos.IsVisible = false;
                listViewEntrega.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;
            }
            else {
                bselecionartodos.IsVisible = true;
                listViewEntrega.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            }

        }
        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            this.searchBar = sender as SearchBar;
            // Select-all is disabled while a filter text is applied to the data source. The
            // filter runs first, so filtroDadosEntrega holds the rows of the text just typed.
            if (listViewEntrega.DataSource != null)
            {
                listViewEntrega.DataSource.Filter = FilterColetas;
                listViewEntrega.DataSource.RefreshFilter();
                bselecionartodos.IsEnabled = filterText.Text == null || filterText.Text.Length == 0;
            }
            else
                bselecionartodos.IsEnabled = true;

            // Each text change flips the select-all state: rows marked by the button or a previous
            // change are cleared; otherwise the rows matching the filter, or all rows when the box
            // is empty, are selected and the button switches to clearing.
            if (bselecionartodos.Text == "Desmarcar Todos")
            {
                listViewEntrega.SelectedItems.Clear();
                bselecionartodos.Text = "Selecionar Todos";
            }
            else {
                if (filterText.Text != null && filterText.Text.Length > 0)
                {
                    listViewEntrega.SelectedItems.Clear();
                    // Compares every source item, normalized the same way as filtroDadosEntrega,
                    // against each filtered row text; a match assigns that source item to
                    // SelectedItem.
                    dynamic dados = viewmodel.ItemsSource;
                    for (int i = 0; i < dados.Count; i++)
                    {
                        for (int b = 0; b < filtroDadosEntrega.Count; b++)
                        {
                            if (GetDados.FixApiResponseString(dados[i].ToString()) == filtroDadosEntrega[b])
                            {
                                listViewEntrega.SelectedItem = viewmodel.ItemsSource[i];
                            }
                        }
                    }
                }
                else
                {
                     listViewEntrega.SelectAll();
                }
                bselecionartodos.Text = "Desmarcar Todos";
            }

        }


        /// <summary>
        /// Predicate the data source calls for each item: with no search text every item passes;
        /// otherwise an item passes when its ToString contains the text ignoring case, e.g. "abc"
        /// matches "NF ABC-1".
        /// </summary>
        private bool FilterColetas(object obj)
        {
            if (this.searchBar == null || this.searchBar.Text == null || this.searchBar.Text.Length == 0)
            {
                // With an empty search the handler is detached, so filtroDadosEntrega keeps its
                // last contents.
                listViewEntrega.DataSource.FilterChanged -= new NotifyCollectionChangedEventHandler(DataSource_FilterChanged);
                return true;
            }

            try
            {
                // Removing before adding keeps a single FilterChanged subscription even though the
                // predicate runs once per item on every refresh; removing a handler that was never
                // added does nothing.
                listViewEntrega.DataSource.FilterChanged -= new NotifyCollectionChangedEventHandler(DataSource_FilterChanged);
            }
            catch {

            }
            listViewEntrega.DataSource.FilterChanged += new NotifyCollectionChangedEventHandler(DataSource_FilterChanged);

            if (obj.ToString().ToLower().Contains(searchBar.Text.ToLower()))
            {
                return true;
            }
            return false;
        }

        void DataSource_FilterChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt from scratch after each filter change so it lists only the rows now
            // displayed.
            filtroDadosEntrega.Clear();
            foreach (var item in (sender as DataSource).DisplayItems)
            {
                filtroDadosEntrega.Add(GetDados.FixApiResponseString(item.ToString()));
            }
        }

        void bSelecionarTodos_Clicked(object sender, EventArgs e)
        {
            if (bselecionartodos.Text == "Desmarcar Todos")
            {
                listaEntregasSelecionadas.Clear();
                listViewEntrega.SelectedItems.Clear();
                bselecionartodos.Text = "Selecionar Todos";
            }
            else
            {
                // Selecting all also appends the normalized JSON of each record returned for this
                // document; the clear branch above empties the list again.
                List<DadosColetaEntrega> getdadoscoleta = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(iddocumento), 1, 999);

                for (int i = 0; i < getdadoscoleta.Count; i++)
                {
                    listaEntregasSelecionadas.Add(GetDados.FixApiResponseString(getdadoscoleta[i].jsonColeta));
                }
                listViewEntrega.SelectAll();
                bselecionartodos.Text = "Desmarcar Todos";
            }
        }
        async void bconfirma(object sender, EventArgs e)
        {
            // Started empty so the list reflects only the rows selected at confirm time, not what
            // select-all appended.
            listaEntregasSelecionadas.Clear();
            for (int i = 0; i < listViewEntrega.SelectedItems.Count; i++) {
                int indexDescricao = listViewEntrega.DataSource.DisplayItems.IndexOf(i);
                if(indexDescricao != 0)
                listaEntregasSelecionadas.Add(GetDados.FixApiResponseString(listViewEntrega.SelectedItems[i].ToString()));
            }
            List<DadosColetaEntrega> getdadoscoleta = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(iddocumento), 1, 999);

            // With several records, confirming requires a selection; the alert is shown on the
            // main thread and no navigation happens.
            if (listaEntregasSelecionadas.Count == 0 && getdadoscoleta.Count > 1)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await Application.Current.MainPage.DisplayAlert(null, "FAVOR SELECIONAR A ENTREGA/COLETA PARA PROSSEGUIR", "FECHAR").ConfigureAwait(false);
                });
                return;
            }

            // A single record needs no choice: with one record and no selection, that record's
            // jsonColeta goes into the list unnormalized. With zero records and no selection the
            // list stays empty and navigation still happens.
            if (getdadoscoleta.Count == 1 && listaEntregasSelecionadas.Count == 0) {
                listaEntregasSelecionadas.Add(getdadoscoleta[0].jsonColeta);
            }

            if (getdadoscoleta.Count > 1 && listaEntregasSelecionadas.Count == 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(null, "FAVOR SELECIONAR A ENTREGA/COLETA PARA PROSSEGUIR", "FECHAR");
            }
            else
            {
                // PushAsync touches the UI, so it runs directly when already on the main thread
                // and is marshalled there otherwise; both paths pass the same list instance.
                if (MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new FinalizacaoSemOcorrencia(listaEntregasSelecionadas, cocorrencia,iddocumento,cocr,VerdadeAssinatura), false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new FinalizacaoSemOcorrencia(listaEntregasSelecionadas, cocorrencia, iddocumento, cocr, VerdadeAssinatura), false).ConfigureAwait(true);
                    });
                }
            }
        }
    }
}
