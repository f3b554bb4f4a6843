// Stand-in for Android.Provider: the phone's settings (read from the run's state) and the media store's intents.
using System;
using Android.Content;

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        /// <summary>
        /// Settings are read from environment variables rather than the phone: a setting counts as
        /// on unless its variable equals the off value (case ignored), so an unset variable means
        /// on.
        /// </summary>
        static bool Ligado(string variavel, string desligado) => !string.Equals(System.Environment.GetEnvironmentVariable(variavel), desligado, StringComparison.OrdinalIgnoreCase);

        internal static bool GpsLigado => Ligado("PHONE_GPS_ENABLED", "false");

        internal static bool RedeLigada => Ligado("PHONE_NETWORK", "off");

        public class SettingNotFoundException : Exception
        {
            public SettingNotFoundException(string name) : base(name)
            {
            }
        }

        public sealed class Secure : Java.Lang.Object
        {
            public const string LocationMode = "location_mode";
            public const string LocationProvidersAllowed = "location_providers_allowed";

            public static string GetString(ContentResolver resolver, string name) => name == LocationProvidersAllowed ? (GpsLigado ? "gps,network" : "") : null;

            /// <summary>location_mode: 0 off, 3 high accuracy.</summary>
            public static int GetInt(ContentResolver resolver, string name) => name == LocationMode ? (GpsLigado ? 3 : 0) : throw new SettingNotFoundException(name);
        }

        public sealed class Global : Java.Lang.Object
        {
            public const string AirplaneModeOn = "airplane_mode_on";

            /// <summary>airplane_mode_on: 1 when the run has the network off.</summary>
            public static int GetInt(ContentResolver resolver, string name) => name == AirplaneModeOn ? (RedeLigada ? 0 : 1) : throw new SettingNotFoundException(name);
        }
    }

    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}
