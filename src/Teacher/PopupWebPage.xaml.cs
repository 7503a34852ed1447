/*
 * Code-behind of the web popup: it keeps PopupWebPageViewModel from the binding context, calls the
 * web view's RaiseUnloading when the popup disappears, and maps the back button to ClosedCommand.
 */
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupWebPage : Shared.Control.CustomPopupPage
    {
        PopupWebPageViewModel _vm;

        public PopupWebPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as PopupWebPageViewModel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _webView.RaiseUnloading();
        }

        protected override bool OnBackButtonPressed()
        {
            // A question must be answered with its buttons; otherwise back closes.
            if (_vm != null && !_vm.AskForAgree)
                _vm.ClosedCommand.Execute(null);
            // Always true, so back never closes the popup by itself; it closes only through
            // ClosedCommand.
            return true;
        }
    }
}
