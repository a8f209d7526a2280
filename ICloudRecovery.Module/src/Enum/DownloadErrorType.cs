/*
 * Reasons a download can fail, numbered from 0.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum DownloadErrorType
    {
        LackOfSpace,
        NoPermissions,
        NetworkError
    }
}
