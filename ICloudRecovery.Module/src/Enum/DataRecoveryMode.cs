/*
 * Program modes; Main is 0 and the rest follow in declaration order.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum DataRecoveryMode
    {
        Main,
        FromDevice,
        FromiTunes,
        FromiCloud,
        IMBackupRestore,
        Backup,
        History,
        FormatConvert
    }
}
