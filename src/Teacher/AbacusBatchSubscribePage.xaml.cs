/*
 * Sets up a full-screen page, pads its main container below the safe top area, routes back presses
 * to the view model's close command, and clears the view model's HaveMore flag while the list's
 * last item is on screen, setting it again once that item scrolls away.
 */
using System;
using System.Linq;
using RaldeVik.Shared.Service;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    //批量订阅
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbacusBatchSubscribePage : ContentPage
    {
        AbacusBatchSubscribePageViewModel _vm;
        public AbacusBatchSubscribePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The top margin becomes the larger of the app's safe top margin and its own value,
            // and the other sides are unchanged.
            _mainCont.Margin = new Thickness(_mainCont.Margin.Left, Math.Max(RaldeVikApp.SafeTopMargin, _mainCont.Margin.Top), _mainCont.Margin.Right, _mainCont.Margin.Bottom);


        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast leaves _vm null for any other binding context, so the handlers below do
            // nothing.
            _vm = BindingContext as AbacusBatchSubscribePageViewModel;

        }
        protected override bool OnBackButtonPressed()
        {
            if (_vm != null)
            {
                _vm.CloseCommand.Execute(null);
                // Returning true consumes the press, so only the close command reacts to it.
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private void _list_ItemAppearing(object sender, ItemAppearingEventArgs e)
        {
            if (_vm != null)
            {
                // The item is checked against the data source's last item, not the last one
                // visible.
                if (_list.DataSource.Items.Last() == e.ItemData)
                {
                    _vm.HaveMore = false;
                }
            }

        }

        private void _list_ItemDisappearing(object sender, ItemDisappearingEventArgs e)
        {
            if (_vm != null)
            {
                if (_list.DataSource.Items.Last() == e.ItemData)
                {
                    _vm.HaveMore = true;
                }
            }
        }
    }
}
