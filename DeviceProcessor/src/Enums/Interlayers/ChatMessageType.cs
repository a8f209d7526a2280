using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 消息类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChatMessageType
    {
        /// <summary>
        /// 消息
        /// </summary>
        Message,
        /// <summary>
        /// 图片
        /// </summary>
        Image,
        /// <summary>
        /// 视频
        /// </summary>
        Video,
        /// <summary>
        /// 位置
        /// </summary>
        Location,
        /// <summary>
        /// 音频
        /// </summary>
        Audio,
        /// <summary>
        /// 文件
        /// </summary>
        File,
        /// <summary>
        /// 联系人
        /// </summary>
        Contact,
        /// <summary>
        /// 系统
        /// </summary>
        System
    }
}
