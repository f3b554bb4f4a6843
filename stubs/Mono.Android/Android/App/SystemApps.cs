// Stand-in for the phone's system apps that implicit intents open: the camera app and the settings screens.
using System;
using System.IO;
using Android.Content;
using Android.Provider;

namespace Android.App
{
    internal static class SystemApps
    {
        internal static bool Handles(string action) => action == MediaStore.ActionImageCapture || action == Settings.ActionLocationSourceSettings;
    }

    internal static partial class ActivityThread
    {
        static partial void OpenSystemApp(Context caller, Intent intent, int requestCode, ref bool handled)
        {
            switch (intent.Action)
            {
                case MediaStore.ActionImageCapture:
                    // The camera app: the picture the lens sees goes, as JPEG, into the EXTRA_OUTPUT file; no picture, the user backs out.
                    var resultado = Result.Canceled;
                    try
                    {
                        byte[] jpeg = Android.Hardware.Camera2.CameraDevice.Foto();
                        // Without EXTRA_OUTPUT this stub cancels, while a real camera app returns
                        // a small bitmap in the data extra.
                        if (jpeg != null && intent.GetParcelableExtra(MediaStore.ExtraOutput) is Android.Net.Uri saida)
                        {
                            File.WriteAllBytes(saida.Path, jpeg);
                            resultado = Result.Ok;
                        }
                    }
                    catch (Exception ex)
                    {
                        SystemUi.ShowNotice("(the camera app could not save the picture: " + ex.Message + ")");
                    }
                    SystemUi.ShowNotice(resultado == Result.Ok ? "(the camera app takes the picture)" : "(the camera app opens; the user backs out)");
                    if (requestCode >= 0 && caller is Activity activity)
                    {
                        DeliverResult(activity, requestCode, resultado, null);
                    }
                    handled = true;
                    break;
                case Settings.ActionLocationSourceSettings:
                    SystemUi.ShowNotice("(the phone opens the location settings screen)");
                    handled = true;
                    break;
            }
        }
    }
}
