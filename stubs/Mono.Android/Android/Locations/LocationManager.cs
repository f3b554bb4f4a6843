// Stand-in for Android.Locations.LocationManager: whether the phone's GPS is switched on (PHONE_GPS_ENABLED).
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Android.Provider.Settings.GpsLigado;
    }
}
