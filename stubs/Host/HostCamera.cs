// Stand-in for the phone's camera under the code scanners: while a scanner is on screen and
// scanning, it hands over frames of the PNG image named by the setting RALDEVIK_CAMERA (none when
// unset), which the scanner decodes with ZXing.Net.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace RaldeVik.Stubs.Host
{
    public static class HostCamera
    {
        static Timer _timer;

        public static void Start()
        {
            _timer = _timer ?? new Timer(_ => Frame(), null, 100, 100);
        }

        static void Frame()
        {
            string path = Environment.GetEnvironmentVariable("RALDEVIK_CAMERA");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            Page top = HostPlatform.InvokeAsync(() => HostScreen.TopPage).Result;
            if (top is ZXingScannerPage page && page.IsScanning)
            {
                page.ScanFrame(File.ReadAllBytes(path));
            }
            else if (top != null)
            {
                ZXingScannerView view = HostPlatform.InvokeAsync(() => top.Descendants().OfType<ZXingScannerView>().FirstOrDefault(v => v.IsScanning)).Result;
                view?.ScanFrame(File.ReadAllBytes(path));
            }
        }
    }
}
