using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Host;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace RaldeVik.Tests.Pages
{
    // Page models and pages paired by the app's naming rule (page = model name without "ViewModel").
    public class LoginViewModel : FreshBasePageModel
    {
        public object Returned;

        public override void ReverseInit(object returnedData)
        {
            Returned = returnedData;
        }
    }

    public class Login : ContentPage
    {
    }

    public class AbacusSetClassNamePageViewModel : FreshBasePageModel
    {
        public object Received;

        public override void Init(object initData)
        {
            Received = initData;
        }
    }

    public class AbacusSetClassNamePage : CustomPopupPage
    {
    }

    public class MessageListPageViewModel : FreshBasePageModel
    {
    }

    public class MessageListPage : ContentPage
    {
    }
}

namespace RaldeVik.Tests
{
    using RaldeVik.Tests.Pages;

    [Collection(ServerCollection.Name)]
    public class NavigationTests
    {
        [Fact]
        public void PageModelMapper_DropsViewModel_AndNamesThePageInTheModelsAssembly()
        {
            var mapper = new PageModelMapper();

            Assert.Equal(typeof(Login).AssemblyQualifiedName, mapper.GetPageTypeName(typeof(LoginViewModel)));
            Assert.Equal(typeof(AbacusSetClassNamePage).AssemblyQualifiedName, mapper.GetPageTypeName(typeof(AbacusSetClassNamePageViewModel)));
        }

        [Fact]
        public async Task PopupGoesOnThePopupStack_AndHandsItsDataBackToTheOpener()
        {
            HostPlatform.Init();
            LoginViewModel opener = null;
            await HostPlatform.InvokeAsync(() =>
            {
                var root = PopupablePageModelResolver.ResolvePageModel<LoginViewModel>();
                opener = (LoginViewModel)root.BindingContext;
                new Application().MainPage = new PopupableNavigationContainer(root);
            });

            await Run(() => opener.CoreMethods.PushPageModel<AbacusSetClassNamePageViewModel>("通知", true));
            var popup = PopupNavigation.Instance.PopupStack.Last();
            var child = (AbacusSetClassNamePageViewModel)popup.BindingContext;
            Assert.Equal("通知", child.Received);
            Assert.Same(opener, child.PreviousPageModel);
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);

            await Run(() => ((PopupablePageModelCoreMethods)child.CoreMethods).PopPopupPageModel(42));
            Assert.Equal(42, opener.Returned);
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
        }

        /// <summary>
        /// The message list is pushed as a plain page and closed with a modal pop.
        /// </summary>
        [Fact]
        public async Task PlainPageGoesOnTheNavigationStack_AndAModalPopStillClosesIt()
        {
            HostPlatform.Init();
            LoginViewModel opener = null;
            NavigationPage container = null;
            await HostPlatform.InvokeAsync(() =>
            {
                var root = PopupablePageModelResolver.ResolvePageModel<LoginViewModel>();
                opener = (LoginViewModel)root.BindingContext;
                container = new PopupableNavigationContainer(root);
                new Application().MainPage = container;
            });

            await Run(() => opener.CoreMethods.PushPageModel<MessageListPageViewModel>());
            var page = container.CurrentPage;
            Assert.IsType<MessageListPage>(page);

            await Run(() => ((MessageListPageViewModel)page.BindingContext).CoreMethods.PopPageModel(true, true));
            Assert.IsType<Login>(container.CurrentPage);
        }

        static async Task Run(System.Func<Task> navigation)
        {
            await (await HostPlatform.InvokeAsync(navigation)).WaitAsync(System.TimeSpan.FromSeconds(5));
        }
    }
}
