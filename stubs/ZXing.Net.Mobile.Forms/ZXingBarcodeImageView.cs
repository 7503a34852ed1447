// Replaces ZXing.Net.Mobile.Forms' ZXingBarcodeImageView: an Image showing BarcodeValue as a
// BarcodeFormat code, drawn by ZXing.Net with BarcodeOptions (read when the image loads) into a PNG.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).UpdateSource());

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).UpdateSource());

        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
            defaultValueCreator: b => new EncodingOptions(), propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).UpdateSource());

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        private void UpdateSource()
        {
            // The code is drawn here into a PNG that this Image shows, unlike
            // ZXing.Net.Mobile.Forms, whose platform renderers draw it; a null or empty
            // BarcodeValue leaves no image.
            Source = string.IsNullOrEmpty(BarcodeValue)
                ? null
                : ImageSource.FromStream(() => new MemoryStream(BarcodeImages.Encode(BarcodeValue, BarcodeFormat, BarcodeOptions)));
        }
    }
}
