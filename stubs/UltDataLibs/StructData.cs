// Stand-in for the data-analysis engine's records (UltDataLibs.DataAnalysis.Struct…Data): the fields of each parsed
// record the code reads and writes. The stand-in engine produces none of them; the code builds and caches them itself.
using System.Collections.Generic;

namespace UltDataLibs.DataAnalysis
{
    public class StructMediaData
    {
        public string mediaId;
        public string type;
        public int media_type;
        public int file_size;
        public string backup_path;
        public string relative_path;
    }

    public class StructPhotoData
    {
        public string uuid;
        public string name;
        public string path;
        public string date;
        public float duration;
        public long filesize;
        public int type;
        public int is_video;
        public int is_deleted;
        public int has_adjustments;
        public string tag;
        public string Album;
        public string Artist;
        public string imageUrl;
        public string thumbUrl;
        public string origin_file_id;
        public string origin_file_path;
        public string thumb_file_id;
        public string thumb_file_path;
        public string other_file_path;
        public string mutation_backup_path;
        public string mutation_device_path;
    }

    public class StructContactData
    {
        public string guid;
        public string First;
        public string Middle;
        public string Last;
        public string Prefix;
        public string Suffix;
        public string Nickname;
        public string FirstPhonetic;
        public string MiddlePhonetic;
        public string LastPhonetic;
        public string PreviousFamilyName;
        public string Organization;
        public string Department;
        public string JobTitle;
        public string Note;
        public string birthday;
        public string AlternateBirthday;
        public string image_path;
        public string thumb_path;
        public string tag;
        public int is_deleted;
        public List<StructContactItem> phones;
        public List<StructContactItem> emails;
        public List<StructContactItem> urls;
        public List<StructContactItem> dates;
        public List<StructContactItem> relatenames;
        public List<StructContactAddress> addresses;
        public List<StructContactAddress> ims;
        public List<StructContactAddress> socials;
    }

    public class StructContactItem
    {
        public string label_name;
        public string values;
        public string tag;
        public int is_deleted;
    }

    public class StructContactAddress
    {
        public string label_name;
        public List<StructContactKeys> keys;
        public string deleteStr;
        public int is_deleted;
    }

    public class StructContactKeys
    {
        public string keyName;
        public string keyValue;
    }

    public class StructCallData
    {
        public string address;
        public string first;
        public string last;
        public string datetime;
        public double duration;
        public int flags;
        public string location;
        public string service_provider;
        public string belong;
        public string tag;
        public int is_deleted;
    }

    public class StructSMSData
    {
        public string chat_identifier;
        public string room_name;
        public int is_group;
        public int is_deleted;
        public List<StructSMSMember> members;
        public List<StructSMSItem> messages;
    }

    public class StructSMSItem
    {
        public string guid;
        public string text;
        public string subject;
        public string send_date;
        public int is_from_me;
        public int send_status;
        public string service;
        public string sender_name;
        public string belong_number;
        public string date;
        public int is_deleted;
        public List<StructSMSItemMedia> medias;
    }

    public class StructSMSMember
    {
        public string first;
        public string last;
        public string phone_number;
        public string service;
        public string thumb_path;
    }

    public class StructSMSItemMedia
    {
        public string filename;
        public string transfer_name;
        public string mime_type;
        public string media_backup_path;
        public long total_bytes;
        public int mediaType;
        public int is_deleted;
    }

    public class StructNoteData
    {
        public string ZIDENTIFIER;
        public string title;
        public string datetime;
        public string tag;
        public int app_type;
        public int is_lock;
        public List<StructNoteItem> items;
    }

    public class StructNoteItem
    {
        public string row_id;
        public string type;
        public string content_data;
        public string tableStr;
        public string origin_filename;
        public string backup_audio_path;
        public string media_filename;
        public string timestamp;
        public string additional_indexable_text;
        public long file_size;
        public long duration;
        public List<StructNoteMedia> medias;
    }

    public class StructNoteMedia
    {
        public string backup_add_media_jpg;
        public string media_add_path_jpg;
        public string backup_video_media;
        public string media_video_path;
        public string backup_add_media_png;
        public string media_add_path_png;
        public string backup_draw_media;
        public string media_draw_path;
    }

    public class StructCalculatorData
    {
        public List<StructCalculatorRecord> CalculatorRecords;
    }

    public class StructCalculatorRecord
    {
        public string Mode;
        public string InputValue;
        public string InputUnit;
        public string ResultValue;
        public string ResultUnit;
        public string CreateTime;
    }

    public class StructCalendarData
    {
        public string unique_identifier;
        public string utf_Title;
        public string calendar;
        public string start_date;
        public string end_date;
        public string address;
        public string description;
        public string url;
        public string tag;
        public int all_day;
        public int is_reminder;
        public int attachNum;
        public int attachInvalidNum;
        public int attachNoPathNum;
        public List<string> participants;
        public List<StructMediaData> attachs;
    }

    public class StructReminderData
    {
        public string unique_identifier;
        public string utf_Title;
        public string utf_List;
        public string utf_Address;
        public string description;
        public string url;
        public string start_date;
        public string tag;
        public int status;
        public int priority;
        public int flagged;
        public List<string> subTaks;
        public List<string> labels;
        public List<StructMediaData> attachments;
    }

    public class StructSafariBookmarkData
    {
        public string utf_Title;
        public string Url;
        public string folder;
        public string tag;
    }

    public class StructSafariHistoryData
    {
        public string title;
        public string Url;
        public string tag;
    }

    public class StructVoiceMemoData
    {
        public string label;
        public string datetime;
        public string duration;
        public long filesize;
        public string media_path;
        public string media_backup;
        public string tag;
    }

    public class StructVoiceMailData
    {
        public string sender;
        public string datetime;
        public string duration;
        public string media_backup;
    }

    public class StructViberCallData
    {
        public string name;
        public string phone_number;
        public string call_time;
        public int duration;
        public int flags;
    }

    public class StructWechatData
    {
        public string wx_id;
        public string wx_name;
        public string user_md5;
        public string phone;
        public List<StructWechatSession> sessions;
        public List<StructWechatSession> SubscribeSessions;
    }

    public class StructWechatSession
    {
        public string id;
        public string name;
        public string is_group;
        public string MyOwn;
        public List<StructSessionMember> members;
        public List<StructWechatMessage> messages;
    }

    public class StructSessionMember
    {
        public string strId;
        public string strName;
        public string profile_backup_path;
        public string profile_thumb_backup_path;
    }

    public class StructWechatMessage
    {
        public string name_id;
        public string from_id;
        public string contact_name;
        public string is_from_other;
        public string data_time;
        public string content_type;
        public string text;
        public string title;
        public string sub_title;
        public string url;
        public string duration;
        public string file_size;
        public string media_path;
        public string media_backup;
        public string thumb_backup;
        public string media_type;
        public string send_state;
        public int SocialAppType;
        public int UniqueMsgId;
        public string alias;
        public string tag;
    }

    public class StructLoginPhone
    {
        public int id;
        public string number;
    }
}
