// Replaces the fonts of the app's CSharpMath.Rendering build. PingFangHei is not free to ship, so
// its bytes are those of DejaVu Sans (DejaVuSans.ttf beside this file, from Debian's
// fonts-dejavu-core): Copyright (c) 2003 by Bitstream, Inc. (Bitstream Vera licence, a free font
// licence; DejaVu changes are in the public domain). See DejaVuSans.LICENSE.txt. It has no CJK
// glyphs.
using System.IO;

namespace CSharpMath.Rendering
{
    public static class Resources
    {
        private static byte[] _pingFangHei;

        /// <summary>
        /// The bytes of a TrueType font, read by Typography.OpenFont's OpenFontReader.
        /// </summary>
        public static byte[] PingFangHei
        {
            get
            {
                if (_pingFangHei == null)
                {
                    using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("PingFangHei.ttf"))
                    using (var bytes = new MemoryStream())
                    {
                        stream.CopyTo(bytes);
                        _pingFangHei = bytes.ToArray();
                    }
                }
                return _pingFangHei;
            }
        }
    }
}
