/*
 * Ends the app at once by killing its own Android process, exposed through DependencyService.
 */
using Android.OS;
using ixreNia.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidMethods))]
namespace ixreNia.Droid
{
    public class AndroidMethods : IAndroidMethods
    {
        public void CloseApp()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
