/*
 * Code-behind for a compiled-XAML popup page, derived from CustomPopupPage, whose constructor just
 * loads its markup.
 */
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Service;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFShapeView;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusTransferClass : CustomPopupPage
    {
        public AbacusTransferClass()
        {
            // Builds the XAML-declared elements, so any named element is null until this runs.
            InitializeComponent();
        }
    }
}
