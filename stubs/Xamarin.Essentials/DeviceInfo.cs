// Stand-in for Xamarin.Essentials' AppInfo, VersionTracking and DeviceDisplay: the installed app's version and a portrait phone screen.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The app's version: that of the shared assembly (ixreNia), else of the entry assembly.</summary>
        public static string VersionString =>
            (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "ixreNia") ?? Assembly.GetEntryAssembly())
                .GetName().Version.ToString(3);
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }

    public enum DisplayOrientation
    {
        Portrait,
    }

    public enum DisplayRotation
    {
        Rotation0,
        Rotation180,
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }

        public double Height { get; }

        public DisplayOrientation Orientation { get; }

        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A phone held upright: 1080 x 2340 pixels.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    }

    /// <summary>What a display change reports; this phone's display never changes.</summary>
    public class DisplayInfoChangedEventArgs : EventArgs
    {
    }
}
