/*
 * Popup page that routes the hardware back button to its bound view model's close command instead
 * of default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher;

public partial class AbacusClassCourseChangePage : Shared.Control.CustomPopupPage
{
    public AbacusClassCourseChangePage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is AbacusClassCourseChangePageViewModel vm)
        {
            vm.ClosedCommand.Execute(null);
            // Returning true marks the press as handled, so default back navigation is skipped.
            return true;
        }

        return base.OnBackButtonPressed();
    }
}
