using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Shows an answer's formula: Content is its LaTeX text, drawn here as the text itself.
    /// </summary>
    public class TitleView : ContentView
    {
        public static new readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(string), typeof(TitleView), null);

        public new string Content
        {
            get => (string)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public TitleView()
        {
            var label = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, LineBreakMode = LineBreakMode.NoWrap, VerticalOptions = LayoutOptions.End };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Content), source: this));
            base.Content = label;
        }
    }
}
