// Stand-in for the outside TS.Foundation library (device SDK facade): the event aggregator contract and
// the manager interfaces the system context hands out. Only the members the callers use are declared;
// the engine behind them is not rebuilt.
using System;
using System.Collections.Generic;
using TS.Foundation.Data.Contact;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.iCloud;
using TS.Foundation.Data.Media;
using TS.Foundation.Message.Contact;
using TS.Foundation.Message.Device;

namespace TS.Foundation
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator : IDisposable
    {
        /// <summary>Raised with every published message.</summary>
        event Action<object> CallBack;

        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        void Publish(object message);
    }

    public interface IEventManagerBase
    {
        void Subscribe();

        void Unsubscribe();
    }

    public delegate void ProgressEventHandler(double progress);

    public interface ISystemContext : IDisposable
    {
        int SimplestToolInitializer();
        void WriteLog(string message);
        IDeviceManager GetDeviceManager();
        IFileManager GetFileManager();
        IAppManager GetAppManager();
        IBookmarkManager GetBookmarkManager();
        IContactManager GetContactManager();
        IPhotoManager GetPhotoManager();
        IDeviceMediaManager GetDeviceMediaManager();
        ILocalMediaManager GetLocalMediaManager();
        IPackageManager GetPackageManager();
        IMediaAnalysizer GetMediaAnalysizer();
        IMediaConverter GetMediaConverter();
        IHeicConverter GetHeicConverter();
        IBackupEditor GetBackupEditor();
        IBackupEditorEx GetBackupEditorEx();
        iTunesBackupDecrypter GetBackupDecrypter();
        iTunesEnvManager GetEnvFitManager();
    }

    public interface IDeviceManager
    {
        int SubscribeNotification();
        int UnsubscribeNotification();
        void RegisterDeviceConnectionListener(long trustConnectionTimeout);
        int RestartDevice(string deviceID);
        int ShutdownDevice(string deviceID);
        bool IsDeviceUnlocked(string deviceID);
        int SetupDevice(string deviceID);
        DeviceBatteryProperty GetDeviceBatteryProperties(string deviceID);
        DeviceDiskProperty GetDeviceDiskProperties(string deviceID);
        bool RenameDevice(string deviceID, string newName);
        string GetDeviceName(string deviceID);
        bool IsDeviceHandleValid(string deviceID);
        bool IsDeviceActived(string deviceID);
        bool IsDeviceTrusted(string deviceID);
        bool IsDevicePasswordProtected(string deviceID);
        int IntoDeviceRecovery(string deviceID);
        int OutDeviceRecovery(string deviceID);
        DeviceProperty GetDeviceProperties(string deviceID);
        DeviceDiskInfo GetDiskInfo(string deviceID, bool isNeedDetail);
        string GetDevicePropertyString(string deviceID, string propertyName);
        bool IsDeviceOpeniCloud(string deviceID, iCloudType icloudType);
        int DevicePasswordOperation(string deviceID, string oldPassword, string newPassword, BackupPasswordOperation operation);
        bool ChangedDevicePassword(string deviceID, string oldPassword, string newPassword);
        int DeviceBackup(string deviceID, string localPath, int filterFlag, int increment);
        int DeviceRestore(string deviceID, string localPath, string passWord, DeviceRestoreTypeOptions restoreOption);
        void EnterBackupLimitedSection(string deviceId);
        void LeaveBackupLimitedSection(string deviceId);
        void StopBackup(string deviceID);
        int CheckFirmwareInfo(string deviceId);
        int DownloadFirmware(string deviceId, string firmwareURL, string savePath);
        int CheckFirmwareHash(string deviceId, string firmwareFile, string firmwareSHA1);
        int ExtractFirmware(string deviceId, string firmwareFile, string extractDir);
        int RepairNormal(string deviceId, string extractDir);
        int RepairAdvanced(string deviceId, string extractDir);
        void StopRepair();
        void CancelCheckFirmware();
        void CancelDownloadFirmware();
        bool IsDeviceEncrypted(string deviceID);
        void SetActiveDevice(string deviceId);
        int DeviceiOS13PasswordRemove(string deviceID, string originalPassword, string newPassword);
        int DeviceAppdataBackup(string deviceID, string localPath, RestoreAppType appType);
        int DeviceAppdataRestore(string deviceID, string localPath, RestoreAppType appType);
        int DeviceRestoerApp(string deviceID, RestoreAppType appType, string localPath);
        int DeviceReset(string deviceID);
        int DeviceResetTime(string deviceID);
        int DeviceErase(string deviceID);
        int DeactivateDevice(string deviceID);
        int DeviceBackupAll(string deviceID, string localPath, int filterFlag);
        void StopBackupAll(string deviceID);
        void UpdateJsonDevInfo();
        int ReadRestoreLogCode(string ecid);
        int KakaotalkDBMessageDectypt(string backupPath, int iDectyptType);
        void KakaotalkDBDectyptStop();
    }

    public interface IContactManager
    {
        int QueryContactAndGroup(string handle, ref List<GroupInfoWrapper> groups, ref List<ContactInfoWrapper> contacts);
        int ImportContact(string handle, ref ContactInfoWrapper contact);
        int ImportContacts(string handle, List<ContactInfoWrapper> contacts);
        int ModifyContact(string handle, ref ContactInfoWrapper contact);
        int DeleteContact(string handle, string key);
        int DeleteContacts(string handle, List<string> keys);
        int ImportGroup(string handle, GroupInfoWrapper group);
        int DeleteGroup(string handle, string key);
        int ModifyGroups(string handle, List<GroupInfoWrapper> groups);
        int BuildHeadshot(string handle, string localPath, ref byte[] headshot);
        int ModifyContacts(string handle, ref List<ContactInfoWrapper> contacts);
        int InsertGroups(string handle, List<GroupInfoWrapper> groups);
    }

    public interface IPhotoManager
    {
        int ExportPhotos(string deviceId, string[] localPaths, string[] devicePaths, int count);
    }

    public interface IMediaAnalysizer
    {
        long GetMediaDuration(string fileName);
        string GetMediaFormat(string fileName);
    }

    public interface IMediaConverter
    {
        int HEVC2H264(string sourcePath, string targetPath, long duration);
    }

    public interface IHeicConverter
    {
        int Heic2Jpg(string heicPath, string jpgPath, int quality);
    }

    public interface IFileManager
    {
        int GetFile(string deviceId, string remotePath, string localPath, ProgressEventHandler progress);
        List<TS.Foundation.Data.File.FileInfo> ListFile(string deviceId, string remotePath, ProgressEventHandler progress);
        void CancelOperation();
    }

    public interface IDeviceMediaManager
    {
        int GetVideoImage(string videoPath, int second, int width, int height, ref byte[] image);
    }

    public interface ILocalMediaManager
    {
    }

    public interface IPackageManager
    {
    }

    public interface IAppManager
    {
    }

    public interface IBookmarkManager
    {
    }

    public interface IBackupEditor
    {
    }

    public interface IBackupEditorEx
    {
    }

    public interface IProfileManager
    {
    }

    public interface IToolBoxManager
    {
    }

    public interface IDesktopManager
    {
    }

    public interface IATHManager
    {
    }

    public interface IInfoManager
    {
    }

    public interface IBookManager
    {
    }

    public interface ICalendarManager
    {
    }

    /// <summary>Decrypts an encrypted iTunes backup into a folder.</summary>
    public abstract class iTunesBackupDecrypter
    {
        public abstract bool Load();
        public abstract bool Start(string backupPath, string savePath, string password);
        public abstract void Stop();
    }

    /// <summary>Checks and repairs the iTunes environment the device engine needs.</summary>
    public abstract class iTunesEnvManager
    {
    }
}

namespace TS.Framework.Patterns.Events
{
    public interface INoteManager
    {
    }

    public interface IServiceManager
    {
    }
}
