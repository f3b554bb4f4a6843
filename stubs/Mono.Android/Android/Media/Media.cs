// Stand-in for Android.Media: a photo's EXIF orientation, and the camera's images as an ImageReader hands them out.
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly SKEncodedOrigin? origin;

        /// <summary>Reads the file's EXIF; throws when the file cannot be read.</summary>
        public ExifInterface(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }
            using (SKCodec codec = SKCodec.Create(filename))
            {
                origin = codec?.EncodedOrigin;
            }
        }

        /// <summary>The orientation tag (Skia reads it; a file without one reads as Normal), or the default for other tags or no image.</summary>
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && origin.HasValue ? (int)origin.Value : defaultValue;
    }

    /// <summary>EXIF orientation values.</summary>
    public enum Orientation
    {
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8,
    }

    /// <summary>One frame from the camera: for a JPEG, one plane with the file's bytes.</summary>
    public class Image : Java.Lang.Object
    {
        readonly byte[] bytes;

        internal Image(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public Plane[] GetPlanes() => new[] { new Plane(Java.Nio.ByteBuffer.Wrap(bytes)) };

        public void Close()
        {
        }

        public class Plane : Java.Lang.Object
        {
            internal Plane(Java.Nio.ByteBuffer buffer)
            {
                Buffer = buffer;
            }

            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }

    /// <summary>Receives the frames a camera writes into its surface.</summary>
    public class ImageReader : Java.Lang.Object
    {
        readonly Queue<Image> images = new Queue<Image>();
        readonly int maxImages;
        IOnImageAvailableListener listener;
        Android.OS.Handler handler;

        ImageReader(int maxImages)
        {
            this.maxImages = maxImages;
            Surface = new Android.Views.Surface(Receive);
        }

        public Android.Views.Surface Surface { get; }

        public static ImageReader NewInstance(int width, int height, Android.Graphics.ImageFormatType format, int maxImages) => new ImageReader(maxImages);

        /// <summary>The listener runs on the handler's thread (the caller's looper when null).</summary>
        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Android.OS.Handler handler)
        {
            this.listener = listener;
            this.handler = handler ?? new Android.OS.Handler(Android.OS.Looper.MyLooper());
        }

        /// <summary>The newest frame (older ones are dropped), or null when none is waiting.</summary>
        public Image AcquireLatestImage()
        {
            lock (images)
            {
                while (images.Count > 1)
                {
                    images.Dequeue();
                }
                return images.Count == 0 ? null : images.Dequeue();
            }
        }

        void Receive(byte[] jpeg)
        {
            lock (images)
            {
                if (images.Count >= maxImages)
                {
                    return;
                }
                images.Enqueue(new Image(jpeg));
            }
            handler?.Post(() => listener?.OnImageAvailable(this));
        }

        public interface IOnImageAvailableListener : Android.Runtime.IJavaObject
        {
            void OnImageAvailable(ImageReader reader);
        }
    }
}
