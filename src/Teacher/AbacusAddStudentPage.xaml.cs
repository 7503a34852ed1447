/*
 * Popup page whose controls come from its compiled XAML, created with the inherited keyboard
 * offset switched off.
 */
using RaldeVik.Shared.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusAddStudentPage : CustomPopupPage
    {
        public AbacusAddStudentPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so this value overrides any value the XAML markup
            // assigned.
            HasKeyboardOffset = false;
        }
    }
}
