// Stand-in for Android.Views' window and display: an activity's window flags and the phone's screen.
using System;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        /// <summary>The phone's display here never sleeps, so keeping it on changes nothing.</summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The phone's screen: 1080 x 2340 pixels at 480 dpi.</summary>
    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 2340;
            outMetrics.DensityDpi = Android.Util.DisplayMetricsDensity.Xxhigh;
        }
    }

    /// <summary>Where a camera writes its frames; the owner receives each frame's bytes.</summary>
    public class Surface : Java.Lang.Object
    {
        internal Surface(Action<byte[]> receive)
        {
            Receive = receive;
        }

        internal Action<byte[]> Receive { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public DisplayMetricsDensity DensityDpi { get; set; }
    }

    public enum DisplayMetricsDensity
    {
        Xxhigh = 480,
    }
}
