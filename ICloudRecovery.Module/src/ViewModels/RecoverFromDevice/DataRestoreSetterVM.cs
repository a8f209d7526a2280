using AppService.VVM;
using TS.Foundation.Data.Backup;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// The restore setter opened after a device backup: it holds the backup that was just made
    /// (null when the data is extracted from the device instead).
    /// </summary>
    public class DataRestoreSetterVM : ViewModelBase
    {
        public static DataRestoreSetterVM Instance { get; set; }

        public DataRestoreSetterVM(BackupFileInfo backupFileInfo)
        {
            BackupFileInfo = backupFileInfo;
        }

        public BackupFileInfo BackupFileInfo { get; }
    }
}
