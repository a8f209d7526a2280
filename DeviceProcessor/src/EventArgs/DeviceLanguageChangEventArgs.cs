using DeviceProcessor.Interlayers.Enums;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 设备系统语言发生变化
    /// </summary>
    /// <shortDesc>
    /// 设备系统语言发生变化
    /// </shortDesc>
    public class DeviceLanguageChangEventArgs : System.EventArgs
    {
        /// <summary>
        /// 旧的状态
        /// </summary>
        public LanguageType? OldValue { get; set; }

        /// <summary>
        /// 新的状态
        /// </summary>
        public LanguageType NewValue { get; set; }
    }
}
