// Stand-in for the data-analysis engine's enums (UltDataLibs.DataAnalysis.EnumScanType, EnumMediaApp):
// the data kinds the code asks the engine to scan and the apps a media record comes from.
namespace UltDataLibs.DataAnalysis
{
    public enum EnumScanType
    {
        Contact, SMS, Call, RecentCall, Note, Notes, Calendar, Reminder, Location,
        Photo, CameraRoll, PhotoStream, PhotoVideos, VideosMusic, Music,
        VoiceMemo, VoiceMemos, VoiceMail, Voicemail,
        SafariBookmark, SafariBookmarks, SafariHistory, ReadingList,
        Wechat, WeChat, Whatsapp, WhatsApp, WhatsAppBusiness, Line, LINE, Viber, Kik,
        KakaoTalk, Kakao, Instagram, Instragram1, Mssengers, Tango, QQMedia, BabyMonitorMedia,
        MathNotes, NeteaseMessagerVideo,
        ThirdPartyApp, ThirdPartyAppVideo, ThirdPartyAppAudio, ThirdPartyAppDocument,
        TYPEAPPBROWSERHISTORY, TYPESYSCALENDAR, TYPESYSREMINDER,
        TYPE_BACKUP_CALL_RECORDS, TYPE_BACKUP_CONTACT_RECORDS, TYPE_BACKUP_NOTES_RECORDS, TYPE_BACKUP_SAFARI_BOOKMARKS,
        TYPE_IMESSAGE_ALL_NEW, TYPE_INS_MESSAGE, TYPE_INS_PROFILE, TYPE_INS_SHARE, TYPE_SNAPCHAT_MESSAGE,
        TYPE_VIBER_CALL_HISTORT, TYPE_VIBER_NOTES, TYPE_VIBER_STARRED_MESSAGES,
    }

    public enum EnumMediaApp
    {
        Unknown, Note, Calendar, Reminder,
        APP_PHOTO, APP_VIDEO, APP_AUDIO, APP_DOCUMENT,
        MESSAGE_ATTACHMENT, NOTES_ATTACHMENT, CALENDARS_ATTACHMENT, REMINDERS_ATTACHMENT, CALLRECORDING_ATTACHMENT,
        CALCULATOR_ATTACHEMENT, WECHAT_ATTACHMENT, WHATSAPP_ATTACHMENT, LINE_ATTACHMENT, VIBER_ATTACHMENT,
        KIK_ATTACHMENT, KAKAOTALK_ATTACHMENT, INSTAGRAM_ATTACHMENT,
    }
}
