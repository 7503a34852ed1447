using Rg.Plugins.Popup.Pages;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// The popup page of the app's dialogs; the page model core methods push it on the popup stack.
    /// </summary>
    public class CustomPopupPage : PopupPage
    {
    }
}
