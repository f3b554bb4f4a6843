/*
 * Switches one container, conteudosolicitado, between three views of the active document's
 * collection rows: collect, in transit and finished. Each switch restyles three buttons so that
 * the chosen one shows yellow bold text on blue, and stores the choice in
 * ClasseAssessoria.cBotaoClick. OnAppearing reloads the row lists from SQLite into fields, sets
 * the badge counts and opens the in-transit view if the list fetched with status argument 1 is
 * non-empty; otherwise it opens the collect view. Opening the in-transit view may first join the
 * stored JSON of the collected rows and post it through PostDados.Transmitir. OnAppearing also
 * removes a duplicate copy of this page from the navigation stack.
 */
using Acr.UserDialogs;
using Syncfusion.XForms.BadgeView;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class ColetaEntregaShell2 : ContentPage
    {

        /// <summary>
        /// Static, so every instance shares it, and constructing a new page overwrites it. Every
        /// SQLite query in this page is keyed on it.
        /// </summary>
        public static int cdocumentoAtivo { get; set; }
        int idpasta { get; set; }
        string cnomedocumento { get; set; }
        List<DadosMetadados> clistan { get; set; }
        int cinibi { get; set; }
        int cgrid { get; set; }
        bool csuporte { get; set; }
        int tipobarcode { get; set; }
        /// <summary>
        /// Static flag that the constructor and each OnAppearing reset to false. Nothing in this
        /// page reads it.
        /// </summary>
        public static bool teladeentrega { get; set; }
        /// <summary>
        /// These three lists are refilled on each OnAppearing, and ColetaEmTransito reads them as
        /// they were loaded then. They start empty, so before the first appearance their counts are
        /// zero.
        /// </summary>
        private List<DadosColetaEntrega> cDadosColetados = new List<DadosColetaEntrega>();
        private List<DadosColetaEntrega> cDadosEmTransito = new List<DadosColetaEntrega>();
        private List<DadosColeta> cdadoscoleta = new List<DadosColeta>();

        /// <summary>
        /// Only stores the arguments. The optional ones default to 0 or false when callers omit
        /// them.
        /// </summary>
        public ColetaEntregaShell2(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListaC, int cInibi = 0, int cGrid = 0, bool suporte = false, int TipoBarcode = 0)
        {
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListaC;
            cinibi = cInibi;
            cgrid = cGrid;
            csuporte = suporte;
            tipobarcode = TipoBarcode;

            // Mostrando o botão de volta
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);

            InitializeComponent();

            teladeentrega = false;

            // Toolbar item with an icon and no command, so tapping it does nothing.
            ToolbarItem toolbarItem = new ToolbarItem()
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            };
            ToolbarItems.Add(toolbarItem);
        }

        /// <summary>
        /// The collect view is rebuilt by Coletar from a fresh query, so it shows the status change
        /// made just above. The badges and the cached field lists keep their old values until the
        /// next OnAppearing.
        /// </summary>
        void coleta_Clicked(System.Object sender, System.EventArgs e)
        {
            //Tirar do transito todos os itens da coleta atual

            SqlLiteDadosColetaEntrega.AlteraStatusTodasColetas(cdocumentoAtivo, 9, 0);
            ClasseAssessoria.cBotaoClick = 0;
            Coletar();
        }

        void iniciar_Clicked(System.Object sender, System.EventArgs e)
        {
            // ColetaEmTransito is async void, so this handler returns before any transmission
            // finishes, and an exception it throws is not seen here.
            ColetaEmTransito();
        }

        /// <summary>
        /// Returns true whenever it completes: when there are no rows, after a successful post, and
        /// after a failed post. A caller therefore cannot tell these cases apart from the result.
        /// Disposing the using block closes the loading dialog on every exit path.
        /// </summary>
        private async Task<bool> prepararentrega(string nrodocumento)
        {
            using (UserDialogs.Instance.Loading("Transmitindo os dados informados"))
            {
                await Task.Delay(500).ConfigureAwait(true);   //simulando um delay para nao retornar os dados da tabela     

                // Unlike the other queries, which pass 999, this one passes 0 as the third
                // argument, so its row set can differ from cDadosColetados.
                var clistadadoscoleta = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 0);

                if (clistadadoscoleta.Count != 0)
                {
                    // Builds a JSON array from each row's jsonColeta fragment. With fragments A
                    // and B the string goes "[", then "[A", then "[A,B"; minusculajson is applied,
                    // and then "]" and the wrapper give "{coleta:[A,B]}". If the first fragment is
                    // empty, json is still "[", so the next fragment is appended without a leading
                    // comma.
                    string json = "[";
                    for (int k = 0; k < clistadadoscoleta.Count; k++)
                    {
                        if (json == "[")
                        {
                            json = "[" + clistadadoscoleta[k].jsonColeta;
                        }
                        else
                        {
                            json = json + "," + clistadadoscoleta[k].jsonColeta;
                        }
                    }
                    // minusculajson runs before the closing bracket is added, so only the opening
                    // bracket and the fragments pass through it.
                    json = ClasseAssessoria.minusculajson(json);
                    json = json + "]";

                    json = "{coleta:" + json + "}";

                    try
                    {
                        // The rows are marked as transmitted only when Transmitir succeeds; on a
                        // failure they stay unmarked and are sent again on the next visit.
                        await PostDados.Transmitir("00 - COLETA REALIZADA", "EMBARQUE INICIADO", "INDISPONIVEL", json, 
                            null, null, null, nrodocumento, "", true, "APROVADO MANUAL").ConfigureAwait(true);

                        // Marks every row of the document with 1, which is what ColetaEmTransito
                        // later sums in coletatrasmitida.
                        SqlLiteDadosColetaEntrega.AlterarColetaTransmitida(cdocumentoAtivo, 1);
                    }
                    catch
                    {

                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Stores 3 in cBotaoClick. OnAppearing never chooses that value; it recomputes the choice
        /// as 0 or 1 from the data.
        /// </summary>
        void finalizada_Clicked(System.Object sender, System.EventArgs e)
        {
            ClasseAssessoria.cBotaoClick = 3;
            Title = "Entregas/Coletas";
            bcoleta.TextColor = Color.White;
            bcoleta.FontAttributes = FontAttributes.None;
            bcoleta.ImageSource = "tabfeed.png";
            bcoleta.BackgroundColor = Color.CadetBlue;

            biniciar.TextColor = Color.White;
            biniciar.FontAttributes = FontAttributes.None;
            biniciar.ImageSource = "caminhaopreto.png";
            biniciar.BackgroundColor = Color.CadetBlue;

            bfinalizar.TextColor = Color.Yellow;
            bfinalizar.FontAttributes = FontAttributes.Bold;
            bfinalizar.ImageSource = "entregabranco.png";
            bfinalizar.BackgroundColor = Color.Blue;

            ColetaFinalizada();
        }

        void Coletar()
        {
            Title = "Entrega/Coleta";
            bcoleta.TextColor = Color.Yellow;
            bcoleta.FontAttributes = FontAttributes.Bold;
            bcoleta.ImageSource = "tabfeedbranco.png";
            bcoleta.BackgroundColor = Color.Blue;

            biniciar.TextColor = Color.White;
            biniciar.FontAttributes = FontAttributes.None;
            biniciar.ImageSource = "caminhaopreto.png";
            biniciar.BackgroundColor = Color.CadetBlue;

            bfinalizar.TextColor = Color.White;
            bfinalizar.FontAttributes = FontAttributes.None;
            bfinalizar.ImageSource = "entreguepreto.png";
            bfinalizar.BackgroundColor = Color.CadetBlue;

            // Queries fresh rows instead of reusing cDadosColetados, so this view reflects status
            // changes made since the page appeared.
            var cDadosCol = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 999);
            var dadoscoleta = SqlLiteDadosColeta.GetDadosDocumentoSelecionado(cdocumentoAtivo);

            // Clearing and adding are queued on the main thread in this order, so the old child is
            // removed before the new view is added.
            if (conteudosolicitado != null)
            {
                Device.BeginInvokeOnMainThread(
                    delegate
                    {
                        conteudosolicitado.Children.Clear();
                    }
                );
            }

            Device.BeginInvokeOnMainThread(
                delegate
                {
                    // Only this view receives tipobarcode and the "Coleta" mode string.
                    conteudosolicitado.Children.Add(new ColetaEntrega(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosCol, dadoscoleta, 0, 0, csuporte, "Coleta", tipobarcode));
                }
            );
        }

        async void ColetaEmTransito()
        {
            ClasseAssessoria.cBotaoClick = 1;
            Title = "Entrega/Coleta";
            bcoleta.TextColor = Color.White;
            bcoleta.FontAttributes = FontAttributes.None;
            bcoleta.ImageSource = "tabfeed.png";
            bcoleta.BackgroundColor = Color.CadetBlue;

            biniciar.TextColor = Color.Yellow;
            biniciar.FontAttributes = FontAttributes.Bold;
            biniciar.ImageSource = "caminhaobranco.png";
            biniciar.BackgroundColor = Color.Blue;

            bfinalizar.TextColor = Color.White;
            bfinalizar.FontAttributes = FontAttributes.None;
            bfinalizar.ImageSource = "entreguepreto.png";
            bfinalizar.BackgroundColor = Color.CadetBlue;

            // Sums coletatrasmitida over the cached collected rows. If each row holds 0 or 1, the
            // sum equals the count only when every row is marked. For example, rows 1, 0, 1 sum to
            // 2 against a count of 3, so the post runs when there are no in-transit rows.
            int countr = 0;

            for (int i = 0; i < cDadosColetados.Count; i++)
            {
                countr = countr + cDadosColetados[i].coletatrasmitida;
            }

            if (cDadosColetados.Count != countr)
            {
                if (cDadosEmTransito.Count == 0)
                {
                    // ConfigureAwait(true) resumes on the UI context, so the view changes below
                    // run on the UI thread.
                    await prepararentrega(cdocumentoAtivo.ToString()).ConfigureAwait(true);
                }
            }

            Device.BeginInvokeOnMainThread(
                delegate
                {
                    if (conteudosolicitado != null)
                    {
                        conteudosolicitado.Children.Clear();
                    }
                }
            );

            Device.BeginInvokeOnMainThread(
                delegate
                {
                    // Passes the cached field lists, which are not re-read after prepararentrega,
                    // so marks set by a post made just before are not reflected here.
                    conteudosolicitado.Children.Add(new ColetaTransito(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosEmTransito, cDadosColetados, cdadoscoleta, 0, 0, csuporte, "transito"));
                }
            );
        }

        void ColetaFinalizada()
        {
            // Takes rows with status argument 3, the same query that feeds the finished badge in
            // OnAppearing.
            var cDadosFinal = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 3, 999);

            // The clear runs directly on the calling thread, and only the add is queued.
            if (conteudosolicitado != null)
            {
                conteudosolicitado.Children.Clear();
            }

            Device.BeginInvokeOnMainThread(
                delegate
                {
                    conteudosolicitado.Children.Add(new ColetaFinalizada(cdocumentoAtivo, idpasta, cnomedocumento, clistan, cDadosFinal, 0, 0, csuporte, "transito"));
                }
            );
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Undoes the disable done in OnDisappearing.
            Content.IsEnabled = true;
            teladeentrega = false;

            // Resets a static flag on ColetaEntrega before the collect view can be rebuilt.
            ColetaEntrega.ctapped = false;

            // All lists and badges are refreshed here, and the field lists are reused by
            // ColetaEmTransito until the next appearance.
            cDadosColetados = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 0, 999);
            cDadosEmTransito = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 1, 999);
            cdadoscoleta = SqlLiteDadosColeta.GetDadosDocumentoSelecionado(cdocumentoAtivo);
            string itensfinal = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 3, 999).Count.ToString().Trim();

            bgcoleta.BadgeText = cDadosColetados.Count.ToString();
            bginiciar.BadgeText = cDadosEmTransito.Count.ToString();
            bgfinalizar.BadgeText = itensfinal;



            // The starting view is chosen from the data and not from the previous cBotaoClick
            // value: in-transit rows open the transit view, and otherwise the collect view opens.
            if (cDadosEmTransito.Count > 0)
            {
                ClasseAssessoria.cBotaoClick = 1;
            }
            else
            {
                ClasseAssessoria.cBotaoClick = 0;
            }

            if (ClasseAssessoria.cBotaoClick == 0)
                Coletar();

            if (ClasseAssessoria.cBotaoClick == 1)
                ColetaEmTransito();

            if (ClasseAssessoria.cBotaoClick == 2)
                ColetaFinalizada();



            // Walks the navigation stack from the top down to index 1 and collects full type
            // names, stopping at the first ListaDocumentos. The root at index 0 is never read.
            List<string> ListaNavegacao = new List<string>();
            for (int i = Application.Current.MainPage.Navigation.NavigationStack.Count - 1; i > 0; i--)
            {
                if (Application.Current.MainPage.Navigation.NavigationStack[i].GetType().Equals(typeof(ListaDocumentos)))
                {
                    break;
                }
                ListaNavegacao.Add(Application.Current.MainPage.Navigation.NavigationStack[i].GetType().FullName);
            }

            // ListaNavegacao[0] is this page and ListaNavegacao[1] the page under it, so two instances of the same page
            // type at the top trigger removal of the lower one. With a stack of ListaDocumentos,
            // ColetaEntregaShell2, ColetaEntregaShell2, the one at Count - 2 is removed and the
            // visible page stays.
            if (ListaNavegacao.Count > 1 && ListaNavegacao[0] == ListaNavegacao[1])
            {
                // RemovePage runs directly when already on the main thread, and otherwise is
                // queued to it.
                if (MainThread.IsMainThread)
                {
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(
                        delegate
                        {
                            Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Disabling the content while the page is hidden blocks input until OnAppearing enables it
        /// again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content.IsEnabled = false;
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the default pop does not
        /// run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Counts the pages between the one under the top and DestinationPage, removes that many,
        /// then pops the top page. With a stack of Root, ListaDocumentos, A, B and this page, the
        /// scan gives n = 2. The page at Count - 2 is removed twice (B, then A), and the pop leaves
        /// ListaDocumentos on top. The scan stops at index 1 and never checks the root.
        /// </summary>
        async void PopUntilDestination(Type DestinationPage)
        {
            int n = 0;
            for (int i = Application.Current.MainPage.Navigation.NavigationStack.Count - 2; i > 0; i--)
            {
                if (Application.Current.MainPage.Navigation.NavigationStack[i].GetType().Equals(DestinationPage))
                {
                    break;
                }
                n++;
            }

            for (int i = 0; i < n; i++)
            {
                if (MainThread.IsMainThread)
                {
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                }
                else
                {
                    // A queued removal reads Count - 2 when it runs, so each queued call removes
                    // whichever page is then second from the top.
                    Device.BeginInvokeOnMainThread(
                        delegate
                        {
                            Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                        }
                    );
                }
            }

            // Pops without animation once the pages in between have been removed.
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(
                    async delegate
                    {
                        await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                    }
                );
            }
        }
    }
}
