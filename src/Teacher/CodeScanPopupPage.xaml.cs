/*
 * Hosts a ZXing scanner view, zxing, in a popup. Scanning switches on when the page appears and
 * off when it disappears, when a code is read, or when the tap gesture fires. On Android, a
 * resolution selector picks a camera resolution, preferring square ones, and stretches the view's
 * height to fit a non-square choice, using the view model's ScanViewWidth. A back press goes to
 * the view model's BackCommand when one is bound.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;
using ZXing.Mobile;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScanPopupPage : PopupPage
    {
        public CodeScanPopupPage()
        {
            InitializeComponent();

            // Both delays are in milliseconds.
            zxing.Options.InitialDelayBeforeAnalyzingFrames = 200;
            zxing.Options.DelayBetweenContinuousScans = 200;

            if (Device.RuntimePlatform == Device.Android)
            {
                // Other platforms keep the library's default resolution choice.
                zxing.Options.CameraResolutionSelector = GetCameraResolution;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is CodeScanPopupPageViewModel vm)
            {
                vm.BackCommand.Execute(null);

                // Returning true marks the back press as handled, so closing is left to
                // BackCommand.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void zxing_OnScanResult(ZXing.Result result)
        {
            // Scanning stays off after the first result until OnAppearing turns it on again.
            zxing.IsScanning = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            zxing.IsScanning = false;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            zxing.IsScanning = false;
        }

        private CameraResolution GetCameraResolution(List<CameraResolution> availableResolutions)
        {
            // The first pass takes the first square size with a side from 640 to 1000, such as
            // 720x720.
            var result = availableResolutions.FirstOrDefault(x =>
                x.Width == x.Height
                && x.Width >= 640
                && x.Width <= 1000);

            if (result == null)
            {
                double width, height, ratio, bestDistance = 1;

                foreach (var resolution in availableResolutions)
                {
                    width = resolution.Width;
                    height = resolution.Height;

                    // Within these bounds, 960x720 (ratio 1.333, distance 0.333) beats 1000x562
                    // (ratio about 1.78).
                    if (width >= 640 && width <= 1000 && height >= 360 && height <= 1000)
                    {
                        ratio = width / height;

                        // Because bestDistance starts at 1, only aspect ratios between 0 and 2 can
                        // be picked. The one closest to square wins, and ties keep the earlier
                        // entry.
                        if (Math.Abs(ratio - 1) < bestDistance)
                        {
                            result = resolution;
                            bestDistance = Math.Abs(ratio - 1);
                        }
                    }
                }
            }

            if (result == null)
            {
                // As a last resort, the first offered resolution is used whatever its size.
                result = availableResolutions.FirstOrDefault();
            }

            if (result.Width != result.Height)
            {
                // 2021年4月23日11:52:44 camera 设置宽高不等时，内容被放大了
                var vm = BindingContext as CodeScanPopupPageViewModel;
                // Both branches scale by the long side over the short side. For 960x720 or
                // 720x960, HeightRequest becomes 1.333 times ScanViewWidth.
                double ratio = (double)result.Width / result.Height;

                if (result.Width > result.Height)
                {
                    zxing.HeightRequest = vm.ScanViewWidth * ratio;
                }
                else
                {
                    zxing.HeightRequest = vm.ScanViewWidth / ratio;
                }
            }

            return result;
        }
    }
}
