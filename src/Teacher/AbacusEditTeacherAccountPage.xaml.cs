/*
 * Code-behind whose only work is loading the page's precompiled XAML content.
 */
using RaldeVik.Shared.Control;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RaldeVik.Teacher
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AbacusEditTeacherAccountPage : CustomPopupPage

    {

        public AbacusEditTeacherAccountPage()

        {

            // Named XAML elements stay null until this runs.
            InitializeComponent();

        
        }

    }

}
