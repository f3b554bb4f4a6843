// Stand-in for Android.Views.View: a native view, here the base of the Forms renderers and their native controls.
using System;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public event EventHandler Click;

        /// <summary>A tap on the view: runs its click handlers.</summary>
        public bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }
    }
}
