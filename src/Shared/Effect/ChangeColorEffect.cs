/*
 * Three attached properties carry the switch colours, and every change runs OnColorChanged.
 * OnColorChanged makes sure the element has exactly one ChangeColorSwitchEffect. The values
 * themselves stay on the element, and Color.Default or null stand for "not set".
 */
using System.Linq;
using Xamarin.Forms;

namespace RaldeVik.Shared.Effect
{
    /// <summary>
    /// Colours of a switch: the track when on and off, and the thumb ("#hex" or a drawable name).
    /// Setting any of them adds the ChangeColorSwitchEffect that applies them.
    /// </summary>
    public static class ChangeColorEffect
    {
        public static readonly BindableProperty TrueColorProperty = BindableProperty.CreateAttached("TrueColor", typeof(Color), typeof(ChangeColorEffect), Color.Default, propertyChanged: OnColorChanged);
        public static readonly BindableProperty FalseColorProperty = BindableProperty.CreateAttached("FalseColor", typeof(Color), typeof(ChangeColorEffect), Color.Default, propertyChanged: OnColorChanged);
        public static readonly BindableProperty ThumbBackgroundProperty = BindableProperty.CreateAttached("ThumbBackground", typeof(string), typeof(ChangeColorEffect), null, propertyChanged: OnColorChanged);

        public static Color GetTrueColor(BindableObject view) => (Color)view.GetValue(TrueColorProperty);

        public static void SetTrueColor(BindableObject view, Color value) => view.SetValue(TrueColorProperty, value);

        public static Color GetFalseColor(BindableObject view) => (Color)view.GetValue(FalseColorProperty);

        public static void SetFalseColor(BindableObject view, Color value) => view.SetValue(FalseColorProperty, value);

        public static string GetThumbBackground(BindableObject view) => (string)view.GetValue(ThumbBackgroundProperty);

        public static void SetThumbBackground(BindableObject view, string value) => view.SetValue(ThumbBackgroundProperty, value);

        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The OfType check stops repeated changes from stacking duplicate effects, and
            // bindables that are not Elements are skipped. The effect is never removed here, even
            // if every value goes back to its default.
            if (bindable is Element element && !element.Effects.OfType<ChangeColorSwitchEffect>().Any())
            {
                element.Effects.Add(new ChangeColorSwitchEffect());
            }
        }
    }
}
