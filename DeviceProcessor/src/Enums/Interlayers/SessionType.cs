using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 会话类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SessionType
    {
        /// <summary>
        /// 一对一聊天
        /// </summary>
        Normal,
        /// <summary>
        /// 群组聊天
        /// </summary>
        Group,
        /// <summary>
        /// 群发
        /// </summary>
        Broadcast
    }
}
