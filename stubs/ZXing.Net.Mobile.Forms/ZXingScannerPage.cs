// Replaces ZXing.Net.Mobile.Forms' ZXingScannerPage: a full-page ZXingScannerView under the given
// overlay, scanning while the page is shown.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false,
            propertyChanged: (b, o, n) => ((ZXingScannerPage)b)._scanner.IsScanning = (bool)n);

        private readonly ZXingScannerView _scanner;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _scanner = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Options = options ?? new MobileBarcodeScanningOptions()
            };
            _scanner.OnScanResult += result => OnScanResult?.Invoke(result);
            var grid = new Grid();
            grid.Children.Add(_scanner);
            // Without a custom overlay, this stub shows only the scanner, whereas
            // ZXing.Net.Mobile's page adds its default overlay in that case.
            if (customOverlay != null)
            {
                grid.Children.Add(customOverlay);
            }
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public void RaiseScanResult(Result result)
        {
            _scanner.RaiseScanResult(result);
        }

        /// <summary>
        /// One camera frame, as ZXingScannerView.ScanFrame.
        /// </summary>
        public Result ScanFrame(byte[] imageBytes)
        {
            return _scanner.ScanFrame(imageBytes);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsScanning = false;
        }
    }
}
