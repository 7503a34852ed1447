/*
 * Process-level setup that runs before any activity: it registers a crash reporter, starts
 * Xamarin.Essentials and sets up the messaging manager. On termination or an unhandled exception,
 * the messaging manager is released. A crash report gathers the exception text, user id and device
 * details and posts them through RestService, blocking until the send ends.
 */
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
        /// Xamarin.Android calls this handle constructor when the runtime creates the managed
        /// instance.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Removing first keeps the handler subscribed only once, and removing a handler that
            // was never added does nothing.
            AndroidEnvironment.UnhandledExceptionRaiser -= ReportUnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += ReportUnhandledException;
            Xamarin.Essentials.Platform.Init(this);
            DroidMessagingManager.Setup();
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            DependencyService.Get<IMessagingManager>().Release();
        }

        private void ReportUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            DependencyService.Get<IMessagingManager>().Release();
            var report = new System.Collections.Generic.Dictionary<string, string>();
            report.Add("data", e.Exception.Message + "\n" + e.Exception.StackTrace);
            report.Add("platform", "A");
            report.Add("type", "1");
            // When no one is logged in, an empty id is sent.
            report.Add("user_id", RaldeVikApp.LoginInfo == null ? string.Empty : RaldeVikApp.LoginInfo.Id);
            report.Add("device_base", Android.OS.Build.Board);

            report.Add("device_id", Android.OS.Build.Id);
            report.Add("device_brand", Android.OS.Build.Brand);
            report.Add("device_model", Android.OS.Build.Model);
            report.Add("device_cpu", Android.OS.Build.CpuAbi);
            report.Add("device_display", Android.OS.Build.Display);
            // Holds the SDK level string, and the next entry holds the OS codename.
            report.Add("version_code", Android.OS.Build.VERSION.Sdk);
            report.Add("version_name", Android.OS.Build.VERSION.Codename);
            // Wait blocks until the request finishes, so the report can go out before the process
            // dies.
            RestService.SendRequest(report, "account", "exception", false, null, true).Wait();
        }
    }
}
