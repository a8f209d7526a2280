namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 设备语言文本
    /// </summary>
    public static class DeviceLanguageUtil
    {
        /// <summary>
        /// The text shown for a language key.
        /// </summary>
        public static string ToLanguage(string key)
        {
            return key;
        }
    }
}
