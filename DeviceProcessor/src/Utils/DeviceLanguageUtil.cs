namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 设备语言文本
    /// </summary>
    public static class DeviceLanguageUtil
    {
        /// <summary>
        /// The host's lookup of a key in the current language (its language service).
        /// </summary>
        public static System.Func<string, string> GetString { get; set; }

        /// <summary>
        /// The text of the key in the current language; without a lookup from the host, the key.
        /// </summary>
        public static string ToLanguage(string key)
        {
            return GetString?.Invoke(key) ?? key;
        }
    }
}
