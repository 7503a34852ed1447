using System.IO;

namespace RaldeVik.Shared.Interface
{
    public interface IFileHelper
    {
        /// <summary>
        /// Opens a local file; the caller disposes the stream.
        /// </summary>
        Stream LoadFile(string path);

        void RequestStoragePermission();
    }
}
