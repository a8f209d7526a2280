using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 消息发送状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SendState
    {
        /// <summary>
        /// 发送成功
        /// </summary>
        Success,
        /// <summary>
        /// 发送失败
        /// </summary>
        Fail,
        /// <summary>
        /// 已删除
        /// </summary>
        Delete
    }
}
