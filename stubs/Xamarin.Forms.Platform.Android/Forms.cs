// Stand-in for Xamarin.Forms' Android start-up (Forms.Init): the platform services Forms runs on, on the phone's main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Sets up the Device services that Forms uses, once per process, and runs posted work, timers
    /// and animation frames on the Android main looper. Every call to Init stores the latest
    /// Context, even when setup has already been done.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        internal static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            ConsoleScreen.Attach();
            IsInitialized = true;
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static Handler Main => new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// This is always Light here, unlike Xamarin.Forms, which follows the system's night
            /// mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }

            /// <summary>The sizes (sp) Forms on Android gives the named font sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 14,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14,
            };

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var client = new HttpClient();
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }

            /// <summary>
            /// This throws here, whereas Xamarin.Forms returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// This only shows a notice, whereas Xamarin.Forms starts an Android view intent for
            /// the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) => ConsoleScreen.ShowNotice("(the phone opens " + uri + ")");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void Tick()
                {
                    if (callback())
                    {
                        Main.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                    }
                }
                Main.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }

            public void QuitApplication() => Android.App.ActivityThread.Top?.Finish();

            /// <summary>No native views measure here: a line of text per element.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 200), 20));
        }

        /// <summary>The animation clock: a signal every frame (16 ms) on the main thread while animations run.</summary>
        sealed class LooperTicker : Ticker
        {
            int generation;

            protected override void EnableTimer() => Frame(++generation);

            protected override void DisableTimer() => generation++;

            void Frame(int running) => new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (running == generation)
                {
                    SendSignals();
                    Frame(running);
                }
            }, 16);
        }

        /// <summary>A phone of 1080 x 1920 pixels at 420 dpi.</summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// These sizes are fixed here, whereas Xamarin.Forms reads them from the device's
            /// display metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

            public override double ScalingFactor => 2.625;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
