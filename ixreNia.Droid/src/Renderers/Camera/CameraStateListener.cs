/*
 * Tracks the state of a camera device for a CameraDroid. When the device opens, it hands the
 * device over and starts the preview; when the device disconnects or errors, it closes the device.
 */
using Android.Hardware.Camera2;

namespace ixreNia.Droid.Renderers.Camera
{
    public class CameraStateListener : CameraDevice.StateCallback
    {
        public CameraDroid Camera { get; set; }

        public override void OnOpened(CameraDevice camera)
        {
            if (this.Camera == null)
            {
                return;
            }

            this.Camera.cameradevice = camera;

            this.Camera.StartPreview(1);
            // Cleared only after StartPreview returns, so OpeningCamera stays true while the
            // preview is being set up.
            this.Camera.OpeningCamera = false;
        }

        public override void OnDisconnected(CameraDevice camera)
        {
            if (this.Camera == null || camera == null)
            {
                return;
            }

            // Camera keeps its reference to the closed device, because only the device itself is
            // closed here.
            camera.Close();
        }

        public override void OnError(CameraDevice camera, [Android.Runtime.GeneratedEnum] CameraError error)
        {
            if (this.Camera == null || camera == null)
            {
                return;
            }

            camera.Close();
        }
    }
}
