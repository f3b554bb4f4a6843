// Stand-in for Android.Hardware.Camera2: the phone's cameras, which see the picture PHONE_CAMERA names and deliver it as JPEG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using SkiaSharp;

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object
    {
        /// <summary>"0" faces back, "1" faces front.</summary>
        public string[] GetCameraIdList() => new[] { "0", "1" };

        /// <summary>Opens the camera; the callback runs on the handler's thread (the caller's looper when null).</summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            if (Array.IndexOf(GetCameraIdList(), cameraId) < 0)
            {
                throw new ArgumentException("Unknown camera " + cameraId);
            }
            // No permission check in this stub; Android throws SecurityException when the app
            // lacks the camera permission.
            var device = new CameraDevice();
            CameraDevice.Deliver(handler, () => callback.OnOpened(device));
        }
    }

    public enum CameraError
    {
    }

    public enum CameraTemplate
    {
        StillCapture = 2,
    }

    public class CameraDevice : Java.Lang.Object
    {
        bool closed;

        internal static void Deliver(Handler handler, Action action) => (handler ?? new Handler(Looper.MyLooper())).Post(action);

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
        {
            Aberta();
            return new CaptureRequest.Builder();
        }

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            Aberta();
            // Always configured here, unlike Android, which may call OnConfigureFailed and closes
            // any earlier session of the same device.
            var session = new CameraCaptureSession(this, outputs);
            Deliver(handler, () => callback.OnConfigured(session));
        }

        public void Close()
        {
            closed = true;
        }

        internal void Aberta()
        {
            if (closed)
            {
                throw new InvalidOperationException("CameraAccessException: CAMERA_CLOSED");
            }
        }

        /// <summary>What the lens sees: the PHONE_CAMERA picture as JPEG bytes (as they are when already JPEG), or null when none is set.</summary>
        internal static byte[] Foto()
        {
            string cFoto = System.Environment.GetEnvironmentVariable("PHONE_CAMERA");
            if (string.IsNullOrEmpty(cFoto) || !File.Exists(cFoto))
            {
                return null;
            }
            byte[] bytes = File.ReadAllBytes(cFoto);
            if (bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                return bytes;
            }
            using (SKBitmap bitmap = SKBitmap.Decode(bytes))
            using (SKData jpeg = bitmap?.Encode(SKEncodedImageFormat.Jpeg, 95))
            {
                return jpeg?.ToArray();
            }
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        readonly CameraDevice device;
        readonly IList<Surface> outputs;

        internal CameraCaptureSession(CameraDevice device, IList<Surface> outputs)
        {
            this.device = device;
            this.outputs = outputs;
        }

        /// <summary>Takes one frame into the request's targets; the callback hears of it on the handler's thread (the caller's looper when null).</summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            device.Aberta();
            var entrega = handler ?? new Handler(Looper.MyLooper());
            Task.Run(() =>
            {
                byte[] jpeg = CameraDevice.Foto();
                if (jpeg == null)
                {
                    entrega.Post(() => listener?.OnCaptureFailed(this, request, new CaptureFailure()));
                    return;
                }
                foreach (Surface alvo in request.Targets)
                {
                    // Targets outside the session's outputs are skipped here; Android throws
                    // IllegalArgumentException for a request that names them.
                    if (outputs.Contains(alvo))
                    {
                        alvo.Receive(jpeg);
                    }
                }
                entrega.Post(() => listener?.OnCaptureCompleted(this, request, new TotalCaptureResult()));
            });
            // Always 0 in this stub; Android returns a unique sequence id for each capture.
            return 0;
        }

        /// <summary>
        /// This stub's Close does nothing, so Capture keeps working after it; Android throws
        /// IllegalStateException on a closed session.
        /// </summary>
        public void Close()
        {
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
            {
            }

            public virtual void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
            {
            }
        }
    }

    public sealed class CaptureRequest : Java.Lang.Object
    {
        CaptureRequest(List<Surface> targets)
        {
            Targets = targets;
        }

        internal List<Surface> Targets { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<Surface> targets = new List<Surface>();

            public void AddTarget(Surface outputTarget) => targets.Add(outputTarget);

            public CaptureRequest Build() => new CaptureRequest(new List<Surface>(targets));
        }
    }

    public class CaptureResult : Java.Lang.Object
    {
    }

    public sealed class TotalCaptureResult : CaptureResult
    {
    }

    public class CaptureFailure : Java.Lang.Object
    {
    }
}
