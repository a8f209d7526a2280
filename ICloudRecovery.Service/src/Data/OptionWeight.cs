/*
 * Holds fixed per-category weights as unsigned 64-bit byte amounts and, for some categories,
 * default item counts as unsigned 32-bit values; the weight type matches what IProcessor.Weight
 * returns.
 */
using System;

namespace ICloudRecovery.Service.Data
{
    public class OptionWeight
    {
        // Backup
        public const UInt64 ITUNES_BACKUP_WEIGHT = 50ul * 1024 * 1024 * 1024;   // 50GB

        // Contact
        public const UInt64 CONTACT_DEFAULT_WEIGHT = 1024;
        /// <summary>
        /// Plain int arithmetic is enough here: 10 × 1024 × 1024 = 10,485,760 fits in int before it
        /// widens to UInt64.
        /// </summary>
        public const UInt64 CONTACT_IMPORT_WEIGHT = 1024 * 1024 * 10;           // 10MB
        /// <summary>
        /// Counts are UInt32 while weights are UInt64, so arithmetic that mixes them is done in
        /// UInt64.
        /// </summary>
        public const UInt32 CONTACT_DEFAULT_COUNT = 1000;

        // Bookmark
        public const UInt64 BOOKMARK_DEFAULT_WEIGHT = 1024;
        public const UInt64 BOOKMARK_IMPORT_WEIGHT = 1024 * 1024 * 10;           // 10MB
        public const UInt32 BOOKMARK_DEFAULT_COUNT = 1000;

        // Photo
        public const UInt64 PHOTO_DEFAULT_WEIGHT = 50ul * 1024 * 1024;           // 50MB
        public const UInt32 PHOTO_DEFAULT_COUNT = 5000;
        public const UInt64 ALBUM_DEFAULT_WEIGHT = 1024 * 1024;                  // 1MB   
        public const UInt32 ALBUM_DEFAULT_COUNT = 100;

        // Media
        public const UInt64 AUDIO_DEFAULT_WEIGHT = 10ul * 1024 * 1024;            // 10MB
        public const UInt32 AUDIO_DEFAULT_COUNT = 300;

        /// <summary>
        /// Written as a literal equal to 1024³; the same product in int arithmetic would also fit,
        /// just under int.MaxValue of 2,147,483,647.
        /// </summary>
        public const UInt64 VIDEO_DEFAULT_WEIGHT = 1073741824;                   // 1GB
        public const UInt32 VIDEO_DEFAULT_COUNT = 100;

        public const UInt64 PLAYLIST_DEFAULT_WEIGHT = 1024 * 1024;            // 1MB
        public const UInt32 PLAYLIST_DEFAULT_COUNT = 100;

        // Message
        public const UInt64 MESSAGE_DEFAULT_WEIGHT = 1024;
        // CallHistory
        public const UInt64 CALLHISTORY_DEFAULT_WEIGHT = 1024;
        // Note
        public const UInt64 NOTE_DEFAULT_WEIGHT = 1024;
        // Calendar
        public const UInt64 CALENDAR_DEFAULT_WEIGHT = 1024;
        // Reminder
        public const UInt64 REMINDER_DEFAULT_WEIGHT = 1024;
        // Voicemail
        public const UInt64 VOICEMAIL_DEFAULT_WEIGHT = 1024 * 100;
    }
}
