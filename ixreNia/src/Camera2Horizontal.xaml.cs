/*
 * Hosts the camera page. A capture sent to OnPhotoCaptured is compressed through
 * Imagem.CompressImage, and then the page pops itself. OnDisappearing hands the result to
 * subscribers of cImagemCapturada. State lives in static fields reset by each constructor, so
 * every capture uses the settings of the most recently built page.
 */
using System;
using System.IO;
using ixreNia.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Camera2Horizontal : ContentPage
    {
        /// <summary>
        /// Static fields are shared by all instances. The constructor resets them, and the static
        /// OnPhotoCaptured reads them.
        /// </summary>
        private static int cMaisFotos0;
        private static string cImagemCapturada0;
        private static string cFotoAtiva;
        public event EventHandler<string> cImagemCapturada;
        private static bool controlepop;
        public static bool cCorte { get; set; }

        public Camera2Horizontal(int cMaisFotos = 0, string FotoAtiva = "", bool cSuporte = false)
        {
            controlepop = false;
            cImagemCapturada0 = "";
            cMaisFotos0 = cMaisFotos;
            cFotoAtiva = FotoAtiva;
            cCorte = cSuporte;
            InitializeComponent();
            Title = "Easy Doc Camera";
        }

        /// <summary>
        /// The result is what CompressImage returns, or "ERRO" if it throws. A null stream leaves
        /// the "" set by the constructor.
        /// </summary>
        public static void OnPhotoCaptured(MemoryStream stream)
        {
            if (stream != null)
            {
                try
                {
                    cImagemCapturada0 = Imagem.CompressImage(stream, cMaisFotos0, ".tmp", cFotoAtiva, cCorte);
                }
                catch
                {
                    cImagemCapturada0 = "ERRO";
                }
            }
            // Set before popping so OnDisappearing does not pop the page a second time.
            controlepop = true;
            Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Raised on every disappearance, with "" when nothing was captured.
            cImagemCapturada?.Invoke(this, cImagemCapturada0);
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            // When the page disappears without a capture, controlepop is still false and the page
            // is popped here.
            if (!controlepop)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                }
                catch { }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page leaves only through
            // the capture path or code navigation.
            return true;
        }
    }
}
