// Stand-in for the outside TS.Foundation library (device SDK facade): the messages the engine publishes
// through the event aggregator, with the properties the handlers read.
using System;
using System.Collections.Generic;
using TS.Foundation.Data.Contact;

namespace TS.Foundation.Message.Photo
{
    public class PhotoExportBeginMessage
    {
    }

    public class PhotoExportingMessage
    {
        public int CurrentIndex { get; set; }
        public ulong CurrentSize { get; set; }
        public ulong CurrentTotalSize { get; set; }
    }

    public class PhotoExportSuccessMessage
    {
        public string FileName { get; set; }
    }

    public class PhotoExportFinishMessage
    {
    }
}

namespace TS.Foundation.Message.Contact
{
    public class GroupInfoWrapper
    {
    }

    public class ContactImage
    {
        public ContactImage(string id, string path)
        {
        }
    }

    public class MessageData
    {
        public List<AttachmentData> AttachmentArray { get; set; }
    }

    public class AttachmentData
    {
        public string AttachmentPath { get; set; }
    }

    /// <summary>Exports the contacts of a device in recovery mode into a drive folder.</summary>
    public class MExporter
    {
        public MExporter(string driveDir)
        {
        }
    }

    public class ContactAndGroupQueryMessage
    {
    }

    public class ContactAndGroupQueryCompletedMessage
    {
    }

    public class ImportContactBegin
    {
    }

    public class ImportContactMessage
    {
    }

    public class ImportContactEnd
    {
    }

    public class DeleteContactBegin
    {
    }

    public class DeleteContactEnd
    {
    }
}

namespace TS.Foundation.Message.Device
{
    public interface IEventDeviceManager
    {
    }

    public class DeviceProperty
    {
        public string UniqueDeviceID { get; set; }
        public string DeviceName { get; set; }
        public string ProductType { get; set; }
        public string ProductVersion { get; set; }
    }

    public class DeviceBatteryProperty
    {
    }

    public class DeviceDiskProperty
    {
    }

    public class DeviceRestoreTypeOptions
    {
    }

    public class DeviceBackupBeginMessage
    {
        public string Folder { get; set; }
    }

    public class DeviceBackingUpProgressMessage
    {
        public double Progress { get; set; }
    }

    public class DeviceRestoreBeginMessage
    {
    }

    public class DeviceRestoreProgressMessage
    {
        public double ProgressValue { get; set; }
    }

    public class DeviceBackupDidBackupFileMessage
    {
        public string DeviceFileName { get; set; }
        public string LocalFileName { get; set; }
    }

    public class DeviceBackupMoveFilesProgressMessage
    {
    }

    public class DeviceBackupRemoveFilesProgressMessage
    {
    }

    public class DeviceNormalConnectSuccessMessage
    {
    }

    public class DeviceNormalDisconnectSuccessMessage
    {
    }

    public class DeviceDfuConnectSuccessMessage
    {
    }

    public class DeviceDfuDisconnectSuccessMessage
    {
    }

    public class DeviceRecoveryConnectSuccessMessage
    {
    }

    public class DeviceRecoveryDisconnectSuccessMessage
    {
    }

    public class DeviceTrustConnectStartMessage
    {
    }

    public class DeviceTrustConnectFinishMessage
    {
    }

    public class DeviceBackupPasscodeShowedMessage
    {
    }

    public class DetectAppleDeviceDriveSuccessMessage
    {
    }

    public class DectyptBeginMessage
    {
    }

    public class DectyptProgressMessage
    {
    }

    public class DectyptFailedMessage
    {
    }

    public class DectyptEndMessage
    {
    }
}
