using RaldeVik.Shared.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(RaldeVik.Shared.Droid.NativeFunctionsDroid))]
namespace RaldeVik.Shared.Droid
{
    public class NativeFunctionsDroid : INativeFunctions
    {
        public string AppVersionName()
        {
            return AppInfo.VersionString;
        }

        /// <summary>
        /// True while the camera permission is still missing and has to be requested first.
        /// </summary>
        public bool IsCameraPermissionMissing()
        {
            return Permissions.CheckStatusAsync<Permissions.Camera>().Result != PermissionStatus.Granted;
        }

        /// <summary>
        /// The answer is not awaited: the next scan tap checks the permission again.
        /// </summary>
        public void RequestCameraPermission()
        {
            Permissions.RequestAsync<Permissions.Camera>();
        }
    }
}
