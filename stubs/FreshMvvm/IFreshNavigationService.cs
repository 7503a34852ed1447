// Replaces FreshMvvm's IFreshNavigationService: what a navigation container offers to core methods.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshNavigationService
    {
        /// <summary>
        /// The name the container is registered under in FreshIOC.Container.
        /// </summary>
        string NavigationServiceName { get; }

        Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true);

        Task PopPage(bool modal = false, bool animate = true);
    }
}
