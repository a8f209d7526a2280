// Stand-in for the outside TS.Foundation library (device SDK facade): the backup, decrypt and file
// records the module reads and writes.
using System;
using System.Collections.Generic;
using TS.Foundation.Message.Device;

namespace TS.Foundation.Data.Backup
{
    /// <summary>
    /// Kinds of backed-up data. CameraPhoto, PhotoAlbum, VoiceMemo, ITunesVideo and ITunesMusic, and
    /// the types of the type-selection lists, are single bits, as the module combines them into a
    /// uint mask. MediaTvVideos and MediaMusic are the video and music types.
    /// </summary>
    public enum BackupOptionType : uint
    {
        None = 0,
        All = 100,
        App = 101,
        App_Kik = 3,
        App_Line = 102,
        App_Viber = 5,
        App_Wechat = 6,
        App_WhatsApp = 7,
        AppAudios = 103,
        AppBackupOption = 9,
        AppDocuments = 10,
        AppPhotos = 0x40000,
        AppVideos = 12,
        BabyMonitor = 13,
        BacApp_Instagram = 14,
        BacApp_Kakaotalk = 15,
        BacApp_Kik = 104,
        BacApp_Line = 17,
        BacApp_Wechat = 18,
        BacApp_WhatsApp = 19,
        Bookmarks = 0x20000,
        Calculator = 0x10000,
        Calendar = 22,
        CalendarBackupOption = 23,
        Calendars = 0x8000,
        CallHistory = 0x80000,
        CameraPhoto = 0x100,
        Contact = 26,
        Contacts = 0x20,
        ContactsBackupOption = 28,
        ContactsBlocked = 29,
        ContactsLocation = 30,
        FaceTime = 0x100000,
        Facetime = 105,
        FavIcon = 33,
        HealthBin = 34,
        History = 35,
        iCloudBackup = 36,
        IM_INSTAGRAM = 37,
        IM_KAKAOTALK = 38,
        IM_KIK = 39,
        IM_LINE = 40,
        IM_VIBER = 41,
        IM_WECHAT = 42,
        IM_WHATSAPP = 43,
        IMessage = 44,
        Instagram = 0x1000000,
        InstagramMessage = 46,
        ITunesMusic = 0x1000,
        ITunesVideo = 0x2000,
        KakaoTalk = 0x10000000,
        KakaoTalkMessage = 48,
        Kik = 49,
        Line = 0x400000,
        LINE_General = 51,
        LineMessage = 52,
        Message = 53,
        Messager = 54,
        Messages = 0x10,
        MessagesImage = 56,
        Messenger = 0x800000,
        MessengerMessage = 58,
        Music = 0x8,
        Note = 60,
        Notes = 0x40,
        NotesBackupOption = 62,
        OtherAppAudio = 63,
        OtherAppDocument = 106,
        OtherAppPhoto = 65,
        OtherAppVideo = 66,
        Photo = 67,
        PhotoAlbum = 0x200,
        PhotoBackupOption = 68,
        Photos = 0x1,
        PhotoVideo = 0x2,
        PhotoVideoBackupOption = 71,
        Protected = 72,
        QQ = 73,
        ReadingList = 74,
        Reminder = 75,
        ReminderBackupOption = 76,
        Reminders = 0x4000,
        RemindersBin = 78,
        SafariBookmark = 79,
        SafariHistory = 0x2000000,
        Tango = 81,
        Viber = 0x8000000,
        ViberMessage = 83,
        Video = 84,
        Videos = 0x4,
        Voicemail = 86,
        Voicemails = 0x80,
        VoiceMemo = 0x400,
        VoiceMemos = 0x800,
        WalletPasses = 89,
        WeChat = 0x4000000,
        Wechat = 91,
        WeChatMessage = 92,
        WhatsApp = 0x200000,
        WhatsAppBusiness = 94,
        WhatsAppMessage = 95,
        MediaMusic = Music,
        MediaRingtones = 0x20000000,
        MediaTvVideos = Videos,
    }

    /// <summary>Kinds of iCloud data, one bit each, as the module ORs them into one value.</summary>
    [Flags]
    public enum iCloudDataType
    {
        None = 0,
        Photos = 1,
        PhotosThumb = 2,
        Notes = 4,
        Reminders = 8,
        Calendars = 16,
        Contacts = 32,
        Disk = 64,
    }

    public class BackupFileInfo
    {
        public string Name { get; set; }
        public string Model { get; set; }
        public string Date { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public string Uuid { get; set; }
        public ulong Size { get; set; }
        public uint Options { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsIOSBackup { get; set; }
        public string SocialAppVersion { get; set; }
    }

    /// <summary>Information of an app installed on the device.</summary>
    public class AppInfoWrapper
    {
        public string CFBundleVersion { get; set; }
    }

    public class BackupModel
    {
        public string BackupDeviceName { get; set; }
        public string BackupPath { get; set; }
        public DateTime BackupDate { get; set; }
        public long BackupSize { get; set; }
        public bool HasCaculatedSize { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsSelected { get; set; }
        public bool IsiTunesBackup { get; set; }
        public string SysVersion { get; set; }
        public string AppVersion { get; set; }
        public string UUID { get; set; }
    }
}

namespace TS.Foundation.Message.iTunesDecrypt
{
    public class iTunesBackupDecryptBeginMessage
    {
    }

    public class iTunesBackupDecryptProgressMessage
    {
        public int Process { get; set; }
        public int Total { get; set; }
    }

    public class iTunesBackupDecryptEndMessage
    {
        public bool DecryptResult { get; set; }
    }

    public class iTunesBackupDecryptErrorMessage
    {
        public int ErrorCode { get; set; }
    }

    /// <summary>Result code of a device operation; converts from the int codes the managers return.</summary>
    public struct EnumDevice
    {
        private readonly int _code;

        private EnumDevice(int code)
        {
            _code = code;
        }

        public static readonly EnumDevice OK = new EnumDevice(0);
        public static readonly EnumDevice iTunes_Restore_Failed = new EnumDevice(1);

        public static implicit operator EnumDevice(int code) => new EnumDevice(code);
        public static explicit operator int(EnumDevice value) => value._code;
        public static bool operator ==(EnumDevice a, EnumDevice b) => a._code == b._code;
        public static bool operator !=(EnumDevice a, EnumDevice b) => a._code != b._code;
        public override bool Equals(object obj) => obj is EnumDevice other && other._code == _code;
        public override int GetHashCode() => _code;
        public override string ToString() => _code.ToString();
    }
}

namespace TS.Foundation.Data.Device
{
    public enum DeviceMode
    {
        None,
        Disconnected,
        Normal,
        Recovery,
        DFU,
        NormalDevice,
        RecoveryDevice,
        DfuDevice,
        MonitorDevice,
    }
}

namespace TS.Foundation.Data.File
{
    /// <summary>A file or folder on the device.</summary>
    public class FileInfo
    {
        public string Name { get; set; }
    }
}
