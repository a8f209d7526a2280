/*
 * Names each managed data type, with attachments as their own members beside the parent type.
 * Every member except None carries a Data attribute with two strings. The strings match in most
 * members but differ in Music, MessagesAttachment and ViberCall; Music pairs "Musics" with "Music"
 * as DataCacheType.Music does. Values are implicit from 0 in declaration order, so iCloud is 0 and
 * Photos is 1.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum DataManageType
    {
        [Data("iCloud", "iCloud")]
        iCloud,
        [Data("Photos", "Photos")]
        Photos,
        [Data("PhotoVideo", "PhotoVideo")]
        PhotoVideo,
        [Data("Videos", "Videos")]
        Videos,
        [Data("Musics", "Music")]
        Music,
        [Data("Contacts", "Contacts")]
        Contacts,
        [Data("Messages", "Messages")]
        Messages,
        [Data("MessageAttachment", "MessagesAttachment")]
        MessagesAttachment,
        [Data("CallHistory", "CallHistory")]
        CallHistory,
        [Data("Voicemails", "Voicemails")]
        Voicemails,
        [Data("VoiceMemos", "VoiceMemos")]
        VoiceMemos,
        [Data("Notes", "Notes")]
        Notes,
        [Data("NotesAttachment", "NotesAttachment")]
        NotesAttachment,
        [Data("Reminders", "Reminders")]
        Reminders,
        [Data("RemindersAttachment", "RemindersAttachment")]
        RemindersAttachment,
        [Data("Calendars", "Calendars")]
        Calendars,
        [Data("CalendarsAttachment", "CalendarsAttachment")]
        CalendarsAttachment,
        [Data("SafariHistory", "SafariHistory")]
        SafariHistory,
        [Data("Bookmarks", "Bookmarks")]
        Bookmarks,

        [Data("Calculator", "Calculator")]
        Calculator,
        [Data("CalculatorMathNotes", "CalculatorMathNotes")]
        CalculatorMathNotes,
        [Data("CalculatorAttachement", "CalculatorAttachement")]
        CalculatorAttachement,
        [Data("CallRecording", "CallRecording")]
        CallRecording,
        [Data("CallRecordingAttachment", "CallRecordingAttachment")]
        CallRecordingAttachment,

        [Data("FaceTime", "FaceTime")]
        FaceTime,
        [Data("AppPhotos", "AppPhotos")]
        AppPhotos,
        [Data("AppVideos", "AppVideos")]
        AppVideos,
        [Data("AppAudios", "AppAudios")]
        AppAudios,
        [Data("AppDocuments", "AppDocuments")]
        AppDocuments,

        [Data("WhatsApp", "WhatsApp")]
        WhatsApp,
        [Data("WhatsAppAttachment", "WhatsAppAttachment")]
        WhatsAppAttachment,
        /// <summary>
        /// ViberCall's second string "ViberCallRecording" is not its own name but the name of the
        /// member DataCacheType.ViberCallRecording.
        /// </summary>
        [Data("ViberCall", "ViberCallRecording")]
        ViberCall,
        [Data("Viber", "Viber")]
        Viber,
        [Data("ViberAttachment", "ViberAttachment")]
        ViberAttachment,
        [Data("Line", "Line")]
        Line,
        [Data("LineAttachment", "LineAttachment")]
        LineAttachment,
        [Data("Messenger", "Messenger")]
        Messenger,
        [Data("WeChat", "WeChat")]
        WeChat,
        [Data("WeChatAttachment", "WeChatAttachment")]
        WeChatAttachment,
        [Data("Tango", "Tango")]
        Tango,
        [Data("Instagram", "Instagram")]
        Instagram,
        [Data("InstagramAttachment", "InstagramAttachment")]
        InstagramAttachment,
        [Data("KakaoTalk", "KakaoTalk")]
        KakaoTalk,
        [Data("KakaoTalkAttachment", "KakaoTalkAttachment")]
        KakaoTalkAttachment,
        [Data("Kik", "Kik")]
        Kik,
        [Data("KikAttachment", "KikAttachment")]
        KikAttachment,
        /// <summary>
        /// None is the only member without a Data attribute. Counting from iCloud at 0, it takes
        /// the value 46, the highest, and a member added after it would come after that.
        /// </summary>
        None
    }
}
