using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using System;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 设备状态更改
    /// </summary>
    /// <shortDesc>
    /// 设备状态更改
    /// </shortDesc>
    public class DeviceStateChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceContextBase Device { get; internal set; }

        /// <summary>
        /// 上次更新类型
        /// </summary>
        public DeviceUpdateType UpdateType { get; internal set; }
    }

    /// <summary>
    /// 当前操作设备改变
    /// </summary>
    /// <shortDesc>
    /// 当前操作设备改变
    /// </shortDesc>
    public class CurrentDeviceChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// 新的设备
        /// </summary>
        public DeviceContextBase NewValue { get; internal set; }

        /// <summary>
        /// 旧的设备
        /// </summary>
        public DeviceContextBase OldValue { get; internal set; }
    }
}
