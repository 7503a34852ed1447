/*
 * Internal contract for asynchronously pushing and popping Rg.Plugins.Popup pages, animated unless
 * the caller passes false.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace RaldeVik.Shared.Service {
    internal interface IPopupableNavigationService {
        Task PushPopupPage(PopupPage page, bool animate = true);
        Task PopPopupPage(bool animate = true);
    }
}
