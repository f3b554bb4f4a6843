/*
 * Passes the completion of a camera capture on to PhotoComplete subscribers, raising the event
 * from a queued task instead of inside the camera callback.
 */
using System;
using Android.Hardware.Camera2;

namespace ixreNia.Droid.Renderers.Camera
{
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        public event EventHandler PhotoComplete;

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                // The task uses TaskScheduler.Current and is not awaited, so the capture callback
                // returns without waiting for subscribers to finish.
                new System.Threading.Tasks.TaskFactory()
                  .StartNew(() =>
                  {
                      PhotoComplete?.Invoke(this, EventArgs.Empty);

                  }, cts.Token, System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Current)
                  .ConfigureAwait(true);
            }
            finally
            {
                cts.Dispose();
            }
        }

    }
}
