/*
 * Lists the kinds of cached recovery data, usually with a separate member for a kind's
 * attachments. Each member carries a Data attribute with two strings. The first string differs for
 * every member. The second string is shared by related members, so Message, MessageAttach,
 * CallRecording and CallRecordingAttach all carry "Messages". Values are implicit, from 0 in
 * declaration order, so inserting a member in the middle shifts the number of every member after
 * it.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum DataCacheType
    {
        [Data("Photos", "Photos")]
        Photo,
        [Data("VideoInPhoto", "Photos")]
        VideoInPhoto,
        /// <summary>
        /// TvVideo's second string "PhotoVideo" is used by no other member, while the two photo
        /// members share "Photos".
        /// </summary>
        [Data("TV Videos", "PhotoVideo")]
        TvVideo,
        [Data("Musics", "Music")]
        Music,
        [Data("Contacts", "Contacts")]
        Contacts,
        [Data("Messages", "Messages")]
        Message,
        [Data("Message Attachment", "Messages")]
        MessageAttach,
        /// <summary>
        /// Voicemail is the only member whose second string is "All" rather than a string shared
        /// with related members.
        /// </summary>
        [Data("Voicemail", "All")]
        Voicemail,
        [Data("Call History", "CallHistory")]
        CallHistory,
        [Data("Call Recordings", "Messages")]
        CallRecording,
        [Data("Call Recording Attachment", "Messages")]
        CallRecordingAttach,
        [Data("Notes", "Notes")]
        Notes,
        [Data("Notes Attachment", "Notes")]
        NotesAttach,
        [Data("Voice Memos", "VoiceMemos")]
        VoiceMemos,
        [Data("Reminders", "Reminders")]
        Reminder,
        [Data("Reminders Attachment", "Reminders")]
        ReminderAttach,
        [Data("Calendars", "Calendars")]
        Calendar,
        [Data("Calendars Attachment", "Calendars")]
        CalendarAttach,
        [Data("Calculator History", "Calculator")]
        CalculatorHistory,
        [Data("Calculator Math Notes", "Calculator")]
        CalculatorMathNotes,
        [Data("Calculator Attachment", "Calculator")]
        CalculatorAttach,
        [Data("FaceTime", "FaceTime")]
        FaceTime,
        /// <summary>
        /// Safari's second string is "Bookmarks" while SafariHistory's is "SafariHistory", so the
        /// two do not share a second string.
        /// </summary>
        [Data("Safari Bookmark", "Bookmarks")]
        Safari,
        [Data("Safari History", "SafariHistory")]
        SafariHistory,
        [Data("WhatsApp Message", "WhatsApp")]
        WhatsApp,
        [Data("WhatsApp Message Attachment", "WhatsApp")]
        WhatsAppAttach,
        [Data("LINE Message", "Line")]
        LINE,
        [Data("LINE Messages Attachment", "Line")]
        LINEAttach,
        [Data("Instagram", "Instagram")]
        Instagram,
        [Data("KakaoTalk Message", "KakaoTalk")]
        KakaoTalk,
        [Data("KakaoTalk Messsage Attachment", "KakaoTalk")]
        KakaoTalkAttach,
        [Data("Messenger", "Messenger")]
        Messenger,
        [Data("WeChat Message", "WeChat")]
        WeChat,
        [Data("WeChat Message Attachment", "WeChat")]
        WeChatAttach,
        [Data("Viber Call Recordings", "Viber")]
        ViberCallRecording,
        [Data("Viber Message", "Viber")]
        Viber,
        [Data("Viber Message Attachment", "Viber")]
        ViberAttach,
        [Data("App Photo", "AppPhotos")]
        AppPhoto,
        [Data("App Vidoe", "AppVideos")]
        AppVideo,
        [Data("App Audio", "AppAudios")]
        AppAudio,
        [Data("App Document", "AppDocuments")]
        AppDocument
    }
}
