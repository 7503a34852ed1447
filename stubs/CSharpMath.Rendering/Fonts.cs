// Replaces CSharpMath.Rendering's Fonts: the typefaces every math view falls back to, in order.
using System.Collections.Generic;
using Typography.OpenFont;

namespace CSharpMath.Rendering
{
    public static class Fonts
    {
        public static List<Typeface> GlobalTypefaces { get; } = new List<Typeface>();
    }
}
