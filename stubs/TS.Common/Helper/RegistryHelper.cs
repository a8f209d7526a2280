// Stand-in for the outside TS.Common library: registry value helpers over Microsoft.Win32.Registry.
using Microsoft.Win32;

namespace TS.Common.Helper
{
    public static class RegistryHelper
    {
        /// <summary>Returns the value as text, or null when the key or the value is missing.</summary>
        public static string GetRegistryData(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public static void SetRegistryData(RegistryKey root, string subKey, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
