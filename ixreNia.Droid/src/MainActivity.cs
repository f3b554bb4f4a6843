/*
 * Sets up the Android entry activity of a Xamarin.Forms app. On creation it resets shared flags in
 * ClasseAssessoria, initialises the plugins it uses, shows native warnings when GPS is off or
 * storage is low, records whether the device is a tablet and finally loads the Forms App. The base
 * context is replaced with one whose font scale is 1, so the system text-size setting does not
 * resize the UI. Permission results are passed on to Xamarin.Essentials and ZXing. Memory
 * callbacks clear the FFImageLoading memory cache or force a full garbage collection.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace ixreNia.Droid
{
    /// <summary>
    /// Portrait is locked, and screen-size and orientation changes are declared as handled, so
    /// Android does not recreate the activity for them.
    /// </summary>
    [Activity(Label = "ixreNia",
              Icon = "@drawable/logoico",
              Theme = "@style/MainTheme",
              MainLauncher = true,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait,
              NoHistory = false)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Keeps the display awake while this activity's window is visible.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            // These flags are static, so they are cleared on every creation to keep values from an
            // earlier activity instance in the same process from carrying over.
            ClasseAssessoria.WorkFuncionando = false;
            ClasseAssessoria.CameraTirandoFoto = false;

    
            // Registers this activity with CrossCurrentActivity before the plugins below, which
            // also receive the activity.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            #region WorkManager

            //adiciona a tarefa ao WatchDog
            WatchDogWorker.enqueueSelf();

            //passa a atividade atual para o dialogs
            Acr.UserDialogs.UserDialogs.Init(this);

            //realiza o init do FFImage com base na implementação Xamarin Forms
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            Rg.Plugins.Popup.Popup.Init(this);
            #endregion
            // Both checks run before Forms starts and use native AlertDialogs. Show does not
            // block, so startup goes on while a dialog is open.
            SolicitaGeo();
            SolicitaEspaco();

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // Forms.Init has to run before LoadApplication builds the App.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            PanCardView.Droid.CardsViewRenderer.Preserve();


            // The result is kept in the static ClasseAssessoria.ehtablet for shared code to read.
            if (manutencao.IsTablet(this))
            {
                ClasseAssessoria.ehtablet = true;
            }
            else
            {
                ClasseAssessoria.ehtablet = false;
            }

            LoadApplication(new App());

        }

        /// <summary>
        /// Copies the current configuration with FontScale forced to 1, so a user setting of 1.3
        /// still renders at 1.0. It builds the context from the application context and attaches
        /// that instead. Any exception is swallowed.
        /// </summary>
        protected override void AttachBaseContext(Android.Content.Context @base)
        {
            try
            {
                // Start with a copy of the configuration of the base context
                // we only want to change font scale
                Android.Content.Res.Configuration configuration = new Android.Content.Res.Configuration(@base.Resources.Configuration)
                {
                    // Reset the font scaling to 1, the equiv of 100%
                    FontScale = 1
                };

                // Get the application context to prevent memory leaks
                Android.Content.Context context = Android.App.Application.Context.CreateConfigurationContext(configuration);

                // Wrap the application's context
                // after the font scaling is overridden
                base.AttachBaseContext(context);

                // Cleanup
                configuration.Dispose();
            }
            catch { }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Each library gets the same result so it can finish its own pending permission
            // request.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Returns true below API 28 and whenever a query throws. Only an explicit "off" answer
        /// gives false.
        /// </summary>
        private bool isGpsEnabled(Android.Content.Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.P) //28
            {
                return true;
            }
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat) //19
            {
                try
                {
                    string locationProviders = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.LocationProvidersAllowed);
                    if (string.IsNullOrEmpty(locationProviders))
                    {
                        return false;
                    }
                    else
                    {
                        return locationProviders.Contains("gps");
                    }
                }
                catch { return true; }

            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.O) //26
            {
                try
                {
                    // On API 26 and later, only the GPS provider counts, so location from the
                    // network provider alone still returns false.
                    Android.Locations.LocationManager locationManager = ((Android.Locations.LocationManager)GetSystemService(Android.Content.Context.LocationService));
                    if (!locationManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
                    {
                        return false;
                    }
                    return true;
                }
                catch { return true; }
            }
            else
            {
                try
                {

                    // A LocationMode of 0 means location is switched off.
                    if (Settings.Secure.GetInt(context.ContentResolver, Settings.Secure.LocationMode) == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch { return true; }
            }
        }
        public void SolicitaGeo()
        {
            // The alert appears only when isGpsEnabled returns false. Its OK button opens the
            // system location settings screen.
            if (!isGpsEnabled(this) == true)
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    AlertDialog alert = builder.Create();
                    alert.SetTitle("AVISO");
                    alert.SetMessage("Seu GPS não está ativado, por favor ative o GPS para continuar.");
                    alert.SetButton("OK", (c, ev) => {
                        var gpsOptionsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                        StartActivity(gpsOptionsIntent);
                    });

                    alert.Show();
                }
            }

        }
        public void SolicitaEspaco()
        {
            // Below API 28, no storage check is made.
            if (Build.VERSION.SdkInt < BuildVersionCodes.P) // P = 28
            {
                return;
            }

            // When StorageInformation.EspacoDisponivel returns false, the alert is shown. Its
            // button only closes the dialog.
            if (StorageInformation.EspacoDisponivel() == false)
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    AlertDialog alert = builder.Create();
                    alert.SetTitle("ESPAÇO INDISPONÍVEL");
                    alert.SetMessage("POR FAVOR DESINSTALE APLICATIVOS OU EXCLUA ARQUIVOS DESNECESSÁRIOS EM SEU SMARTPHONE, O ESPAÇO DISPONÍVEL PARA A UTILIZAÇÃO DESTE APLICATIVO ESTÁ MUITO BAIXO");
                    alert.SetButton("ENTENDI", (c, ev) => {
                        return;
                    });

                    alert.Show();
                }
            }
        }

        public override void OnTrimMemory([GeneratedEnum] Android.Content.TrimMemory level)
        {
            // At every trim level, drops FFImageLoading's in-memory image cache before the base
            // handling.
            FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
            base.OnTrimMemory(level);
        }

        public override void OnLowMemory()
        {
            // Collects all generations in a forced, blocking, compacting pass, then waits for
            // finalizers, all on the calling thread.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced, true, true);
            System.GC.WaitForPendingFinalizers();
        }
    }
}
