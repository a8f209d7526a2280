/*
 * Kinds of media file, written to JSON by member name instead of number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaType
    {
        Image,
        Audio,
        Video,
        Document
    }
}
