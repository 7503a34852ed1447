// Replaces XFShapeView's ShapeView: a filled box (with CornerRadius) or circle (the largest centred
// one) in Color, stroked BorderWidth wide in BorderColor, behind its Content. Drawn with
// Xamarin.Forms' Rectangle and Ellipse shapes under a ContentPresenter.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Rectangle = Xamarin.Forms.Shapes.Rectangle;

namespace XFShapeView
{
    public class ShapeView : ContentView
    {
        public static readonly BindableProperty ShapeTypeProperty = Create(nameof(ShapeType), ShapeType.Box);
        public static readonly BindableProperty ColorProperty = Create(nameof(Color), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), Color.Black);
        public static readonly BindableProperty BorderWidthProperty = Create(nameof(BorderWidth), 0f);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), 0f);

        private static BindableProperty Create<T>(string name, T defaultValue)
        {
            return BindableProperty.Create(name, typeof(T), typeof(ShapeView), defaultValue, propertyChanged: (b, o, n) => ((ShapeView)b).UpdateShape());
        }

        private readonly Grid _grid;
        private Shape _shape;

        public ShapeView()
        {
            _grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            _grid.Children.Add(new ContentPresenter());
            ControlTemplate = new ControlTemplate(() => _grid);
            UpdateShape();
        }

        public ShapeType ShapeType
        {
            get => (ShapeType)GetValue(ShapeTypeProperty);
            set => SetValue(ShapeTypeProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateShape();
        }

        private void UpdateShape()
        {
            if (_grid == null)
            {
                return;
            }
            // Every ShapeType other than Circle is drawn as a box in this stub.
            var shape = ShapeType == ShapeType.Circle ? _shape as Ellipse ?? (Shape)new Ellipse() : _shape as Rectangle ?? new Rectangle();
            if (shape != _shape)
            {
                if (_shape != null)
                {
                    _grid.Children.Remove(_shape);
                }
                _grid.Children.Insert(0, shape);
                _shape = shape;
            }
            shape.Fill = Color == Color.Default ? null : new SolidColorBrush(Color);
            shape.Stroke = BorderWidth > 0 ? new SolidColorBrush(BorderColor) : null;
            shape.StrokeThickness = BorderWidth;
            if (shape is Rectangle box)
            {
                box.RadiusX = box.RadiusY = CornerRadius;
            }
            else
            {
                var size = Math.Min(Width, Height);
                shape.WidthRequest = shape.HeightRequest = size > 0 ? size : -1;
                shape.HorizontalOptions = shape.VerticalOptions = LayoutOptions.Center;
            }
        }
    }
}
