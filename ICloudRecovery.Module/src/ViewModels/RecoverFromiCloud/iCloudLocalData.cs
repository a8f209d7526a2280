/*
 * Plain data holder with one settable list of strings for each iCloud data category (contacts,
 * drive, calendar, reminders, photos and notes, plus attachments); it has no logic.
 */
using System.Collections.Generic;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    public class iCloudLocalData
    {
        public List<string> Contact { get; set; }
        public List<string> iCloudDisk { get; set; }
        public List<string> CalendarAttach { get; set; }
        public List<string> Calendar { get; set; }
        public List<string> Reminder { get; set; }
        public List<string> Photos { get; set; }
        public List<string> Note { get; set; }
        public List<string> NoteAttach { get; set; }
    }
}
