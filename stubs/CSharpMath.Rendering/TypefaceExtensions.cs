// Replaces the Typography.OpenFont build that CSharpMath brings, which has UpdateAllCffGlyphBounds
// in the Typography.OpenFont namespace; Machina's keeps it in Typography.OpenFont.Extensions.
namespace Typography.OpenFont
{
    public static class CSharpMathTypefaceExtensions
    {
        public static void UpdateAllCffGlyphBounds(this Typeface typeface)
        {
            Extensions.TypefaceExtensions.UpdateAllCffGlyphBounds(typeface);
        }
    }
}
