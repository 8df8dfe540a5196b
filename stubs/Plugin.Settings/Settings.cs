// Stand-in for the Xam.Plugins.Settings package (not served by any registry): the phone's
// key-value store. Values live in a JSON file, so they outlast the program as they outlast an
// app on a phone. The file is PLUGIN_SETTINGS_FILE when that is set, else settings.json in the
// user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings(
            Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings", "settings.json")));

        public static ISettings Current => current.Value;
    }

    /// <summary>
    /// Reads the file on every get and writes it on every change, so no value is ever cached.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly string path;

        public FileSettings(string path)
        {
            this.path = path;
        }

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            Read().TryGetValue(key, out var value) && bool.TryParse(value, out var flag) ? flag : defaultValue;

        public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());

        /// <summary>
        /// A null value removes the key, as a phone's preferences do.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value)
        {
            var values = Read();
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            return true;
        }

        Dictionary<string, string> Read() => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();
    }
}
