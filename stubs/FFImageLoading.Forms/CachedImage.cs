// Stand-in for FFImageLoading.Forms' CachedImage: a Forms Image with the loading options the pages set.
using System;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An image view; its Source shows on the screen as a Forms Image's does.</summary>
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }

        public CacheType? CacheType { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public double DownsampleWidth { get; set; }

        public int RetryCount { get; set; }

        public int RetryDelay { get; set; }

        public bool? BitmapOptimizations { get; set; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>Where a loaded image may be cached.</summary>
    public enum CacheType
    {
        None,
    }
}
