using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Settings kept between runs (such as the last folders the user chose), stored as name/value
    /// pairs in a JSON file beside the module's databases.
    /// </summary>
    public static class ICR_ConfigHelper
    {
        private static readonly object _lock = new object();

        private static string ConfigFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iCloudCommondbs", "ICR_Config.json");

        /// <summary>
        /// The value of the key, or an empty string when it is not set.
        /// </summary>
        public static string GetKeyValue(string key)
        {
            lock (_lock)
            {
                string value;
                return Read().TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        /// <summary>
        /// Sets the key to the value and saves the settings.
        /// </summary>
        public static void AddKey(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(values));
            }
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(ConfigFile))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ConfigFile)) ?? new Dictionary<string, string>();
        }
    }
}
