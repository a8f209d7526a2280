/*
 * Names the device platform; JSON writes the member name, not its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceType
    {
        IOS,
        Android,
        iCloud
    }
}
