namespace RaldeVik.Shared.Effect
{
    /// <summary>
    /// Resolution ids ("group.name") of the platform effects.
    /// </summary>
    public static class EffectIds
    {
        public const string GroupName = "RaldeVik";

        public const string AnimatableButtonEffect = GroupName + ".AnimatableButtonEffect";

        public const string ChangeColorSwitchEffect = GroupName + ".ChangeColorSwitchEffect";
    }
}
