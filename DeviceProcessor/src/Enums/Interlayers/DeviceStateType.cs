using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// The values are out of declaration order and 6 is unused; code that casts integers must not
    /// assume a contiguous range.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceStateType
    {
        /// <summary>
        /// 已连接
        /// </summary>
        Connected = 0,
        /// <summary>
        /// 已断开连接
        /// </summary>
        Disconnect = 4,
        /// <summary>
        /// 进入 DFU 模式
        /// </summary>
        Dfu = 1,
        /// <summary>
        /// 进入恢复模式
        /// </summary>
        Recovery = 2,
        /// <summary>
        /// 退出恢复模式
        /// </summary>
        ExitRecovering = 3, 
        /// <summary>
        /// 未知状态
        /// </summary>
        Unknown = 5 , 
        /// <summary>
        /// Android MTP模式
        /// </summary>
        MtpConnect = 7,
        /// <summary>
        /// Android ADB模式
        /// </summary>
        AdbConnect = 8,
        /// <summary>
        /// Android 未授权连接模式
        /// </summary>
        UnauthoredConnect = 9,
        /// <summary>
        /// Android 离线模式(无法ADB或MTP)
        /// </summary>
        OfflineConnect = 10
    }
}
