using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 提醒状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReminderStatus
    {
        /// <summary>
        /// 未完成
        /// </summary>
        NotFinished = 0,
        /// <summary>
        /// 已完成
        /// </summary>
        Finished = 1,
    }
}
