// Stand-in for Xamarin.Essentials' Platform and MainThread on Android: the app's context and its main (UI) thread.
using System;
using System.Threading.Tasks;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.Content.Context AppContext => Android.App.Application.Context;

        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
        }

        /// <summary>Every permission the app asks for is granted at install, so no request is ever waiting for this result.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper?.IsCurrentThread == true;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() =>
            {
                try { action(); tcs.SetResult(true); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }
    }
}
