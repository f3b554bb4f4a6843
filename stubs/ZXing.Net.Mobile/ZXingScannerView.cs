// Stand-in for ZXing.Net.Mobile.Forms' scanner view and overlay: reads the picture the camera sees with the real ZXing.Net.
using System;
using System.IO;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The camera preview. While scanning and analyzing and on the screen, a background thread looks at the picture
    /// the camera sees (PHONE_CAMERA, looked at again every frame) and raises OnScanResult, on that
    /// thread, for each code read, no sooner than DelayBetweenContinuousScans after the last one.
    /// </summary>
    public class ZXingScannerView : View
    {
        /// <summary>Time between two frames of the preview (about 30 a second).</summary>
        const int cQuadro = 33;

        bool cEscaneando;
        int cSessao;

        public event Action<Result> OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsAnalyzing { get; set; } = true;

        public bool IsTorchOn { get; set; }

        public bool IsScanning
        {
            get => cEscaneando;
            set
            {
                if (value == cEscaneando)
                {
                    return;
                }
                cEscaneando = value;
                int cVez = Interlocked.Increment(ref cSessao);
                if (value)
                {
                    new Thread(() => Escaneia(cVez)) { IsBackground = true, Name = "ZXing scanner" }.Start();
                }
            }
        }

        void Escaneia(int cVez)
        {
            string cVisto = null;
            Result cLido = null;
            DateTime cProximo = DateTime.MinValue;
            while (cVez == Volatile.Read(ref cSessao))
            {
                if (IsAnalyzing && NaTela() && DateTime.UtcNow >= cProximo)
                {
                    // A picture is decoded once per change of file or content; the same picture
                    // seen again reads the same.
                    string cFoto = Environment.GetEnvironmentVariable("PHONE_CAMERA");
                    string cQuadroAtual = string.IsNullOrEmpty(cFoto) || !File.Exists(cFoto) ? null : cFoto + "|" + File.GetLastWriteTimeUtc(cFoto).Ticks;
                    if (cQuadroAtual != cVisto)
                    {
                        cVisto = cQuadroAtual;
                        cLido = cQuadroAtual == null ? null : Decodifica(cFoto);
                    }
                    if (cLido != null)
                    {
                        cProximo = DateTime.UtcNow.AddMilliseconds(Options.DelayBetweenContinuousScans);
                        OnScanResult?.Invoke(cLido);
                    }
                }
                Thread.Sleep(Math.Max(Options.DelayBetweenAnalyzingFrames, cQuadro));
            }
        }

        /// <summary>The preview has frames only once it is on the screen: its page shown in the application.</summary>
        bool NaTela()
        {
            Element cElemento = this;
            while (cElemento != null && !(cElemento is Application))
                cElemento = cElemento.Parent;
            return cElemento != null;
        }

        Result Decodifica(string cFoto)
        {
            try
            {
                using (var cCodec = SKCodec.Create(cFoto))
                {
                    if (cCodec == null)
                    {
                        return null;
                    }
                    using (var cBitmap = SKBitmap.Decode(cCodec, new SKImageInfo(cCodec.Info.Width, cCodec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
                    {
                        var cLeitor = new BarcodeReaderGeneric();
                        cLeitor.Options.TryHarder = Options.TryHarder ?? false;
                        cLeitor.Options.PossibleFormats = Options.PossibleFormats;
                        return cLeitor.Decode(new RGBLuminanceSource(cBitmap.Bytes, cBitmap.Width, cBitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    /// <summary>The scanner's overlay: dark bands above and below, a red line across the middle, the top text.</summary>
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label cTopo = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Children.Add(new BoxView { BackgroundColor = Color.Black, Opacity = 0.7 }, 0, 0);
            Children.Add(new BoxView { BackgroundColor = Color.Black, Opacity = 0.7 }, 0, 2);
            Children.Add(new BoxView { BackgroundColor = Color.Red, Opacity = 0.6, HeightRequest = 3, VerticalOptions = LayoutOptions.Center }, 0, 1);
            Children.Add(cTopo, 0, 0);
        }

        public string TopText { get => cTopo.Text; set => cTopo.Text = value; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public int DelayBetweenContinuousScans { get; set; } = 1000;

        public int DelayBetweenAnalyzingFrames { get; set; } = 150;

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? TryHarder { get; set; }

        public bool DisableAutofocus { get; set; }

        public Func<System.Collections.Generic.List<CameraResolution>, CameraResolution> CameraResolutionSelector { get; set; }

        public System.Collections.Generic.List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>Registers the scanner view's renderer; the console screen needs none.</summary>
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    /// <summary>Completes the scanner's own camera permission requests; the scanner here asks for none.</summary>
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
