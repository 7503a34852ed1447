// Replaces Syncfusion's SfRadialMenu: a round centre button whose top-left corner is at Point; a tap
// opens it (its back text shows and the items appear around it, one per segment of the rim, the
// first segment at the top going clockwise) and another tap or Close() closes it. Laid out with a
// Xamarin.Forms AbsoluteLayout that lets taps outside the button and items through.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfRadialMenu.XForms
{
    public class SfRadialMenu : ContentView
    {
        private readonly AbsoluteLayout _layout;
        private readonly Button _centerButton;
        private Point _point;
        private bool _isOpen;

        public SfRadialMenu()
        {
            _centerButton = new Button { Padding = 0, BorderWidth = 1 };
            _centerButton.Clicked += (s, e) => IsOpen = !IsOpen;
            _layout = new AbsoluteLayout { InputTransparent = true, CascadeInputTransparent = false };
            _layout.Children.Add(_centerButton);
            Content = _layout;
            Items.CollectionChanged += OnItemsChanged;
        }

        /// <summary>
        /// These are plain properties here, not bindable ones as in Syncfusion's control, so XAML
        /// bindings to them fail, and a change shows only at the next Arrange (a new Point or
        /// IsOpen, a size change, or a change to Items).
        /// </summary>
        public double RimRadius { get; set; } = 150;
        /// <summary>
        /// RimColor, SelectionColor, AnimationDuration, EnableCenterButtonAnimation and
        /// EnableRotation are never read in this stub, so no rim is drawn, nothing animates and the
        /// menu can't be rotated, unlike Syncfusion's control.
        /// </summary>
        public Color RimColor { get; set; }
        public Color SelectionColor { get; set; }
        public double AnimationDuration { get; set; }
        public bool EnableCenterButtonAnimation { get; set; }
        public bool EnableRotation { get; set; }
        public LayoutType LayoutType { get; set; }
        public int VisibleSegmentsCount { get; set; } = 8;
        public double CenterButtonRadius { get; set; } = 30;
        public Color CenterButtonBorderColor { get; set; }
        public Color CenterButtonBackgroundColor { get; set; }
        public Color CenterButtonTextColor { get; set; }
        public double CenterButtonFontSize { get; set; } = 14;
        public string CenterButtonText { get; set; }
        public string CenterButtonBackText { get; set; }
        public string CenterButtonFontFamily { get; set; }
        public string CenterButtonBackFontFamily { get; set; }

        public ObservableCollection<SfRadialMenuItem> Items { get; } = new ObservableCollection<SfRadialMenuItem>();

        public Point Point
        {
            get => _point;
            set
            {
                _point = value;
                Arrange();
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                Arrange();
            }
        }

        public void Close()
        {
            IsOpen = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Arrange();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (SfRadialMenuItem item in e.OldItems ?? new SfRadialMenuItem[0])
            {
                _layout.Children.Remove(item.View);
            }
            foreach (SfRadialMenuItem item in e.NewItems ?? new SfRadialMenuItem[0])
            {
                _layout.Children.Add(item.View);
            }
            Arrange();
        }

        private void Arrange()
        {
            var radius = CenterButtonRadius;
            _centerButton.Text = IsOpen ? CenterButtonBackText : CenterButtonText;
            _centerButton.FontFamily = IsOpen ? CenterButtonBackFontFamily : CenterButtonFontFamily;
            _centerButton.FontSize = CenterButtonFontSize;
            _centerButton.TextColor = CenterButtonTextColor;
            _centerButton.BackgroundColor = CenterButtonBackgroundColor;
            _centerButton.BorderColor = CenterButtonBorderColor;
            _centerButton.CornerRadius = (int)radius;
            AbsoluteLayout.SetLayoutBounds(_centerButton, new Rectangle(Point.X, Point.Y, radius * 2, radius * 2));

            // The items sit halfway across the rim, between the button's edge and RimRadius.
            double centerX = Point.X + radius, centerY = Point.Y + radius, distance = (RimRadius + radius) / 2;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                var segment = LayoutType == LayoutType.Custom ? item.SegmentIndex : i;
                var angle = (segment * 360.0 / Math.Max(1, VisibleSegmentsCount) - 90) * Math.PI / 180;
                var x = centerX + distance * Math.Cos(angle) - item.ItemWidth / 2;
                var y = centerY + distance * Math.Sin(angle) - item.ItemHeight / 2;
                AbsoluteLayout.SetLayoutBounds(item.View, new Rectangle(x, y, item.ItemWidth, item.ItemHeight));
                item.View.IsVisible = IsOpen;
            }
        }
    }
}
