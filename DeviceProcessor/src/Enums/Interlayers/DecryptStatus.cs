using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 解密状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DecryptStatus
    {
        /// <summary>
        /// 开始
        /// </summary>
        Start,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 失败
        /// </summary>
        Fail,
        /// <summary>
        /// 用户传文件夹存储空间不足
        /// </summary>
        LackOfSpace
    }
}
