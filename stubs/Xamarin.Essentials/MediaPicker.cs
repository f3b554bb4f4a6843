// Stand-in for Xamarin.Essentials' MediaPicker and FileResult: the phone's camera sees the picture named by PHONE_CAMERA.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        /// <summary>The picture the camera sees; null when there is none (the user backs out of the camera).</summary>
        public static Task<FileResult> CapturePhotoAsync()
        {
            var foto = Environment.GetEnvironmentVariable("PHONE_CAMERA");
            return Task.FromResult(string.IsNullOrEmpty(foto) ? null : new FileResult(foto));
        }
    }
}
