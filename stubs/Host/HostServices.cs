// Stand-ins for the Android head's platform services (DependencyService): app version, camera and
// storage permissions, file access, and the payment SDKs. Billing can't be had: every payment comes
// back unpaid unless a test's own call says the next one is paid.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Model;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Host
{
    public class HostNativeFunctions : INativeFunctions
    {
        /// <summary>The camera permission is granted unless a test takes it away.</summary>
        public static bool CameraPermissionMissing { get; set; }

        public string AppVersionName() => typeof(HostNativeFunctions).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];

        public bool IsCameraPermissionMissing() => CameraPermissionMissing;

        public void RequestCameraPermission()
        {
            // The user grants the system's permission dialog.
            Console.WriteLine("[permission] camera granted");
            CameraPermissionMissing = false;
        }
    }

    public class HostFileHelper : IFileHelper
    {
        public Stream LoadFile(string path) => File.OpenRead(path);

        public void RequestStoragePermission() => Console.WriteLine("[permission] storage granted");
    }

    public class HostPayment : IZhiFuManager
    {
        static bool _payNext;

        /// <summary>For a test only: the next payment goes through in the payment app.</summary>
        public static void PayNextOrder() => _payNext = true;

        public void OnPay(string data, ZhiFuPlatform platform, IZhifuCallback callback)
        {
            bool paid = _payNext;
            _payNext = false;
            string result = "";
            if (paid)
            {
                result = platform == ZhiFuPlatform.Alipay
                    ? "{\"alipay_trade_app_pay_response\":{\"code\":10000,\"out_trade_no\":\"" + Regex.Match(data, "out_trade_no=([^&]*)").Groups[1].Value + "\"}}"
                    : "0";
            }
            Console.WriteLine($"[pay] {platform}: " + (paid ? "paid" : "not paid"));
            Device.BeginInvokeOnMainThread(() => callback.OnResult(result, platform));
        }
    }
}
