/*
 * Enumerates backup data sources, which are serialized to JSON by name instead of by number.
 */
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    //Source of backup data
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum AnalysisModel
    {
        Unknown,//unknown
        BackupFolder,
        BackupFiles,
    }

}
