// Replaces Rg.Plugins.Popup's PopupPage: a ContentPage shown over the current page on the popup
// stack (Services.PopupNavigation), outside the navigation and modal stacks.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasKeyboardOffsetProperty = BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        public PopupPage()
        {
            // The dimmed overlay behind the popup's content.
            BackgroundColor = Color.FromHex("#80000000");
        }

        /// <summary>
        /// A tap on the dimmed background closes the popup unless this is false.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Whether the popup moves up above the soft keyboard.
        /// </summary>
        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }

        /// <summary>
        /// False lets the back button close the popup (see Popup.SendBackPressed).
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
