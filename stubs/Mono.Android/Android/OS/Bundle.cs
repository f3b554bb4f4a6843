// Stand-in for Android.OS.Bundle: the saved state handed to an activity's create step.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
