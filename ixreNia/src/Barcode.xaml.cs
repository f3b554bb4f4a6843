/*
 * Shows a full-screen ZXing camera scanner for one barcode format, with a manual-entry button laid
 * over it, and hands the outcome to its caller through BarcodeReaded. A scan raises the decoded
 * text, while an empty result or the button raises an empty string. Both of these paths set
 * scanneou, stop the camera, detach their handlers and pop the page unless scannerprimeiro is set.
 * A 10-second timer turns the torch on once. If the page disappears while scanneou is still false,
 * or the camera fails to start, the app flags ClasseAssessoria.minimizouBarcode and replaces its
 * root with a fresh document list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode.Internal;
using Acr.UserDialogs;
using System.Runtime;
using System.Timers;
using Xamarin.Forms.Internals;

namespace ixreNia
{
    /// <summary>
    /// Preserve(AllMembers) stops the Xamarin linker from stripping members that are only reached
    /// through XAML or reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Barcode : ContentPage
    {
        ZXingScannerView zxing;
        Grid grid;
        Button abort;
        public int cinibi;
        public int cgrid;
        public string tipocrud;
        public int ctelafinalizacao;
        System.Timers.Timer scanTimer;
        /// <summary>
        /// Raised once per scan or button exit. The handler gets the read text, or an empty string
        /// when nothing usable was read or the user chose to type the code.
        /// </summary>
        public event EventHandler<string> BarcodeReaded;
        /// <summary>
        /// Set true by the scan path, the manual button and the back button. OnDisappearing checks
        /// it to tell those exits apart from leaving the page any other way.
        /// </summary>
        bool scanneou;
        /// <summary>
        /// When true, the scan and abort paths leave this page on the navigation stack instead of
        /// popping it.
        /// </summary>
        bool scannerprimeiro;

        /// <summary>
        /// ctipo 0 limits decoding to ITF and ctipo 1 limits it to CODE_39. Any other value leaves
        /// PossibleFormats unassigned.
        /// </summary>
        public Barcode(int ctipo = 0, bool sprimeiro = false)
        {
            grid = new Grid();
            abort = new Button();
            // The interval is 10 000 ms, so the torch comes on about 10 seconds after the page is
            // built.
            scanTimer = new System.Timers.Timer(10000);

            scannerprimeiro = sprimeiro;
            scanneou = false;
            // Reset on every new scanner page. Only OnDisappearing sets it back to true.
            ClasseAssessoria.minimizouBarcode = false;
            NavigationPage.SetHasBackButton(this, false);
            Title = "Easy Doc Scanner";
            var tlbbarra = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            };

            ToolbarItems.Add(tlbbarra);

            grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ZXing.Mobile.MobileBarcodeScanningOptions opcoesleitura = new ZXing.Mobile.MobileBarcodeScanningOptions();
            // Once a code is decoded, continuous scanning waits 2000 ms. Frames are analysed every
            // 5 ms, and TryHarder asks for slower, more thorough decoding.
            opcoesleitura.DelayBetweenContinuousScans = 2000;
            opcoesleitura.UseFrontCameraIfAvailable = false;
            opcoesleitura.TryHarder = true;
            opcoesleitura.DelayBetweenAnalyzingFrames = 5;
            opcoesleitura.DisableAutofocus = false;

            // Lets the scanner pick the camera mode through CameraMaximaResolucao, which favours
            // the largest pixel area.
            opcoesleitura.CameraResolutionSelector = CameraMaximaResolucao;
            if (ctipo == 0)
            {
                opcoesleitura.PossibleFormats = new List<BarcodeFormat>
            {
                BarcodeFormat.ITF
            };
            }
            if (ctipo == 1)
            {
                opcoesleitura.PossibleFormats = new List<BarcodeFormat>
            {
                BarcodeFormat.CODE_39
            };
            }
            scanTimer.Elapsed += scanTimer_Elapsed;
            scanTimer.Start();
            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsTorchOn = false,
                Options = opcoesleitura
            };

            zxing.OnScanResult += ResultadoScan;

            var overlay = new ZXingDefaultOverlay
            {
                TopText = "Centralize o Código para leitura"
            };
           

            // For CODE_39 the red scan line is taken out of the default overlay, so only the top
            // text and the framing remain.
            if (ctipo == 1)
            {
               var linha = overlay.Children.First(x => x.BackgroundColor == Color.Red);
                overlay.Children.Remove(linha);
            }

            Button botaodigitar = new Button
            {
                ImageSource = "tecladom.png",
                Text = "  Digitar Manualmente   "
            };

            botaodigitar.TextColor = Color.White;


            botaodigitar.CornerRadius = 8;
            botaodigitar.FontSize = 14;
            botaodigitar.VerticalOptions = LayoutOptions.End;
            botaodigitar.HorizontalOptions = LayoutOptions.Center;
            botaodigitar.Margin = new Thickness(0, 0, 0, 30);
            botaodigitar.BackgroundColor = Color.FromHex("#4F51FF");


            // From here on, abort refers to the manual-entry button. All Clicked wiring and
            // unwiring below acts on it.
            abort = botaodigitar;




            // Platforms other than iOS and Android keep the button's default height.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    abort.HeightRequest = 40;
                    break;
                case Device.Android:
                    abort.HeightRequest = 50;
                    break;
            }

            
            abort.Clicked += abortclicked;

            // No rows are defined, so all three children share one cell. Adding them in this order
            // stacks the camera at the bottom, then the overlay, with the button on top at the
            // bottom edge.
            grid.Children.Add(zxing);
            grid.Children.Add(overlay);


            grid.Children.Add(abort);





            Content = grid;

           


            // If starting the camera throws, the page is dropped the same way OnDisappearing drops
            // it, and the user also gets a red toast for 3 seconds.
            try
            {
                zxing.IsScanning = true;
            }
            catch
            {
                try
                {
                    zxing.IsAnalyzing = false;
                    zxing.IsScanning = false;
                    zxing.OnScanResult -= ResultadoScan;
                    abort.Clicked -= abortclicked;
                }
                catch
                {
                }
                try
                {
                    scanTimer.Elapsed -= scanTimer_Elapsed;
                }
                catch
                {
                }
                // The toast is posted to the main thread so it can be shown from whatever thread
                // the constructor runs on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cToastConfig = new ToastConfig("INCLUA A ENTREGA/COLETA NOVAMENTE");
                    cToastConfig.BackgroundColor = Color.DarkRed;
                    cToastConfig.SetDuration(3000);
                    UserDialogs.Instance.Toast(cToastConfig);
                }
                    );


                // The root page is replaced rather than popped, which discards the whole
                // navigation stack including this page.
                List<DadosColeta> listadadosdoc = SqlLiteDadosColeta.GetDadosDocumentos();
                Application.Current.MainPage = new NavigationPage(new ListaDocumentos(listadadosdoc));


            }
        }



        /// <summary>
        /// scanneou is set first, so the pop that follows is not mistaken in OnDisappearing for an
        /// unplanned exit.
        /// </summary>
        private async void ResultadoScan(ZXing.Result result)
        {

            scanneou = true;


            // Null, empty or whitespace-only text is reported as an empty string, the same result
            // the manual button gives.
            if (!String.IsNullOrWhiteSpace(result.Text))
            {
                zxing.IsAnalyzing = false;
                BarcodeReaded?.Invoke(this, result.Text);
            }
            else
            {
                BarcodeReaded?.Invoke(this, "");
            }



            // After the event is raised, scanning stops and the handlers are detached, so later
            // frames or a button tap cannot report a second result.
            zxing.IsScanning = false;

            zxing.OnScanResult -= ResultadoScan;

            
            abort.Clicked -= abortclicked;

            try
            {
                scanTimer.Elapsed -= scanTimer_Elapsed;
            }
            catch
            {
            }

            // The MainThread check covers the result arriving off the UI thread; in that case the
            // pop is posted there. PopAsync(false) leaves without animation.
            if (!scannerprimeiro)
            {
                if (MainThread.IsMainThread)
                    await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                else
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
            }

        }





        void scanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer ticks on a pool thread; the view is changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (!zxing.IsTorchOn)
                    {
                        zxing.IsTorchOn = !zxing.IsTorchOn;
                        // The torch is turned on only once. After that the handler detaches, so later
                        // ticks do nothing even though the timer keeps running until the page leaves.
                        scanTimer.Elapsed -= scanTimer_Elapsed;
                    }
                }
                catch
                {
                }
            });
        }

        private void abortclicked(object sender, EventArgs e)
        {
            abortou();
        }

        /// <summary>
        /// Follows the same teardown as ResultadoScan but always reports an empty string, so the
        /// caller treats it as a request for manual entry.
        /// </summary>
        async void abortou()
        {
            scanneou = true;
            zxing.IsAnalyzing = false;


            BarcodeReaded?.Invoke(this, "");


            zxing.IsScanning = false;

            zxing.OnScanResult -= ResultadoScan;

            abort.Clicked -= abortclicked;

            try
            {
                scanTimer.Elapsed -= scanTimer_Elapsed;
            }
            catch
            {
            }

            if (!scannerprimeiro)
            {

                if (MainThread.IsMainThread)
                    await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                else
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
            }






        }



       


        /// <summary>
        /// Returns the mode with the largest Width×Height, keeping the first one on ties. For
        /// example, 1920×1080 (2 073 600) beats 1280×720 (921 600). A null list yields 800×600, and
        /// an empty list yields null.
        /// </summary>
        private ZXing.Mobile.CameraResolution CameraMaximaResolucao(List<ZXing.Mobile.CameraResolution> availableResolutions)
        {

            ZXing.Mobile.CameraResolution retorno = null;

            if (availableResolutions == null)
            {
                retorno = new ZXing.Mobile.CameraResolution();
                retorno.Width = 800;
                retorno.Height = 600;
            }
            else
            {

                foreach (ZXing.Mobile.CameraResolution ar in availableResolutions)
                {
                    // The products are computed in double, so large sizes cannot overflow int
                    // arithmetic.
                    if (retorno == null)
                        retorno = ar;

                    else if ((Convert.ToDouble(ar.Width) * Convert.ToDouble(ar.Height)) > (Convert.ToDouble(retorno.Width) * Convert.ToDouble(retorno.Height)))
                    {
                        retorno = ar;
                    }
                }
            }
            return retorno;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forces a full, blocking garbage collection every time the page is shown.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Every exit (scan, abort, back or minimize) leaves the page for good, so its timer goes.
            scanTimer.Dispose();
            // A false scanneou means the page was left without a scan, the button or the back key.
            // The app is then reset to the document list, and minimizouBarcode tells other code
            // that this happened.
            if (scanneou == false)
            {
                ClasseAssessoria.minimizouBarcode = true;
                try
                {
                    zxing.IsAnalyzing = false;
                    zxing.IsScanning = false;

                    zxing.OnScanResult -= ResultadoScan;
                    
                    abort.Clicked -= abortclicked;

                }
                catch
                {
                }
                
           

                try
                {
                    scanTimer.Elapsed -= scanTimer_Elapsed;

                }
                catch
                {
                }

                List<DadosColeta> listadadosdoc = SqlLiteDadosColeta.GetDadosDocumentos();
                Application.Current.MainPage = new NavigationPage(new ListaDocumentos(listadadosdoc));
            }
        }

        /// <summary>
        /// Handles the hardware back key: marking the exit as planned skips the reset in
        /// OnDisappearing. Returning false lets the default back navigation go ahead, and
        /// BarcodeReaded is not raised.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            
            scanneou = true;
            
            return false;
        }



    }
}
