// Stand-in for Android.Graphics: bitmaps decoded, turned and compressed with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        internal SKBitmap Pixels { get; }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        /// <summary>The given area of the source, transformed by the matrix into a new bitmap that holds all of it.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            SKMatrix matriz = m?.Value ?? SKMatrix.Identity;
            // No bounds check here, unlike Android, which throws IllegalArgumentException when the
            // area runs past the source; and this always makes a new bitmap, where Android may
            // return the source itself for its whole area under an identity matrix.
            SKRect area = matriz.MapRect(SKRect.Create(width, height));
            var result = new SKBitmap((int)Math.Round(area.Width), (int)Math.Round(area.Height));
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None })
            {
                canvas.Translate(-area.Left, -area.Top);
                canvas.Concat(ref matriz);
                canvas.DrawBitmap(source.Pixels, SKRect.Create(x, y, width, height), SKRect.Create(width, height), paint);
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Quality is not checked in this stub; Android throws IllegalArgumentException when it
            // is outside 0 to 100.
            using (SKData data = Pixels.Encode(format.Format, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Pixels.Dispose();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }

            public static CompressFormat Webp { get; } = new CompressFormat(SKEncodedImageFormat.Webp);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The decoded image, or null when the stream holds none; the stream stays open.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            using (var origem = new SKManagedStream(stream, false))
            {
                SKBitmap pixels = SKBitmap.Decode(origem);
                return pixels == null ? null : new Bitmap(pixels);
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>A canvas made with no bitmap of its own draws nowhere.</summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool PreRotate(float degrees)
        {
            Value = Value.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class Paint : Java.Lang.Object
    {
    }

    public enum ImageFormatType
    {
        Jpeg = 256,
    }
}
