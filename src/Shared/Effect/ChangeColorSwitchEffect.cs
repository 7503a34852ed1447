using Xamarin.Forms;

namespace RaldeVik.Shared.Effect
{
    /// <summary>
    /// Asks the platform to colour a switch with the ChangeColorEffect values.
    /// </summary>
    public class ChangeColorSwitchEffect : RoutingEffect
    {
        public ChangeColorSwitchEffect() : base(EffectIds.ChangeColorSwitchEffect)
        {
        }
    }
}
