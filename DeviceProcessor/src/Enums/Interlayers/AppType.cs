using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum AppType
    {
        /// <summary>
        /// 全部
        /// </summary>
        All,
        /// <summary>
        /// weChat
        /// </summary>
        WeChat,
        /// <summary>
        /// line
        /// </summary>
        Line,
        /// <summary>
        /// WhatsApp
        /// </summary>
        WhatsApp,
        /// <summary>
        /// Kik
        /// </summary>
        Kik,
        /// <summary>
        /// Viber
        /// </summary>
        Viber,
        
        /// <summary>
        /// Record
        /// </summary>
        VoiceMemos,
        /// <summary>
        /// Voicemail
        /// </summary>
        VoiceMail,
 
		/// <summary>
        /// Call record
        /// </summary>
        CallHistory,
        /// <summary>
        /// Safari
        /// </summary>
        Safari,
        /// <summary>
        /// Contact
        /// </summary>
        Contact,
        /// <summary>
        /// sms
        /// </summary>
        Sms,
        /// <summary>
        /// note
        /// </summary>
        Note,

        /// <summary>
        /// Calendar
        /// </summary>
        Calendar,

        /// <summary>
        /// Reminder
        /// </summary>
        Reminder,
        /// <summary>
        /// Safari History
        /// </summary>
        SafariHis,

         /// <summary>
        /// iBook
        /// </summary>
        Ibook,

		/// <summary>
        /// photo
        /// </summary>
        Photo,
		/// <summary>
        /// Other note
        /// </summary>
        OtherNote,
        /// <summary>
        /// Messenger
        /// </summary>
        Messenger,

        /// <summary>
        /// App photo
        /// </summary>
        AppPhoto,

		/// <summary>
        /// App audio
        /// </summary>
        AppAudio,

		/// <summary>
        /// App video
        /// </summary>
        AppVideo,

		/// <summary>
        /// App document
        /// </summary>
        AppDocument,
        /// <summary>
        /// WhatsAppBusiness
        /// </summary>
        WhatsAppBusiness,
        /// <summary>
        /// TV video
        /// </summary>
        TvVideo,
        /// <summary>
        /// X music audio
        /// </summary>
        MusicAudio,
        /// <summary>
        /// X photo
        /// </summary>
        TsPhoto,
        /// <summary>
        /// Call record
        /// </summary>
        Call,
        /// <summary>
        /// Music
        /// </summary>
        Music,
        /// <summary>
        /// Instagram
        /// </summary>
        Instagram,
        /// <summary>
        /// KakaoTalk
        /// </summary>
        KakaoTalk,
        FaceTime,
        /// <summary>
        /// Calculator
        /// </summary>
        Calculator,
        Unknown
    }
}
