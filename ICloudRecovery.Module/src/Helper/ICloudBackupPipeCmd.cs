/*
 * Pipe command codes stored as sbyte, so each must fit in -128 to 127. The values run from 1 to 14
 * and none is 0, so the type's default value matches no command.
 */
namespace ICloudRecovery.Module.Helper
{
    public enum ICloudBackupPipeCmd : sbyte
    {
        Init = 1,
        Login = 2,
        SendDeviceCode = 3,
        AuthCodeVerify = 4,
        UnInit = 5,
        GetAccountBackupInfo = 6,
        DownloadAccountBackup = 7,
        Stop = 8,
        StartDownloadAccountBackup = 9,
        QueryDownloadState = 10,
        StartGetAccountBackupInfo = 11,
        QueryGetAccountBackupInfoState = 12,
        GetSmsPhones = 13,
        SendSmsCode = 14
    }
}
