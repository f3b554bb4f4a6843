// Stand-in for Android.Views.View: a native view, here only the base of the Forms renderers and their native controls.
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
    }
}
