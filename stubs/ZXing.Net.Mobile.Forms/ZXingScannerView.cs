// Replaces ZXing.Net.Mobile.Forms' ZXingScannerView. The platform hands it camera frames
// (ScanFrame, PNG bytes here); while IsScanning, after the Options' delays, each is decoded by
// ZXing.Net for the Options' PossibleFormats, and a hit is raised as OnScanResult and then
// ScanResultCommand (RaiseScanResult).
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView),
            defaultValueCreator: b => new MobileBarcodeScanningOptions());

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b)._scanningSince = DateTime.UtcNow);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        private DateTime _scanningSince;
        private DateTime _lastResult = DateTime.MinValue;

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public void RaiseScanResult(Result result)
        {
            OnScanResult?.Invoke(result);
            var command = ScanResultCommand;
            if (command != null && command.CanExecute(result))
            {
                command.Execute(result);
            }
        }

        /// <summary>
        /// One camera frame. Returns the result raised, or null when the frame was not decoded
        /// (not scanning, too soon) or held no code.
        /// </summary>
        public Result ScanFrame(byte[] imageBytes)
        {
            var now = DateTime.UtcNow;
            var options = Options ?? new MobileBarcodeScanningOptions();
            if (!IsScanning
                || now < _scanningSince.AddMilliseconds(options.InitialDelayBeforeAnalyzingFrames)
                || now < _lastResult.AddMilliseconds(options.DelayBetweenContinuousScans))
            {
                return null;
            }
            var result = BarcodeImages.Decode(imageBytes, options.PossibleFormats);
            if (result != null)
            {
                _lastResult = now;
                RaiseScanResult(result);
            }
            return result;
        }
    }
}
