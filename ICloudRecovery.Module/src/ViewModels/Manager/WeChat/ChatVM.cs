/*
 * Builds the view model for one recovered chat session. The constructor maps member ids to names,
 * then AnalyzeDataToModel works out the display name, the newest message's time and preview text,
 * and turns every raw message into an app-specific MsgModel. Converted messages are not added to
 * Messages here; they are gathered in a local list and handed to InsertMsgToDB in batches of 500,
 * which writes them to the SQLite store and empties the list. FormatSystemMsg and GetNameOrId turn
 * group events into localized sentences, resolving account ids through the constructor's
 * dictionary. An InsFileInfo assigned through Info feeds HeadImage once its download succeeds.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using AppService.VVM;
using Newtonsoft.Json;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using AppService.Component;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    /// <summary>
    /// Only HeadImage, Info, Messages and SelectedType raise change notifications; the plain
    /// auto-properties filled during analysis do not, so later changes to them reach bindings only
    /// if a caller raises the notification.
    /// </summary>
    public class ChatVM : ViewModelBase
    {
        /// <summary>
        /// Lock object registered with WPF collection synchronization for Messages; any code that
        /// changes Messages off the UI thread has to lock this same object so bindings read a
        /// consistent collection.
        /// </summary>
        private readonly object _collectionLock;

        /// <summary>
        /// Finalizer detaches the download-status handler from whichever InsFileInfo is current at
        /// that moment.
        /// </summary>
        ~ChatVM()
        {
            if (_info != null)
            {
                _info.PropertyChanged -= FileInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// One chat of an app: its messages are stored in the message database under ChatId, the
        /// chat list shows the name and the last message.
        /// </summary>
        public ChatVM(StructWechatSession data, IMType type)
        {
            _collectionLock = new object();
            ImType = type;
            Data = data;
            ChatId = data.id;
            // Only members with both an id and a name are kept, and a repeated id keeps its first
            // name: members (a,"Ann"), (a,"Al"), (b,"") give {a:"Ann"}. When members is null the
            // dictionary stays null and GetNameOrId falls back to trimming the id.
            dicId2Name = data.members?
                .Where(m => !string.IsNullOrEmpty(m.strId) && !string.IsNullOrEmpty(m.strName))
                .GroupBy(m => m.strId)
                .ToDictionary(g => g.Key, g => g.First().strName);
            Messages = new ObservableCollection<MsgModel>();
            // Registered right after creation so the collection is synchronized before anything
            // can fill it.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Messages, _collectionLock);
            // Analysis, including the database inserts, runs synchronously inside the constructor,
            // so building a chat takes longer the more messages it has.
            AnalyzeDataToModel(data);
        }

        public IMType ImType
        {
            get;
            set;
        }

        /// <summary>
        /// Backing store for HeadImage; the public setter compares against it to skip notifications
        /// for the same string.
        /// </summary>
        private string _headImage
        {
            get; set;
        }

        /// <summary>
        /// 头像 照片
        /// </summary>
        public string HeadImage
        {
            get
            {
                return _headImage;
            }

            set
            {
                // An equal string returns early, so re-setting the same path raises no
                // PropertyChanged.
                if (_headImage == value)
                    return;
                _headImage = value;
                RaisePropertyChanged("HeadImage");
            }
        }

        private InsFileInfo _info;

        public InsFileInfo Info
        {
            get => _info;
            set
            {
                // Re-assigning the same instance returns here, which keeps the handler from being
                // attached twice.
                if (_info == value)
                    return;
                if (_info != null)
                {
                    // The old object is detached before switching so it no longer updates this
                    // chat's head image.
                    _info.PropertyChanged -= FileInfo_PropertyChanged;
                }
                _info = value;
                // The new value is dereferenced to attach the handler, so callers must pass a
                // non-null InsFileInfo.
                _info.PropertyChanged += FileInfo_PropertyChanged;
                RaisePropertyChanged("Info");
            }
        }
        //聊天根据id
        public string ChatId { get; set; }

        //聊天数据源
        public StructWechatSession Data { get; set; }

        //聊天内容
        private ObservableCollection<MsgModel> _messages;

        /// <summary>
        /// The setter raises the notification without comparing values. The synchronization set up
        /// in the constructor belongs to the original collection instance, so a replacement
        /// collection is not registered with the lock.
        /// </summary>
        public ObservableCollection<MsgModel> Messages
        {
            get => _messages;
            set
            {
                _messages = value;
                RaisePropertyChanged("Messages");
            }
        }

        //是否是群聊
        public bool IsGroup { get; set; }

        //记录是否被删除
        public bool IsDeleted { get; set; }

        //显示名字
        public string DisplayName { get; set; }

        //最后一条信息的时间
        public DateTime LastMsgTime { get; set; }

        //最后一条信息的内容
        public string LastMsgContent { get; set; }

        private DataSelectedType _selectedType;

        /// <summary>
        /// Raises SelectedType on every assignment, even when the value is unchanged.
        /// </summary>
        public DataSelectedType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        /// <summary>
        /// 排序使用的字符串：对应消息的Index；
        /// </summary>
        public string SortStr
        {
            get;
            set;
        }

        /// <summary>
        /// Account id to display name lookup used by GetNameOrId; null when the session had no
        /// member list.
        /// </summary>
        private Dictionary<string, string> dicId2Name;

        /// <summary>
        /// Reacts only to Status or VideoImage changes. HeadImage takes the image only when Status
        /// is DownloadSuccess; FileExpired passes the outer check but leaves HeadImage as it is.
        /// </summary>
        private void FileInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var info = sender as InsFileInfo;

            if (info != null)
            {
                if (object.Equals("Status", e.PropertyName) || object.Equals("VideoImage", e.PropertyName))
                {
                    if (object.Equals(DownloadFileStatus.DownloadSuccess, info.Status) ||
                        object.Equals(DownloadFileStatus.FileExpired, info.Status))
                    {
                        if (object.Equals(DownloadFileStatus.DownloadSuccess, info.Status))
                        {
                            HeadImage = info.GetImage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in a fixed order: display name, timestamp cleanup, sorting, last-message summary,
        /// then conversion and batched insertion of every message. The summary relies on the
        /// cleanup, because sorting parses every timestamp.
        /// </summary>
        private void AnalyzeDataToModel(StructWechatSession data)
        {
            List<MsgModel> msgs = new List<MsgModel>();

            //群聊名
            if (string.IsNullOrEmpty(data.name))
            {
                StringBuilder sb = new StringBuilder();
                foreach (var member in data.members)
                {
                    if (!string.IsNullOrEmpty(member.strName))
                    {
                        sb.Append(member.strName);
                    }
                    else if (!string.IsNullOrEmpty(member.strId))
                    {
                        sb.Append(member.strId);
                        continue;
                    }
                    else
                    {
                        continue;
                    }

                    sb.Append(";");
                }

                // TrimEnd drops the trailing separator left after the last name.
                DisplayName = sb.ToString().TrimEnd(';');

                // When no member gave a name or id, a localized unknown label is shown.
                if(string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
                }
            }
            else
            {
                // Tabs and line breaks are stripped so the chat name stays on one line in the
                // list.
                DisplayName = data.name.Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace("\r\n", "");
            }

            //没有聊天记录就返回
            if (data.messages.Count == 0)
            {
                // With no messages the method ends here: LastMsgTime keeps its default,
                // LastMsgContent stays null, IsGroup stays false and nothing is inserted.
                return;
            }

            // Date and time patterns for the provider handed to Convert.ToDateTime, for the
            // "yyyy-MM-dd HH:mm:ss" text the messages are expected to hold.
            DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
            dtFormat.ShortDatePattern = "yyyy-MM-dd";
            dtFormat.LongTimePattern = "HH:mm:ss";

            // Any data_time that fails to parse is overwritten in the input message with the
            // DateTime.MinValue text. The sort below parses every timestamp and would otherwise
            // throw; those messages now sort first.
            foreach (var item in data.messages)
            {
                try
                {
                    var dt = Convert.ToDateTime(item.data_time, dtFormat);
                }
                catch (Exception)
                {
                    item.data_time = "0001-01-01 00:00:00";
                }
            }

            // OrderBy is deferred and stable, so messages with equal times keep their input order.
            // The query is sorted again each time it is enumerated (the two Last calls and the
            // foreach below). Parsing here uses the invariant culture rather than dtFormat.
            var dataTimeArray = data.messages.OrderBy(x => Convert.ToDateTime(x.data_time, DateTimeFormatInfo.InvariantInfo));

            LastMsgTime = DateTime.Parse(dataTimeArray.Last().data_time, DateTimeFormatInfo.InvariantInfo);
            // Only the exact string "1" marks a group chat.
            IsGroup = data.is_group == "1";
            var last = dataTimeArray.Last();
            var type = MessageHelper.GetMessageType(last.content_type);
            // The attachment kind of the newest message matters only for the File preview text
            // below.
            var stype = AttachmentsType.Others;
            switch (last.media_type)
            {
                case "1":
                    stype = AttachmentsType.Photos;
                    break;

                case "2":
                    stype = AttachmentsType.Audios;
                    break;
                case "3":
                    stype = AttachmentsType.Videos;
                    break;
                case "4":
                    stype = AttachmentsType.Documents;
                    break;
                case "-1":
                    stype = AttachmentsType.Others;
                    break;
                default:
                    stype = AttachmentsType.Others;
                    break;
            }
            // Preview text for the chat list. Text and system/group events go through
            // FormatSystemMsg; for Text it returns an empty string, so the raw text is shown.
            // Media and special types get a localized label instead of their content.
            switch (type)
            {
                case MsgType.System_Message:
                case MsgType.Group_ChangeGroupName:
                case MsgType.Group_Add:
                case MsgType.Group_OneToOneAdd:
                case MsgType.Group_Left:
                case MsgType.Group_CreateGroupNotice:
                case MsgType.Group_CreateGroup:
                case MsgType.Group_SelfAdd:
                case MsgType.Group_ChangeDescription:
                case MsgType.Group_ChangeProfile:
                case MsgType.Group_RemoveMember:
                case MsgType.Text:
                    var content = FormatSystemMsg(last, data.MyOwn);
                    LastMsgContent = string.IsNullOrEmpty(content) ? last.text : content;
                    break;
                case MsgType.Video_Call:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_VideoCall");
                    break;
                case MsgType.Video:
                case MsgType.Instant_Video:
                case MsgType.Video_Text:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Video");
                    break;
                case MsgType.Image:
                case MsgType.Image_Text:
                case MsgType.Emoji:
                case MsgType.Sticker:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Image");
                    break;
                case MsgType.Audio:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Audio");
                    break;
                case MsgType.Audio_Call:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_VoiceCall");
                    break;
                case MsgType.Contact_Card:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_ContactCard");
                    break;
                // For a file, the label comes from the media_type mapping above; documents, others
                // and unknown values all show the attachment label.
                case MsgType.File:
                    switch (stype)
                    {
                        case AttachmentsType.Photos:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Image");
                            break;
                        case AttachmentsType.Videos:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Video");
                            break;
                        case AttachmentsType.Audios:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Audio");
                            break;
                        case AttachmentsType.Documents:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                            break;
                        case AttachmentsType.Others:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                            break;
                        default:
                            LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                            break;
                    }

                    break;
                case MsgType.Red_Packet:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_RedPacket");
                    break;
                case MsgType.Money_Transfer:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_WeChatTransfer");
                    break;
                case MsgType.Location:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Safari_Location");
                    break;
                // News and link messages show their title as the preview.
                case MsgType.SubscribeNews:
                    LastMsgContent = last.title;
                    break;
                case MsgType.Url:
                    LastMsgContent = last.title;
                    break;
                default:
                    LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                    break;
            }

            // Converts each message in time order; the list collects them until a batch is
            // written.
            foreach (var item in dataTimeArray)
            {
                MsgModel msg = null;
                // SocialAppType picks the app-specific model subclass, 1 through 7, which also
                // decides the table InsertMsgToDB writes to.
                switch (item.SocialAppType)
                {
                    case 1:
                        msg = new WeChatMessageModel { Data = item };
                        break;
                    case 2:
                        msg = new LineMessageModel { Data = item };
                        break;
                    case 3:
                        msg = new WhatsAppMessageModel { Data = item };
                        break;
                    case 4:
                        msg = new ViberMessageModel { Data = item };
                        break;
                    case 5:
                        msg = new InstagramMessageModel { Data = item };
                        break;
                    case 6:
                        msg = new KakaoTalkMessageModel { Data = item };
                        break;
                    case 7:
                        msg = new KikMessageModel { Data = item };
                        break;
                    default:
                        break;
                }
                msg.UniqId = item.UniqueMsgId;
                // DataStruct is a JSON snapshot taken at this point, so it keeps the media_type
                // held before the reclassification just below.
                msg.DataStruct = JsonConvert.SerializeObject(item);
                msg.MsgKey = ChatId;
                msg.ShowSendTime = true;
                // The type comes from content_type; system and group events are rewritten to
                // Notify further down.
                msg.MessageType = MessageHelper.GetMessageType(item.content_type);
                if((item.media_type == "-1") && (item.SocialAppType==6)&&(item.media_path!=null))
                {
                    var extension = Path.GetExtension(item.media_path);
                    switch(extension)
                    {
                        case ".mobi":
                        case ".mdz":
                        case ".vcf":
                        case ".csv":
                        case ".rtf":
                            item.media_type = "4";
                            break;

                        case ".jpg":
                        case ".png":
                        case ".bmp":
                        case ".jpeg":
                        case ".gif":
                        case ".svg":
                        case ".svgz":
                        case ".webp":
                        case ".psd":
                        case ".srw":
                        case ".thumb":
                        case ".avif":
                        case ".dng":
                        case ".ico":
                        case ".xbm":
                        case ".tiff":
                        case ".tif":
                        case ".pjp":
                        case ".pjpeg":
                        case ".jfif":
                        case ".jpg2":
                        case ".jep":
                            item.media_type = "1";
                            break;

                        case ".wav":
                        case ".mp3":
                        case ".flac":
                        case ".aac":
                        case ".m4a":
                        case ".m4r":
                        case ".wma":
                        case ".ape":
                        case ".caf":
                        case ".mpa":
                        case ".mp2":
                        case ".dts":
                        case ".dac":
                        case ".ac3":
                        case ".aa3":
                        case ".aiff":
                        case ".ogg":
                            item.media_type = "2";
                            break;

                        case ".mp4":
                        case ".mkv":
                        case ".mpg":
                        case ".mpeg":
                        case ".avi":
                        case ".rm":
                        case ".rmvb":
                        case ".mov":
                        case ".webm":
                        case ".wmv":
                        case ".asf":
                        case ".dat":
                        case ".flv":
                        case ".swf":
                        case ".3gp":
                        case ".qt":
                        case ".mpe":
                        case ".vob":
                        case ".mts":
                        case ".ts":
                            item.media_type = "3";
                            break;

                        default:
                            break;
                    }
                }
                switch (msg.MessageType)
                {
                    case MsgType.Text:
                        msg.Tag = item.text;
                        // Tag keeps the full text; Content receives whatever GetMaxWidthString
                        // returns for this text with the given face, brush and size values.
                        msg.Content = TextWidthExtension.GetMaxWidthString(item.text, TextWidthExtension.DefaultFace, TextWidthExtension.DefaultForeground, 2890, 13d);
                        break;
                    case MsgType.System_Message:
                    case MsgType.Group_ChangeGroupName:
                    case MsgType.Group_Add:
                    case MsgType.Group_OneToOneAdd:
                    case MsgType.Group_Left:
                    case MsgType.Group_CreateGroupNotice:
                    case MsgType.Group_CreateGroup:
                    case MsgType.Group_SelfAdd:
                    case MsgType.Group_ChangeDescription:
                    case MsgType.Group_ChangeProfile:
                    case MsgType.Group_RemoveMember:
                        // Group and system events are shown as Notify rows with a formatted
                        // sentence, falling back to the raw text; Tag mirrors the shown text.
                        var content = FormatSystemMsg(item, data.MyOwn);

                        msg.MessageType = MsgType.Notify;
                        msg.Content = string.IsNullOrEmpty(content) ? item.text : content;
                        msg.Tag = msg.Content;
                        break;
                    case MsgType.Location:
                    case MsgType.Coupons_Card:
                        msg.TitleContent = item.sub_title;
                        msg.Content = item.title;
                        break;
                    case MsgType.Audio:
                    case MsgType.Video_Call:
                    case MsgType.Audio_Call:
                        // For audio and calls, Content holds the raw duration string as stored in
                        // the message.
                        msg.Content = item.duration; //audio
                        break;
                    case MsgType.File:
                        // A size that does not parse as a long is shown as the size of 0 bytes.
                        long num = 0;
                        if (long.TryParse(item.file_size, out num))
                        {
                            msg.FileSize = FileSizeHelper.GetFileSize(num);
                        }
                        else
                        {
                            msg.FileSize = FileSizeHelper.GetFileSize(0);
                        }

                        msg.Content = item.title;
                        break;
                    case MsgType.Emoji:
                        msg.Content = item.url;
                        break;
                    case MsgType.Image:
                    case MsgType.Instant_Video:
                    case MsgType.Image_Text:
                    case MsgType.Sticker:
                        // Prefers the full backup file when it exists on disk, otherwise the
                        // thumbnail path.
                        msg.Content = File.Exists(item.media_backup) ? item.media_backup : item.thumb_backup;
                        break;
                    case MsgType.Video:
                        msg.Content = item.media_backup;
                        msg.Tag = item.thumb_backup;
                        break;
                    case MsgType.Contact_Card:
                        // A contact name holding the separator is split on it, dropping empty
                        // pieces; the second piece goes into the format with duration minus one.
                        // For "A_$!<Name-Separator>!$_B" with duration "3", the arguments are "B"
                        // and 2. A single piece falls back to the whole name.
                        if (item.contact_name.Contains("_$!<Name-Separator>!$_"))
                        {
                            string[] strs = item.contact_name.Split(new string[] { "_$!<Name-Separator>!$_" }, StringSplitOptions.RemoveEmptyEntries);
                            if (strs.Length > 1)
                            {
                                string p1 = strs[1];
                                msg.Content = string.Format(Components.LanSer.GetString("ICR_WhatsApp_Add_One_Contact"), p1, int.Parse(item.duration) - 1);
                            }
                            else
                            {
                                msg.Content = item.contact_name;
                            }
                        }
                        else
                        {
                            msg.Content = item.contact_name;
                        }

                        msg.TitleContent = item.alias;
                        break;
                    case MsgType.Red_Packet:
                        msg.Content = item.title;
                        break;
                    case MsgType.Money_Transfer:
                        msg.Content = item.title;
                        break;
                    case MsgType.SubscribeNews:
                        msg.TitleContent = item.sub_title;
                        msg.Content = item.title;
                        msg.Tag = item.text;
                        break;
                    case MsgType.Url:
                        // A link with no subtitle shows its URL as the title line.
                        if (string.IsNullOrEmpty(item.sub_title))
                        {
                            msg.TitleContent = item.url;
                        }
                        else
                        {
                            msg.TitleContent = item.sub_title;
                        }

                        msg.Content = item.title;
                        msg.Tag = item.url;
                        break;
                    case MsgType.BuiltImage:
                        // BuiltImage always shows a bundled image resolved against the
                        // application's base directory.
                        msg.Content = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resource\heart.png");
                        break;
                    default:
                        break;
                }

                // Reads media_type after the possible reclassification above, so those messages
                // get a specific AttachType.
                switch (item.media_type)
                {
                    case "1":
                        msg.AttachType = AttachmentsType.Photos;
                        break;

                    case "2":
                        msg.AttachType = AttachmentsType.Audios;
                        break;

                    case "3":
                        msg.AttachType = AttachmentsType.Videos;
                        break;

                    case "4":
                        msg.AttachType = AttachmentsType.Documents;
                        break;
                    case "-1":
                        msg.AttachType = AttachmentsType.Others;
                        break;
                    default:
                        msg.AttachType = AttachmentsType.Others;
                        break;
                }
                // Only the exact tag "deleted" marks a message as deleted.
                msg.IsDelete = item.tag.Equals("deleted");
                try
                {
                    // After the cleanup loop every data_time parses, but a failure would still
                    // give DateTime.MinValue and a log entry with the raw text.
                    msg.SendTime = Convert.ToDateTime(item.data_time, dtFormat);
                }
                catch (Exception)
                {
                    msg.SendTime = Convert.ToDateTime("0001-01-01 00:00:00");
                    Logger.Info("解析时间出错，错误时间：" + item.data_time);
                }

                // The sender is shown by member name when known, otherwise by the id text before
                // "@".
                msg.SenderDisplayName = GetNameOrId(item.name_id);
                // Only is_from_other "1" means received; any other value, including null, counts
                // as sent by the owner.
                msg.IsMine = item.is_from_other == "1" ? false : true;
                // Received messages always count as successful. Own messages succeed when
                // send_state is "0", empty or null; any other value, for example "2", gives false.
                msg.IsSendOrRecSuccess = msg.IsMine ? item.send_state == "0" ? true : (string.IsNullOrEmpty(item.send_state) ? true : false) : true;
                msgs.Add(msg);

                //do insert
                if (msgs.Count >= 500)
                {
                    // Every 500 messages the batch is written and the list emptied. The stop flag
                    // is checked only here and after the loop, so a stop discards the messages
                    // gathered since the last write.
                    if (DataSelectVM.Instance.m_bStopped)
                        break;
                    InsertMsgToDB(msgs);
                }
            }

            // Writes the remaining partial batch unless a stop was requested.
            if (!DataSelectVM.Instance.m_bStopped)
            {
                InsertMsgToDB(msgs);
            }
        }

        /// <summary>
        /// The target table comes from the first element's runtime type, and the whole list is cast
        /// to it. Every element must share that type or the cast fails while InsertAll reads the
        /// sequence. Each branch sorts by SendTime before inserting.
        /// </summary>
        private void InsertMsgToDB(List<MsgModel> msgs)
        {
            if (msgs?.Count > 0)
            {
                if (msgs.First() is WeChatMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<WeChatMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<WeChatMessageModel>(infos);
                }
                else if (msgs.First() is LineMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<LineMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<LineMessageModel>(infos);
                }
                else if (msgs.First() is WhatsAppMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<WhatsAppMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<WhatsAppMessageModel>(infos);
                }
                else if (msgs.First() is KakaoTalkMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<KakaoTalkMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<KakaoTalkMessageModel>(infos);
                }
                else if (msgs.First() is ViberMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<ViberMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<ViberMessageModel>(infos);
                }
                else if (msgs.First() is KikMessageModel)
                {
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<KikMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<KikMessageModel>(infos);
                }
                else if (msgs.First() is InstagramMessageModel)
                {
                    // For Instagram rows, image, video and sticker messages take the backup path
                    // as Content. Runs of equal SendTime values are spread apart: T, T, T, U
                    // become T, T+10ms, T+20ms, U. sindDatetime holds the time before the shift,
                    // so later duplicates still match. The tracker starts at DateTime.MinValue, so
                    // a message with the fallback time is also shifted by 10 ms. Spreading happens
                    // within one batch only.
                    DateTime sindDatetime = new DateTime();
                    int addindex = 10;
                    foreach (var item1 in msgs)
                    {
                        switch (item1.MessageType)
                        {
                            case MsgType.Image:
                            case MsgType.Video:
                            case MsgType.Sticker:
                                item1.Content = item1.Data.media_backup;
                                break;
                        }
                        if (sindDatetime == item1.SendTime)
                        {
                            sindDatetime = item1.SendTime;
                            item1.SendTime = item1.SendTime.AddMilliseconds(addindex);
                            addindex = addindex + 10;
                        }
                        else
                        {
                            addindex = 10;
                            sindDatetime = item1.SendTime;
                        }
                    }
                    var infos = msgs.OrderBy(x => x.SendTime).Cast<InstagramMessageModel>();
                    SqliteDBHelper.Instance.InsertAll<InstagramMessageModel>(infos);
                }

                // The caller passes its own list, so clearing it here restarts the caller's
                // 500-message count. TrimExcess releases the capacity before Common.FlushMemory is
                // called.
                msgs.Clear();
                msgs.TrimExcess();
                Common.FlushMemory();
            }
        }

        /// <summary>
        /// 转换系统消息
        /// </summary>
        private string FormatSystemMsg(StructWechatMessage msg, string myOwn)
        {
            // Returns an empty string for types not handled below, such as Text; callers then fall
            // back to the raw message text.
            string strMsg = string.Empty;
            var type = MessageHelper.GetMessageType(msg.content_type);
            switch (type)
            {
                case MsgType.System_Message:
                    // Text flagged as corrupted by IsTextCorrupted is replaced with a generic
                    // localized system-message label.
                    strMsg = ICR_FilePathHelper.IsTextCorrupted(msg.text) ? Components.LanSer.GetString("ICR_text1031_chatmsg_systemmsg") : msg.text;
                    break;

                case MsgType.Group_ChangeGroupName:
                    string subject = msg.text; //新群名
                    string subjectName = msg.name_id; //修改者
                    // An empty changer or the owner's own id uses the "you" wording; otherwise the
                    // changer is resolved to a name.
                    if (string.IsNullOrEmpty(msg.name_id) || msg.name_id.Equals(myOwn))
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_YOU_CHANGE_SUBJECT"), subject);
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_CHANGE_SUBJECT"), GetNameOrId(subjectName), subject);
                    }
                    break;

                case MsgType.Group_Add:
                    string subData = msg.text;
                    string name = msg.name_id;
                    // text holds the adder and name_id the added member. Both empty means "you
                    // added". An adder that is empty or the owner gives "you added X". An empty
                    // added member gives "X added you". Otherwise it reads "X added Y". For text
                    // "a" and name_id "b", with a mapped to Ann and b to Bob, the result is "Ann
                    // added Bob" in the localized wording.
                    if (string.IsNullOrEmpty(subData) && string.IsNullOrEmpty(name))
                    {
                        strMsg = Components.LanSer.GetString("ICR_ListView_WhatsApp_YOU_Add");
                    }
                    else if (string.IsNullOrEmpty(subData) || subData.Equals(myOwn))
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_YouAdded"), GetNameOrId(name));
                    }
                    else if (string.IsNullOrEmpty(name))
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_Who_Add_You"), GetNameOrId(subData));
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_Who_Add_One"), GetNameOrId(subData), GetNameOrId(name));
                    }

                    break;

                case MsgType.Group_Left:
                    strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_Left"), GetNameOrId(msg.name_id));
                    break;

                case MsgType.Group_CreateGroupNotice:
                    // Without a creator id the notice is worded as created by the owner.
                    if (string.IsNullOrEmpty(msg.name_id))
                    {
                        strMsg = Components.LanSer.GetString("ICR_ListView_WhatsApp_YOU_CREATE_GROUP");
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_CREATE_LIST"), GetNameOrId(msg.name_id));
                    }

                    break;

                case MsgType.Group_CreateGroup:
                    var groupName = msg.text;
                    if (string.IsNullOrEmpty(groupName))
                    {
                        // Another member is named as creator only when the message is marked
                        // received and has a sender id; otherwise the owner is the creator. A
                        // non-empty text adds the group name to the sentence.
                        if (msg.is_from_other == "1" && !string.IsNullOrEmpty(msg.name_id))
                        {
                            strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_Creat_THIS_Group"), GetNameOrId(msg.name_id));
                        }
                        else
                        {
                            strMsg = Components.LanSer.GetString("ICR_ListView_WhatsApp_You_Creat_THIS_Group");
                        }
                    }
                    else
                    {
                        if (msg.is_from_other == "1" && !string.IsNullOrEmpty(msg.name_id))
                        {
                            strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_Creat_Group_XXX"), GetNameOrId(msg.name_id), groupName);
                        }
                        else
                        {
                            strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_You_Creat_Group_XXX"), groupName);
                        }
                    }

                    break;

                case MsgType.Group_SelfAdd:
                    // This case names the member from from_id rather than name_id.
                    strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_Who_Add_You"), GetNameOrId(msg.from_id));
                    break;

                case MsgType.Group_ChangeDescription:
                    string introduce = msg.name_id; //修改者
                    // name_id is the member who changed the description; empty or equal to the
                    // owner gives the "you" wording.
                    if (string.IsNullOrEmpty(introduce) || introduce.Equals(myOwn))
                    {
                        strMsg = Components.LanSer.GetString("ICR_WhatsApp_You_Modify_Introduction");
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_Who_Modify_Introduction"), GetNameOrId(introduce));
                    }

                    break;

                case MsgType.Group_ChangeProfile:
                    string giveMe = msg.name_id;
                    // name_id is whoever changed the group icon; empty or the owner's id is worded
                    // as the owner's change.
                    if (string.IsNullOrEmpty(giveMe) || giveMe.Equals(myOwn))
                    {
                        strMsg = Components.LanSer.GetString("ICR_ListView_WhatsApp_YOU_CHANGE_ICON");
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_CHANGE_ICON"), GetNameOrId(giveMe));
                    }

                    break;

                case MsgType.Group_RemoveMember:
                    string byMe = msg.text;
                    string kickMe = msg.name_id;
                    // text is the remover and name_id the removed member. An empty remover or the
                    // owner gives "you removed X".
                    if (string.IsNullOrEmpty(byMe) || byMe.Equals(myOwn))
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_WhatsApp_YouRemoved"), GetNameOrId(kickMe));
                    }
                    else
                    {
                        strMsg = string.Format(Components.LanSer.GetString("ICR_ListView_WhatsApp_XX_Remove_XXX"), GetNameOrId(byMe), GetNameOrId(kickMe));
                    }

                    break;
            }

            return strMsg;
        }

        private string GetNameOrId(string strAccount)
        {
            // A mapped member id returns its name. Otherwise the text before the first "@" is
            // returned: "abc@x" gives "abc", and an id without "@" is returned unchanged.
            if (dicId2Name != null && dicId2Name.ContainsKey(strAccount))
            {
                return dicId2Name[strAccount];
            }

            string result = string.Empty;
            int index = strAccount.IndexOf("@");
            if (index == -1)
            {
                result = strAccount;
            }
            else
            {
                result = strAccount.Substring(0, index);
            }

            return result;
        }
    }
}
