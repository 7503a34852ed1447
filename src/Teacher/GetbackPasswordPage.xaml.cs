/*
 * Sets up a page that hides its navigation bar and keeps its main container below the app's safe
 * top margin.
 */
using System;
using FreshMvvm;
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetbackPasswordPage : ContentPage
    {
        public GetbackPasswordPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The top margin takes the larger of the two values and other sides are kept, e.g.
            // XAML top 10 with safe margin 44 gives 44.
            _mainCont.Margin = new Thickness(_mainCont.Margin.Left, Math.Max(RaldeVikApp.SafeTopMargin, _mainCont.Margin.Top), _mainCont.Margin.Right, _mainCont.Margin.Bottom);
        }
    }
}
