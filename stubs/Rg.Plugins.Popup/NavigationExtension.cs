// Replaces Rg.Plugins.Popup's NavigationExtension, only so that its namespace, which the app's files
// name in using lines, exists; the app pushes popups through its core methods.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
    }
}
