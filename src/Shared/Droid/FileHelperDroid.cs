using System.IO;
using RaldeVik.Shared.Interface;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(RaldeVik.Shared.Droid.FileHelperDroid))]
namespace RaldeVik.Shared.Droid
{
    public class FileHelperDroid : IFileHelper
    {
        /// <summary>
        /// The caller disposes the stream.
        /// </summary>
        public Stream LoadFile(string path)
        {
            return File.OpenRead(path);
        }

        /// <summary>
        /// Android shows one permission dialog at a time, so write is asked after read.
        /// </summary>
        public async void RequestStoragePermission()
        {
            await Permissions.RequestAsync<Permissions.StorageRead>();
            await Permissions.RequestAsync<Permissions.StorageWrite>();
        }
    }
}
