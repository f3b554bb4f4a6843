// Stand-in for Android.Content: the app's context on the stand-in phone.
using System;

namespace Android.Content
{
    /// <summary>The app's access to the phone: its folders, services and activities.</summary>
    public abstract partial class Context : Java.Lang.Object
    {
        public abstract void StartActivity(Intent intent);

        public abstract Java.Lang.Object GetSystemService(string name);
    }

    /// <summary>A context that hands every call to its base context.</summary>
    public partial class ContextWrapper : Context
    {
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }

        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);

        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
    }

    /// <summary>What an activity or broadcast is asked to do.</summary>
    public partial class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }

        /// <summary>The activity class an explicit intent names.</summary>
        internal Type Component { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
