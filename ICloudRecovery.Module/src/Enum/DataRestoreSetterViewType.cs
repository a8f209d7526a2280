namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// How the restore setter opens after a device backup: Backup for the backup just made,
    /// Extract for data read from the device.
    /// </summary>
    public enum DataRestoreSetterViewType
    {
        Backup,
        Extract
    }
}
