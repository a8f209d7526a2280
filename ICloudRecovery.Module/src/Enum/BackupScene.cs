namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Why the backup-password dialog is shown; the value is the dialog's operate type.
    /// </summary>
    public enum BackupScene
    {
        /// <summary>
        /// The first backup: a backup password is set.
        /// </summary>
        FirstBackup = 1
    }
}
