namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// iCloud data category whose item count is reported by the scan; the *Number names are the
    /// same categories as the NUMBER_* names.
    /// </summary>
    public enum ICloudTypeNumber
    {
        NUMBER_DISK,
        NUMBER_PHOTO,
        NUMBER_CONTACT,
        NUMBER_NOTE,
        NUMBER_REMINDER,
        NUMBER_CALENDAR,
        BackupPack,
        DiskNumber = NUMBER_DISK,
        PhotoNumber = NUMBER_PHOTO,
        ContactNumber = NUMBER_CONTACT,
        NoteNumber = NUMBER_NOTE,
        CalendarNumber = NUMBER_CALENDAR
    }
}
