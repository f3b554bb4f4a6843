/*
 * Extension method that treats a device as a tablet when its screen diagonal, from pixel size and
 * density, is at least 7 inches.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Java.Security.Interfaces;

namespace ixreNia.Droid
{
    public static class manutencao
    {
        public static bool IsTablet(this Context context)
        {
            try
            {
                // A context that is not an Activity makes this cast throw, which the catch turns
                // into false.
                if ((Activity)context == null)
                {
                    return false;
                }
                Display display = ((Activity)context).WindowManager.DefaultDisplay;
                DisplayMetrics metrics = new DisplayMetrics();
                display.GetMetrics(metrics);
                // DensityDpi is a density bucket, so the inches are estimates; e.g. 1200x1920 at
                // 320 gives 3.75 by 6 inches, a diagonal of about 7.08, so it counts as a tablet.
                double widthInInches = (double)metrics.WidthPixels / (int)metrics.DensityDpi;
                double heightInInches = (double)metrics.HeightPixels / (int)metrics.DensityDpi;
                double diagonalInInches = Math.Sqrt(Math.Pow(widthInInches, 2) + Math.Pow(heightInInches, 2));
                metrics.Dispose();
                return diagonalInInches >= 7.0;
            }

            catch
            {


                return false;
            }
        }

    }
}
