// Stand-in for the outside TS.Foundation library (device SDK facade): the backup, decrypt and file
// records the module reads and writes.
using System;
using System.Collections.Generic;
using TS.Foundation.Message.Device;

namespace TS.Foundation.Data.Backup
{
    /// <summary>
    /// Kinds of backed-up data. CameraPhoto, PhotoAlbum, VoiceMemo, ITunesVideo and ITunesMusic are
    /// single bits, as the module combines them into a uint mask.
    /// </summary>
    public enum BackupOptionType : uint
    {
        None = 0,
        All = 1,
        App = 2,
        App_Kik = 3,
        App_Line = 4,
        App_Viber = 5,
        App_Wechat = 6,
        App_WhatsApp = 7,
        AppAudios = 8,
        AppBackupOption = 9,
        AppDocuments = 10,
        AppPhotos = 11,
        AppVideos = 12,
        BabyMonitor = 13,
        BacApp_Instagram = 14,
        BacApp_Kakaotalk = 15,
        BacApp_Kik = 16,
        BacApp_Line = 17,
        BacApp_Wechat = 18,
        BacApp_WhatsApp = 19,
        Bookmarks = 20,
        Calculator = 21,
        Calendar = 22,
        CalendarBackupOption = 23,
        Calendars = 24,
        CallHistory = 25,
        CameraPhoto = 0x100,
        Contact = 26,
        Contacts = 27,
        ContactsBackupOption = 28,
        ContactsBlocked = 29,
        ContactsLocation = 30,
        FaceTime = 31,
        Facetime = 32,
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
        Instagram = 45,
        InstagramMessage = 46,
        ITunesMusic = 0x1000,
        ITunesVideo = 0x800,
        KakaoTalk = 47,
        KakaoTalkMessage = 48,
        Kik = 49,
        Line = 50,
        LINE_General = 51,
        LineMessage = 52,
        Message = 53,
        Messager = 54,
        Messages = 55,
        MessagesImage = 56,
        Messenger = 57,
        MessengerMessage = 58,
        Music = 59,
        Note = 60,
        Notes = 61,
        NotesBackupOption = 62,
        OtherAppAudio = 63,
        OtherAppDocument = 64,
        OtherAppPhoto = 65,
        OtherAppVideo = 66,
        Photo = 67,
        PhotoAlbum = 0x200,
        PhotoBackupOption = 68,
        Photos = 69,
        PhotoVideo = 70,
        PhotoVideoBackupOption = 71,
        Protected = 72,
        QQ = 73,
        ReadingList = 74,
        Reminder = 75,
        ReminderBackupOption = 76,
        Reminders = 77,
        RemindersBin = 78,
        SafariBookmark = 79,
        SafariHistory = 80,
        Tango = 81,
        Viber = 82,
        ViberMessage = 83,
        Video = 84,
        Videos = 85,
        Voicemail = 86,
        Voicemails = 87,
        VoiceMemo = 0x400,
        VoiceMemos = 88,
        WalletPasses = 89,
        WeChat = 90,
        Wechat = 91,
        WeChatMessage = 92,
        WhatsApp = 93,
        WhatsAppBusiness = 94,
        WhatsAppMessage = 95,
        MediaMusic = 97,
        MediaRingtones = 98,
        MediaTvVideos = 99,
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
