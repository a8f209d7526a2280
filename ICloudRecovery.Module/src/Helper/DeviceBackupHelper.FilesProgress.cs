namespace ICloudRecovery.Module.Helper
{
    public partial class DeviceBackupHelper
    {
        /// <summary>
        /// The device moves the backed-up files into place; the backup progress is not changed by it.
        /// </summary>
        private void Action_BackupMoveFilesProgress(object obj)
        {
            ICR_LogHelper.WriteLog("Backup moving files: " + FinalBackupPath);
        }

        /// <summary>
        /// The device removes files left from an earlier backup; the backup progress is not changed by it.
        /// </summary>
        private void Action_BackupRemoveFilesProgress(object obj)
        {
            ICR_LogHelper.WriteLog("Backup removing files: " + FinalBackupPath);
        }
    }
}
