/*
 * Lets shared Xamarin.Forms code open the device camera and get back the saved photo's path, and
 * read the rotation of a photo. IniciaCameraDef starts AtivaCameraActivity, subscribes to its
 * static ImageResultHandler and returns a task that completes with the activity's ImageName when
 * that handler fires. The activity builds a file name in the static ImageNameTemp, creates an
 * empty file with that name in the app's external Pictures folder, and passes the file's Uri to
 * the system capture intent. On success it reports that folder joined with ImageNameTemp; on any
 * failure it reports "ERRO". ObterRotacaoImagem reads the EXIF orientation of
 * ClasseAssessoria.cfotoativa and turns it into degrees.
 */
using System.Threading.Tasks;
using ixreNia.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(AbreCameraDef))]
[assembly: Xamarin.Forms.Dependency(typeof(ObterRotacaoImagem))]
namespace ixreNia.Droid
{
    using System;
    using Android.Content;
    using Android.OS;
    using Android.Provider;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Plugin.CurrentActivity;
    using System.IO;
    using System.Timers;
    using Android.Graphics;
    using Xamarin.Forms;

    [Android.App.Activity(Label = "CameraDef", LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class AbreCameraDef : ICameraDefault
    {
        public AbreCameraDef()
        {
        }

        public Task<string> IniciaCameraDef()
        {
            try
            {
                StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                StrictMode.SetVmPolicy(builder.Build());

                Android.App.Activity activity = CrossCurrentActivity.Current.Activity;

                using (var intent = new Intent(activity, typeof(AtivaCameraActivity)))
                {
                    intent.SetFlags(ActivityFlags.ClearTop);
                    intent.SetFlags(ActivityFlags.ReorderToFront);
                    intent.SetFlags(ActivityFlags.MultipleTask);

                    activity.StartActivity(intent);

                    var tcs = new TaskCompletionSource<string>();

                    // The handler is static and shared, so every pending call's OnImageResult runs on the
                    // next result event.
                    AtivaCameraActivity.ImageResultHandler += OnImageResult;
                    // The task is returned at once and stays pending until the activity raises
                    // ImageResultHandler.
                    return tcs.Task;


                    // The handler removes itself first, so each call's task is completed by at
                    // most one result event.
                    void OnImageResult(object s, EventArgs e)
                    {
                        AtivaCameraActivity.ImageResultHandler -= OnImageResult;

                        try
                        {
                            // The result is read from the sender, so it must be the
                            // AtivaCameraActivity that raised the event; a failed cast gives
                            // "ERRO".
                            tcs.SetResult(((AtivaCameraActivity)s).ImageName);
                        }
                        catch (Exception)
                        {
                            tcs.SetResult("ERRO");
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure while starting the camera, such as no current activity, yields an
                // already completed "ERRO" task instead of an exception.
                return Task.FromResult("ERRO");
            }
        }
    }

    [Preserve(AllMembers = true)]
    [Android.App.Activity(Label = "AtivaCameraActivity")]
    public class AtivaCameraActivity : Android.App.Activity
    {
        public Java.IO.File photoFile;
        /// <summary>
        /// ImageResultHandler is raised on every outcome: path, cancel, error or low memory.
        /// </summary>
        public static string imageFileName { get; set; }
        public static EventHandler ImageResultHandler { get; set; }
        /// <summary>
        /// Holds the full photo path or "ERRO", and is read by subscribers through the sender.
        /// </summary>
        public string ImageName { get; private set; }
        /// <summary>
        /// Static so that OnActivityResult can still rebuild the path if this activity instance was
        /// recreated.
        /// </summary>
        public static string ImageNameTemp { get; set; }
        private readonly Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);

        protected override void OnCreate(Bundle bundle)
        {
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            base.OnCreate(bundle);

            // The capture is only started on first creation; a recreated activity just waits for
            // OnActivityResult.
            if (bundle == null)
            {
                Android.App.Activity activity = CrossCurrentActivity.Current.Activity;

                // For example, with extensao ".jpg" the name ends in "jpg.jpg", after the two GUID
                // parts.
                ImageNameTemp = ixreNia.ClasseAssessoria.getComplementoGuid() + Guid.NewGuid() + ixreNia.FinalizacaoSemOcorrencia.extensao.Replace(".", "") + ixreNia.FinalizacaoSemOcorrencia.extensao;

                photoFile = null;
                // ResolveActivity returns null when no installed app handles the image capture
                // action.
                if (takePictureIntent.ResolveActivity(PackageManager) != null)
                {
                    try
                    {
                        photoFile = createImageFile();
                    }

                    catch
                    {
                        photoFile?.Dispose();
                        ImageName = "ERRO";
                        ImageResultHandler?.Invoke(this, new EventArgs());
                        Finish();
                        return;
                    }


                    if (photoFile != null)
                    {
                        try
                        {

                            Android.Net.Uri photoUri = Android.Net.Uri.FromFile(photoFile);
                            takePictureIntent.SetFlags(ActivityFlags.ClearTop);
                            takePictureIntent.PutExtra(MediaStore.ExtraOutput, photoUri);

                            // Request code 100 is matched in OnActivityResult.
                            StartActivityForResult(takePictureIntent, 100);
                            // Disposing releases only the Java wrapper; the empty file on disk
                            // stays for the camera app to write into.
                            photoFile.Dispose();

                        }

                        catch
                        {
                            photoFile.Dispose();
                            ImageName = "ERRO";
                            ImageResultHandler?.Invoke(this, new EventArgs());
                            Finish();
                            return;
                        }
                    }
                }
                else
                {
                    // No camera app takes the capture: the caller is told and the activity closes.
                    ImageName = "ERRO";
                    ImageResultHandler?.Invoke(this, new EventArgs());
                    Finish();
                }
                photoFile?.Dispose();
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Dispose(true);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            // Reports "ERRO" so that a waiting caller's task still completes before the activity
            // closes.
            ImageName = "ERRO";

            ImageResultHandler?.Invoke(this, new EventArgs());
            Finish();
        }


        protected override void OnResume()
        {
            base.OnResume();
        }



        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            try
            {

                base.OnActivityResult(requestCode, resultCode, data);


                // Only code 100 with Ok counts as a photo; a cancelled capture gives "ERRO".
                if (requestCode == 100 && resultCode == Android.App.Result.Ok)
                {

                    // Same folder and name createImageFile used, e.g. ".../Pictures/" plus
                    // ImageNameTemp.
                    ImageName = System.IO.Path.Combine(GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).ToString(), ImageNameTemp);
                }
                else
                {
                    ImageName = "ERRO";
                }


                ImageResultHandler?.Invoke(this, new EventArgs());
            }

            catch
            {
                ImageName = "ERRO";
                ImageResultHandler?.Invoke(this, new EventArgs());
            }

            // The activity closes after every result, success or not.
            Finish();
        }

        public void onBackPressed()
        {
            photoFile.Dispose();
            Finish();
        }


        /// <summary>
        /// ImageNameTemp must already be set; this creates an empty file named after it in the
        /// app's external Pictures folder.
        /// </summary>
        public static Java.IO.File createImageFile()
        {

            var photoFile = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath, ImageNameTemp);
            photoFile.CreateNewFile();
            return photoFile;
        }

    }

    public class ObterRotacaoImagem : IRotacaoFoto
    {
        public ObterRotacaoImagem()
        {
        }

        /// <summary>
        /// Returns 0 on any failure, such as a missing file or an unreadable path.
        /// </summary>
        public int RotacaoFoto()
        {
            int orientation;

            try
            {
                using (Android.Media.ExifInterface exif = new Android.Media.ExifInterface(ixreNia.ClasseAssessoria.cfotoativa))
                {
                    orientation = exif.GetAttributeInt(Android.Media.ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);
                    return ExifToDegrees(orientation);
                }
            }

            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps EXIF Rotate90/180/270 to 90/180/270; every other value, flips included, gives 0.
        /// </summary>
        static int ExifToDegrees(int exifOrientation)
        {

            switch (exifOrientation)
            {
                case (int)Android.Media.Orientation.Rotate90:
                    return 90;
                case (int)Android.Media.Orientation.Rotate180:
                    return 180;
                case (int)Android.Media.Orientation.Rotate270:
                    return 270;
                default:
                    return 0;
            }
        }
    }
}
