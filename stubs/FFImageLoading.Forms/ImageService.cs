// Stand-in for FFImageLoading's image service, its renderer's Init and its Preserve attribute.
using System;

namespace FFImageLoading
{
    public interface IImageService
    {
        void InvalidateMemoryCache();
    }

    /// <summary>The image service. CachedImage hands its source to the Forms Image, so no decoded image is held in memory.</summary>
    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();

        public void InvalidateMemoryCache()
        {
        }
    }

    /// <summary>Asks the linker to keep the members; there is no linker here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>The Android renderer of CachedImage: the console screen prints it as any Forms Image, so there is nothing to register.</summary>
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading.Config
{
    /// <summary>The library's configuration namespace: the app imports it and uses nothing from it.</summary>
    internal static class Namespace
    {
    }
}
