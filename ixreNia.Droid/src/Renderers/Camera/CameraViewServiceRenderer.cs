/*
 * Renders the shared CameraView on Android as a CameraDroid control and forwards each captured
 * photo to Camera2Horizontal.OnPhotoCaptured. The first element change creates the camera, opens
 * it with the element's camera option, and installs it as the native control. Later changes only
 * re-attach the Photo handler. The two static methods re-encode the shared CameraDroid.imageData0
 * stream as WebP. The second also turns the image to match the display. Both read that stream from
 * its start and leave it rewound for the next reader.
 */
using Android.Content;
using Android.Graphics;
using ixreNia.Droid.Renderers.Camera;
using ixreNia.Renderers;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Image = Xamarin.Forms.Image;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CameraView), typeof(CameraViewServiceRenderer))]
namespace ixreNia.Droid.Renderers.Camera
{
    public class CameraViewServiceRenderer : ViewRenderer<CameraView, CameraDroid>
    {
        CameraDroid _camera;
        readonly Context _context;

        public CameraViewServiceRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            if (e == null)
            {
                return;
            }

            base.OnElementChanged(e);

            // Without a new element the rear camera is used. A null e has already returned above.
            var cameraOption = e.NewElement?.Camera ?? CameraOption.Rear;

            // Only the first call creates and opens a camera and installs it as the native control.
            if (Control == null)
            {
                _camera = new CameraDroid(Context);
                _camera.OpenCamera(cameraOption);
                SetNativeControl(_camera);
            }

            if (e.NewElement != null)
            {
                if (_camera != null)
                {
                    // Removing before adding leaves exactly one OnPhoto subscription when
                    // OnElementChanged runs again, so one capture is not forwarded twice.
                    _camera.Photo -= OnPhoto;
                    _camera.Photo += OnPhoto;
                }
            }
        }

        void OnPhoto(object sender, Xamarin.Forms.ImageSource imgSource)
        {
            // The event's image source is ignored. The photo is read from the static imageData0
            // stream instead.
            Camera2Horizontal.OnPhotoCaptured(CameraDroid.imageData0);
        }
        
        public static void RotateImageToPortrait()
        {
            // Decoding starts wherever the stream's position is, so it is reset to the first byte.
            CameraDroid.imageData0.Position = 0;
            var memoryImageData = Android.Graphics.BitmapFactory.DecodeStream(CameraDroid.imageData0);

            // Create a canvas to draw onto.
            var canvas = new Canvas();
            canvas.DrawBitmap(memoryImageData, 0, 0, null);

            //clear the memory stream
            CameraDroid.imageData0.SetLength(0);
            // The whole image is now held in the decoded bitmap, so the original bytes can be
            // dropped and the WebP output written from the start.
            CameraDroid.imageData0.Seek(0, System.IO.SeekOrigin.Begin);

            // The WebP output at quality 70 replaces the camera's original bytes in imageData0.
            memoryImageData.Compress(Bitmap.CompressFormat.Webp, 70, CameraDroid.imageData0);
            canvas.Dispose();

            // The write left the position at the end, so rewinding lets the next reader see the
            // new data.
            CameraDroid.imageData0.Seek(0, System.IO.SeekOrigin.Begin);
            canvas.Dispose();
            memoryImageData.Dispose();
        }



        public static void RotateImageToPortraitCheia()
        {
            CameraDroid.imageData0.Position = 0;
            var memoryImageData = Android.Graphics.BitmapFactory.DecodeStream(CameraDroid.imageData0);

            Matrix mMatrix = new Matrix();
            var display = DeviceDisplay.MainDisplayInfo;
            var rotation = display.Rotation;
            var height = display.Height;
            var width = display.Width;
           
            // A display taller than wide, such as 1080 x 2340, takes the 90-degree turn. A
            // landscape display keeps the bitmap as decoded.
            if (width < height)
            {
                mMatrix.PreRotate(90);
                var cAnterior = memoryImageData;
                // CreateBitmap returns a new bitmap, so the old one is disposed after the swap. A
                // 4000 x 3000 image becomes 3000 x 4000.
                memoryImageData = Bitmap.CreateBitmap(memoryImageData, 0, 0, memoryImageData.Width, memoryImageData.Height, mMatrix, false);
                cAnterior.Dispose();
            }

            // Portrait held upside down adds 180 degrees, which gives 270 in total when the first
            // pass ran.
            if (display.Orientation == DisplayOrientation.Portrait && rotation == DisplayRotation.Rotation180)
            {
                // A fresh matrix, so this pass turns the already-turned bitmap by 180 degrees only.
                mMatrix.Dispose();
                mMatrix = new Matrix();
                mMatrix.PreRotate(180);
                var cAnterior = memoryImageData;
                memoryImageData = Bitmap.CreateBitmap(memoryImageData, 0, 0, memoryImageData.Width, memoryImageData.Height, mMatrix, false);
                cAnterior.Dispose();
            }

            mMatrix.PreRotate(0);
            mMatrix.Dispose();

            // Create a canvas to draw onto.
            var canvas = new Canvas();
            canvas.DrawBitmap(memoryImageData, 0, 0, null);

            //clear the memory stream
            CameraDroid.imageData0 = new MemoryStream(CameraDroid.imageData0.Capacity);
            CameraDroid.imageData0.Seek(0, System.IO.SeekOrigin.Begin);

            memoryImageData.Compress(Bitmap.CompressFormat.Webp, 70, CameraDroid.imageData0);
            canvas.Dispose();

            CameraDroid.imageData0.Seek(0, System.IO.SeekOrigin.Begin);
            canvas.Dispose();
            memoryImageData.Dispose();
        }



    }
}
