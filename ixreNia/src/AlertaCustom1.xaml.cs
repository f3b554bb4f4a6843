    /*
     * Shows a popup with a bound message and an icon. Its checkbox creates or deletes an empty
     * marker file named "mensagem." plus the given extension in Paramsettings.cPastaAssess.
     * Closing pops the top popup and raises eventoalerta with an empty string.
     */
    using FFImageLoading.Forms;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertaCustom1 : PopupPage
    {
        /// <summary>
        /// Extension for the marker file name.
        /// </summary>
        string pextensao;

        public event EventHandler<string> eventoalerta;

        String myStringProperty;
        public string MyStringProperty //must include to have call to ui
        {
            get { return myStringProperty; }
            set
            {
                myStringProperty = value;
                // Notifies the binding so the label updates whenever the message changes.
                OnPropertyChanged("MyStringProperty");
            }
        }

        public AlertaCustom1(string cextensao, string cmensagem, string cimage)
        {
            InitializeComponent();
            pextensao = cextensao;
            BindingContext = this;                                        // necessario para o binding funcionar

            MyStringProperty = cmensagem;
            cimageico.Source = cimage;
        }

        void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {

            if (e.Value)
            {
                try
                {
                    // File.Create returns an open stream; disposing it leaves an empty, unlocked
                    // file. Any failure is ignored.
                    System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAssess, "mensagem." + pextensao)).Dispose();
                }
                catch { }
            }
            else
            {
                try
                {
                    // Deleting a missing file does not throw; other errors are swallowed.
                    System.IO.File.Delete(System.IO.Path.Combine(Paramsettings.cPastaAssess, "mensagem." + pextensao));
                }
                catch { }

            }
        }

        private void bfechar_click(object sender, EventArgs args)
        {
            // Pops only when a popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Unfocus();
                    await PopupNavigation.Instance.PopAsync(false).ConfigureAwait(true);
                });
            }
            // Raised right away, before the queued pop on the main thread finishes.
            eventoalerta?.Invoke(this, "");

        }

    }
}
