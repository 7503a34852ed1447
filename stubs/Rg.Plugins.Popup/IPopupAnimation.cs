// Replaces Rg.Plugins.Popup's IPopupAnimation: what a popup plays when pushed and popped.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        Task Appearing(View content, PopupPage page);

        Task Disappearing(View content, PopupPage page);
    }
}
