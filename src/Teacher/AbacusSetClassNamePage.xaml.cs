/*
 * Popup page that keeps its view model in a field and sends the back button to that view model's
 * close action.
 */
using Rg.Plugins.Popup.Interfaces;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusSetClassNamePage : Shared.Control.CustomPopupPage
    {
        AbacusSetClassNamePageViewModel _vm;
        public AbacusSetClassNamePage()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Refreshed on each binding-context change, so the back handler uses the current view
            // model.
            _vm = BindingContext as AbacusSetClassNamePageViewModel;
        }
        protected override bool OnBackButtonPressed()
        {
            _vm.CloseWin();
            // Returning true marks the press as handled, so the page is not popped by default and
            // closing is left to CloseWin.
            return true;
        }
    }
}
