namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// iCloud scan a file came from.
    /// </summary>
    public enum FileScanType
    {
        ICLOUD_DISK_SCAN,
        ICLOUD_PHOTO_SCAN,
        ICLOUD_VIDEO_SCAN,
        ICLOUD_CONTACT_SCAN,
        ICLOUD_NOTE_SCAN,
        ICLOUD_NOTE_ATTACH_SCAN,
        ICLOUD_REMINDER_SCAN,
        ICLOUD_CALENDAR_SCAN,
        ICLOUD_CALENDAR_ATTACH_SCAN
    }
}
