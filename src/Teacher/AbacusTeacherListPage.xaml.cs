/*
 * Shows a teacher list page with no navigation bar and its content below the safe top margin. It
 * caches its view model whenever the binding context changes, and blocks swiping on rows marked as
 * add items.
 */
using FreshMvvm;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusTeacherListPage : ContentPage
    {
        AbacusTeacherListPageViewModel _vm;
        public AbacusTeacherListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            var margin = _mainCont.Margin;
            // Keeps the larger value, so a safe inset of 44 with a margin of 10 gives a top margin
            // of 44.
            margin.Top = Math.Max(Shared.Service.RaldeVikApp.SafeTopMargin, margin.Top);
            _mainCont.Margin = margin;

            BindingContextChanged += TeacherListPage_BindingContextChanged;
        }

        private void TeacherListPage_BindingContextChanged(object sender, EventArgs e)
        {
            _vm = BindingContext as AbacusTeacherListPageViewModel;
        }

        private void SfListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // The row is looked up by the swiped item's index in TeacherInfos.
            if (_vm.TeacherInfos[e.ItemIndex].IsAdd)
            {
                e.Cancel = true;
            }
        }
    }
}
