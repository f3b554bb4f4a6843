// Stand-in for Android.App's activities and application: created and driven as the phone's system would.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>One screen of the app.</summary>
    public partial class Activity : ContextWrapper
    {
        public Activity() : base(null)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformResume() => OnResume();

        internal void PerformDestroy() => OnDestroy();
    }

    /// <summary>The app's process-wide context.</summary>
    public partial class Application : ContextWrapper
    {
        static Application current;

        public Application() : base(new SystemContext())
        {
        }

        /// <summary>The application context; the stand-in phone runs this one app.</summary>
        public static Context Context => current ??= new Application();
    }
}
