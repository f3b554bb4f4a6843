// Stand-in for Plugin.CurrentActivity: gives the activity the app is running.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; private set; }

            public void Init(Activity activity, Bundle bundle)
            {
                // Only stores this activity and ignores the bundle; unlike the plugin, later
                // activities are not tracked.
                Activity = activity;
            }
        }
    }
}
