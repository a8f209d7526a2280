using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 恢复数据类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RecoverDataType
    {
        /// <summary>
        /// WhatsApp
        /// </summary>
        WhatsApp
    }
}
