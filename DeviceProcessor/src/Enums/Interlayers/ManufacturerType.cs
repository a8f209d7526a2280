using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 安卓机型厂商型号
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ManufacturerType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// 小米
        /// </summary>
        Xiaomi,
        /// <summary>
        /// 华为
        /// </summary>
        Huawei,
        /// <summary>
        /// 三星
        /// </summary>
        Samsung,
        /// <summary>
        /// 一加
        /// </summary>
        OnePlus,
        /// <summary>
        /// Vivo
        /// </summary>
        Vivo,
        /// <summary>
        /// Oppo
        /// </summary>
        Oppo,
        /// <summary>
        /// 魅族
        /// </summary>
        Meizu,
        /// <summary>
        /// 华硕
        /// </summary>
        Asus,
        /// <summary>
        /// LG
        /// </summary>
        LG,
        /// <summary>
        /// Google
        /// </summary>
        Google,
        /// <summary>
        /// HTC
        /// </summary>
        Htc,
        /// <summary>
        /// 摩托罗拉
        /// </summary>
        Motorola,
        /// <summary>
        /// 索尼
        /// </summary>
        Sony,
        /// <summary>
        /// 联想
        /// </summary>
        Lenovo
    }
}
