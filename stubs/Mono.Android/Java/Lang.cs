// Stand-in for Java.Lang of the Android API: the base of every Java-backed object.
using System;

namespace Java.Lang
{
    /// <summary>The base of the Android objects; Dispose releases nothing here.</summary>
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Implemented by every object that stands for a Java object.</summary>
    public interface IJavaObject : IDisposable
    {
    }

    /// <summary>Marks an enum parameter that the binding generator turned into a C# enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
