/*
 * Reports Wi-Fi signal strength as a level from 0 to 4, and forces it to 0 while airplane mode is
 * on.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Network = Android.Net.Network;

namespace ixreNia.Droid
{
    public class PotenciaSinalInternet: ISinalI
    {
        public PotenciaSinalInternet()
        {
            
        }

        public int Potencia()
        {
            WifiManager wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            var levels = 5;
            // With 5 levels, CalculateSignalLevel maps the current RSSI to 0 (weakest) through 4
            // (strongest).
            int level = WifiManager.CalculateSignalLevel(wifiManager.ConnectionInfo.Rssi, (levels));
            if ( IsAirplaneModeOn(Xamarin.Essentials.Platform.AppContext))
            {
                level = 0;
            }

            return level;
        }

        private static bool IsAirplaneModeOn(Context context)
        {
            // A nonzero airplane-mode setting means the mode is on.
            return Settings.Global.GetInt(context.ContentResolver, Settings.Global.AirplaneModeOn) != 0;
        }

    }



}
