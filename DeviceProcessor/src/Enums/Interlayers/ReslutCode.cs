using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// Success is 0, so a default-initialised value reads as success.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReslutCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 初始化失败
        /// </summary>
        InitFail = 1,
        /// <summary>
        ///　启动服务失败
        /// </summary>
        StartServerFail = 2,
        /// <summary>
        /// 监听设备失败
        /// </summary>
        StartListenDeviceFail = 3,
        /// <summary>
        /// 缺少配置
        /// </summary>
        MissConfig = 4
    }
}
