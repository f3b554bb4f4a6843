/*
 * Copies the first plane of the latest image from an ImageReader into a new byte array and raises
 * Photo with it. The image is closed in the finally block, even if copying or a handler throws.
 */
using Android.Graphics;
using Android.Media;
using Java.Nio;
using System;

namespace ixreNia.Droid.Renderers.Camera
{
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        public event EventHandler<byte[]> Photo;

        public void OnImageAvailable(ImageReader reader)
        {
            if (reader == null)
            {
                return;
            }

            Image image = null;
            
            try
            {
                image = reader.AcquireLatestImage();

                ByteBuffer buffer = image.GetPlanes()[0].Buffer;

                // Remaining sizes the array to the bytes between the buffer's position and limit,
                // and Get fills exactly that many.
                byte[] data = new byte[buffer.Remaining()];

                buffer.Get(data);

                if (buffer != null)
                {
                    buffer.Dispose();
                }

                // The delegate is copied to a local, so an unsubscribe on another thread cannot
                // null it between the check and the call.
                var handler = Photo;

                if (handler != null)
                {
                    handler(this, data);
                }
            }
            finally
            {
                if (image != null)
                {
                    image.Close();
                }
            }

            image.Dispose();
        }
    }
}
