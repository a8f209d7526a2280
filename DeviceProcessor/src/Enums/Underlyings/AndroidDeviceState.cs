/*
 * Android connection states, serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Underlyings
{
    /// <summary>
    /// 安卓连接状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AndroidDeviceState
    {
        /// <summary>
        /// Members carry implicit values from zero, so reordering changes their numbers.
        /// </summary>
        Unknown,
        NotConnect,
        MtpConnect,
        AdbConnect,
        UnauthoredConnect,
        OfflineConnect,
        AuthoredConnect
    }
}
