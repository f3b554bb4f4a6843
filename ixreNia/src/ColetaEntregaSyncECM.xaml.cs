/*
 * A page that lists pending deliveries and pickups in a Syncfusion data grid, grouped by the first
 * entry of the static column list, with a search bar and reload and start buttons. OnAppearing
 * rebuilds the whole layout through CriaGridECM and subscribes the handlers, and OnDisappearing
 * unsubscribes them, so every appearance starts from a new grid. A tap on a record and an attempt
 * to collapse a group both select a row by counting the grid's row indexes by hand. Collapsed
 * groups are expanded again at once. The shared botaoclick flag stops the buttons from running
 * twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data.Extensions;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms.Renderers;
using Syncfusion.Data;
using ixreNia;
using Xamarin.Essentials;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColetaEntregaSyncECM : ContentPage
    {
        SfDataGrid gridcoleta;
        SearchBar searchBar;
        /// <summary>
        /// Mapping names of the grid columns, filled outside this page before it appears: entry 0
        /// is the grouping key and entry 1 becomes a zero-width column.
        /// </summary>
        public static List<string> ccolunas = new List<string>();
        /// <summary>
        /// Count shown in the title bar as "N NOTAS PENDENTES"; it is read after each load of the
        /// collection.
        /// </summary>
        public static int cContadorNotas { get; set; }
        /// <summary>
        /// Re-entry guard shared by both buttons; set when a click starts and cleared when its work
        /// ends.
        /// </summary>
        private bool botaoclick = false;
        readonly BoxView batualizando = new BoxView();
        readonly Label actat1 = new Label();
        readonly Label actat2 = new Label();
        readonly BoxView btit = new BoxView();
        readonly Label titulogrid = new Label();
        readonly ActivityIndicator actatualizando = new ActivityIndicator();
        readonly Button bAtualizar = new Button();
        readonly Button biniciar = new Button();
        readonly SearchBar procurar = new SearchBar();

        /// <summary>
        /// Only sets the title and toolbar icon; the content is built in OnAppearing, so Content is
        /// null until the first appearance.
        /// </summary>
        public ColetaEntregaSyncECM()
        {
            this.Title = "Entregas/Coletas";
            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            });
        }
        private void CriaGridECM()
        {
            StackLayout stlc = new StackLayout
            {
                BackgroundColor = Color.WhiteSmoke
            };
            // Row 0 holds the title bar or, while reloading, the red banner; row 1 holds the
            // search bar, row 2 the data grid filling the remaining height, row 3 a 10-unit gap
            // and row 4 the buttons. The fixed 60-wide middle column holds the spinner.
            Grid grid = new Grid
            {
                Margin = new Thickness(10, 10, 10, 10),
                RowDefinitions =
                   {
                      new RowDefinition {Height = 40},
                      new RowDefinition {Height = 40},
                      new RowDefinition {Height=new GridLength(1, GridUnitType.Star)},
                      new RowDefinition {Height = 10},
                      new RowDefinition { Height =50 }
                   },
                ColumnDefinitions =
                      {
                          new ColumnDefinition(),
                          new ColumnDefinition {Width=60},
                          new ColumnDefinition(),
                      }
            };
            // The -10 margins cancel the grid's 10-unit margin, so the banner and title bar reach
            // the page edges and top.
            batualizando.Margin = new Thickness(-10, -10, -10, 0);
            batualizando.BackgroundColor = Color.FromHex("#B22222");
            batualizando.IsVisible = false;
            actatualizando.HorizontalOptions = LayoutOptions.CenterAndExpand;
            actatualizando.WidthRequest = 60;
            actatualizando.IsRunning = true;
            actatualizando.Color = Color.White;
            actat1.Text = "ATUALIZANDO";
            actat1.HorizontalOptions = LayoutOptions.Center;
            actat1.VerticalOptions = LayoutOptions.Center;
            actat1.TextColor = Color.White;
            actat1.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            actat1.BackgroundColor = Color.Transparent;
            actat1.IsVisible = false;
            actat2.Text = "INFORMAÇÕES";
            actat2.HorizontalOptions = LayoutOptions.Center;
            actat2.VerticalOptions = LayoutOptions.Center;
            actat2.TextColor = Color.White;
            actat2.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            actat2.BackgroundColor = Color.Transparent;
            actat2.IsVisible = false;

            btit.Margin = new Thickness(-10, -10, -10, 0);
            btit.BackgroundColor = Color.CornflowerBlue;

            titulogrid.Margin = new Thickness(0, -10, 10, 0);
            titulogrid.TextColor = Color.White;
            titulogrid.FontAttributes = FontAttributes.Bold;
            titulogrid.BackgroundColor = Color.CornflowerBlue;
            titulogrid.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            titulogrid.VerticalOptions = LayoutOptions.Center;
            titulogrid.HorizontalOptions = LayoutOptions.Center;

            procurar.CancelButtonColor = Color.Red;
            procurar.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            procurar.TextColor = Color.Black;
            procurar.BackgroundColor = Color.White;
            procurar.Placeholder = "Localizar";
            procurar.PlaceholderColor = Color.Gray;

            gridcoleta = new SfDataGrid();

            viewmodel viewModel = new viewmodel();
            // Throws if ccolunas is empty; grouping on entry 0 is what the row counting in
            // coletaselecionada and dataGrid_GroupCollapsing assumes.
            gridcoleta.GroupColumnDescriptions.Add(new GroupColumnDescription()
            {
                ColumnName = ccolunas[0]
            });
            gridcoleta.QueryRowHeight += new QueryRowHeightEventHandler(this.DataGrid_QueryRowHeight);
            // The grouped column is hidden because its value is already shown in each group
            // caption.
            gridcoleta.ShowColumnWhenGrouped = false;
            gridcoleta.AutoExpandGroups = true;
            gridcoleta.AllowGroupExpandCollapse = true;
            gridcoleta.SelectionController = new CustomSelectionController(gridcoleta);
            gridcoleta.GridStyle = new cores();
            gridcoleta.ScrollingMode = ScrollingMode.PixelLine;
            gridcoleta.SelectionUnit = SelectionUnit.Row;
            gridcoleta.SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.Single;
            gridcoleta.IndentColumnWidth = 60;
            gridcoleta.AllowSorting = false;
            gridcoleta.AutoGenerateColumns = false;
            gridcoleta.ColumnSizer = ColumnSizer.Star;
            gridcoleta.ItemsSource = viewModel.GetDynamicCollection();
            gridcoleta.AllowPullToRefresh = true;
            // The command only clears IsBusy, so pulling ends the refresh spinner without
            // reloading any data.
            gridcoleta.PullToRefreshCommand = new Command(ExecutePullToRefreshCommand);
            for (int h = 0; h < ccolunas.Count; h++)
            {
                // Column 1 keeps a readable header with spaces but gets Width 0, so its data can
                // be filtered by the search without taking space on screen.
                if (h == 1)
                {
                    gridcoleta.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn()
                    {
                        HeaderText = ccolunas[h].ToUpper().Replace("_", " ").Trim(),
                        MappingName = ccolunas[h],
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextAlignment = TextAlignment.Start,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellTextSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        Width = 0
                    });
                }
                else
                {
                    gridcoleta.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn()
                    {
                        HeaderText = ccolunas[h].ToUpper().Replace("_", "").Trim(),
                        MappingName = ccolunas[h],
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextAlignment = TextAlignment.Start,
                        HeaderTextAlignment = TextAlignment.Center,
                        CellTextSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                    });
                }
            }
            gridcoleta.Columns[0].LoadUIView = true;
            // The default renderer is removed first so its key is free for the custom caption
            // renderer.
            gridcoleta.CellRenderers.Remove("CaptionSummary");
            gridcoleta.CellRenderers.Add("CaptionSummary", new GridCaptionSummaryCellRendererExt());
            // Captions show only the group key, with no item count.
            gridcoleta.GroupCaptionTextFormat = "{Key}";

            bAtualizar.Text = "ATUALIZAR";
            bAtualizar.BackgroundColor = Color.DarkGreen;
            bAtualizar.TextColor = Color.White;
            bAtualizar.CornerRadius = 8;
            // The negative inner margins stretch both buttons into the empty 60-wide middle
            // column.
            bAtualizar.Margin = new Thickness(0, 0, -30, 0);

            biniciar.Text = "INICIAR VIAGEM";
            biniciar.BackgroundColor = Color.DarkBlue;
            biniciar.TextColor = Color.White;
            biniciar.CornerRadius = 8;
            biniciar.Margin = new Thickness(-30, 0, 0, 0);

            titulogrid.Text = cContadorNotas + " NOTAS PENDENTES";
            Grid.SetRow(batualizando, 0);
            Grid.SetColumnSpan(batualizando, 3);
            Grid.SetRow(actat1, 0);
            Grid.SetColumn(actat1, 0);
            Grid.SetRow(actatualizando, 0);
            Grid.SetColumn(actatualizando, 1);
            Grid.SetRow(actat2, 0);
            Grid.SetColumn(actat2, 2);
            Grid.SetRow(btit, 0);
            Grid.SetColumnSpan(btit, 3);
            Grid.SetRow(titulogrid, 0);
            Grid.SetColumnSpan(titulogrid, 3);
            Grid.SetRow(procurar, 1);
            Grid.SetColumnSpan(procurar, 3);
            Grid.SetRow(gridcoleta, 2);
            Grid.SetColumnSpan(gridcoleta, 3);
            
            Grid.SetRow(bAtualizar, 4);
            Grid.SetColumn(bAtualizar, 0);
            Grid.SetRow(biniciar, 4);
            Grid.SetColumn(biniciar, 2);
            // Children added later are drawn on top, so the blue bar and title cover the banner,
            // spinner and labels; the reload hides the bar and title to reveal them.
            grid.Children.Add(batualizando);
            grid.Children.Add(actat1);
            grid.Children.Add(actatualizando);
            grid.Children.Add(actat2);
            grid.Children.Add(btit);
            grid.Children.Add(titulogrid);
            grid.Children.Add(procurar);
            grid.Children.Add(gridcoleta);
            grid.Children.Add(bAtualizar);
            grid.Children.Add(biniciar);
            stlc.Children.Add(grid);
            Content = stlc;
        }
        void ExecutePullToRefreshCommand()
        {
            gridcoleta.IsBusy = false;
        }
        void atualiza_clicked(object sender, EventArgs args)
        {
            // Ignores clicks while a reload is in progress.
            if (botaoclick)
                return;
            botaoclick = true;
            // The whole page is disabled until the dialog is answered and any reload ends; both
            // dialog branches re-enable it.
            Content.IsEnabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await UserDialogs.Instance.ConfirmAsync("CONFIRMA A ATUALIZAÇÃO DAS ENTREGAS/COLETAS", null, "Sim", "Não"))
                {                    
                    // Hiding the back button keeps the user on the page during the reload.
                    NavigationPage.SetHasBackButton(this, false);
                    actat1.IsVisible = true;
                    batualizando.IsVisible = true;
                    actat2.IsVisible = true;
                    actatualizando.IsVisible = true;
                    btit.IsVisible = false;
                    titulogrid.IsVisible = false;
                    // Awaiting yields to the UI loop, so the banner is drawn before the collection
                    // is rebuilt on the main thread.
                    await Task.Delay(2000);
                    viewmodel viewModel = new viewmodel();
                    // A new viewmodel and collection replace the grid's source, so grouping and
                    // the current search filter are applied again to the new rows.
                    gridcoleta.ItemsSource = viewModel.GetDynamicCollection();
                    actat1.IsVisible = false;
                    batualizando.IsVisible = false;
                    actat2.IsVisible = false;
                    actatualizando.IsVisible = false;
                    btit.IsVisible = true;
                    titulogrid.IsVisible = true;
                    titulogrid.Text = cContadorNotas + " NOTAS PENDENTES";
                    NavigationPage.SetHasBackButton(this, true);
                    botaoclick = false;
                    Content.IsEnabled = true;
                }
                else
                {
                    botaoclick = false;
                    Content.IsEnabled = true;
                }
                return;
            });
        }
        void iniciar_clicked(object sender, EventArgs args)
        {
            if (botaoclick)
                return;
            botaoclick = true;
            var selectedItems = this.gridcoleta.SelectedItems;
            botaoclick = false;
        }
        [Obsolete]
        void coletaselecionada(object sender, GridTappedEventsArgs e)
        {
            gridcoleta.ClearSelection();
            // The header and group caption rows carry no record; only a record's tap selects.
            if (!(e.RowData is IDictionary<string, object> cLinha))
                return;
            string cCodigoED = cLinha.Values.ToList()[0].ToString();
            int intRow = 1;
            var records = gridcoleta.View.Records;
            string cCodigoEDp = "";
            foreach (RecordEntry item in records)
            {
                var colunas = ((IDictionary<string, object>)item.Data).Values.ToList();
                if (cCodigoEDp != colunas[0].ToString())
                {
                    intRow = intRow + 1;
                    cCodigoEDp = colunas[0].ToString();
                }
                if (colunas[0].ToString() == cCodigoED)
                {
                    // Keeps being overwritten, so the last matching record wins.
                    gridcoleta.SelectedIndex = intRow;
                }
                intRow = intRow + 1;
            }
        }
        private void DataGrid_QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {
            // Only rows still at the default height are measured, so a height set in another way
            // is kept.
            if (e.Height != gridcoleta.RowHeight)
                return;
            // Row 0 is the header and keeps its height; every other row is sized by
            // SfDataGridHelpers.GetRowHeight to fit its word-wrapped cells.
            if (e.RowIndex != 0)
            {
                e.Height = SfDataGridHelpers.GetRowHeight(gridcoleta, e.RowIndex, null);
                e.Handled = true;
            }
        }
        void dataGrid_GroupCollapsed(object sender, GroupChangedEventArgs e)
        {
            // Re-expands each collapsed group, so groups always stay open and the row counting
            // stays valid.
            gridcoleta.ExpandGroup(e.Group);
        }
        /// <summary>
        /// Uses the collapse gesture as a group tap: it selects the last record of the group with
        /// the same counting as coletaselecionada, comparing the group key's text with each
        /// record's first value.
        /// </summary>
        void dataGrid_GroupCollapsing(object sender, GroupChangingEventArgs e)
        {
            gridcoleta.ClearSelection();
            string cCodigoED = e.Group.Key.ToString();
            int intRow = 1;
            var records = gridcoleta.View.Records;
            string cCodigoEDp = "";
            foreach (RecordEntry item in records)
            {
                var colunas = ((IDictionary<string, object>)item.Data).Values.ToList();
                if (cCodigoEDp != colunas[0].ToString())
                {
                    intRow = intRow + 1;
                    cCodigoEDp = colunas[0].ToString();
                }
                if (colunas[0].ToString() == cCodigoED)
                {
                    gridcoleta.SelectedIndex = intRow;
                }
                intRow = intRow + 1;
            }
        }
        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // The sender is stored because FilterColetas reads the search text from this field.
            searchBar = sender as SearchBar;
            if (gridcoleta.View != null)
            {
                gridcoleta.View.Filter = new Predicate<object>(this.FilterColetas);
                // Re-runs the predicate over all records after each keystroke.
                gridcoleta.View.RefreshFilter(false);
            }
        }
        /// <summary>
        /// Joins every column value with no separator and does a case-insensitive substring match,
        /// so values "AB" and "CD" match the search "bc". A null bar or text shows every row, and
        /// empty text also matches every row.
        /// </summary>
        bool FilterColetas(object obj)
        {
            var value = ((IDictionary<string, object>)obj).Values.ToList();
            string cTextoLinha = value[0].ToString();
            for (int hh = 1; hh < value.Count; hh ++)
            {
                cTextoLinha = cTextoLinha + value[hh].ToString();
            }
            if (searchBar == null || searchBar.Text == null)
            {
                return true;
            }
            else if (cTextoLinha.ToLower().Contains(searchBar.Text.ToLower()))
            {
                return true;
            }
            return false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content.IsEnabled = false;
            // Removing the handlers matters because the buttons and search bar are readonly and
            // reused: OnAppearing adds the handlers again, and without removal each click would
            // run once per earlier appearance.
            gridcoleta.GridTapped -= new GridTappedEventHandler(coletaselecionada);
            bAtualizar.Clicked -= atualiza_clicked;
            biniciar.Clicked -= iniciar_clicked;
            procurar.TextChanged -= OnFilterTextChanged;
            gridcoleta.GroupCollapsing -= dataGrid_GroupCollapsing;
            gridcoleta.GroupCollapsed -= dataGrid_GroupCollapsed;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Content is null on the first appearance, before CriaGridECM has run.
            if (Content != null)
                Content.IsEnabled = true;
            CriaGridECM();
            // Handlers are attached after CriaGridECM, because the grid is a new instance on each
            // appearance.
            gridcoleta.GridTapped += new GridTappedEventHandler(coletaselecionada);
            bAtualizar.Clicked += atualiza_clicked;
            biniciar.Clicked += iniciar_clicked;
            procurar.TextChanged += OnFilterTextChanged;
            gridcoleta.GroupCollapsing += dataGrid_GroupCollapsing;
            gridcoleta.GroupCollapsed += dataGrid_GroupCollapsed;
        }
    }
}
