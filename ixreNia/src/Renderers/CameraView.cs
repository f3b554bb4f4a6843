/*
 * Defines a Xamarin.Forms view whose bindable Camera property selects the rear or front camera; no
 * default is given, so it starts at Rear, the enum's zero value.
 */
using Xamarin.Forms;

namespace ixreNia.Renderers
{
    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create(nameof(Camera), typeof(CameraOption),
                typeof(CameraView));

        public CameraOption Camera
        {
            get { return (CameraOption)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }
    }

    public enum CameraOption
    {
        Rear,
        Front
    }
}
