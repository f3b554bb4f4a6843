/*
 * Code-behind for a compiled XAML content page whose constructor only loads the page's markup
 * through InitializeComponent, adding no other behaviour.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Internals;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChaveSyncECM : Xamarin.Forms.ContentPage
    {
        public ChaveSyncECM()
        {
            InitializeComponent();
        }
    }
}
