// Stand-in for Android.Net: file URIs, networks and the Wi-Fi manager (answering PHONE_NETWORK).
namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Path { get; }

        public static Uri FromFile(Java.IO.File file) => new FileUri(file.AbsolutePath);

        sealed class FileUri : Uri
        {
            public FileUri(string path)
            {
                Path = path;
            }

            public override string Path { get; }

            public override string ToString() => new System.Uri(Path).AbsoluteUri;
        }
    }

    public sealed class Network : Java.Lang.Object
    {
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        const int MinRssi = -100;
        const int MaxRssi = -55;

        /// <summary>The connection of the moment: a strong signal with the network on, none (-127) with it off.</summary>
        public WifiInfo ConnectionInfo => new WifiInfo(Android.Provider.Settings.RedeLigada ? -50 : -127);

        public static int CalculateSignalLevel(int rssi, int numLevels)
        {
            if (rssi <= MinRssi)
            {
                return 0;
            }
            if (rssi >= MaxRssi)
            {
                return numLevels - 1;
            }
            return (rssi - MinRssi) * (numLevels - 1) / (MaxRssi - MinRssi);
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(int rssi)
        {
            Rssi = rssi;
        }

        /// <summary>
        /// Rssi is only -50 or -127 here, unlike Android, which reports the signal it measures.
        /// </summary>
        public int Rssi { get; }
    }
}
