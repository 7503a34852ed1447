// Replaces Rg.Plugins.Popup's FadeAnimation: fades the popup in on push and out on pop.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public class FadeAnimation : IPopupAnimation
    {
        public uint DurationMs { get; set; } = 200;

        public async Task Appearing(View content, PopupPage page)
        {
            page.Opacity = 0;
            await page.FadeTo(1, DurationMs);
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            await page.FadeTo(0, DurationMs);
        }
    }
}
