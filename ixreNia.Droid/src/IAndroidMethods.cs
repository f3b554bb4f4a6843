/*
 * Declares a single platform operation, CloseApp, for Android code to implement.
 */
namespace ixreNia.Droid
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }
}
