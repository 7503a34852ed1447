namespace RaldeVik.Shared.Interfaces
{
    public interface INativeFunctions
    {
        string AppVersionName();

        /// <summary>
        /// True when the camera permission is still missing and must be requested.
        /// </summary>
        bool IsCameraPermissionMissing();

        void RequestCameraPermission();
    }
}
