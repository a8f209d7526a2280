/*
 * Wraps the device manager obtained from the application context and forwards every public
 * operation to it with the same arguments, returning its result unchanged. The base class
 * subscribes BasementCallBack to the shared event aggregator. BasementCallBack matches each
 * incoming message's runtime type and invokes the corresponding Action property, passing the
 * message as a plain object. Callers set those properties to observe connection, backup, restore
 * and decryption messages; any property left null is skipped.
 */
#region

using System;
using TS.Foundation;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.iCloud;
using TS.Foundation.Message.Device;

#endregion

namespace ICloudRecovery.Service.ManagerEncaps
{
    public class DeviceManager : ManagerBase, IEventDeviceManager
    {
        /// <summary>
        /// Set once in the constructor from the application context; all public operations forward
        /// through it.
        /// </summary>
        private IDeviceManager _iDeviceManager;

        /// <summary>
        /// The base constructor has already subscribed BasementCallBack before this body runs, so
        /// device messages may be dispatched before the wrapped manager is assigned; dispatch uses
        /// only the Action properties.
        /// </summary>
        public DeviceManager()
        {
            _iDeviceManager = _AppContext.GetDeviceManager();
        }

        public int SubscribeNotification()
        {
            return _iDeviceManager.SubscribeNotification();
        }

        public int UnsubscribeNotification()
        {
            return _iDeviceManager.UnsubscribeNotification();
        }

        /// <summary>
        /// The timeout value is passed through untouched; this wrapper applies no conversion or
        /// default.
        /// </summary>
        public void RegisterDeviceConnectionListener(long trustConnectionTimeout)
        {
            _iDeviceManager.RegisterDeviceConnectionListener(trustConnectionTimeout);
        }

        public int RestartDevice(string deviceID)
        {
            return _iDeviceManager.RestartDevice(deviceID);
        }

        public int ShutdownDevice(string deviceID)
        {
            return _iDeviceManager.ShutdownDevice(deviceID);
        }

        /// <summary>
        /// Boolean queries like this one return the wrapped manager's answer directly; nothing is
        /// cached, so each call asks again.
        /// </summary>
        public bool IsDeviceUnlocked(string deviceID)
        {
            return _iDeviceManager.IsDeviceUnlocked(deviceID);
        }

        public int SetupDevice(string deviceID)
        {
            return _iDeviceManager.SetupDevice(deviceID);
        }

        /// <summary>
        /// Property objects come straight from the wrapped manager; this class keeps none of them
        /// between calls.
        /// </summary>
        public DeviceBatteryProperty GetDeviceBatteryProperties(string deviceID)
        {
            return _iDeviceManager.GetDeviceBatteryProperties(deviceID);
        }

        public DeviceDiskProperty GetDeviceDiskProperties(string deviceID)
        {
            return _iDeviceManager.GetDeviceDiskProperties(deviceID);
        }

        public bool RenameDevice(string deviceID, string newName)
        {
            return _iDeviceManager.RenameDevice(deviceID, newName);
        }

        public string GetDeviceName(string deviceID)
        {
            return _iDeviceManager.GetDeviceName(deviceID);
        }

        public bool IsDeviceHandleValid(string deviceID)
        {
            return _iDeviceManager.IsDeviceHandleValid(deviceID);
        }

        public bool IsDeviceActived(string deviceID)
        {
            return _iDeviceManager.IsDeviceActived(deviceID);
        }

        public bool IsDeviceTrusted(string deviceID)
        {
            return _iDeviceManager.IsDeviceTrusted(deviceID);
        }

        public bool IsDevicePasswordProtected(string deviceID)
        {
            return _iDeviceManager.IsDevicePasswordProtected(deviceID);
        }

        /// <summary>
        /// Entering and leaving recovery are separate forwarded calls; this class keeps no record
        /// of which mode a device is in.
        /// </summary>
        public int IntoDeviceRecovery(string deviceID)
        {
            return _iDeviceManager.IntoDeviceRecovery(deviceID);
        }

        public int OutDeviceRecovery(string deviceID)
        {
            return _iDeviceManager.OutDeviceRecovery(deviceID);
        }

        public DeviceProperty GetDeviceProperties(string deviceID)
        {
            return _iDeviceManager.GetDeviceProperties(deviceID);
        }

        public DeviceDiskInfo GetDiskInfo(string deviceID, bool isNeedDetail)
        {
            return _iDeviceManager.GetDiskInfo(deviceID, isNeedDetail);
        }

        public string GetDevicePropertyString(string deviceID, string propertyName)
        {
            return _iDeviceManager.GetDevicePropertyString(deviceID, propertyName);
        }

        public bool IsDeviceOpeniCloud(string deviceID, iCloudType icloudType)
        {
            return _iDeviceManager.IsDeviceOpeniCloud(deviceID, icloudType);
        }

        /// <summary>
        /// Both passwords and the operation value go through unchanged; nothing is checked or
        /// stored here.
        /// </summary>
        public int DevicePasswordOperation(string deviceID, string oldPassword, string newPassword, BackupPasswordOperation operation)
        {
            return _iDeviceManager.DevicePasswordOperation(deviceID, oldPassword, newPassword, operation);
        }

        public bool ChangedDevicePassword(string deviceID, string oldPassword, string newPassword)
        {
            return _iDeviceManager.ChangedDevicePassword(deviceID, oldPassword, newPassword);
        }

        /// <summary>
        /// filterFlag and increment are ints passed through as given; this wrapper does not
        /// interpret them.
        /// </summary>
        public int DeviceBackup(string deviceID, string localPath, int filterFlag, int increment)
        {
            return _iDeviceManager.DeviceBackup(deviceID, localPath, filterFlag, increment);
        }

        public int DeviceRestore(string deviceID, string localPath, string passWord, DeviceRestoreTypeOptions restoreOption)
        {
            return _iDeviceManager.DeviceRestore(deviceID, localPath, passWord, restoreOption);
        }

        /// <summary>
        /// This class neither pairs Enter with Leave nor tracks which device is inside; both calls
        /// go straight through.
        /// </summary>
        public void EnterBackupLimitedSection(string deviceId)
        {
            _iDeviceManager.EnterBackupLimitedSection(deviceId);
        }

        public void LeaveBackupLimitedSection(string deviceId)
        {
            _iDeviceManager.LeaveBackupLimitedSection(deviceId);
        }

        public void StopBackup(string deviceID)
        {
            _iDeviceManager.StopBackup(deviceID);
        }

        public int CheckFirmwareInfo(string deviceId)
        {
            return _iDeviceManager.CheckFirmwareInfo(deviceId);
        }

        /// <summary>
        /// The firmware URL and save path are passed on as given, with no validation here.
        /// </summary>
        public int DownloadFirmware(string deviceId, string firmwareURL, string savePath)
        {
            return _iDeviceManager.DownloadFirmware(deviceId, firmwareURL, savePath);
        }

        public int CheckFirmwareHash(string deviceId, string firmwareFile, string firmwareSHA1)
        {
            return _iDeviceManager.CheckFirmwareHash(deviceId, firmwareFile, firmwareSHA1);
        }

        public int ExtractFirmware(string deviceId, string firmwareFile, string extractDir)
        {
            return _iDeviceManager.ExtractFirmware(deviceId, firmwareFile, extractDir);
        }

        public int RepairNormal(string deviceId, string extractDir)
        {
            return _iDeviceManager.RepairNormal(deviceId, extractDir);
        }

        public int RepairAdvanced(string deviceId, string extractDir)
        {
            return _iDeviceManager.RepairAdvanced(deviceId, extractDir);
        }

        public void StopRepair()
        {
            _iDeviceManager.StopRepair();
        }

        public void CancelCheckFirmware()
        {
            _iDeviceManager.CancelCheckFirmware();
        }

        public void CancelDownloadFirmware()
        {
            _iDeviceManager.CancelDownloadFirmware();
        }

        public bool IsDeviceEncrypted(string deviceID)
        {
            return _iDeviceManager.IsDeviceEncrypted(deviceID);
        }

        /// <summary>
        /// The active device is not remembered here; every other method still takes its own device
        /// ID.
        /// </summary>
        public void SetActiveDevice(string deviceId)
        {
            _iDeviceManager.SetActiveDevice(deviceId);
        }

        public int DeviceiOS13PasswordRemove(string deviceID, string originalPassword, string newPassword)
        {
            return _iDeviceManager.DeviceiOS13PasswordRemove(deviceID, originalPassword, newPassword);
        }

        public int DeviceAppdataBackup(string deviceID, string localPath, RestoreAppType appType)
        {
            return _iDeviceManager.DeviceAppdataBackup(deviceID, localPath, appType);
        }

        public int DeviceAppdataRestore(string deviceID, string localPath, RestoreAppType appType)
        {
            return _iDeviceManager.DeviceAppdataRestore(deviceID, localPath, appType);
        }

        public int DeviceRestoerApp(string deviceID, RestoreAppType appType, string localPath)
        {
            return _iDeviceManager.DeviceRestoerApp(deviceID, appType, localPath);
        }

        public int DeviceReset(string deviceID)
        {
            return _iDeviceManager.DeviceReset(deviceID);
        }

        public int DeviceResetTime(string deviceID)
        {
            return _iDeviceManager.DeviceResetTime(deviceID);
        }

        public int DeviceErase(string deviceID)
        {
            return _iDeviceManager.DeviceErase(deviceID);
        }

        public int DeactivateDevice(string deviceID)
        {
            return _iDeviceManager.DeactivateDevice(deviceID);
        }

        /// <summary>
        /// Auto-property invoked by BasementCallBack for a DeviceBackupBeginMessage; the handler
        /// receives the message typed as object and must cast it itself.
        /// </summary>
        public Action<object> ActionBackupBegin { get; set; }

        /// <summary>
        /// Invoked for each DeviceBackingUpProgressMessage.
        /// </summary>
        public Action<object> ActionBackupProgressChanged { get; set; }

        /// <summary>
        /// Invoked for a DeviceRestoreBeginMessage.
        /// </summary>
        public Action<object> ActionRestoreBegin { get; set; }

        /// <summary>
        /// Invoked for each DeviceRestoreProgressMessage.
        /// </summary>
        public Action<object> ActionRestoreProgressChanged { get; set; }

        public Action<object> ActionDeviceDisconnect { get; set; }

        /// <summary>
        /// Invoked for each DeviceBackupDidBackupFileMessage.
        /// </summary>
        public Action<object> ActionBackupFinishOneFile { get; set; }

        /// <summary>
        /// Invoked for each DeviceBackupMoveFilesProgressMessage.
        /// </summary>
        public Action<object> ActionBackupMoveFilesProgress { get; set; }

        /// <summary>
        /// Invoked for each DeviceBackupRemoveFilesProgressMessage.
        /// </summary>
        public Action<object> ActionBackupRemoveFilesProgress { get; set; }

        /// <summary>
        /// Invoked for a DeviceNormalConnectSuccessMessage.
        /// </summary>
        public Action<object> ActionNormalConnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceDfuConnectSuccessMessage.
        /// </summary>
        public Action<object> ActionDFUConnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceRecoveryConnectSuccessMessage.
        /// </summary>
        public Action<object> ActionRecoveryConnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceNormalDisconnectSuccessMessage.
        /// </summary>
        public Action<object> ActionNormalDisconnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceTrustConnectFinishMessage.
        /// </summary>
        public Action<object> ActionTrustConnectFinish { get; set; }

        /// <summary>
        /// Invoked for a DeviceTrustConnectStartMessage.
        /// </summary>
        public Action<object> ActionTrustConnectBegin { get; set; }

        /// <summary>
        /// Invoked for a DeviceRecoveryDisconnectSuccessMessage.
        /// </summary>
        public Action<object> ActionRecoveryDisconnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceDfuDisconnectSuccessMessage.
        /// </summary>
        public Action<object> ActionDFUDisconnectSuccess { get; set; }

        /// <summary>
        /// Invoked for a DeviceBackupPasscodeShowedMessage.
        /// </summary>
        public Action<object> ActionBackupPasscodeShowed { get; set; }

        /// <summary>
        /// Invoked for a DetectAppleDeviceDriveSuccessMessage.
        /// </summary>
        public Action<object> ActionDetectAppleDeviceDriveSuccess { get; set; }

        /// <summary>
        /// Invoked for a DectyptBeginMessage.
        /// </summary>
        public Action<object> ActionDectyptBeginMessage { get; set; }

        /// <summary>
        /// Invoked for each DectyptProgressMessage.
        /// </summary>
        public Action<object> ActionDectyptProgressMessage { get; set; }

        /// <summary>
        /// Invoked for a DectyptFailedMessage.
        /// </summary>
        public Action<object> ActionDectyptFailedMessage { get; set; }

        /// <summary>
        /// Invoked for a DectyptEndMessage.
        /// </summary>
        public Action<object> ActionDectyptEndMessage { get; set; }

        public Action<object> ActionUpdateDBBeginMessage { get; set; }

        public Action<object> ActionUpdateDBProgressMessage { get; set; }

        public Action<object> ActionUpdateDBFinishMessage { get; set; }

        /// <summary>
        /// Checks the message against each type in a fixed order. The first match invokes its
        /// Action with the original object and returns, and a message of any other type is dropped.
        /// Unlike the contact wrapper, handlers here get the uncast object.
        /// </summary>
        protected override void BasementCallBack(object obj)
        {
            if (obj is DeviceBackupBeginMessage)
            {
                ActionBackupBegin?.Invoke(obj);
                return;
            }
            
            if (obj is DeviceBackingUpProgressMessage)
            {
                ActionBackupProgressChanged?.Invoke(obj);
                return;
            }

            if (obj is DeviceRestoreBeginMessage)
            {
                ActionRestoreBegin?.Invoke(obj);
                return;
            }

            if (obj is DeviceRestoreProgressMessage)
            {
                ActionRestoreProgressChanged?.Invoke(obj);
                return;
            }

            if (obj is DeviceBackupDidBackupFileMessage)
            {
                ActionBackupFinishOneFile?.Invoke(obj);
                return;
            }
            
            if (obj is DeviceBackupMoveFilesProgressMessage)
            {
                ActionBackupMoveFilesProgress?.Invoke(obj);
                return;
            }

            if (obj is DeviceBackupRemoveFilesProgressMessage)
            {
                ActionBackupRemoveFilesProgress?.Invoke(obj);
                return;
            }

            if (obj is DeviceNormalConnectSuccessMessage)
            {
                ActionNormalConnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceNormalDisconnectSuccessMessage)
            {
                ActionNormalDisconnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceDfuConnectSuccessMessage)
            {
                ActionDFUConnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceRecoveryConnectSuccessMessage)
            {
                ActionRecoveryConnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceTrustConnectFinishMessage)
            {
                ActionTrustConnectFinish?.Invoke(obj);
                return;
            }
            if (obj is DeviceTrustConnectStartMessage)
            {
                ActionTrustConnectBegin?.Invoke(obj);
                return;
            }
            if (obj is DeviceRecoveryDisconnectSuccessMessage)
            {
                ActionRecoveryDisconnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceDfuDisconnectSuccessMessage)
            {
                ActionDFUDisconnectSuccess?.Invoke(obj);
                return;
            }
            if (obj is DeviceBackupPasscodeShowedMessage)
            {
                ActionBackupPasscodeShowed?.Invoke(obj);
                return;
            }
            if (obj is DetectAppleDeviceDriveSuccessMessage)
            {
                ActionDetectAppleDeviceDriveSuccess?.Invoke(obj);
                return;
            }
            if (obj is DectyptBeginMessage)
            {
                ActionDectyptBeginMessage?.Invoke(obj);
                return;
            }
            if (obj is DectyptProgressMessage)
            {
                ActionDectyptProgressMessage?.Invoke(obj);
                return;
            }
            if (obj is DectyptFailedMessage)
            {
                ActionDectyptFailedMessage?.Invoke(obj);
                return;
            }
            if (obj is DectyptEndMessage)
            {
                ActionDectyptEndMessage?.Invoke(obj);
                return;
            }
        }

        /// <summary>
        /// Takes the same ID, path and filter arguments as DeviceBackup but no increment value; the
        /// result passes through unchanged.
        /// </summary>
        public int DeviceBackupAll(string deviceID, string localPath, int filterFlag)
        {
            return _iDeviceManager.DeviceBackupAll(deviceID, localPath, filterFlag);
        }

        public void StopBackupAll(string deviceID)
        {
            _iDeviceManager.StopBackupAll(deviceID);
        }

        public void UpdateJsonDevInfo()
        {
            _iDeviceManager.UpdateJsonDevInfo();
        }

        public int ReadRestoreLogCode(string ecid)
        {
            return _iDeviceManager.ReadRestoreLogCode(ecid);
        }

        public int KakaotalkDBMessageDectypt(string backupPath, int iDectyptType)
        {
            return _iDeviceManager.KakaotalkDBMessageDectypt(backupPath, iDectyptType);
        }

        public void KakaotalkDBDectyptStop()
        {
            _iDeviceManager.KakaotalkDBDectyptStop();
        }
    }
}
