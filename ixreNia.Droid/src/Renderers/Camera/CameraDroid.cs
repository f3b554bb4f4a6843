/*
 * Native camera view. OpenCamera asks the system CameraManager to open a device and reports to a
 * state listener that holds this view. StartPreview then builds a 1600x1200 JPEG ImageReader and a
 * capture session on its surface, and SessaoListener keeps that session once it is configured. A
 * click sends one still-capture request to the reader. The image listener's bytes go into the
 * static imageData0 and Photo is raised, and the capture listener's completion closes the session
 * and the device. OpeningCamera is cleared here only when opening throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.Views;
using ixreNia.Renderers;

namespace ixreNia.Droid.Renderers.Camera
{
    /// <summary>
    /// Vista nativa da câmera: abre a câmera pedida, prepara a sessão de captura com um leitor JPEG e, a cada
    /// toque, captura a foto em imageData0 (WebP) e dispara Photo. Terminada a captura, libera a câmera.
    /// </summary>
    public class CameraDroid : View
    {
        /// <summary>
        /// Static, so all instances share it and each new photo replaces the last; OnImagem fills
        /// it before calling RotateImageToPortrait.
        /// </summary>
        public static MemoryStream imageData0 { get; set; }
        public event EventHandler<Xamarin.Forms.ImageSource> Photo;
        public CameraDevice cameradevice;
        public bool OpeningCamera { get; set; }

        readonly CameraStateListener mStateListener;
        readonly ImageAvailableListener mImageListener;
        readonly CameraCaptureListener mCaptureListener;
        ImageReader mImageReader;
        CameraCaptureSession mSessao;

        public CameraDroid(Context context) : base(context)
        {
            mStateListener = new CameraStateListener { Camera = this };
            mImageListener = new ImageAvailableListener();
            mImageListener.Photo += OnImagem;
            mCaptureListener = new CameraCaptureListener();
            mCaptureListener.PhotoComplete += (s, e) => Fechar();
            Click += (s, e) => TirarFoto();
        }

        #region Câmera
        public void OpenCamera(CameraOption opcao)
        {
            // A second call while the flag is set does nothing.
            if (OpeningCamera)
            {
                return;
            }
            OpeningCamera = true;
            try
            {
                var cManager = (CameraManager)Context.GetSystemService(Context.CameraService);
                string[] cIds = cManager.GetCameraIdList();
                // "0" é a traseira e "1" a frontal.
                cManager.OpenCamera(cIds[opcao == CameraOption.Front && cIds.Length > 1 ? 1 : 0], mStateListener, null);
            }
            catch
            {
                OpeningCamera = false;
            }
        }

        /// <summary>Prepara o leitor JPEG (até cMaxImagens na fila) e a sessão de captura da câmera aberta.</summary>
        public void StartPreview(int cMaxImagens)
        {
            try
            {
                // The last argument caps how many images the reader holds at once. cameradevice
                // must already be set: if it is null the call throws, the catch swallows it,
                // mSessao stays null and clicks do nothing.
                mImageReader = ImageReader.NewInstance(1600, 1200, ImageFormatType.Jpeg, cMaxImagens);
                mImageReader.SetOnImageAvailableListener(mImageListener, null);
                cameradevice.CreateCaptureSession(new List<Surface> { mImageReader.Surface }, new SessaoListener(this), null);
            }
            catch { }
        }

        void TirarFoto()
        {
            // Clicks are ignored until SessaoListener.OnConfigured stores a session, and again
            // after Fechar clears it.
            if (mSessao == null)
            {
                return;
            }
            try
            {
                // The request targets only the reader's surface, so the picture arrives through
                // mImageListener and completion through mCaptureListener.
                CaptureRequest.Builder cPedido = cameradevice.CreateCaptureRequest(CameraTemplate.StillCapture);
                cPedido.AddTarget(mImageReader.Surface);
                mSessao.Capture(cPedido.Build(), mCaptureListener, null);
            }
            catch { }
        }

        void OnImagem(object sender, byte[] data)
        {
            imageData0 = new MemoryStream();
            imageData0.Write(data, 0, data.Length);
            CameraViewServiceRenderer.RotateImageToPortrait();
            // Write leaves imageData0 positioned at its end, so the source copies the bytes with
            // ToArray into a fresh stream each time it is opened, and each read starts at 0.
            Photo?.Invoke(this, Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(imageData0.ToArray())));
        }

        void Fechar()
        {
            // The session is nulled so TirarFoto returns early until a new session is configured;
            // the device is closed but the field keeps the closed object.
            mSessao?.Close();
            mSessao = null;
            cameradevice?.Close();
        }

        sealed class SessaoListener : CameraCaptureSession.StateCallback
        {
            readonly CameraDroid mCamera;

            public SessaoListener(CameraDroid camera)
            {
                mCamera = camera;
            }

            public override void OnConfigured(CameraCaptureSession session) => mCamera.mSessao = session;

            /// <summary>
            /// With no session stored, capture stays off.
            /// </summary>
            public override void OnConfigureFailed(CameraCaptureSession session)
            {
            }
        }
        #endregion
    }
}
