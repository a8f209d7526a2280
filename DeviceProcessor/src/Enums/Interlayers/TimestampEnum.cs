using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 时间戳枚举
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TimestampEnum
    {
        /// <summary>
        /// 毫秒
        /// </summary>
        TotalMilliseconds,
        /// <summary>
        /// 小时
        /// </summary>
        TotalHours,
        /// <summary>
        /// 天
        /// </summary>
        TotalDays,
        /// <summary>
        /// 秒
        /// </summary>
        TotalSeconds
    }
}
