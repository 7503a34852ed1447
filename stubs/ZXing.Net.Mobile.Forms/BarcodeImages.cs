// Part of the ZXing.Net.Mobile stand-in: barcodes to and from PNG images, decoded and encoded by
// ZXing.Net, with the PNG coding (a phone's imaging) handed to the served BigGustave.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    internal static class BarcodeImages
    {
        public static Result Decode(byte[] png, IEnumerable<BarcodeFormat> formats)
        {
            Png image = Png.Open(png);
            var luminance = new byte[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Pixel pixel = image.GetPixel(x, y);
                    luminance[y * image.Width + x] = (byte)((pixel.R * 299 + pixel.G * 587 + pixel.B * 114) / 1000);
                }
            }
            var reader = new BarcodeReaderGeneric();
            if (formats != null && formats.Any())
            {
                reader.Options.PossibleFormats = formats.ToList();
            }
            return reader.Decode(new RGBLuminanceSource(luminance, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8));
        }

        public static byte[] Encode(string value, BarcodeFormat format, EncodingOptions options)
        {
            var pixels = new BarcodeWriterPixelData { Format = format, Options = options ?? new EncodingOptions() }.Write(value);
            PngBuilder builder = PngBuilder.Create(pixels.Width, pixels.Height, true);
            for (int y = 0; y < pixels.Height; y++)
            {
                for (int x = 0; x < pixels.Width; x++)
                {
                    // ZXing gives BGRA.
                    int at = (y * pixels.Width + x) * 4;
                    builder.SetPixel(new Pixel(pixels.Pixels[at + 2], pixels.Pixels[at + 1], pixels.Pixels[at], pixels.Pixels[at + 3], false), x, y);
                }
            }
            return builder.Save();
        }
    }
}
