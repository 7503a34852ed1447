/*
 * Each property is a typed pass-through to the cross-platform settings store, keyed by its own
 * name through nameof. Renaming a property therefore changes its key, and the stored value is no
 * longer found. Reads return the given default when the key has never been written.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace RaldeVik.Shared
{
    /// <summary>
    /// The app's preferences, kept by the platform between runs.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Fetched from CrossSettings on every access rather than cached.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// The settings version; below 15 the start resets the agreement consent.
        /// </summary>
        public static int AppVersion
        {
            // 0 until a value has been stored, which counts as below any version.
            get => AppSettings.GetValueOrDefault(nameof(AppVersion), 0);
            set => AppSettings.AddOrUpdateValue(nameof(AppVersion), value);
        }

        public static bool AutoLogin
        {
            get => AppSettings.GetValueOrDefault(nameof(AutoLogin), false);
            set => AppSettings.AddOrUpdateValue(nameof(AutoLogin), value);
        }

        public static bool RememberPassword
        {
            get => AppSettings.GetValueOrDefault(nameof(RememberPassword), false);
            set => AppSettings.AddOrUpdateValue(nameof(RememberPassword), value);
        }

        public static string LastUsername
        {
            // An empty string, not null, when nothing was saved; the same holds for LastPassword.
            get => AppSettings.GetValueOrDefault(nameof(LastUsername), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LastUsername), value);
        }

        public static string LastPassword
        {
            get => AppSettings.GetValueOrDefault(nameof(LastPassword), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LastPassword), value);
        }

        public static bool ShownUserAgreement
        {
            get => AppSettings.GetValueOrDefault(nameof(ShownUserAgreement), false);
            set => AppSettings.AddOrUpdateValue(nameof(ShownUserAgreement), value);
        }

        public static bool PushSwitch
        {
            // Defaults to on when the user has never changed it; WifiSwitch does the same.
            get => AppSettings.GetValueOrDefault(nameof(PushSwitch), true);
            set => AppSettings.AddOrUpdateValue(nameof(PushSwitch), value);
        }

        /// <summary>
        /// Warn before using the mobile network.
        /// </summary>
        public static bool WifiSwitch
        {
            get => AppSettings.GetValueOrDefault(nameof(WifiSwitch), true);
            set => AppSettings.AddOrUpdateValue(nameof(WifiSwitch), value);
        }
    }
}
