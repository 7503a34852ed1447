// Replaces FFImageLoading.Transformations' CircleTransformation: crops the picture to the largest
// centred circle, with a ring of BorderSize in BorderHexColor drawn over its edge when BorderSize > 0.
using System;
using System.Linq;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; } = "#000000";

        public void Transform(Grid host, Image image, double width, double height)
        {
            var radius = Math.Min(width, height) / 2;
            // Clips the view in layout units; FFImageLoading's transformation crops the bitmap
            // itself and draws its border into it.
            image.Clip = new EllipseGeometry(new Point(width / 2, height / 2), radius, radius);
            var ring = host.Children.OfType<Ellipse>().FirstOrDefault();
            if (BorderSize <= 0)
            {
                return;
            }
            if (ring == null)
            {
                ring = new Ellipse { InputTransparent = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                host.Children.Add(ring);
            }
            ring.WidthRequest = ring.HeightRequest = radius * 2;
            ring.Stroke = new SolidColorBrush(Color.FromHex(BorderHexColor));
            ring.StrokeThickness = BorderSize;
        }
    }
}
