// Replaces Rg.Plugins.Popup's FadeAnimation, only so that its namespace, which the app's files name
// in a using line, exists; the app plays no popup animation.
namespace Rg.Plugins.Popup.Animations
{
    public class FadeAnimation
    {
    }
}
