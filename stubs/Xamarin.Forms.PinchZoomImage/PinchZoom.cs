// Stand-in for Xamarin.Forms.PinchZoomImage's PinchZoom: the container that lets its content be zoomed.
namespace Xamarin.Forms.PinchZoomImage
{
    /// <summary>Holds the view to zoom; the console screen shows its Content as it is.</summary>
    public class PinchZoom : ContentView
    {
    }
}
