using System.Threading.Tasks;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// The main page's navigation: pages go on its stack (modal or not), popups on the popup
    /// stack. It registers itself under its name, where the page models' core methods find it.
    /// </summary>
    public class PopupableNavigationContainer : NavigationPage, IFreshNavigationService, IPopupableNavigationService
    {
        public const string DefaultNavigationServiceName = "DefaultNavigationServiceName";

        public string NavigationServiceName { get; }

        public PopupableNavigationContainer(Page rootPage) : this(rootPage, DefaultNavigationServiceName)
        {
        }

        protected PopupableNavigationContainer(Page rootPage, string navigationServiceName) : base(rootPage)
        {
            NavigationServiceName = navigationServiceName;
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationServiceName);
        }

        /// <summary>
        /// Over a modal page, pages go on the modal stack too (the navigation stack is under it).
        /// </summary>
        public Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true)
        {
            return modal || Navigation.ModalStack.Count > 0 ? Navigation.PushModalAsync(page, animate) : Navigation.PushAsync(page, animate);
        }

        /// <summary>
        /// Pops the top modal page while there is one, else the navigation stack.
        /// </summary>
        public Task PopPage(bool modal = false, bool animate = true)
        {
            return Navigation.ModalStack.Count > 0 ? Navigation.PopModalAsync(animate) : Navigation.PopAsync(animate);
        }

        public Task PushPopupPage(PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public Task PopPopupPage(bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
