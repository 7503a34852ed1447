// Stand-in for the popup renderer on a phone: it shows each popup page over the app and enables it,
// so the popup's alerts go out.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Host
{
    public class PopupTracker : IPopupPlatform
    {
        public static IEnumerable<Page> Stack => PopupNavigation.Instance.PopupStack;

        public Task AddAsync(PopupPage page)
        {
            foreach (Element element in new Element[] { page }.Concat(page.Descendants()))
            {
                if (element is Page shown)
                {
                    shown.IsPlatformEnabled = true;
                }
            }
            HostScreen.PrintTop();
            return Task.CompletedTask;
        }

        public Task RemoveAsync(PopupPage page)
        {
            HostScreen.PrintTop();
            return Task.CompletedTask;
        }
    }
}
