// Replaces Xam.Plugins.Settings' ISettings: typed values stored under string keys.
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only bool, int and string here; the library also takes other value types.
    /// </summary>
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        string GetValueOrDefault(string key, string defaultValue);

        bool AddOrUpdateValue(string key, bool value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, string value);
    }
}
