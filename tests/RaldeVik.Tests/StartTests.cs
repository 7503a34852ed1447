using RaldeVik.Shared;
using RaldeVik.Shared.Service;
using RaldeVik.Teacher;
using Xunit;

namespace RaldeVik.Tests
{
    [Collection(ServerCollection.Name)]
    public class StartTests
    {
        [Fact]
        public void WithNoSavedLogin_TheLoginPageShows()
        {
            App app = AppDriver.Start();

            AppDriver.WaitFor<Login>();
            Assert.IsType<PopupableNavigationContainer>(app.MainPage);
            // The agreement is asked for over it, as on every start until accepted.
            AppDriver.WaitFor<PopupWebPage>();
        }

        [Fact]
        public void WithSavedAutoLogin_TheAppSignsIn_AndShowsTheScanAndClassTabs_OnTheClassTab()
        {
            App app = AppDriver.SignIn();

            var tabs = AppDriver.OnMain(() => ((PopupableTabbedNavigationContainer)app.MainPage).FirstTabbedPage);
            Assert.IsType<AbacusCodeProcessPage>(tabs.Children[0]);
            Assert.IsType<AbacusToClassPage>(tabs.Children[1]);
            Assert.Same(tabs.Children[1], tabs.CurrentPage);
            Assert.Equal("1001", RaldeVikApp.LoginInfo.Id);
        }

        [Fact]
        public void WithAWrongSavedPassword_TheStartFallsBackToLogin()
        {
            AppDriver.Start(() =>
            {
                Settings.AppVersion = 15;
                Settings.ShownUserAgreement = true;
                Settings.AutoLogin = true;
                Settings.LastUsername = "13800000001";
                Settings.LastPassword = "wrong1";
            });

            AppDriver.WaitFor<Login>();
        }
    }
}
