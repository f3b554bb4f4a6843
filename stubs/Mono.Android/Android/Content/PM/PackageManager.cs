// Stand-in for Android.Content.PM: the phone's installed apps and the manifest's activity options.
using System;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>An explicit intent resolves to its class; an implicit one to the system app that handles its action.</summary>
        internal ComponentName ResolveActivity(Intent intent) =>
            intent.Component != null || Android.App.SystemApps.Handles(intent.Action) ? new ComponentName() : null;
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }
}
