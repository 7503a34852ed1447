// Replaces Rg.Plugins.Popup's PopupNavigation: the one popup stack of the app. A pushed popup joins
// the element tree under the main page, is handed to the platform (IPopupPlatform) and gets
// Appearing; a removed one gets Disappearing and is taken from the platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> _stack = new List<PopupPage>();

        private PopupNavigation()
        {
        }

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_stack)
                {
                    return _stack.ToList();
                }
            }
        }

        /// <summary>
        /// Every method here ignores animate, while Rg.Plugins.Popup plays the popup's appearing
        /// and disappearing animations when it is true and the page allows animation.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (_stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup is already on the popup stack");
                }
                _stack.Add(page);
            }
            page.Parent = Application.Current?.MainPage;
            var platform = DependencyService.Get<IPopupPlatform>();
            if (platform != null)
            {
                await platform.AddAsync(page);
            }
            page.SendAppearing();
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_stack)
            {
                top = _stack.LastOrDefault() ?? throw new InvalidOperationException("The popup stack is empty");
            }
            return RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
            {
                await RemovePageAsync(page, animate);
            }
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (!_stack.Remove(page))
                {
                    throw new InvalidOperationException("The popup is not on the popup stack");
                }
            }
            page.SendDisappearing();
            var platform = DependencyService.Get<IPopupPlatform>();
            if (platform != null)
            {
                await platform.RemoveAsync(page);
            }
            page.Parent = null;
        }
    }
}
