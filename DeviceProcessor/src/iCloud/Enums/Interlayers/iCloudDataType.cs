namespace DeviceProcessor.iCloud.Enums.Interlayers
{
    /// <summary>
    /// iCloud data an iCloud scan can read.
    /// </summary>
    public enum iCloudDataType
    {
        iCloudDrive,
        Photos,
        Contacts,
        Notes,
        Reminders,
        Calendars
    }
}
