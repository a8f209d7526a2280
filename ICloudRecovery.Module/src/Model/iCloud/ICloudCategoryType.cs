/*
 * Names the category of iCloud data a folder holds. None is the first member and so the value
 * zero, which means a default or unset field reads as no category.
 */
namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Category of iCloud data a folder holds.
    /// </summary>
    public enum ICloudCategoryType
    {
        None,
        ICloudDisk,
        ICloudPhoto,
        ICloudVideo,
        ICloudContact,
        ICloudNote,
        ICloudNoteAttach,
        ICloudReminder,
        ICloudCalendar,
        ICloudCalendarAttach,
        App,
        Calendar,
        Reminder,
        Document,
        Safari,
        Notes,
        Contacts,
        BackupPack,
        BackupPackHis
    }
}
