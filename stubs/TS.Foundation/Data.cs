// Stand-in for the outside TS.Foundation library (device SDK facade): the data records the device and
// backup engine hands over, with the properties the callers read and write.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TS.Foundation
{
    public class PhotoAlbum
    {
        public string AlbumName { get; set; }
        public List<TS.Foundation.Data.Photo.PhotoInfo> Photos { get; set; }
    }
}

namespace TS.Foundation.Data.Photo
{
    /// <summary>
    /// Reads and writes the appSettings entries of a .NET configuration file.
    /// </summary>
    public class AppConfigHelper
    {
        private readonly string _path;

        public AppConfigHelper(string path)
        {
            _path = path;
        }

        public string ReadConfig(string key)
        {
            var entry = System.Xml.Linq.XDocument.Load(_path).Root.Element("appSettings")?.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
            return (string)entry?.Attribute("value");
        }

        public void WriteConfig(KeyValuePair<string, string> setting)
        {
            var doc = System.Xml.Linq.XDocument.Load(_path);
            var settings = doc.Root.Element("appSettings");
            if (settings == null)
            {
                settings = new System.Xml.Linq.XElement("appSettings");
                doc.Root.Add(settings);
            }
            var entry = settings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == setting.Key);
            if (entry == null)
            {
                entry = new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", setting.Key));
                settings.Add(entry);
            }
            entry.SetAttributeValue("value", setting.Value);
            doc.Save(_path);
        }
    }

    /// <summary>Bits of PhotoInfo.UniformType: the file format.</summary>
    public static class UniformTypes
    {
        public const uint JPG = 0x01;
        public const uint MOV = 0x10;
        public const uint HEIC = 0x20;
    }

    /// <summary>Bits of PhotoInfo.UniformType: the kind of shot.</summary>
    public static class MediaType
    {
        public const uint LivePhoto = 0x40;
        public const uint SlowMotion = 0x0200;
        public const uint PhotoBurst = 0x0400;
        public const uint PhotoStream = 0x0800;
    }

    public class PhotoInfo
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public string LocalPath { get; set; }
        public string AdjustPath { get; set; }
        public int Adjustments { get; set; }
        public ulong ImageSize { get; set; }
        public uint UniformType { get; set; }
        public DateTime DateTimeCreated { get; set; }
    }
}

namespace TS.Foundation.Data.Media
{
    public class DeviceMediaItem
    {
        public string Title { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
    }
}

namespace TS.Foundation.Data.Contact
{
    public class ContactInfoWrapper
    {
        public string ID { get; set; }
        public string Key { get; set; }
        public int ContactID { get; set; }
        public string Prefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string FirstNameYomi { get; set; }
        public string MiddleNameYomi { get; set; }
        public string LastNameYomi { get; set; }
        public string NickName { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string Job { get; set; }
        public string Birthday { get; set; }
        public string Note { get; set; }
        public byte[] Headshot { get; set; }
        public byte[] PhotoData { get; set; }
        public List<PhoneNumberInfoWrapper> PhoneNumbers { get; set; }
        public List<EmailInfoWrapper> Emails { get; set; }
        public List<AddressInfoWrapper> Addresses { get; set; }
        public List<UrlInfoWrapper> Urls { get; set; }
        public List<DateInfoWrapper> Dates { get; set; }
        public List<IMInfoWrapper> IMs { get; set; }
        public List<RelatedInfoWrapper> Relateds { get; set; }
    }

    public class PhoneNumberInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Number { get; set; }
    }

    public class EmailInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Email { get; set; }
    }

    public class AddressInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
    }

    public class UrlInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Url { get; set; }
    }

    public class DateInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Date { get; set; }
    }

    public class IMInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Service { get; set; }
        public string User { get; set; }
    }

    public class RelatedInfoWrapper
    {
        public string Type { get; set; }
        public string Label { get; set; }
        public string Related { get; set; }
    }
}

namespace TS.Foundation.Data.Message
{
    /// <summary>Direction and state of a message; the second set of names is the same values.</summary>
    public enum MessageType
    {
        RECEIVED,
        SENDED,
        FAILED_RECEIVED,
        FAILED_SENDED,
        DRAFT,
        SendText,
        SendFile,
        RecvText,
        RecvFile,
        DataPull,
        Receive = RECEIVED,
        Send = SENDED,
        ReceiveFailed = FAILED_RECEIVED,
        SendFailed = FAILED_SENDED,
        Draft = DRAFT,
        Received = RECEIVED,
        Sent = SENDED,
        Failed = FAILED_SENDED,
    }

    /// <summary>Kind of a message content; the upper-case names are the same values.</summary>
    public enum MessageContentType
    {
        Text,
        Photo,
        Audio,
        Video,
        File,
        TEXT = Text,
        MEDIA = Photo,
        AUDIO = Audio,
        VIDEO = Video,
        FILE = File,
    }

    public class MessageContentWrapper
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime Date { get; set; }
        public MessageContentType ContentTypeFlag { get; set; }
        public MessageType Type { get; set; }
    }

    public class MessageInfoWrapper
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string LocalAccount { get; set; }
        public List<MessageContentWrapper> Contents { get; set; }
    }
}

namespace TS.Foundation.Data.Restore
{
    /// <summary>Kinds of restorable data; the short chat names are the same values as the ...Messages ones.</summary>
    public enum RestoreOptionType
    {
        Messages,
        LeftOverMessage,
        WhatsAppMessages,
        KikMessages,
        ViberMessages,
        TangoMessages,
        VOICEMAIL,
        PHOTO,
        MUSIC,
        MOVE,
        VOICEMEMO,
        APPPHOTO,
        APPVIDEO,
        APPDOCUMENT,
        MESSAGEATTACHMENT,
        NOTEATTACHMENT,
        WHATSAPPATTACHMENT,
        KIKATTACHMENT,
        VIBERATTACHMENT,
        iMessage = LeftOverMessage,
        WhatsApp = WhatsAppMessages,
        Kik = KikMessages,
        Viber = ViberMessages,
        Tango = TangoMessages,
    }
}

namespace TS.Foundation.Data.Note
{
    public enum NoteContentType
    {
        Content,
        Jpeg,
        Png,
        Bmp,
        Tiff,
    }

    public class NoteContentInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public NoteContentType Type { get; set; }
    }

    public class NoteInfoWrapper
    {
        public string Title { get; set; }
        public List<NoteContentInfo> Contents { get; set; }
        public DateTime DateCreated { get; set; }
    }
}

namespace TS.Foundation.Data.Calendar
{
    public class CalendarInfoWrapper
    {
        public string Title { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public DateTime DateStarted { get; set; }
        public DateTime DateEnded { get; set; }
    }
}

namespace TS.Foundation.Data.CallHistory
{
    public enum CallHistoryType
    {
        Incoming,
        Outgoing,
        Missed,
    }

    public class CallHistoryInfoWrapper
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Seconds.</summary>
        public double Duration { get; set; }
        public CallHistoryType Type { get; set; }
    }
}

namespace TS.Foundation.Data.Reminder
{
    public class ReminderInfoWrapper
    {
        public string Title { get; set; }
        public string List { get; set; }
        public DateTime Date { get; set; }
        public bool Completed { get; set; }
    }
}

namespace TS.Foundation.Data.Bookmark
{
    public class BookmarkInfoWrapper
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace TS.Foundation.Data.Device
{
    public interface IDeviceContext
    {
        string DeviceID { get; }
        string DeviceName { get; }
        string DeviceType { get; }
        DeviceMode Mode { get; }
        bool IsTrust { get; }
        TS.Foundation.Message.Device.DeviceProperty Property { get; }
    }

    public enum RestoreAppType
    {
        WhatsApp,
        WhatsAppB,
        WeChat,
        Line,
        Viber,
        Kik,
        IM_WHATSAPP,
        IM_WECHAT,
        IM_LINE,
        IM_VIBER,
    }

    public enum BackupPasswordOperation
    {
        enable,
        changepwd,
        CheckPassWord,
    }

    public class DeviceDiskInfo
    {
        public long TotalDataAvailable { get; set; }
    }
}

namespace TS.Foundation.Data.iCloud
{
    public enum iCloudType
    {
        FindMyiPhone,
        iCloudType_findiphone = FindMyiPhone,
        FindMyIphone = FindMyiPhone,
        iCloudFindMyIphone = FindMyiPhone,
    }
}

namespace TS.Foundation.Data.iTunes
{
    public interface IBackupAnalysisPool
    {
    }

    public class iTunesVersion
    {
    }
}

namespace TS.Foundation.Data.DecreaseSqlite
{
    public enum enumDecreaseType
    {
        Photo,
    }
}

namespace TS.Foundation.UtilityClasses
{
    public enum EnumAppleDevSwitchType
    {
        VoiceOver,
    }
}

namespace TS.Foundation.Data.BatteryLife
{
    public delegate void iTunesEnvManagerStartedEventHandler();
    public delegate void iTunesEnvManagerEndedEventHandler(bool result);
    public delegate void iTunesEnvManagerProcessEventHandler(int progress, int total, string message);
    public delegate void iTunesEnvManagerErrorEventHandler(int errorCode, string message);
}

namespace TS.Foundation.Data.Device
{
    public struct iTunesDecryptCallbackImpl
    {
    }

    public delegate void iTunesDecryptStartedDelegate();
    public delegate void iTunesDecryptEndedDelegate(int result);
    public delegate void iTunesDecryptProcessDelegate(int current, int total);
    public delegate void iTunesDecryptErrorDelegate(int errorCode);
}

namespace TS.Foundation.Data.MetaData
{
    /// <summary>Format bits of a media file, matching PhotoInfo.UniformType.</summary>
    public enum MetaDataRawType : uint
    {
        FileIsHEVC = 0x10,
        FileIsHeic = 0x20,
    }
}

namespace TS.Foundation.Data.Attachment
{
    public class AttachmentInfoWrapper
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
    }
}

namespace TS.Foundation.Data.Voice
{
    public class VoiceInfoWrapper
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
    }
}

namespace TS.Foundation.Data.AppFile
{
    public class AppFileInfo
    {
        public string Title { get; set; }
        public string LocalPath { get; set; }
        public long Size { get; set; }
    }
}
