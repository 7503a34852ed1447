/*
 * Login page: hides its navigation bar, sends back presses to a platform messaging service, and
 * asks a LoginViewModel context, if set, to check the user agreement on each appearance.
 */
using FFImageLoading.Forms;
using FreshMvvm;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Service;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            DependencyService.Get<IMessagingManager>().BackApplication();
            // True marks the press handled, so the default back navigation does not run.
            return true;
        }

        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            _ver.Margin = new Thickness(0, 0, 0, RaldeVikApp.SafeBottomMargin);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as LoginViewModel)?.CheckShowUserAgreement();
        }
    }
}
