/*
 * Shows either a filterable list of completed pickups and deliveries or a red "none found" notice,
 * depending on whether the in-transit list passed to the constructor is empty. The constructor
 * copies its arguments into properties, then either builds the notice or loads the XAML layout.
 * Typing in the search bar installs FilterColetas on the list's data source and refreshes it. The
 * search bar reference is shared between the text handler and the predicate.
 * mostraavisosemregistros rebuilds the same notice on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using Amazon.S3;
using Acr.UserDialogs;

namespace ixreNia
{
    [DesignTimeVisible(false)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColetaFinalizada : ContentView
    {
        private List<string> listadedados = new List<string>();
        private SearchBar searchBar;
        public static bool retornanomenuentrega { get; set; }

        /// <summary>
        /// Arguments are stored before the empty check, so the properties are set even when the
        /// constructor returns early.
        /// </summary>
        public ColetaFinalizada(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, List<DadosColetaEntrega> cdadosemtransito, int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta")
        {
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListan;
            cgrid = cGrid;
            csuporte = suporte;
            tipocoleta = TipoColeta;
            // An empty list skips InitializeComponent, so XAML elements such as listView are never
            // created; ClasseAssessoria.cBotaoClick is set to 0 here versus 2 on the normal path.
            if (cdadosemtransito.Count == 0)
            {
                ClasseAssessoria.cBotaoClick = 0;
                // The notice is posted to the main thread, so it is applied after the constructor
                // has already returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Content = null;
                    StackLayout layoutprincipal = new StackLayout { Padding = new Thickness(5, 10) };

                    Label texto = new Label
                    {
                        Text = "NÃO EXISTE(M) ENTREGA(S)/COLETA(S) REALIZADA(S)",
                        TextColor = Color.DarkRed,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    // On tablets the font switches to the platform's medium named size and 50-unit
                    // side margins narrow the text.
                    if (ClasseAssessoria.ehtablet)
                    {
                        texto.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                        texto.Margin = new Thickness(50, 10, 50, 0);
                    }
                    layoutprincipal.Children.Add(texto);
                    this.Content = layoutprincipal;

                });

                // Returning here leaves the view without its XAML content, relying solely on the
                // posted notice.
                return;
            }
            InitializeComponent();
            ClasseAssessoria.cBotaoClick = 2;
        }

        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Kept in a field because FilterColetas reads the current text from it on every
            // evaluation.
            searchBar = sender as SearchBar;
            if (this.listView.DataSource != null)
            {
                // The predicate is reassigned on every keystroke; RefreshFilter re-runs it over
                // all items.
                this.listView.DataSource.Filter = FilterColetas;
                this.listView.DataSource.RefreshFilter();
            }
        }

        bool FilterColetas(object obj)
        {
            // With no search bar yet or null text, every item passes.
            if (searchBar == null || searchBar.Text == null)
                return true;

            // Case-insensitive substring test on the item's ToString: text "abc" keeps "Coleta
            // ABC-1"; empty text keeps everything, since Contains("") is true.
            if ((obj.ToString().ToLower().Contains(searchBar.Text.ToLower())))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same notice as the constructor's empty path, but applied synchronously on the caller's
        /// thread.
        /// </summary>
        void mostraavisosemregistros()
        {
            this.Content = null;
            StackLayout layoutprincipal = new StackLayout { Padding = new Thickness(5, 10) };

            Label texto = new Label
            {
                Text = "NÃO EXISTE(M) ENTREGA(S)/COLETA(S) REALIZADA(S)",
                TextColor = Color.DarkRed,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            if (ClasseAssessoria.ehtablet)
            {
                texto.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                texto.Margin = new Thickness(50, 10, 50, 0);
            }
            layoutprincipal.Children.Add(texto);
            this.Content = layoutprincipal;
        }

        /// <summary>
        /// Static, so it is shared by all instances and each new construction overwrites it.
        /// </summary>
        static int cdocumentoAtivo
        {
            get;
            set;
        }

        int idpasta
        {
            get;
            set;
        }

        string cnomedocumento
        {
            get;
            set;
        }

        List<DadosMetadados> clistan
        {
            get;
            set;
        }

        int cgrid
        {
            get;
            set;
        }

        bool csuporte
        {
            get;
            set;
        }

        string tipocoleta
        {
            get;
            set;
        }
    }
}
