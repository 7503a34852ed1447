// Replaces FFImageLoading.Forms' CachedImage: shows its Source through a Xamarin.Forms Image (which
// loads files, resources, streams and URIs, and caches downloads) and applies its Transformations
// whenever it is laid out.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => ((CachedImage)b)._image.Source = (ImageSource)n);

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit,
            propertyChanged: (b, o, n) => ((CachedImage)b)._image.Aspect = (Aspect)n);

        private readonly Grid _host;
        private readonly Image _image;

        public CachedImage()
        {
            _image = new Image { Aspect = Aspect.AspectFit };
            _host = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };
            _host.Children.Add(_image);
            Content = _host;
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0 && Transformations != null)
            {
                foreach (var transformation in Transformations)
                {
                    // Transformations here act on the host and image views at each layout, whereas
                    // FFImageLoading's run on the decoded bitmap before it is shown.
                    transformation.Transform(_host, _image, width, height);
                }
            }
        }
    }
}
