namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 设备语言文本
    /// </summary>
    public static class DeviceLanguageUtil
    {
        /// <summary>
        /// No text table is shipped in this tree, so the key itself is the text.
        /// </summary>
        public static string ToLanguage(string key)
        {
            return key;
        }
    }
}
