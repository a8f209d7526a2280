using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 设备状态变更类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceStateChangedType
    {
        /// <summary>
        /// iPhone 已连接
        /// </summary>
        Connected = 0,
        /// <summary>
        /// iPhone 已断开连接
        /// </summary>
        Disconnect = 1,
        /// <summary>
        /// iPhone 已锁定
        /// </summary>
        Locked = 2,
        /// <summary>
        /// iPhone 已解锁
        /// </summary>
        Unlocked = 3,
        /// <summary>
        /// iPhone 正在提示信任
        /// </summary>
        StartTrust = 4,
        /// <summary>
        /// iPhone 未信任操作
        /// </summary>
        Untrusted = 5,
        /// <summary>
        /// iPhone 已信任
        /// </summary>
        Trusted = 6,
        /// <summary>
        /// iPhone DFU模式连接
        /// </summary>
        DfuConnected = 7,
        /// <summary>
        /// iPhone 恢复模式连接
        /// </summary>
        RecoveryConnected = 8,
        /// <summary>
        /// iPhone DFU模式断开
        /// </summary>
        DfuDisconnect = 9,
        /// <summary>
        /// iPhone 恢复模式断开
        /// </summary>
        RecoveryDisconnect = 10,
        /// <summary>
        /// Android MTP模式
        /// </summary>
        MtpConnect = 11,
        /// <summary>
        /// Android ADB模式
        /// </summary>
        AdbConnect = 12,
        /// <summary>
        /// Android 未授权连接模式
        /// </summary>
        UnauthoredConnect = 13,
        /// <summary>
        /// Android 离线模式(无法ADB或MTP)
        /// </summary>
        OfflineConnect = 14
    }
}
