namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// iCloud data category whose item count is reported by the scan.
    /// </summary>
    public enum ICloudTypeNumber
    {
        NUMBER_DISK,
        NUMBER_PHOTO,
        NUMBER_CONTACT,
        NUMBER_NOTE,
        NUMBER_REMINDER,
        NUMBER_CALENDAR,
        BackupPack
    }
}
