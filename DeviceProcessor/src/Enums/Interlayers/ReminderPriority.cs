using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 提醒优先级
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReminderPriority
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 很重要
        /// </summary>
        High = 1,
        /// <summary>
        /// 不重要
        /// </summary>
        Medium = 2,
        /// <summary>
        /// 轻微
        /// </summary>
        Low = 3,
    }
}
