/*
 * Popup page without a navigation bar that sends the back button to its view model's close
 * command, and ticks the first check box inside a tapped grid.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusZFPage : RaldeVik.Shared.Control.CustomPopupPage
    {
        public AbacusZFPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            var viewModel = this.BindingContext as AbacusZFPageViewModel;
            if (viewModel != null)
            {
                viewModel.CloseCommand.Execute(null);
                // Returning true marks the press as handled, so base back navigation is skipped.
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void ZhifuGrid_Tapped(object sender, System.EventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                foreach (var view in grid.Children)
                {
                    if (view is CheckBox)
                    {
                        var cb = (CheckBox)view;
                        cb.IsChecked = true;
                        // Only the first check box is ticked; later ones keep their state.
                        break;
                    }
                }
            }
        }
    }
}
