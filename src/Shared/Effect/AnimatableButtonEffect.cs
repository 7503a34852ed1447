using Xamarin.Forms;

namespace RaldeVik.Shared.Effect
{
    /// <summary>
    /// Asks the platform to report touches to an IAnimatableTouch control.
    /// </summary>
    public class AnimatableButtonEffect : RoutingEffect
    {
        public AnimatableButtonEffect() : base(EffectIds.AnimatableButtonEffect)
        {
        }
    }
}
