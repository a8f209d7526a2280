using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 设备状态更新类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceUpdateType
    {
        /// <summary>
        /// 设备状态更新
        /// </summary>
        Update,
        /// <summary>
        /// 新增设备
        /// </summary>
        Add,
        /// <summary>
        /// 删除设备
        /// </summary>
        Remove
    }
}
