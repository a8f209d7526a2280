using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 设备上下文基类
    /// </summary>
    public abstract class DeviceContextBase
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public virtual DeviceType DeviceType { get; }
    }
}
