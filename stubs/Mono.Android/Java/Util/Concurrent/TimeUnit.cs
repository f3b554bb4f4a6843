// Stand-in for Java.Util.Concurrent.TimeUnit: the units of the work manager's intervals.
using System;

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        readonly TimeSpan unit;

        TimeUnit(TimeSpan unit)
        {
            this.unit = unit;
        }

        public static TimeUnit Minutes { get; } = new TimeUnit(TimeSpan.FromMinutes(1));

        public long ToMillis(long duration) => duration * (long)unit.TotalMilliseconds;
    }
}
