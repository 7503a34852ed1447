/*
 * Code-behind for a page that shows a student list with swipe actions and a radial menu of class
 * actions. The constructor adjusts layout, and the binding context supplies the view model that
 * both the swipe and menu handlers use. Size changes reposition the menu, and each menu tap runs
 * the matching view model command.
 */
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Service;
using Syncfusion.SfRadialMenu.XForms;
using System;
using System.Linq;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public partial class AbacusDetailedClassPage : ContentPage
    {
        /// <summary>
        /// Set in OnBindingContextChanged; stays null when the binding context is another type.
        /// </summary>
        AbacusDetailedClassPageViewModel _vm;

        public AbacusDetailedClassPage()
        {
            InitializeComponent();
            _menu.CenterButtonTextColor = Color.White;
            NavigationPage.SetHasNavigationBar(this, false);
            var margin = _mainCont.Margin;
            // The top margin is raised to the safe top margin.
            margin.Top = Math.Max(RaldeVikApp.SafeTopMargin, margin.Top);
            _mainCont.Margin = margin;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _vm = BindingContext as AbacusDetailedClassPageViewModel;
        }

        private void SfListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Rows flagged IsAdd cannot be swiped, so cancelling here keeps their swipe buttons
            // hidden.
            if(_vm.StudentList[e.ItemIndex].IsAdd)
            {
                e.Cancel = true;
            }
        }

        private void SwipeButton_Tapped(object sender, EventArgs e)
        {
            // Closes the open swipe once one of its buttons has been tapped.
            listView.ResetSwipe();
        }

        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            var grid = sender as Grid;
            // Skips layout passes that report no size yet.
            if(grid.Height>0 && grid.Width > 0)
            {
                // For example, on Android with height 600 and RimRadius 100 the point's Y is
                // 300-100-10=190; on other platforms it is 600/2-80=220. A width of 400 with
                // CenterButtonRadius 30 gives X 400/2-30-10=160.
                double height = Device.RuntimePlatform == Device.Android ? grid.Height/2-_menu.RimRadius-10  : grid.Height/2-80;
                _menu.Point = new Point(grid.Width / 2 - _menu.CenterButtonRadius-10,height);
            }
        }

        private void MenuItem_Tapped(object sender, EventArgs e)
        {
            
            var menuItem = sender as View;
            if(menuItem!=null && _vm!=null)
            {
                System.Windows.Input.ICommand cmd = null;
                // The tapped item's StyleId picks the command; an unknown id leaves cmd null, so
                // nothing runs.
                switch (menuItem.StyleId)
                {
                    case "Delete":
                        cmd = _vm.DeleteClassCommand;
                        break;
                    case "Rename":
                        cmd = _vm.RenameClassCommand;
                        break;
                    case "Transfer":
                        cmd = _vm.TransferClassCommand;
                        break;
                    case "Upgrade":
                        cmd = _vm.UpgradeClassCommand;
                        break;
                    case "Subscribe":
                        cmd = _vm.BatchSubscribeCommand;
                        break;
                    default:
                        break;
                }
                cmd?.Execute(null);
            }
            // The menu closes after every tap, even when no command ran.
            _menu.Close();
        }
    }
}
