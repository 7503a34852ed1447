// Replaces the types of Xam.Plugin.Media's Abstractions that the app uses: the camera and photo
// picker (IMedia), their options and the file they hand back.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small
    }

    public enum MediaPickerModalPresentationStyle
    {
        OverFullScreen
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A photo file on the device; each GetStream() opens it anew until the file is disposed.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private bool _disposed;

        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        /// <summary>
        /// The photo taken, or null when the user cancels.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>
        /// The photo picked, or null when the user cancels.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}
