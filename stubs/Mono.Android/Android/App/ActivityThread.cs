// Stand-in for Android's activity manager: starts activities, keeps their stack and runs their lifecycle on the main thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ixreNia.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Essentials")]

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>Declares an activity in the app's manifest. Applied to any class, as the build accepts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public partial class Activity
    {
        internal bool started, resumed, finishing;

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        /// <summary>The hardware back button: by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
        }

        public void Finish() => ActivityThread.Finish(this);

        public override void StartActivity(Intent intent) => ActivityThread.Start(this, intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.Start(this, intent, requestCode);

        internal void PerformStart()
        {
            if (!started)
            {
                started = true;
                OnStart();
            }
        }

        internal void PerformPause() => resumed = false;

        internal void PerformStop()
        {
            PerformPause();
            if (started)
            {
                started = false;
                OnStop();
            }
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>The system's side of the activities: the stack, and every step posted to the main thread as Android does.</summary>
    internal static partial class ActivityThread
    {
        static readonly List<Activity> stack = new List<Activity>();

        /// <summary>The activity in front, or null when the app shows none (the home screen).</summary>
        internal static Activity Top => stack.Count > 0 ? stack[stack.Count - 1] : null;

        internal static IReadOnlyList<Activity> Stack => stack;

        static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        /// <summary>An implicit intent (an action, no class) opens another app: the camera, a settings screen.</summary>
        static partial void OpenSystemApp(Context caller, Intent intent, int requestCode, ref bool handled);

        internal static void Start(Context caller, Intent intent, int requestCode)
        {
            Post(() =>
            {
                if (intent.Component == null)
                {
                    bool handled = false;
                    OpenSystemApp(caller, intent, requestCode, ref handled);
                    if (!handled)
                    {
                        SystemUi.ShowNotice("(the phone opens " + intent.Action + ")");
                    }
                    return;
                }
                var previous = Top;
                previous?.PerformPause();
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                stack.Add(activity);
                activity.Attach(Application.Context);
                activity.PerformCreate(null);
                activity.PerformStart();
                ResumeTop();
                previous?.PerformStop();
                SystemUi.Changed();
            });
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (activity.finishing || !stack.Contains(activity))
                {
                    return;
                }
                activity.finishing = true;
                activity.PerformPause();
                stack.Remove(activity);
                Top?.PerformStart();
                ResumeTop();
                activity.PerformStop();
                activity.PerformDestroy();
                SystemUi.Changed();
            });
        }

        /// <summary>Hands a system app's result (the camera's photo) back to the activity that asked for it, then brings that activity back.</summary>
        internal static void DeliverResult(Activity caller, int requestCode, Result resultCode, Intent data)
        {
            Post(() =>
            {
                if (!stack.Contains(caller))
                {
                    return;
                }
                Top?.PerformStart();
                caller.PerformActivityResult(requestCode, resultCode, data);
                ResumeTop();
                SystemUi.Changed();
            });
        }

        static void ResumeTop()
        {
            var top = Top;
            if (top != null && !top.resumed)
            {
                top.resumed = true;
                top.PerformResume();
            }
        }
    }

    /// <summary>The context of the phone's system, which the app's Application wraps.</summary>
    internal sealed class SystemContext : Context
    {
        public override void StartActivity(Intent intent) => ActivityThread.Start(this, intent, -1);

        public override Java.Lang.Object GetSystemService(string name) => SystemService(name);
    }

    /// <summary>Where Android's own windows (dialogs, toasts) reach the phone's display; the Forms stand-in's console screen plugs in here.</summary>
    internal static class SystemUi
    {
        internal static Func<string, string, string[], System.Threading.Tasks.Task<string>> Dialog = (title, message, buttons) =>
        {
            Console.WriteLine("## " + title + ": " + message + "  -> " + string.Join(" | ", buttons));
            return new System.Threading.Tasks.TaskCompletionSource<string>().Task;
        };

        internal static Action<string> Notice = text => Console.WriteLine("~~ " + text);

        internal static Action Invalidate = () => { };

        internal static System.Threading.Tasks.Task<string> ShowDialog(string title, string message, string[] buttons) => Dialog(title, message, buttons);

        internal static void ShowNotice(string text) => Notice(text);

        internal static void Changed() => Invalidate();
    }
}

namespace Android.Content
{
    public enum TrimMemory
    {
    }
}
