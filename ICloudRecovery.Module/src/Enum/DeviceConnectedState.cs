using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 设备手机连接状态
    /// </summary>
    public enum DeviceConnectedState
    {
        /// <summary>
        /// 断开
        /// </summary>
        Disconnect,
        /// <summary>
        /// 被管理端断开
        /// </summary>
        ManagerDisconnect,
        /// <summary>
        /// 连接设备中
        /// </summary>
        Connecting,
        /// <summary>
        /// 普通模式
        /// </summary>
        Normal,
        /// <summary>
        /// 恢复模式
        /// </summary>
        Recovery,
        /// <summary>
        /// dfu模式
        /// </summary>
        DFU,
        /// <summary>
        /// 设备已锁屏
        /// </summary>
        Locked,
        /// <summary>
        /// 设备没有信任本机
        /// </summary>
        NotTrust,
        /// <summary>
        /// 设备没机信任本机且已锁屏
        /// </summary>
        Locked_NotTrust,
    }
}
