// Stand-in for the instant-messaging SDK (sign-in, push switch, profile, file upload, server
// messages) behind IMessagingManager: no IM service can be had here. It signs in the user the
// backend already signed in, keeps files in the backend replacement's storage (common/upload), and
// answers on the main thread as the SDK's observers do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Messaging
{
    public class StandInMessagingManager : IMessagingManager
    {
        /// <summary>
        /// A failure code the next sign-in answers with (the SDK's 408 timeout, 416 too frequent),
        /// set only by a test; null signs in.
        /// </summary>
        public static int? NextLoginFailure { get; set; }

        public bool SignedIn { get; private set; }

        public bool PushEnabled { get; private set; } = true;

        public object MessageObserver { get; } = new ServerMessageObserver();

        public void Login(IRequestCallback callback)
        {
            int? failure = NextLoginFailure;
            NextLoginFailure = null;
            if (RaldeVikApp.LoginInfo == null)
            {
                Answer(() => callback.OnException("未登录"));
            }
            else if (failure != null)
            {
                Answer(() => callback.OnFailed(failure.Value));
            }
            else
            {
                SignedIn = true;
                Console.WriteLine("[im] signed in " + RaldeVikApp.LoginInfo.Id);
                Answer(() => callback.OnSuccess(RaldeVikApp.LoginInfo.Id));
            }
        }

        public void Logout()
        {
            SignedIn = false;
            Console.WriteLine("[im] signed out");
        }

        public void BackApplication()
        {
            Console.WriteLine("[im] back: the app goes to the background");
        }

        public void SetPushNotificationEnable(bool enable)
        {
            PushEnabled = enable;
            Console.WriteLine("[im] push notifications " + (enable ? "on" : "off"));
        }

        public void UpdateUserName(string name, IRequestCallback callback)
        {
            Answer(() => callback.OnSuccess(name));
        }

        public void UpdateAvatar(string localPath, IRequestCallback callback)
        {
            Task.Run(async () =>
            {
                RequestResult result;
                using (Stream file = File.OpenRead(localPath))
                {
                    result = await RestService.PostForm(new List<HttpFormItem>
                    {
                        new HttpFormItem { Key = "file1", FileName = Path.GetFileName(localPath), FileContent = file }
                    }, "common", "upload").ConfigureAwait(false);
                }
                if (result.Code == RequestResultCode.Success)
                {
                    Answer(() => callback.OnSuccess(result.Data.ToString()));
                }
                else
                {
                    Answer(() => callback.OnFailed(500));
                }
            });
        }

        public void Release()
        {
            SignedIn = false;
            Console.WriteLine("[im] released");
        }

        static void Answer(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
