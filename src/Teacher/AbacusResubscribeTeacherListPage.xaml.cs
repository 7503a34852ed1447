using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusResubscribeTeacherListPage : RaldeVik.Shared.Control.CustomPopupPage
    {
        /// <summary>
        /// Callers must set BindingContext; every XAML binding here, including item taps, reads it.
        /// </summary>
        public AbacusResubscribeTeacherListPage()
        {
            InitializeComponent();
        }
    }
}
