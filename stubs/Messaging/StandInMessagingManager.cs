// Stand-in for the instant-messaging SDK (sign-in, push switch, profile, file upload, server
// messages) behind IMessagingManager: no IM service can be had here. It signs in the user the
// backend already signed in, keeps files in the backend replacement's storage (common/upload), and
// answers on the main thread as the SDK's observers do. While signed in it delivers what the backend
// sends the user (common/im_sync, asked each second): the message-list sessions that are new or
// changed, and the ClassStudentUpdate pushes; a session the app removes is removed there too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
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

        /// <summary>
        /// A failure code the next avatar upload answers with, set only by a test; null uploads.
        /// </summary>
        public static int? NextAvatarFailure { get; set; }

        public bool SignedIn { get; private set; }

        public bool PushEnabled { get; private set; } = true;

        /// <summary>
        /// Counts sign-ins and sign-outs: the feed of an earlier one stops.
        /// </summary>
        static int _signIn;

        readonly ServerMessageObserver _observer = new ServerMessageObserver();

        public object MessageObserver => _observer;

        public StandInMessagingManager()
        {
            _observer.SessionRemoved += sessionId => RestService.SendRequest(new Dictionary<string, string> { { "remove", sessionId } }, "common", "im_sync");
        }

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
                Answer(() =>
                {
                    callback.OnSuccess(RaldeVikApp.LoginInfo.Id);
                    Feed(Interlocked.Increment(ref _signIn));
                });
            }
        }

        public void Logout()
        {
            SignedIn = false;
            Interlocked.Increment(ref _signIn);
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
            int? failure = NextAvatarFailure;
            NextAvatarFailure = null;
            if (failure != null)
            {
                Answer(() => callback.OnFailed(failure.Value));
                return;
            }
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
            Interlocked.Increment(ref _signIn);
            Console.WriteLine("[im] released");
        }

        /// <summary>
        /// Delivers, until the sign-in ends, each session that is new or changed since it was last
        /// delivered, and each class whose students the server changed.
        /// </summary>
        void Feed(int signIn)
        {
            var delivered = new Dictionary<string, string>();
            Task.Run(async () =>
            {
                while (signIn == _signIn)
                {
                    RequestResult result = await RestService.SendRequest("common", "im_sync").ConfigureAwait(false);
                    if (result.Code == RequestResultCode.Success && signIn == _signIn)
                    {
                        var feed = JsonConvert.DeserializeAnonymousType(result.Data.ToString(), new { sessions = new List<MessageListItem>(), updates = new List<int>() });
                        foreach (MessageListItem session in feed.sessions)
                        {
                            string state = JsonConvert.SerializeObject(session);
                            if (!delivered.TryGetValue(session.SessionId, out string last) || last != state)
                            {
                                delivered[session.SessionId] = state;
                                Answer(() => _observer.OnSession(session));
                            }
                        }
                        foreach (int classId in feed.updates)
                        {
                            Answer(() => _observer.OnServerMessage(ImMessageType.Server, ImMessageSubType.ClassStudentUpdate, classId.ToString()));
                        }
                    }
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            });
        }

        static void Answer(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
