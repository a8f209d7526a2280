namespace DeviceProcessor.Models.Variables
{
    /// <summary>
    /// 配置路径
    /// </summary>
    public static class ConfigVariable
    {
        /// <summary>
        /// ffmpeg.exe 路径
        /// </summary>
        public static string Ffmpeg { get; set; }
    }
}
