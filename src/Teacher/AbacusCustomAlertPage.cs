/*
 * Popup page that turns the hardware back button into the view model's cancel command instead of
 * the usual back navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusCustomAlertPage : RaldeVik.Shared.Control.CustomPopupPage
    {
        public AbacusCustomAlertPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AbacusCustomAlertPageViewModel)?.CancelCommand.Execute(null);
            // Returning true marks the press as handled, so default back navigation is skipped
            // even when the binding context is not that view model.
            return true;
        }
    }
}
