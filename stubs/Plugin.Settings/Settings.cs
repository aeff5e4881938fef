// Stand-in for the Xam.Plugins.Settings package: key/value settings kept in Settings.json in the
// app data folder (LocalApplicationData, looked up on every call), read and written on each call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Takes only string, bool and DateTime values; the package's ISettings also takes numbers and
    /// Guids and has Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        void AddOrUpdateValue(string key, string value);
        void AddOrUpdateValue(string key, bool value);
        void AddOrUpdateValue(string key, DateTime value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    /// <summary>
    /// Every value is stored as a string: bools as "true"/"false", DateTimes in the round-trip
    /// format "o", which keeps the Kind.
    /// </summary>
    class JsonFileSettings : ISettings
    {
        static readonly object _lock = new object();
        static readonly JsonSerializerSettings _json = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Settings.json");

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path), _json) ?? new Dictionary<string, string>();
        }

        static string Get(string key)
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key) ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public DateTime GetValueOrDefault(string key, DateTime defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public void AddOrUpdateValue(string key, string value)
        {
            Set(key, value);
        }

        public void AddOrUpdateValue(string key, bool value)
        {
            Set(key, value ? "true" : "false");
        }

        public void AddOrUpdateValue(string key, DateTime value)
        {
            Set(key, value.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
