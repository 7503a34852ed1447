// Replaces Rg.Plugins.Popup's IPopupPlatform: the platform part that draws a popup over the app and
// takes it away (a renderer on a phone), found through DependencyService; without one the popup
// stack still works, undrawn.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupPlatform
    {
        Task AddAsync(PopupPage page);

        Task RemoveAsync(PopupPage page);
    }
}
