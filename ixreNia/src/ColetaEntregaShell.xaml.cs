using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    /// <summary>
    /// Pairs an item with a selection flag.
    /// </summary>
    public class SelectableData<T>
    {      
        public T Data { get; set; }
        public bool Selected { get; set; }
    }
   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColetaEntregaShell : ContentPage
    {
        //Parametros da tela
        public static int cdocumentoAtivo { get; set; } = 0; // número do documento selecionado na tela anterior
        private int idpasta { get; set; } = 0; // pasta do documento selecionado na tela anterior
        private string cnomedocumento { get; set; } // nome do documento
        private List<DadosMetadados> clistan { get; set; } // Metadados do documento selecionado na tela anterior
        private int cinibi { get; set; } // verifica se tem unica viagem
        private int cgrid { get; set; } // verifica se pode selecionar varios documentos de uma unica vez
        private bool csuporte { get; set; } // verifica se é suporte ou se e remessa normal (true = suporte)
        public static bool teladeentrega { get; set; } = false;        
        private List<DadosColetaEntrega> cDadosColetados = new List<DadosColetaEntrega>();
        private List<DadosColetaEntrega> cDadosEmTransito = new List<DadosColetaEntrega>();
        private List<DadosColeta> cdadoscoleta = new List<DadosColeta>();
        private List<DadosColetaEntrega> cDadosFinal = new List<DadosColetaEntrega>();
        private int tipobarcode;
        private SfTabView tabView = new SfTabView();
        private TabItemCollection tabItems = new TabItemCollection();
        private Label lincluir = new Label();
        private Label ltransito = new Label();
        private Label lfinalizado = new Label();

        public ColetaEntregaShell(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListaC, int cInibi = 0, int cGrid = 0, bool suporte = false, int TipoBarcode = 0)
        {
            InitializeComponent();

            try
            {
                // Removing before adding keeps exactly one subscription, so the handler runs once
                // per change. Removing a handler that was never added does not throw.
                tabView.SelectionChanged -= Handle_SelectionChanged;
            }
            catch { }

            tabView.SelectionChanged += Handle_SelectionChanged;
            
            Title = "Entrega/Coleta";

            var toolbarItem = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            };

            ToolbarItems.Add(toolbarItem);

            // Row 0 holds the tabs and takes the remaining height. Row 1 is a fixed 24-unit strip
            // with one count label in each of the three equal columns.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(24) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { },
                    new ColumnDefinition { },
                    new ColumnDefinition { },
                }
            };

            // These fields are set before SelectedIndex is assigned below, so a SelectionChanged
            // raised during construction reads the current document. cdocumentoAtivo is static, so
            // the most recently constructed page sets it for every instance.
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListaC;
            cinibi = cInibi;
            cgrid = cGrid;
            csuporte = suporte;
            tipobarcode = TipoBarcode;

            var boxView = new BoxView
            {
                BackgroundColor = Color.CadetBlue
            };

            lincluir.HorizontalTextAlignment = TextAlignment.Center;
            lincluir.TextColor = Color.White;
            lincluir.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            lincluir.FontAttributes = FontAttributes.Bold;

            ltransito.HorizontalTextAlignment = TextAlignment.Center;
            ltransito.TextColor = Color.White;
            ltransito.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            ltransito.FontAttributes = FontAttributes.Bold;

            lfinalizado.HorizontalTextAlignment = TextAlignment.Center;
            lfinalizado.TextColor = Color.White;
            lfinalizado.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            lfinalizado.FontAttributes = FontAttributes.Bold;

            //Tabview
            tabView.Margin = new Thickness(0,-10,0,0);
            tabView.VisibleHeaderCount = 3; // número de tabs apresentadas na tela
            tabView.DisplayMode = TabDisplayMode.ImageWithText; // mostra a imagem e o texto na tab
            tabView.TabHeaderPosition = TabHeaderPosition.Bottom; // tabs na parte de baixo
            // Reset so the page always opens on the first tab.
            ClasseAssessoria.cBotaoClick = 0; // botão selecionado na coleta
            tabView.SelectedIndex = ClasseAssessoria.cBotaoClick;
            tabView.TabHeaderBackgroundColor = Color.CadetBlue; // cor de fundo das tabs
            if (ClasseAssessoria.ehtablet)
            {
                tabView.TabHeight = 90; // altura das tabs
            }
            else
            {
                tabView.TabHeight = 60; // altura das tabs
            }

            var indicatorsetting = new SelectionIndicatorSettings
            {
                Color = Color.Blue, // cor do indicado de selecionado da tab
                Position = SelectionIndicatorPosition.Fill, // posição do indicator
                StrokeThickness = 0 // Thickness da borda
            };
            tabView.SelectionIndicatorSettings = indicatorsetting;

            //tabView Item 0
            var tabItem = new SfTabItem
            {
                Title = "Embarcados", // titulo do item 0
                TitleFontColor = Color.White, // fonte do item 0
                SelectionColor = Color.Yellow, // cor de seleção do item 0
            };
            if (ClasseAssessoria.ehtablet)
            {
                tabItem.TitleFontSize = 20; // tamanho da fonte
            }
            else
            {
                tabItem.TitleFontSize = 12; // tamanho da fonte
            }
            tabItem.TitleFontAttributes = FontAttributes.Bold; // atributo da fonte

            tabItem.ImageSource = "tabfeedbranco.png"; // imagem do item 0

            tabItems.Add(tabItem);

            //tabView Item 1
            var tabItem1 = new SfTabItem
            {
                Title = "Em Trânsito", // titulo do item 1
                TitleFontColor = Color.White, // fonte do item 1
                SelectionColor = Color.Yellow, // cor de seleção do item 1
            };

            if (ClasseAssessoria.ehtablet)
            {
                tabItem1.TitleFontSize = 20; // tamanho da fonte
            }
            else
            {
                tabItem1.TitleFontSize = 12; // tamanho da fonte
            }

            tabItem1.ImageSource = "caminhaopreto.png"; // imagem do item 1

            tabItems.Add(tabItem1);

            //tabView Item 2
            var tabItem2 = new SfTabItem
            {
                Title = "Realizadas", // titulo do item 2
                TitleFontColor = Color.White, // fonte do item 2
                SelectionColor = Color.Yellow, // cor de seleção do item 2
            };

            if (ClasseAssessoria.ehtablet)
            {
                tabItem2.TitleFontSize = 20; // tamanho da fonte
            }
            else
            {
                tabItem2.TitleFontSize = 12; // tamanho da fonte
            }

            tabItem2.ImageSource = "entreguepreto.png"; // imagem do item 2

            tabItems.Add(tabItem2);

            tabView.Items = tabItems; // atualiza os items
            
            Grid.SetRow(tabView, 0);
            Grid.SetColumnSpan(tabView, 3);

            Grid.SetRow(boxView, 1);
            Grid.SetColumnSpan(boxView, 3);

            Grid.SetRow(lincluir, 1);
            Grid.SetColumn(lincluir, 0);
            Grid.SetRow(ltransito, 1);
            Grid.SetColumn(ltransito, 1);
            Grid.SetRow(lfinalizado, 1);
            Grid.SetColumn(lfinalizado, 2);

            grid.Children.Add(tabView);
            grid.Children.Add(boxView);
            grid.Children.Add(lincluir);
            grid.Children.Add(ltransito);
            grid.Children.Add(lfinalizado);
            

            Content = grid; // atualiza o content
        }

        private void Handle_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {            
            // Each tab reloads its rows from the database and rebuilds its page on every
            // selection, so a tab never shows stale data. Status codes by tab: 0 → 0, 1 → 1, 2 →
            // 3. Status 2 is never listed here.
            if (e.Index == 0)
            {
                //Coletado
                cDadosColetados = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 999);               
                ClasseAssessoria.cBotaoClick = 0;
                // A white icon marks the selected tab; the others use dark icons.
                tabItems[0].ImageSource = "tabfeedbranco.png";
                tabItems[1].ImageSource = "caminhaopreto.png";
                tabItems[2].ImageSource = "entreguepreto.png";
                tabItems[0].Content = new ColetaEntrega(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosColetados, cdadoscoleta, 0, 0, csuporte, "Coleta", tipobarcode); //caminho feed e coleta
            }

            if (e.Index == 1)
            {
                //Em Transito
                cDadosEmTransito = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 1, 999);                
                ClasseAssessoria.cBotaoClick = 1;
                tabItems[0].ImageSource = "tabfeed.png";
                tabItems[1].ImageSource = "caminhaobranco.png";
                tabItems[2].ImageSource = "entreguepreto.png";
                // ColetaTransito also receives cDadosColetados, which holds whatever the first tab
                // or OnAppearing loaded last.
                tabItems[1].Content = new ColetaTransito(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosEmTransito, cDadosColetados, cdadoscoleta, 0, 0, csuporte, "transito");
            }

            if (e.Index == 2)
            {              
                //Entrega Finalizada
                cDadosFinal = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 3, 999);                
                // cBotaoClick holds the status code, not the tab index, so the third tab sets it
                // to 3 rather than 2.
                ClasseAssessoria.cBotaoClick = 3;
                tabItems[0].ImageSource = "tabfeed.png";
                tabItems[1].ImageSource = "caminhaopreto.png";
                tabItems[2].ImageSource = "entregue.png";
                tabItems[2].Content = new ColetaFinalizada(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosFinal, 0, 0, csuporte, "transito");
            }
        }

        private async Task<bool> prepararentrega(string nrodocumento)
        {
            // The using declaration disposes the loading dialog when the method returns, on every
            // path.
            using var dialog = UserDialogs.Instance.Loading("Transmitindo os dados informados", null, null, true);

            // The short delay gives the loading dialog time to appear before the synchronous
            // database work.
            await Task.Delay(500).ConfigureAwait(true);
            
            // This local shadows the cdadoscoleta field. The query uses status 0 with third
            // argument 0, while the tabs pass 999.
            List<DadosColetaEntrega> cdadoscoleta = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 0);

            if (cdadoscoleta.Count != 0)
            {
                string cJSONFinal = "[";

                // Joins the stored JSON fragments with commas. Example: fragments {a} and {b} give
                // "[{a},{b}". The closing bracket is added after minusculajson, then the result is
                // wrapped as {coleta:[{a},{b}]}.
                for (int i = 0; i < cdadoscoleta.Count; i++)
                {
                    if (cJSONFinal == "[")
                    {
                        cJSONFinal = "[" + cdadoscoleta[i].jsonColeta;
                    }
                    else
                    {
                        cJSONFinal = cJSONFinal + "," + cdadoscoleta[i].jsonColeta;
                    }
                }

                cJSONFinal = ClasseAssessoria.minusculajson(cJSONFinal) + "]";

                cJSONFinal = "{coleta:" + cJSONFinal + "}";

                // Any exception from Transmitir is swallowed and the rows are then left unmarked,
                // so they are sent again; the method always returns true. With no rows, nothing
                // is sent and nothing is marked.
                try
                {
                    await PostDados.Transmitir("00 - COLETA REALIZADA", "EMBARQUE INICIADO", "INDISPONIVEL", cJSONFinal, null, null, null, nrodocumento, "", true, "APROVADO MANUAL").ConfigureAwait(true);                    

                    SqlLiteDadosColetaEntrega.AlterarColetaTransmitida(cdocumentoAtivo, 1);
                }
                catch { }
            }

            return true;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Bottom strip counts: status 0 under the first tab, 1 under the second, 3 under the
            // third.
            string cretornov = SqlLiteDadosColetaEntrega.GetContagemColetaEntrega(cdocumentoAtivo, 0);
            lincluir.Text = cretornov.ToString();
            cretornov = SqlLiteDadosColetaEntrega.GetContagemColetaEntrega(cdocumentoAtivo, 1);
            ltransito.Text = cretornov.ToString();
            // This must load before the tab switch below, because the first tab's page is built
            // from cdadoscoleta.
            cdadoscoleta = SqlLiteDadosColeta.GetDadosDocumentoSelecionado(cdocumentoAtivo);

            // Reset before the tabs below are rebuilt, since DadosColetaViewModel reads it.
            teladeentrega = false; //utilizado para pular a etapa da tela de documentos

            // cretornov now holds the in-transit count (status 1). When nothing is in transit the
            // page opens on the first tab; otherwise it opens on "Em Trânsito".
            if (cretornov.Trim() == "0")
            {
                cDadosColetados = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 999);
                ClasseAssessoria.cBotaoClick = 0;
                // Assigning the index that is already selected may not raise SelectionChanged, so
                // the selected tab's page is rebuilt here by hand, in both branches.
                if (tabView.SelectedIndex == 0)
                {
                    tabItems[0].Content = new ColetaEntrega(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosColetados, cdadoscoleta, 0, 0, csuporte, "Coleta", tipobarcode); //caminho feed e coleta
                    tabItems[1].Content = null;
                }
                else
                {
                    tabView.SelectedIndex = 0;
                    tabItems[1].Content = null;
                }
            }
            else
            {
                if (tabView.SelectedIndex == 1)
                {
                    cDadosEmTransito = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 1, 999);
                    ClasseAssessoria.cBotaoClick = 1;
                    tabItems[1].Content = new ColetaTransito(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosEmTransito, cDadosColetados, cdadoscoleta, 0, 0, csuporte, "transito");
                }
                tabView.SelectedIndex = 1;
            }
                     
            cretornov = SqlLiteDadosColetaEntrega.GetContagemColetaEntrega(cdocumentoAtivo, 3);
            lfinalizado.Text = cretornov.ToString();

            // Re-enables the content that OnDisappearing disabled.
            Content.IsEnabled = true; // habilita a tela
            ColetaEntrega.ctapped = false;

            //Apaga a pilha de navegação para evitar alguns códigos bugados
            List<string> ListaNavegacao = new List<string>();
            // Walks from the top of the stack down to index 1 and stops at ListaDocumentos. Index
            // 0 is never examined. ListaNavegacao[0] is the top page's type and [1] is the type
            // just below it.
            for (int i = Application.Current.MainPage.Navigation.NavigationStack.Count - 1; i > 0; i--)
            {
                if (Application.Current.MainPage.Navigation.NavigationStack[i].GetType().Equals(typeof(ListaDocumentos)))
                {
                    break;
                }
                else
                {
                    ListaNavegacao.Add(Application.Current.MainPage.Navigation.NavigationStack[i].GetType().FullName);
                }
            }
            if (ListaNavegacao.Count > 1)
            {
                // Example: stack [Root, ListaDocumentos, ColetaEntregaShell, ColetaEntregaShell]
                // gives list [Shell, Shell], so the page at index Count - 2 (the older Shell copy)
                // is removed. The removal is posted to the main thread so it runs after
                // OnAppearing returns.
                if (ListaNavegacao[0] == ListaNavegacao[1])
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                    });
                }
            }
        }

        protected override void OnDisappearing()
        {            
            base.OnDisappearing();
            
            // Disabled while hidden so taps are ignored; OnAppearing enables it again.
            Content.IsEnabled = false; // desabilita a tela do content
        }

        private async void PopUntilDestination(Type DestinationPage)
        {
            var CurrentPageIndexInStack = Application.Current.MainPage.Navigation.NavigationStack.Count - 2; // excluindo a tela atual

            var lastItemNav = 0; // inicializa a variável

            // Counts the pages between the current page and DestinationPage. Example: stack [Root,
            // A, Dest, B, C, this] starts at index 4 and stops at index 2, giving lastItemNav = 2.
            // If Dest is absent, it counts down to index 1.
            for (int i = CurrentPageIndexInStack; i > 0; i--) // percorre toda o stack de navegação
            {
                if (Application.Current.MainPage.Navigation.NavigationStack[i].GetType().Equals(DestinationPage)) // compara com a página anterior
                {
                    break; // chegou no destino desejado (lastItemNav não foi incrementada com o valor da pagina atual ou segunda pagina)
                }

                lastItemNav++;
            }

            for (int i = 0; i < lastItemNav; i++) // remove todo as paginas no caminho até chegar a pagina desejada
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {                    
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                });
            }

            // Queued after the removals above, so the pop runs after them. false disables the
            // animation.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true); // remove a pagina atual
            });
        }
    }
}
