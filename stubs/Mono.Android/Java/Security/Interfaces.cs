// Stand-in for Java.Security.Interfaces: the namespace the head imports (a key's interface).
namespace Java.Security.Interfaces
{
    public interface IRSAKey : Android.Runtime.IJavaObject
    {
    }
}
