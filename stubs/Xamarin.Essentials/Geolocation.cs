// Stand-in for Xamarin.Essentials' Geolocation, Geocoding and Map: the phone's GPS (PHONE_GPS, PHONE_GPS_ENABLED), its geocoder (the
// service at PHONE_GEOCODER), no map app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Best,
    }

    /// <summary>The run's fix comes at once, at whatever accuracy is asked.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool IsFromMockProvider => false;
    }

    public static class Geolocation
    {
        /// <summary>The run's GPS fix; null when there is none; FeatureNotEnabledException when the location provider is off.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (string.Equals(Environment.GetEnvironmentVariable("PHONE_GPS_ENABLED"), "false", StringComparison.OrdinalIgnoreCase))
            {
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            }
            var partes = (Environment.GetEnvironmentVariable("PHONE_GPS") ?? "").Split(',');
            if (partes.Length == 2
                && double.TryParse(partes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            {
                return Task.FromResult(new Location(lat, lon));
            }
            return Task.FromResult<Location>(null);
        }
    }

    public static class Geocoding
    {
        /// <summary>Asks the geocoding service (PHONE_GEOCODER; none set, no geocoder) for the address's locations; none when it can't resolve it.</summary>
        public static async Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            string servico = Environment.GetEnvironmentVariable("PHONE_GEOCODER");
            if (string.IsNullOrEmpty(servico))
            {
                return Enumerable.Empty<Location>();
            }
            using var cliente = new HttpClient();
            using var resposta = JsonDocument.Parse(await cliente.GetStringAsync(servico + "?address=" + Uri.EscapeDataString(address)));
            return resposta.RootElement.EnumerateArray().Select(l => new Location(l.GetProperty("latitude").GetDouble(), l.GetProperty("longitude").GetDouble())).ToList();
        }
    }

    public enum NavigationMode
    {
        Driving,
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            Android.App.SystemUi.ShowNotice(FormattableString.Invariant($"(the phone opens the map at {latitude},{longitude} ({options?.NavigationMode}))"));
            return Task.CompletedTask;
        }
    }
}
