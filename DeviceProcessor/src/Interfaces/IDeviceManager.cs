using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Interfaces
{
    /// <summary>
    /// 定义设备管理者
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Identifies which kind of device this manager watches.
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// 获取 是否正在监听 默认否
        /// </summary>
        bool IsOpen { get; }
    }
}
