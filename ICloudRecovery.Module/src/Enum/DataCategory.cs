/*
 * Top-level data groupings, each with a Data attribute whose two strings are identical.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum DataCategory
    {
        [Data("iCloud","iCloud")]
        iCloud,
        [Data("Videos&Photos", "Videos&Photos")]
        VideoPhoto,
        [Data("Messages&Call History", "Messages&Call History")]
        SmsCallHistory,
        [Data("Others", "Others")]
        MemOther,
        [Data("Apps", "Apps")]
        ThirdApp
    }
}
