namespace RaldeVik.Shared.Interface
{
    /// <summary>
    /// The instant-messaging service the platform registers (sign-in, push, profile, server messages).
    /// </summary>
    public interface IMessagingManager
    {
        /// <summary>
        /// Signs the current login (RaldeVikApp.LoginInfo) in to the service.
        /// </summary>
        void Login(IRequestCallback callback);

        void Logout();

        /// <summary>
        /// Back on the root page: the app goes to the background.
        /// </summary>
        void BackApplication();

        void SetPushNotificationEnable(bool enable);

        void UpdateUserName(string name, IRequestCallback callback);

        /// <summary>
        /// Uploads the image file; OnSuccess gets its URL.
        /// </summary>
        void UpdateAvatar(string localPath, IRequestCallback callback);

        /// <summary>
        /// The ServerMessageObserver that raises the server's messages.
        /// </summary>
        object MessageObserver { get; }

        void Release();
    }
}
