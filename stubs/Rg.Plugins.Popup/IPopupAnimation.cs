// Replaces Rg.Plugins.Popup's IPopupAnimation, only so that the namespace Rg.Plugins.Popup.Interfaces,
// which an app file names in a using line, exists; the app plays no popup animation.
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
    }
}
