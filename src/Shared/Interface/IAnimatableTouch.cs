using Xamarin.Forms;

namespace RaldeVik.Shared.Interface
{
    /// <summary>
    /// A control that animates while pressed; the platform's touch effect reports the touches.
    /// </summary>
    public interface IAnimatableTouch
    {
        void TouchesBegan();

        void TouchesEnded(Element element);

        void TouchesCancelled();
    }
}
