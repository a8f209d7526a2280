// Stand-in for lib_TSiCloudBackup, the managed wrapper of the native iCloud backup engine (Apple sign-in,
// backup list and backup download). No sign-in service or server is rebuilt: the engine keeps the status callback
// it is given, refuses every server call as "no network" through it and through its error codes, and never
// has an account, a phone or a backup to report.
using System.Collections.Generic;

namespace libTSiCloudBackup
{
    public enum ICloudEventStatus
    {
        ERROR
    }

    public enum ICloudBackupOperation
    {
        GET_ACCOUNT_BACKUP_INFO,
        DOWNLOAD_ACCOUNT_BACKUP
    }

    public enum ICloudBackupServerRegion
    {
        REGION_CN,
        REGION_GLOBAL,
        REGION_TEST
    }

    public enum ICloudBackupDomainFilter : uint
    {
    }

    public delegate void iCloudBackupStatusCallBack(ICloudEventStatus status, ICloudBackupOperation operation, string info, int error);

    public delegate void iCloudBackupProgressCallBack(ICloudBackupOperation operation, int progress, string detail);

    public class ICloudBackupAccountInfo
    {
        public string DeviceName { get; set; }
        public string ModelName { get; set; }
        public string IOSVersion { get; set; }
        public long BackupTimestamp { get; set; }
        public ulong BackupSize { get; set; }
        public string Udid { get; set; }
    }

    public class ICloudBackupPhoneInfo
    {
        public int Id { get; set; }
        public string NumberWithDialCode { get; set; }
    }

    public class TSiCloudBackup
    {
        private const int Ok = 0;
        private const int Network = 10;
        private const int NotInitialized = -10002;

        private static readonly TSiCloudBackup _instance = new TSiCloudBackup();

        private iCloudBackupStatusCallBack _statusCallback;
        private bool _initialized;

        public static TSiCloudBackup Instance()
        {
            return _instance;
        }

        public static string GetErrorMessage(int error)
        {
            switch (error)
            {
                case Ok:
                    return "success";
                case Network:
                    return "no network";
                case NotInitialized:
                    return "not initialized";
                default:
                    return string.Format("error {0}", error);
            }
        }

        public int Init(string logPath, string dataPath, ICloudBackupServerRegion region, iCloudBackupStatusCallBack statusCallback, iCloudBackupProgressCallBack progressCallback)
        {
            _statusCallback = statusCallback;
            _initialized = true;
            return Ok;
        }

        public void UnInit()
        {
            _statusCallback = null;
            _initialized = false;
        }

        public int Login(string userName, string password)
        {
            return Refuse();
        }

        public int GetSmsPhones(ref List<ICloudBackupPhoneInfo> phoneInfos)
        {
            return Refuse();
        }

        public int SendDeviceCode()
        {
            return Refuse();
        }

        public int SendSmsCode(int phoneId)
        {
            return Refuse();
        }

        public int AuthCodeVerify(string code)
        {
            return Refuse();
        }

        public int GetAccountBackupInfo(ref List<ICloudBackupAccountInfo> backupInfos)
        {
            return Refuse(ICloudBackupOperation.GET_ACCOUNT_BACKUP_INFO);
        }

        public int DownloadAccountBackup(string udid, ICloudBackupDomainFilter filter, ref string backupRootPath)
        {
            return Refuse(ICloudBackupOperation.DOWNLOAD_ACCOUNT_BACKUP);
        }

        /// <summary>
        /// Every call returns at once, so there is never an operation left to stop.
        /// </summary>
        public void Stop(bool stop)
        {
        }

        private int Refuse()
        {
            return _initialized ? Network : NotInitialized;
        }

        private int Refuse(ICloudBackupOperation operation)
        {
            int error = Refuse();
            iCloudBackupStatusCallBack callback = _statusCallback;
            if (callback != null)
            {
                callback(ICloudEventStatus.ERROR, operation, GetErrorMessage(error), error);
            }
            return error;
        }
    }
}
