/*
 * Builds a white page with no navigation bar, whose only content is a running activity indicator
 * above a label, centred both ways. It holds no state and never closes itself, so the code that
 * shows it must also replace it.
 */
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The splash shown while the automatic sign-in finishes with the messaging service.
    /// </summary>
    public class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = Color.FromHex("#4C6DD4"), HeightRequest = 50, WidthRequest = 50 },
                    new Label { Text = "加载中...", TextColor = Color.DarkGray, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center }
                }
            };
        }
    }
}
