// Replaces the back-button hook of Rg.Plugins.Popup's platform class Popup, which the Android head
// calls from MainActivity.OnBackPressed.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// With a popup open, asks the top one (OnBackButtonPressed) and pops it unless it handled
        /// the press, then returns true. With none open, runs the platform's own back handling and
        /// returns false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
            {
                PopupNavigation.Instance.RemovePageAsync(top);
            }
            return true;
        }
    }
}
