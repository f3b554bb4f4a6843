// Stand-in for Android.Content's context services: settings, resources, folders, packages and system services of the phone.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string LocationService = "location";
        public const string WifiService = "wifi";
        public const string CameraService = "camera";

        /// <summary>The phone's settings store (Android.Provider.Settings reads the run's state through it).</summary>
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Resources Resources => Res.Resources.System;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>A context whose resources carry the given configuration.</summary>
        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) => new ConfigurationContext(this, overrideConfiguration);

        /// <summary>The app's folder on the external storage, under the phone's data folder ($HOME); created when missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string cPasta = Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? "", "Android", "files", type ?? "");
            Directory.CreateDirectory(cPasta);
            return new Java.IO.File(cPasta);
        }

        /// <summary>The phone's system services by name; a system context answers GetSystemService with it.</summary>
        internal static Java.Lang.Object SystemService(string name) => name switch
        {
            LocationService => new Android.Locations.LocationManager(),
            WifiService => new Android.Net.Wifi.WifiManager(),
            CameraService => new Android.Hardware.Camera2.CameraManager(),
            _ => null,
        };

        sealed class ConfigurationContext : ContextWrapper
        {
            readonly Resources resources;

            public ConfigurationContext(Context @base, Configuration configuration) : base(@base)
            {
                resources = new Resources(new Configuration(configuration));
            }

            public override Resources Resources => resources;
        }
    }

    public partial class ContextWrapper
    {
        public override Resources Resources => BaseContext?.Resources ?? base.Resources;
    }

    /// <summary>Access to the phone's content, here its settings.</summary>
    public class ContentResolver : Java.Lang.Object
    {
    }

    /// <summary>The activity that handles an intent.</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        MultipleTask = 0x08000000,
        ReorderToFront = 0x00020000,
    }

    public partial class Intent
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        readonly Dictionary<string, Java.Lang.Object> parcelableExtras = new Dictionary<string, Java.Lang.Object>();

        /// <summary>The activity stack here has no tasks for the flags to act on.</summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            parcelableExtras[name] = (Java.Lang.Object)value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => parcelableExtras.TryGetValue(name, out var value) ? value : null;

        /// <summary>The activity that would handle this intent, or null when none is installed.</summary>
        public ComponentName ResolveActivity(PackageManager pm) => pm.ResolveActivity(this);
    }
}
