using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// Backup error type
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum BackupErrorType
    {
        None,//无
        Fail,//fail
        TimeOut,//time out
        Unlock,//unlock
        TyrAgain,//try again
    }
}
