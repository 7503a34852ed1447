/*
 * A popup page on the shared custom popup base, with its content defined in compiled XAML.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusSetTeacherTeamNamePage
      : Shared.Control.CustomPopupPage
    {
        public AbacusSetTeacherTeamNamePage()
        {
            // Builds the controls declared in the XAML markup for this page.
            InitializeComponent();
        }
    }
}
