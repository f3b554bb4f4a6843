using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    public partial class FinalizacaoSemOcorrencia : ContentPage
    {
        /// <summary>
        /// Removes the pages between the top page and the nearest DestinationPage, then pops once
        /// so that page becomes current. If DestinationPage is absent, every page above the root
        /// except the top is removed.
        /// </summary>
        private async void PopUntilDestination(Type DestinationPage)
        {
            int LeastFoundIndex = 0;
            int i = 0;

            // Starts below the current top page (Count - 2) and stops before index 0, so the root
            // page is never checked or removed.
            for (var z = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count- 2; z > 0; z--)
            {
                if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[z].GetType().Equals(DestinationPage))
                {
                    break;
                }
                else
                {
                    //Since our looping is backwards, we want to continue going to get the absolute least index
                    LeastFoundIndex = z;
                    i++;
                }
            }

            // Each removal shifts the next page down into LeastFoundIndex, so removing at that
            // index i times clears the whole run.
            for (var z = 0; z < i; z++)
            {
                //We have found a page, let's remove thefrom our stack.
                if (MainThread.IsMainThread)
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePage(this.Navigation.NavigationStack[LeastFoundIndex]);
                }
                else
                {
                    // Off the main thread the removals are queued and not awaited, so the pop
                    // below may be queued before they finish.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePage(this.Navigation.NavigationStack[LeastFoundIndex]);
                    });
                }
            }

            //Now our required page has been shifted up to the top, let's pop back to that page, which is now on top.
            if (MainThread.IsMainThread)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                });
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (calertacustom1 != null) calertacustom1.eventoalerta -= View_Alerta;
            cTapped = false;

            // Listeners are told of completion only when the page leaves, not while the camera is
            // open or a page (signature, viewer) is pushed above it.
            if (!ClasseAssessoria.CameraTirandoFoto && !Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.SkipWhile(p => p != this).Skip(1).Any())
            {
                cFinalizado?.Invoke(this, cFinalizado0);
            }

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // After a camera return the page stays in the tapped state; otherwise taps are allowed
            // again.
            if (cChamouCamera == false)
            {
                cTapped = false;
            }
            else
            {
                cTapped = true;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so back only works while the back
            // button is shown.
            if (NavigationPage.GetHasBackButton(this))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

    }
}
