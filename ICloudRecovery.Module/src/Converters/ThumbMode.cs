/*
 * Kinds of thumbnail (none, scan or note), stored as a single byte.
 */
namespace ICloudRecovery.Module.Converters
{
    public enum ThumbMode : byte
    {
        None,
        Scan,
        Note,
    }
}
