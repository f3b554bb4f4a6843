// Stand-in for Android.OS's system facts: version, storage folders, VM policy, processes and parcelables.
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 14.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        O = 26,
        P = 28,
        UpsideDownCake = 34,
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>The system partition: the folder ANDROID_ROOT names, as on Android (here / when unset).</summary>
        public static Java.IO.File RootDirectory => new Java.IO.File(Variable("ANDROID_ROOT", "/"));

        /// <summary>The user's storage: the phone's data folder.</summary>
        public static Java.IO.File StorageDirectory => new Java.IO.File(Variable("HOME", "/"));

        static string Variable(string name, string padrao)
        {
            string value = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? padrao : value;
        }
    }

    /// <summary>The VM's policy of what the app may do; the phone here enforces none of it.</summary>
    public sealed class StrictMode : Java.Lang.Object
    {
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }

    /// <summary>An object that can travel in an intent.</summary>
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }
}
