/*
 * A content view that shows a filterable list and, while online, opens a follow-up page for a row
 * whose button is clicked. Connectivity changes update the shared ClasseAssessoria.possuiInternet
 * flag and show or hide the internetg1 and internetg2 elements. Typing in the search bar installs
 * a case-insensitive filter on the list. A button click turns that button's row into a string and
 * pushes FinalizarReavaliarOCR with it, with ctapped blocking repeat clicks.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReavaliarOCR : ContentView
    {

        bool ctapped=false;
        SearchBar searchBar = null;
        /// <summary>
        /// Static, so it outlives each instance and holds the latest instance's handler for the
        /// next constructor to unsubscribe.
        /// </summary>
        static EventHandler<Xamarin.Essentials.ConnectivityChangedEventArgs> cConectividadeAtual;
        public ReavaliarOCR()
        {
            InitializeComponent();

            try
            {
                // ConnectivityChanged is a static event, so it holds a reference to the view for
                // as long as the handler stays subscribed: the previous view's handler is removed,
                // so only the newest view is kept.
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= cConectividadeAtual;
            }
            catch
            {
            }

            cConectividadeAtual = Connectivity_ConnectivityChangedOCR;
            Xamarin.Essentials.Connectivity.ConnectivityChanged += cConectividadeAtual;

        
            ctapped =false;

            // The event fires only on change, so the indicators start from the shared flag's
            // current value.
            if (ClasseAssessoria.possuiInternet)
            {
                internetg1.IsVisible = false;
                internetg2.IsVisible = false;
            }
            else
            {
                internetg1.IsVisible = true;
                internetg2.IsVisible = true;
            }
        }

        private void Connectivity_ConnectivityChangedOCR(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            // A result above zero from VerificaInternetWork(1) counts as online; the flag it sets
            // is also read by the constructor and bfoto_Clicked.
            if (ClasseAssessoria.VerificaInternetWork(1) > 0)
            {
                ClasseAssessoria.possuiInternet = true;
            }
            else
            {
                ClasseAssessoria.possuiInternet = false;
            }

            if (ClasseAssessoria.possuiInternet)
            {
                internetg1.IsVisible = false;
                internetg2.IsVisible = false;
            }
            else
            {
                internetg1.IsVisible = true;
                internetg2.IsVisible = true;
            }
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Kept so FilterColetas can read the current search text.
            searchBar = sender as SearchBar;
            if (listView.DataSource != null)
            {
                // The predicate is reassigned on each change, and RefreshFilter reapplies it to
                // every item.
                listView.DataSource.Filter = FilterColetas;
                listView.DataSource.RefreshFilter();
            }
        }

        private bool FilterColetas(object obj)
        {
            // With no search text, every item passes.
            if (searchBar == null || searchBar.Text == null)
                return true;

            // Substring match after lowercasing both sides, so a search for "Abc" matches an item
            // whose text is "xABCy".
            if (obj.ToString().ToLower().Contains(searchBar.Text.ToLower()))
                return true;

            return false;
        }

        private async void bfoto_Clicked(object sender, EventArgs e)
        {

            // Offline clicks do nothing and leave the guard cleared.
            if (!ClasseAssessoria.possuiInternet)
            {
                ctapped = false;
                return;
            }

            if (ctapped == true)
                return;
            else
            {
                ctapped = true;

              

                // The button's parent must be a StackLayout, or the cast throws.
                StackLayout innerStack = (StackLayout)((Button)sender).Parent;

                string textlabel = GetDados.FixApiResponseString(JsonApoio.DocumentoConvertButtonClicktoJson(innerStack));


                if (Xamarin.Essentials.MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new FinalizarReavaliarOCR(textlabel), false).ConfigureAwait(true);
                }
                else
                {
                    // This branch only queues the push, so ctapped is cleared below before the
                    // page opens.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new FinalizarReavaliarOCR(textlabel), false).ConfigureAwait(true);

                    });
                }

                ctapped = false;

            }

         
        }

    }
}
