// Replaces Xam.Plugin.Media's CrossMedia with a device stand-in: the camera and the photo library
// hold one photo, the file named by the environment variable RALDEVIK_PHOTO. Both are available only
// while that file exists, and taking or picking a photo hands it back (null, as a cancel, when the
// variable is unset).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new StandInMedia();

        private sealed class StandInMedia : IMedia
        {
            private static string PhotoPath => Environment.GetEnvironmentVariable("RALDEVIK_PHOTO");

            private static bool HasPhoto => !string.IsNullOrEmpty(PhotoPath) && File.Exists(PhotoPath);

            public bool IsCameraAvailable => HasPhoto;
            public bool IsTakePhotoSupported => HasPhoto;
            public bool IsPickPhotoSupported => HasPhoto;

            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                return PickPhotoAsync(options);
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = PhotoPath;
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(Path.GetFullPath(path)));
            }
        }
    }
}
