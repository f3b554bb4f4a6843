/*
 * A popup asks for a document number and publishes it through a shared static property. Typing
 * hides the error label; confirming a blank entry shows it, otherwise the trimmed text is stored
 * and the topmost popup is closed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.PlatformConfiguration;
using Syncfusion.SfBackdrop.XForms;
using Syncfusion.SfTabView.XForms;
using Syncfusion.SfDataGrid.XForms;
namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertaCustom2 : global::Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so every instance shares one value, and each new popup clears it to empty.
        /// </summary>
        public static string AlertaNroDocumento { get; set; }

        public AlertaCustom2()
        {
            InitializeComponent();
            AlertaNroDocumento = "";
        }
 
        private void bacaomudatexto(Object sender, TextChangedEventArgs e)
        {
            merro.IsVisible = false;
        }

        private void bconfirmo_click(Object sender, EventArgs args)
        {
            String nrodocumento = ctexto.Text;
            // Null or whitespace-only text, such as "   ", shows the error and leaves the popup
            // open.
            if(nrodocumento==null || nrodocumento.Trim().Length==0)
            {
                merro.IsVisible = true;
                return;
            }

            nrodocumento = nrodocumento.Trim();

            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // The close is queued on the main thread without awaiting it, so the assignment
                // below does not wait for it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Unfocus();
                    await PopupNavigation.Instance.PopAsync(false).ConfigureAwait(true);
                });
            }

            AlertaNroDocumento = nrodocumento;
        }
    }
}
