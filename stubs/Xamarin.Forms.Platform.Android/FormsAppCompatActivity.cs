// Stand-in for Xamarin.Forms' FormsAppCompatActivity: the Android activity that hosts a Forms application and shows its pages.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool applicationStarted;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Shows the application's pages in this activity; the app starts when the activity does.</summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new System.InvalidOperationException("Call Forms.Init() before LoadApplication()");
            }
            this.application = application;
            ConsoleScreen.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null)
            {
                return;
            }
            if (applicationStarted)
            {
                application.SendResume();
                return;
            }
            applicationStarted = true;
            application.SendStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        /// <summary>The hardware back button goes to the page in front; when no page takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (application != null && ConsoleScreen.SendBackButtonPressed(application))
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}
