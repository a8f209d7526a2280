/*
 * Represents one selectable iCloud data category with an observable item count. It also provides
 * static lookups from two category enumerations to DataManageType. Both lookups fall back to
 * DataManageType.iCloud for any value they do not list.
 */
using ICloudRecovery.Module.Enum;
using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    public class ICloudType : SelectedBindBase
    {
        /// <summary>
        /// Plain auto-property; setting it raises no change notification, unlike Number.
        /// </summary>
        public ICloudTypeNumber Type { get; set; }

        private int? _number;
        /// <summary>
        /// Nullable, so a count that is not yet known can be told apart from zero.
        /// </summary>
        public int? Number
        {
            get
            {
                return _number;
            }
            set
            {
                if (_number != value)
                {
                    _number = value;
                    RaisePropertyChanged("Number");
                }
            }
        }

        public static DataManageType GetDataManageType(ICloudTypeNumber type)
        {
            // The default also covers any enum value missing from the switch below.
            var result = DataManageType.iCloud;

            switch (type)
            {
                case ICloudTypeNumber.NUMBER_DISK:
                    result = DataManageType.iCloud;
                    break;
                case ICloudTypeNumber.NUMBER_PHOTO:
                    result = DataManageType.Photos;
                    break;
                case ICloudTypeNumber.NUMBER_CONTACT:
                    result = DataManageType.Contacts;
                    break;
                case ICloudTypeNumber.NUMBER_NOTE:
                    result = DataManageType.Notes;
                    break;
                case ICloudTypeNumber.NUMBER_REMINDER:
                    result = DataManageType.Reminders;
                    break;
                case ICloudTypeNumber.NUMBER_CALENDAR:
                    result = DataManageType.Calendars;
                    break;
            }
            return result;
        }

        public static DataManageType GetDataManageType(ICloudCategoryType type)
        {
            // Covers more categories than the overload above, including videos and attachment
            // types. Unlisted values still default to iCloud.
            var result = DataManageType.iCloud;

            switch (type)
            {
                case ICloudCategoryType.ICloudDisk:
                    result = DataManageType.iCloud;
                    break;
                case ICloudCategoryType.ICloudPhoto:
                    result = DataManageType.Photos;
                    break;
                case ICloudCategoryType.ICloudVideo:
                    result = DataManageType.PhotoVideo;
                    break;
                case ICloudCategoryType.ICloudContact:
                    result = DataManageType.Contacts;
                    break;
                case ICloudCategoryType.ICloudNote:
                    result = DataManageType.Notes;
                    break;
                case ICloudCategoryType.ICloudNoteAttach:
                    result = DataManageType.NotesAttachment;
                    break;
                case ICloudCategoryType.ICloudReminder:
                    result = DataManageType.Reminders;
                    break;
                case ICloudCategoryType.ICloudCalendar:
                    result = DataManageType.Calendars;
                    break;
                case ICloudCategoryType.ICloudCalendarAttach:
                    result = DataManageType.CalculatorAttachement;
                    break;
            }
            return result;
        }
    }
}
