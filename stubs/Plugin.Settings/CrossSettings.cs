// Replaces Xam.Plugins.Settings' CrossSettings. On a phone the values live in the app's preferences
// and outlive the run; here they live in a JSON file: the path in the environment variable
// RALDEVIK_SETTINGS_FILE, else RaldeVik/settings.json under the user's local application data.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Every get parses the whole file again, and every set rewrites the whole file, both under one
    /// lock. A missing file counts as empty, and a key absent from the file gives the caller's
    /// default, while a stored null comes back as null.
    /// </summary>
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        private sealed class FileSettings : ISettings
        {
            private readonly object _lock = new object();

            private static string FilePath
            {
                get
                {
                    var path = Environment.GetEnvironmentVariable("RALDEVIK_SETTINGS_FILE");
                    return string.IsNullOrEmpty(path)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RaldeVik", "settings.json")
                        : path;
                }
            }

            public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);

            public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);

            public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);

            public bool AddOrUpdateValue(string key, bool value) => Set(key, value);

            public bool AddOrUpdateValue(string key, int value) => Set(key, value);

            public bool AddOrUpdateValue(string key, string value) => Set(key, value);

            private T Get<T>(string key, T defaultValue)
            {
                lock (_lock)
                {
                    var token = Load(FilePath)[key];
                    return token == null ? defaultValue : token.ToObject<T>();
                }
            }

            private bool Set<T>(string key, T value)
            {
                lock (_lock)
                {
                    var path = FilePath;
                    var values = Load(path);
                    values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.WriteAllText(path, values.ToString(Formatting.Indented));
                    return true;
                }
            }

            private static JObject Load(string path)
            {
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
        }
    }
}
