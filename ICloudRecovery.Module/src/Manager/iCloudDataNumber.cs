namespace ICloudRecovery.Module.Manager
{
    /// <summary>
    /// iCloud data kinds reported in the data-number GA event.
    /// </summary>
    public enum iCloudDataNumber
    {
        Disk,
        Photo,
        Note,
        Contact,
        Event,
        Reminder
    }
}
