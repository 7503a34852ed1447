/*
 * Builds in code the two card templates this page uses: an item card showing a round head image
 * beside a remark, a username and a points line, and a green add-button card holding one icon
 * glyph. Each template's factory runs every time the template creates content, so each card gets
 * new view instances rather than shared ones. The username converter is fetched through
 * FindStaticResource, which checks the page's resources before the application's.
 */
using RaldeVik.Shared;

using Xamarin.Forms;
using Syncfusion.SfRadialMenu.XForms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace RaldeVik.Teacher
{
    public partial class AbacusDetailedClassPage : ContentPage
    {
        /// <summary>
        /// The card grid splits width 2:3 between image and text, and height into rows weighted
        /// 1:3:3:3:1 (11 parts). A card 110 units tall gets 10-unit top and bottom rows and three
        /// 30-unit text rows, so the text sits centred with padding above and below.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var headImage = new CachedImage { Margin = new Thickness(5) };
                // Spanning all five rows makes the image as tall as the whole card instead of one
                // text row.
                Grid.SetRowSpan(headImage, 5);
                Grid.SetColumn(headImage, 0);
                headImage.SetBinding(CachedImage.SourceProperty, "HeadImage");
                // The transformation crops the loaded picture to a circle, whatever shape the
                // source is.
                headImage.Transformations.Add(new CircleTransformation());
                grid.Children.Add(headImage);

                var remarkLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(remarkLabel, 1);
                Grid.SetRow(remarkLabel, 1);
                remarkLabel.SetBinding(Label.TextProperty, "Remark");
                grid.Children.Add(remarkLabel);

                var usernameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(usernameLabel, 1);
                Grid.SetRow(usernameLabel, 2);
                // If no resource is found under the key, or it is not an IValueConverter, the `as`
                // cast yields null and the binding shows the raw Username value.
                usernameLabel.SetBinding(Label.TextProperty, new Binding("Username", converter: FindStaticResource("phoneNumConverter") as IValueConverter));
                grid.Children.Add(usernameLabel);

                var pointsLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#F5B20D"),
                    Margin = new Thickness(0, 2)
                };
                Grid.SetColumn(pointsLabel, 1);
                Grid.SetRow(pointsLabel, 3);
                // PointsFormat is bound as is, with no converter, so the item must supply text
                // that is ready to display.
                pointsLabel.SetBinding(Label.TextProperty, "PointsFormat");
                grid.Children.Add(pointsLabel);

                // Zero padding lets the grid reach the frame's rounded edges, so the head image's
                // margin is the only inset.
                return new Frame
                {
                    HasShadow = false,
                    CornerRadius = 10,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0),
                    Content = grid
                };
            });
        }

        private DataTemplate CreateAddButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                // Android needs the font file name followed by '#' and the family name. iOS takes
                // the family name alone. On any other platform the value stays null and the label
                // uses the default font, where the glyph may not render.
                string fontFamily = null;
                if (Device.RuntimePlatform == Device.iOS)
                    fontFamily = "Segoe MDL2 Assets";
                else if (Device.RuntimePlatform == Device.Android)
                    fontFamily = "Segoe MDL2 Assets.ttf#Segoe MDL2 Assets";

                var iconLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    Text = "\uE109",
                    FontSize = 30,
                    FontFamily = fontFamily
                };

                // Uses the same corner radius and no-shadow settings as the item card so both
                // kinds of card look alike side by side.
                return new Frame
                {
                    BackgroundColor = Color.FromHex("#66CB80"),
                    HasShadow = false,
                    CornerRadius = 10,
                    Content = iconLabel
                };
            });
        }

        /// <summary>
        /// Page resources win over application resources when both hold the key. A key found in
        /// neither returns null instead of throwing.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // The null-conditional covers the case where no Application instance exists yet.
            var application = Application.Current;
            if (application?.Resources != null && application.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
