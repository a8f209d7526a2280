/*
 * Explicit result codes: 0 is success, 1 to 11 are iCloud backup outcomes, -1 is unknown, and
 * -10001 to -10005 form a separate negative range.
 */
namespace ICloudRecovery.Module.Helper
{
    public enum ICloudBackupErrorCode
    {
        Ok = 0,
        AccountOrPasswordError = 1,
        NeedTwoFactorAuth = 2,
        AccountBanned = 3,
        TwoFactorCodeInvalid = 4,
        TwoFactorCodeExpired = 5,
        GetKeyFailed = 6,
        GetBackupFailed = 7,
        ICloudError = 8,
        DownloadBackupFailed = 9,
        Network = 10,
        UserPause = 11,

        Unknown = -1,//云备份未知错误

        PlatformNotSupported = -10001,
        NotInitialized = -10002,
        InvalidParameter = -10003,
        CreateInstanceFailed = -10004,
        IOException = -10005
    }
}
