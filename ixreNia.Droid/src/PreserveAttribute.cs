/*
 * Marker attribute for classes, enums, interfaces and delegates, with AllMembers and Conditional
 * flags set by name.
 */
using System;

namespace ixreNia.Droid
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute()
        {
        }
    }
}
