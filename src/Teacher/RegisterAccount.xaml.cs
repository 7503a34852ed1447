/*
 * Page whose constructor hides the navigation bar and keeps its main container's top margin at
 * least as large as the app's safe top margin.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RaldeVik.Shared.Service;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterAccount : ContentPage
    {
        public RegisterAccount()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            var margin = _mainCont.Margin;
            // Max keeps the larger of the two values, so a top margin of 10 with a safe margin of
            // 44 becomes 44, while 60 stays 60.
            margin.Top = Math.Max(RaldeVikApp.SafeTopMargin, margin.Top);
            _mainCont.Margin = margin;
        }
    }
}
