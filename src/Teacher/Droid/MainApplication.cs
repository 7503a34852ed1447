using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using RaldeVik.Shared;
using RaldeVik.Shared.Droid;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Service;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RaldeVik.Teacher.Droid
{
    [Application]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// The runtime uses this handle constructor to create the application object from Java.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Removing first keeps a single subscription if OnCreate runs again.
            AndroidEnvironment.UnhandledExceptionRaiser -= StoreLogger;
            AndroidEnvironment.UnhandledExceptionRaiser += StoreLogger;
            Xamarin.Essentials.Platform.Init(this);
            DroidMessagingManager.Setup();
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            DependencyService.Get<IMessagingManager>().Release();
        }

        private void StoreLogger(object sender, RaiseThrowableEventArgs e)
        {
            // Messaging is released before reporting because the process is about to end.
            DependencyService.Get<IMessagingManager>().Release();
            var dic = new System.Collections.Generic.Dictionary<string, string>();
            dic.Add("data", e.Exception.Message + "\n" + e.Exception.StackTrace);
            dic.Add("platform", "A");
            dic.Add("type", "1");
            // The user id is empty when nobody is logged in.
            dic.Add("user_id", RaldeVikApp.LoginInfo == null ? string.Empty : RaldeVikApp.LoginInfo.Id);
            dic.Add("device_base", Android.OS.Build.Board);

            dic.Add("device_id", Android.OS.Build.Id);
            dic.Add("device_brand", Android.OS.Build.Brand);
            dic.Add("device_model", Android.OS.Build.Model);
            dic.Add("device_cpu", Android.OS.Build.CpuAbi);
            dic.Add("device_display", Android.OS.Build.Display);
            dic.Add("version_code", Android.OS.Build.VERSION.Sdk);
            dic.Add("version_name", Android.OS.Build.VERSION.Codename);
            // Wait blocks the crashing thread so the report can finish before the process goes
            // down.
            RestService.SendRequest(dic, "account", "exception", false, null, true).Wait();
        }
    }
}
