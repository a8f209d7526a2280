/*
 * Data types counted for statistics. Values are implicit, so None is 0 and an unset field reads as
 * None. This is a separate enum from DataManageType, so casting between the two goes by number,
 * not by name. For example, Videos here is 2, and a cast turns it into DataManageType.PhotoVideo,
 * which is also 2.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 数据统计类型
    /// </summary>
    public enum GAShowDataType
    {
        None,
        Photos,
        Videos,
        Contacts,
        Messages,
        MessagesAttachment,
        Voicemails,
        FaceTime,
        CallHistory,
        CallRecording,
        CallRecordingAttachment,
        Notes,
        NotesAttachment,
        Reminders,
        RemindersAttachment,
        Calendars,
        CalendarsAttachment,
        VoiceMemos,
        Calculator,
        CalculatorHistory,
        CalculatorNote,
        CalculatorAttachment,
        SafariBookmarks,
        SafariHistory,
        WhatsApp,
        WhatsAppAttachment,
        Line,
        LineAttachment,
        Messenger,
        Instagram,
        KakatTalk,
        KakatTalkAttachment,
        WeChatAttachment,
        ViberCallHistory,
        Viber,
        ViberAttachment,
        OthersAppsPhotos,
        OthersAppsVideos,
        OthersAppsAudio,
        OthersAppsDoc,
        OthersApps
    }
}
