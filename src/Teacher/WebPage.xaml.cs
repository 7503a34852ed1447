/*
 * Code-behind of the full-screen web page: it hides the navigation bar, insets the content by the
 * app's top safe margin, and calls the web view's RaiseUnloading when the page disappears.
 */
using RaldeVik.Shared.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        public WebPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _mainCont.Margin = new Thickness(0, RaldeVikApp.SafeTopMargin, 0, 0);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _webView.RaiseUnloading();
        }
    }
}
