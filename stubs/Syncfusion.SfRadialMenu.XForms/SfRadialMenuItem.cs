// Replaces Syncfusion's SfRadialMenuItem and LayoutType: one view on the rim of an SfRadialMenu.
using Xamarin.Forms;

namespace Syncfusion.SfRadialMenu.XForms
{
    /// <summary>
    /// Default puts the items in the segments in their order; Custom in their SegmentIndex.
    /// </summary>
    public enum LayoutType
    {
        Default,
        Custom
    }

    public class SfRadialMenuItem
    {
        public double ItemWidth { get; set; } = 40;
        public double ItemHeight { get; set; } = 40;
        public int SegmentIndex { get; set; }
        public View View { get; set; }
    }
}
