/*
 * Writes photos and other inputs as image files into Paramsettings.cPastaTemp, and works on
 * SkiaSharp bitmaps. LoadPhotoAsync copies a picked photo unchanged. CompressImage and
 * CompressImagetobyte decode an image and shrink it when both sides exceed 1600 pixels. Both
 * encode the result as WebP at quality 72: the first writes a file and the second returns the
 * bytes. Rotate serves CompressImage for Android photo orientation, and the remaining helpers
 * grayscale, stack or crop images, or build them from Base64 or text. Generated file names join
 * ClasseAssessoria.getComplementoGuid() with a new GUID, so each call gets a fresh name.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using SkiaSharp;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ixreNia
{
    public static class Imagem
    {
        /// <summary>
        /// Copies the picked photo byte for byte into the temp folder and returns the new full
        /// path. It returns the string "ERRO" when the pick was cancelled and photo is null. A full
        /// blocking garbage collection runs before and after the copy.
        /// </summary>
        public static async Task<string> LoadPhotoAsync(FileResult photo, string extensao)
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
            GC.WaitForPendingFinalizers();
            // canceled
            if (photo == null)
            {
                return "ERRO";
            }
            // save the file into local storage
            var cNomeArquivo = ClasseAssessoria.getComplementoGuid() + Guid.NewGuid().ToString() + extensao.Replace(".", "") + extensao;

            // The name repeats the extension without its dot before the real extension: for ".jpg"
            // it is prefix + GUID + "jpg.jpg".
            string newFile = Path.Combine(Paramsettings.cPastaTemp, cNomeArquivo);
            // Both streams are disposed when the copy ends, so the file is complete and closed
            // before its path is returned; ConfigureAwait(true) resumes on the captured context.
            using (var stream = await photo.OpenReadAsync().ConfigureAwait(true))
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream).ConfigureAwait(true);

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
            GC.WaitForPendingFinalizers();
            return newFile;
        }
        /// <summary>
        /// Grayscales the given bitmap in place and returns that same instance, not a copy. The
        /// matrix sets red, green and blue each to 0.21R + 0.72G + 0.07B and leaves alpha as it is,
        /// so pure red (255,0,0) becomes about 54 in all three channels.
        /// </summary>
        public static SKBitmap EscalaCinzaImagem(SKBitmap bitmap)
        {
            {
                using (SKCanvas canvas = new SKCanvas(bitmap))
                using (SKPaint paint = new SKPaint())
                {
                    paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[] {
                        0.21f, 0.72f, 0.07f, 0, 0,
                        0.21f, 0.72f, 0.07f, 0, 0,
                        0.21f, 0.72f, 0.07f, 0, 0,
                        0,     0,     0,     1, 0
                    });

                    canvas.DrawBitmap(bitmap, 0, 0, paint);
                }
                return bitmap;
            }
        }
        /// <summary>
        /// Decodes the stream from its start, then rotates, downsizes and re-encodes the image as
        /// WebP, writes it to the temp folder and returns the full path. It returns null for a null
        /// stream, a failed resize or any exception. When cFotoAtiva holds a path, that file is
        /// deleted and its name is reused, so the result replaces the earlier photo; cMaisFotos and
        /// cCorte are not read.
        /// </summary>
        public static string CompressImage(Stream stream, int cMaisFotos, string extensao, string cFotoAtiva = "", bool cCorte = false)
        {
            try
            {
                // A null cFotoAtiva is treated like the empty default, so the Length checks below
                // do not throw.
                if (cFotoAtiva == null)
                {
                    cFotoAtiva = "";
                }
                if (stream == null)
                {
                    return null;
                }

                stream.Position = 0;
                int rotacao = 0;
                try
                {
                    // Rotation is asked of the platform service only on Android. If the service is
                    // missing or fails, the catch leaves rotacao at 0 and the image keeps its
                    // orientation.
                    if (Device.RuntimePlatform == "Android")
                    {
                        rotacao = DependencyService.Get<IRotacaoFoto>().RotacaoFoto();
                    }

                }
                catch { }


                int newWidth = 1600;
                int newalt = 0;

                // The bitmap is disposed right after Resize, so scaledBitmap is the only image
                // kept from here on; a rotated bitmap replaces the decoded one, which is disposed.
                var bitmap = SKBitmap.Decode(stream);
                if (rotacao != 0)
                {
                    using (var bitmapdecodificado = bitmap)
                    {
                        bitmap = Rotate(bitmapdecodificado, rotacao);
                    }
                }





                // Downscaling happens only when both sides exceed 1600: 4000x3000 becomes
                // 1600x1200 (3000*1600/4000), while 3000x1200 keeps its size because its short
                // side is under the limit. Integer division truncates, so 4000x2999 gets a height
                // of 1199.
                if (bitmap.Width > newWidth && bitmap.Height > newWidth)
                {
                    if (bitmap.Width > bitmap.Height)
                    {
                        newWidth = 1600;
                        newalt = (bitmap.Height * 1600) / (bitmap.Width);
                    }
                    else
                    {
                        newWidth = (bitmap.Width * 1600) / (bitmap.Height);
                        newalt = 1600;
                    }
                }
                else
                {
                    newWidth = bitmap.Width;
                    newalt = bitmap.Height;
                }

                using (var scaledBitmap = bitmap.Resize(new SKImageInfo(newWidth, newalt), SKFilterQuality.High))
                {
                    bitmap.Dispose();
                    if (scaledBitmap == null)
                    {
                        return null;
                    }
                    using (var image = SKImage.FromBitmap(scaledBitmap))
                    {
                        {
                            // The output is always WebP bytes at quality 72, whatever extension
                            // the file name gets.
                            var imagebyte = image.Encode(SKEncodedImageFormat.Webp, 72).ToArray();

                            if (cFotoAtiva.Length > 0)
                            {
                                System.IO.File.Delete(cFotoAtiva);
                            }

                            string novaImagem = "";
                            // Names get the infix "cnt" for the .cnt extension and "tmp" for any
                            // other, followed by the extension, e.g. prefix + GUID + "tmp.jpg".
                            if (extensao == ".cnt")
                            {
                                novaImagem = ClasseAssessoria.getComplementoGuid() + System.Guid.NewGuid().ToString() + "cnt" + extensao;
                            }
                            else
                            {
                                novaImagem = ClasseAssessoria.getComplementoGuid() + System.Guid.NewGuid().ToString() + "tmp" + extensao;
                            }

                            // The reused name replaces the generated one. If cFotoAtiva is a
                            // rooted path, Path.Combine returns it unchanged, so the new bytes
                            // land at that same path.
                            if (cFotoAtiva.Length > 0)
                            {
                                novaImagem = cFotoAtiva;
                            }
                            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Paramsettings.cPastaTemp, novaImagem), imagebyte);
                            return System.IO.Path.Combine(Paramsettings.cPastaTemp, novaImagem);

                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Draws the bitmap rotated by angle degrees about its centre onto a new bitmap sized to
        /// the rotated bounding box, and returns it. The input is not disposed, so the caller owns
        /// both bitmaps. For 90 degrees on 400x300, sine is 1 and cosine is about 0, which gives
        /// 300x400.
        /// </summary>
        public static SKBitmap Rotate(SKBitmap bitmap, double angle)
        {
            double radians = Math.PI * angle / 180;
            float sine = (float)Math.Abs(Math.Sin(radians));
            float cosine = (float)Math.Abs(Math.Cos(radians));
            int originalWidth = bitmap.Width;
            int originalHeight = bitmap.Height;
            int rotatedWidth = (int)(cosine * originalWidth + sine * originalHeight);
            int rotatedHeight = (int)(cosine * originalHeight + sine * originalWidth);

            var rotatedBitmap = new SKBitmap(rotatedWidth, rotatedHeight, false);

            using (var surface = new SKCanvas(rotatedBitmap))
            {
                // Moving the origin to the new centre, rotating, and then moving back by half the
                // original size keeps the image centred. The halves use integer division, so a
                // width of 301 shifts by 150.
                surface.Translate(rotatedWidth / 2, rotatedHeight / 2);
                surface.RotateDegrees((float)angle);
                surface.Translate(-originalWidth / 2, -originalHeight / 2);
                surface.DrawBitmap(bitmap, new SKPoint());
            }
            return rotatedBitmap;
        }

        /// <summary>
        /// Reads the file fully into memory, applies the same 1600-pixel downscale as CompressImage
        /// without any rotation, and returns the WebP bytes at quality 72. A failed resize returns
        /// null. Unlike CompressImage, this method does not catch exceptions such as a missing
        /// file.
        /// </summary>
        public static byte[] CompressImagetobyte(string cfile)
        {

            using (FileStream fs = new FileStream(cfile, FileMode.Open, FileAccess.Read))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    fs.CopyTo(ms);
                    fs.Flush();
                    // The file stream is closed once its bytes are in memory, so decoding works
                    // from the copy and the file is not held open.
                    fs.Dispose();

                    ms.Position = 0;

                    int newWidth = 1600;
                    int newalt = 0;

                    using (var bitmap = SKBitmap.Decode(ms))
                    {
                        if (bitmap.Width > newWidth && bitmap.Height > newWidth)
                        {
                            if (bitmap.Width > bitmap.Height)
                            {
                                newWidth = 1600;
                                newalt = (bitmap.Height * 1600) / (bitmap.Width);
                            }
                            else
                            {
                                newWidth = (bitmap.Width * 1600) / (bitmap.Height);
                                newalt = 1600;
                            }
                        }
                        else
                        {
                            newWidth = bitmap.Width;
                            newalt = bitmap.Height;

                        }


                        using (var scaledBitmap = bitmap.Resize(new SKImageInfo(newWidth, newalt), SKFilterQuality.High))
                        {
                            if (scaledBitmap == null)
                            {
                                return null;
                            }
                            using (var image = SKImage.FromBitmap(scaledBitmap))
                            {
                                {
                                    return image.Encode(SKEncodedImageFormat.Webp, 72).ToArray();
                                }
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Stacks the images at the given paths vertically, in list order, on a white canvas and
        /// returns the snapshot, which the caller owns. The canvas is as wide as the sum of all
        /// widths and as tall as the sum of all heights: 100x50 and 200x80 give 300x130, with both
        /// images drawn at left 0 and tops 0 and 50.
        /// </summary>
        public static SKImage CombinaImagens(List<string> files)
        {
            List<SKBitmap> imagens = new List<SKBitmap>();
            SKImage image = null;

            try
            {
                int width = 0, height = 0;
                foreach (var f in files)
                {
                    // Each decoded bitmap is copied and the original disposed at once, so only the
                    // copies stay in imagens until the finally block.
                    var origBmp = SKBitmap.Decode(f);
                    SKBitmap copiaBitmap = new SKBitmap(origBmp.Info);
                    origBmp.CopyTo(copiaBitmap);
                    origBmp.Dispose();
                    width += copiaBitmap.Width;
                    height += copiaBitmap.Height;

                    imagens.Add(copiaBitmap);
                }

                using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
                {
                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.White);

                    int left = 0, top = 0;
                    foreach (var bitmap in imagens)
                    {
                        canvas.DrawBitmap(bitmap, SKRect.Create(left, top, bitmap.Width, bitmap.Height));
                        top += bitmap.Height;
                    }
                    image = surface.Snapshot();
                }
                return image;
            }
            finally
            {
                // This runs on success or failure. The copies are disposed, and only the first
                // file in the list is deleted; the rest stay on disk.
                foreach (var bmp in imagens)
                {
                    bmp.Dispose();
                }

                if (File.Exists(files[0]))
                {
                    File.Delete(files[0]);
                }
            }
        }
        /// <summary>
        /// Returns a full-width horizontal band of the image. The top is H/2 - 0.33H and the height
        /// is H/2 - 0.26H + 0.33H, with each product rounded by Convert.ToInt32. For H = 1000 that
        /// gives top 170 and height 570, so rows 170 to 739 are kept.
        /// </summary>
        public static SKImage RecortaImagem(SKImage image)
        {
            var cAltura = (image.Height / 2 - (Convert.ToInt32(image.Height * 0.26)) + (Convert.ToInt32(image.Height * 0.33)));
            return image.Subset(SKRectI.Create(0, (image.Height / 2 - (Convert.ToInt32(image.Height * 0.33))), image.Width, cAltura));
        }
        /// <summary>
        /// Decodes the Base64 text and writes the bytes to filePath, creating or truncating the
        /// file. Any failure, such as invalid Base64 or an unwritable path, is swallowed. Invalid
        /// Base64 leaves no file, because decoding happens before the file is opened.
        /// </summary>
        public static void ConvertBase64toImage(string text, string filePath)
        {
            try
            {

                byte[] bytes = Convert.FromBase64String(text);
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }

            }
            catch { }
        }
        /// <summary>
        /// Renders text in black at size 25 on a white bitmap sized to its measured bounds. It
        /// saves the result as JPEG at quality 100 to assinatura.jpg in the temp folder, replacing
        /// any earlier file.
        /// </summary>
        public static void CreateBitmapFromText(string text)
        {
            SKRect textBounds = new SKRect();

            // Create bitmap and set up the SkiaSharp canvas
            using (var paintfundo = new SKPaint())
            using (var paint = new SKPaint() { TextSize = 25 })
            {
                paint.MeasureText(text, ref textBounds);
                using (var bmp = new SKBitmap((int)textBounds.Right, (int)textBounds.Height))
                {
                    using (var canvas = new SKCanvas(bmp))
                    {
                        canvas.Clear(SKColors.White);

                        // Drawing at y = -textBounds.Top places the baseline so the tallest glyph
                        // touches the top edge: a Top of -18 puts the baseline at row 18.
                        canvas.DrawText(text, 0, -textBounds.Top, paint);
                        canvas.DrawBitmap(bmp, 0, 0, paintfundo);

                        using (var image = SKImage.FromBitmap(bmp))
                        {
                            var imagebyte = image.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray();

                            string novaImagem = "assinatura.jpg";

                            if (System.IO.File.Exists(System.IO.Path.Combine(Paramsettings.cPastaTemp, novaImagem)))
                            {
                                System.IO.File.Delete(System.IO.Path.Combine(Paramsettings.cPastaTemp, novaImagem));
                            }

                            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Paramsettings.cPastaTemp, novaImagem), imagebyte);
                        }
                    }
                }
            }
        }
    }
}
