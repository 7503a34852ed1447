using System.Threading.Tasks;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// A page model's navigation and dialogs. Pushed page models get their pages through
    /// PopupablePageModelResolver (so they get these core methods too); popup pages go on the
    /// popup stack, other pages through the app's navigation container. Dialogs show on the page.
    /// </summary>
    public class PopupablePageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _currentPage;
        private readonly FreshBasePageModel _pageModel;

        public PopupablePageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _pageModel = pageModel;
        }

        /// <summary>
        /// The container that is the main page now (each registers under the default name).
        /// </summary>
        private static PopupableNavigationContainer Navigation =>
            (PopupableNavigationContainer)FreshIOC.Container.Resolve<IFreshNavigationService>(PopupableNavigationContainer.DefaultNavigationServiceName);

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, accept, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return _currentPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
        {
            return PushPageModel<T>(null, false, animate);
        }

        /// <summary>
        /// A popup page ignores modal: popups have their own stack.
        /// </summary>
        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            T pageModel = FreshIOC.Container.Resolve<T>();
            pageModel.PreviousPageModel = _pageModel;
            Page page = PopupablePageModelResolver.ResolvePageModel(data, pageModel);
            if (page is PopupPage popup)
            {
                await Navigation.PushPopupPage(popup, animate);
            }
            else
            {
                await Navigation.PushPage(page, pageModel, modal, animate);
            }
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            return Navigation.PopPage(modal, animate);
        }

        /// <summary>
        /// Hands data (when there is some) to the page model that pushed this one, then pops.
        /// </summary>
        public Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            if (data != null)
            {
                _pageModel.PreviousPageModel?.ReverseInit(data);
            }
            return PopPageModel(modal, animate);
        }

        /// <summary>
        /// Hands data (when there is some) to the page model that opened this one, then closes the
        /// top popup.
        /// </summary>
        public Task PopPopupPageModel(object data = null, bool animate = true)
        {
            if (data != null)
            {
                _pageModel.PreviousPageModel?.ReverseInit(data);
            }
            return Navigation.PopPopupPage(animate);
        }
    }
}
