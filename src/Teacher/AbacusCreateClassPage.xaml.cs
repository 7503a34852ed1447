/*
 * Popup page for creating a class that routes the hardware back button to its view model's close
 * command.
 */
using RaldeVik.Shared.Control;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusCreateClassPage : CustomPopupPage
    {
        public AbacusCreateClassPage()
        {
            InitializeComponent();
            HasKeyboardOffset = false;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the view model's close logic replaces
            // default back navigation; without that view model, the base behaviour applies.
            if (BindingContext is AbacusCreateClassPageViewModel viewModel)
            {
                viewModel.ClosedCommand.Execute(null);
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
