/*
 * Hides the navigation bar and keeps the binding context as a typed view model, so the hardware
 * back button runs that view model's close command instead of default navigation.
 */
namespace RaldeVik.Teacher
{
    public partial class MessageListPage : Xamarin.Forms.ContentPage
    {
        MessageListPageViewModel _vm;

        public MessageListPage()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context gives null here, leaving back to default handling.
            _vm = BindingContext as MessageListPageViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            if (_vm == null)
            {
                return base.OnBackButtonPressed();
            }
            // Back closes the page as its X does.
            _vm.ClosedCommand.Execute(null);
            // True marks the press handled, so the platform does not also pop the page.
            return true;
        }
    }
}
