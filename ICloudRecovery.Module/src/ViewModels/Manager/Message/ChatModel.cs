/*
 * Turns one recovered conversation record into a bindable view model for a message list. The
 * constructor keeps the raw record and marks the conversation deleted when the record, any of its
 * messages or any attachment has is_deleted == 1. It derives a sort key from that flag, then calls
 * AnalyzeDataToModel to fill the display name, the last-message preview and time, and the Messages
 * collection. A message with attachments yields one entry per attachment, plus a text entry when
 * it has text. A message without attachments yields a single text or subject entry, and all
 * entries follow ascending send-date order. Dates are parsed with the invariant culture, and parse
 * failures fall back to a minimum date or a placeholder string instead of stopping the build.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using UltDataLibs.DataAnalysis;
using System.IO;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.ViewModels.Manager.Message
{
    /// <summary>
    /// 短信ISO Model
    /// </summary>
    public class ChatModel : ViewModelBase
    {
        public ChatModel(StructSMSData data)
        {
            Data = data;
            // A deleted flag at any of the three levels marks the whole conversation. One deleted
            // attachment in an otherwise intact thread is enough to set IsDeleted.
            if (data.is_deleted == 1 || data.messages.Any(x => x.is_deleted == 1)
                || data.messages.Any(x=>x.medias.Any(y=>y.is_deleted==1)))//消息
            {
                IsDeleted = true;
            }
            else
            {
                IsDeleted = false;
            }

            // Deleted conversations get "a" and the rest get "b", so an ascending ordinal sort on
            // SortStr puts deleted conversations first.
            SortStr = IsDeleted ? "a" : "b";
            AnalyzeDataToModel(data);
            // Only is_group == 1 counts as a group; every other value gives false.
            IsGroup = data.is_group == 1 ? true : false;
        }

        /// <summary>
        /// 消息数据
        /// </summary>
        public StructSMSData Data { get; set; }
        /// <summary>
        /// 消息集合
        /// </summary>
        public ObservableCollection<MessageModel> Messages { get; set; }
        /// <summary>
        /// 选择类型：勾选 or 未勾
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        /// <summary>
        /// Raises change notification so a bound check state follows programmatic changes, unlike
        /// the plain auto-properties in this class.
        /// </summary>
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }
        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 联系人显示名称
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Keeps default(DateTime) when the last message's send_date cannot be parsed or there are
        /// no messages, because the exception skips the setter.
        /// </summary>
        private DateTime _lastMsgTime;
        /// <summary>
        /// 最新消息时间
        /// </summary>
        public DateTime LastMsgTime
        {
            get { return _lastMsgTime; }
            set
            {
                _lastMsgTime = value;
                RaisePropertyChanged("LastMsgTime");
            }
        }

        /// <summary>
        /// 最新消息的内容
        /// </summary>
        public string LastMsgContent { get; set; }
        /// <summary>
        /// 用于排序
        /// </summary>
        public string SortStr { get; set; }
        /// <summary>
        /// 是否是群组
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// 分析数据
        /// </summary>
        /// <param name="data"></param>
        private void AnalyzeDataToModel(StructSMSData data)
        {
            //Chinese name
            string chineseName = string.Empty;
            // The constructor reaches this with Messages still null. The Clear branch makes a
            // repeated call rebuild the list instead of appending duplicates.
            if (Messages == null)
            {
                Messages = new ObservableCollection<MessageModel>();
            }
            else
            {
                Messages.Clear();
            }
            // A personal name is only built for one-member conversations. For example, first "Ann"
            // with an empty last gives "Ann " trimmed to "Ann"; both empty leaves chineseName
            // empty, so the phone number is shown instead.
            if (data.members.Count == 1)
            {
                if (!string.IsNullOrEmpty(data.members[0].first) || !string.IsNullOrEmpty(data.members[0].last))
                {
                    var first = string.IsNullOrEmpty(data.members[0].first) ? "" : data.members[0].first;
                    var last = string.IsNullOrEmpty(data.members[0].last) ? "" : data.members[0].last;
                    chineseName = (first + " " + last).Trim();
                }
            }


            //name
            var nameSb = new System.Text.StringBuilder();
            // Without a room name, members are joined as "first last," or, when both name parts
            // are missing, as "phone,". A member with neither a name nor a phone number is
            // skipped.
            if (string.IsNullOrEmpty(data.room_name))
            {
                foreach (var member in data.members)
                {
                    var first = member.first;
                    var last = member.last;
                    var name = first + " " + last;
                    var phoneNumber = member.phone_number;
                    // With both parts null, name is a single space, which IsNullOrWhiteSpace
                    // rejects, so the phone number is used.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        name = name.Trim();
                        nameSb.Append(name);
                        nameSb.Append(",");
                    }
                    else if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        nameSb.Append(phoneNumber);
                        nameSb.Append(",");
                    }
                }
            }
            // A non-empty room_name wins outright. Otherwise the joined names lose their trailing
            // comma, so "Ann Lee,Bob," becomes "Ann Lee,Bob".
            var chartName = string.IsNullOrEmpty(data.room_name) ? nameSb.ToString().EndsWith(",") ? nameSb.ToString().TrimEnd(',') : nameSb.ToString() : data.room_name;

            // More than one member uses chartName. Exactly one member uses the personal name or
            // else the phone number, ignoring room_name. Zero members give an empty string.
            DisplayName = data.members.Count > 1 ? (chartName) : (data.members.Count == 1 ? (string.IsNullOrEmpty(chineseName) ? data.members[0].phone_number : chineseName) : "");
            if (string.IsNullOrEmpty(DisplayName))
            {
                // Any empty result, including a lone member with no name and no number, falls back
                // to the localized unknown label.
                DisplayName = Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
            }

            try
            {
                // Uses the last message in stored order, not the date-sorted order used below. An
                // empty list makes Last() throw, and the catch swallows it like a parse failure.
                LastMsgTime = DateTime.Parse(data.messages.Last().send_date, DateTimeFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {

            }
            // An unparsable send_date sorts as DateTime.MinValue; an empty message list leaves no
            // last message.
            var lastMsgModel = data.messages.OrderBy(x => ParseSendDate(x.send_date)).LastOrDefault();
            // Only the final attachment of the latest message decides the preview. A latest
            // message without attachments falls through to its text.
            var lastMedia = lastMsgModel != null && lastMsgModel.medias.Count > 0 ? lastMsgModel.medias.Last() : null;
            if (lastMedia != null)
            {
                // Media codes -1, 4 and any unlisted code share the attachment label. Codes 9 and
                // 10 get call labels here, although GetMessageType maps them to Text.
                switch (lastMedia.mediaType)
                {
                    case -1:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                        break;
                    case 1:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Image");
                        break;
                    case 2:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Audio");
                        break;
                    case 3:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Video");
                        break;
                    case 4:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                        break;
                    case 7:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Safari_Location");
                        break;
                    case 8:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_ContactCard");
                        break;
                    case 9:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_VoiceCall");
                        break;
                    case 10:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_VideoCall");
                        break;
                    default:
                        LastMsgContent = Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                        break;
                }

            }
            else
            {
                // Null when the conversation has no messages.
                LastMsgContent = lastMsgModel != null ? lastMsgModel.text : null;
            }

            // OrderBy is stable, so messages with equal dates keep their stored order. Unparsable
            // dates sort as DateTime.MinValue and come first.
            foreach (var smsItem in data.messages.OrderBy(x => ParseSendDate(x.send_date)))
            {
                if (smsItem.medias.Count > 0)
                {
                    foreach (var media in smsItem.medias)
                    {                      
                        // mediaType is mapped by the integer overload of GetMessageType. Codes 9
                        // and 10 and other unknown codes therefore become Text and reach the
                        // default branch below, which shows the backup path.
                        MessageModel mMedia = new MessageModel(media)
                        {
                            SenderDisplayName = smsItem.sender_name,
                            MsgType = MessageTypeHelper.GetMessageType(media.mediaType)
                        };
                        // Image and Video entries carry their backup path as Content and no size
                        // Tag. The other types show the transfer name, with a size as Tag.
                        switch (mMedia.MsgType)
                        {
                            case MessageContentType.None:
                                mMedia.Content = (media.transfer_name);
                                // A zero total_bytes means no recorded size, so the size is taken
                                // from the backed-up file instead.
                                if (media.total_bytes == 0)
                                {
                                    mMedia.Tag = FileSizeHelper.GetFileSize(media.media_backup_path);
                                }
                                else
                                {
                                    mMedia.Tag = FileSizeHelper.GetFileSize(media.total_bytes);
                                }
                                break;
                            case MessageContentType.Audio:
                                mMedia.Content = media.transfer_name;
                                mMedia.Tag = FileSizeHelper.GetFileSize(media.total_bytes);
                                break;
                            case MessageContentType.Image:
                                mMedia.Content = (media.media_backup_path);
                                break;
                            case MessageContentType.Location:
                                mMedia.Content = (media.transfer_name);
                                mMedia.Tag = FileSizeHelper.GetFileSize(media.total_bytes);
                                break;
                            case MessageContentType.File:
                                mMedia.Content = (media.transfer_name);
                                mMedia.Tag = FileSizeHelper.GetFileSize(media.media_backup_path);
                                break;
                            case MessageContentType.PersonCard:
                                mMedia.Content = (media.transfer_name);
                                mMedia.Tag = FileSizeHelper.GetFileSize(media.media_backup_path);
                                break;
                            case MessageContentType.Video:
                                mMedia.Content = (media.media_backup_path);
                                break;
                            default:
                                mMedia.Content = (media.media_backup_path);
                                break;

                        }
                        try
                        {
                            mMedia.SendTime = TimeHelper.ToStr(DateTime.Parse(smsItem.send_date, DateTimeFormatInfo.InvariantInfo));
                        }
                        catch (Exception)
                        {
                            mMedia.SendTime = "0001-01-01 00:00:00";//这个日期展示出来是看不到的
                        }
                        // OriginTime keeps the raw send_date string even when SendTime fell back
                        // to the placeholder.
                        mMedia.OriginTime = smsItem.send_date;
                        mMedia.MsgId = smsItem.guid;
                        // An attachment entry takes its deleted flag from the attachment, not from
                        // its parent message.
                        mMedia.IsDeleted = media.is_deleted == 1 ? true : false;
                        mMedia.IsShowTime = true;
                        mMedia.IsMine = smsItem.is_from_me == 1 ? true : false;
                        //Add for use apple message service flag
                        mMedia.IsiMessage = smsItem.service.ToLower().Equals("sms") ? false : true;
                        // Only send_status 0 counts as success.
                        mMedia.IsSendOrRecSuccess = smsItem.send_status == 0 ? true : false;
                        Messages.Add(mMedia);
                    }
                    //有文件，但是还要显示文字的内容
                    if (!string.IsNullOrEmpty(smsItem.text))
                    {
                        // The text entry wraps the message itself rather than an attachment. It is
                        // added after all of that message's attachment entries, so the text
                        // appears below them.
                        MessageModel msgText = new MessageModel(smsItem);
                        msgText.SenderDisplayName = smsItem.sender_name;
                        // A non-empty subject turns the entry into a Subject type and stores the
                        // subject in Tag; the body stays in Content.
                        if (string.IsNullOrEmpty(smsItem.subject))
                        {
                            msgText.MsgType = MessageContentType.Text;
                        }
                        else
                        {
                            msgText.MsgType = MessageContentType.Subject;
                            msgText.Tag = smsItem.subject;
                        }
                        msgText.Content = smsItem.text;
                        try
                        {
                            msgText.SendTime = TimeHelper.ToStr(DateTime.Parse(smsItem.send_date, DateTimeFormatInfo.InvariantInfo));
                        }
                        catch (Exception)
                        {
                            msgText.SendTime = "0001-01-01 00:00:00";//这个日期展示出来是看不到的
                        }
                        msgText.IsDeleted = smsItem.is_deleted == 1 ? true : false;
                        msgText.MsgId = smsItem.guid;
                        msgText.OriginTime = smsItem.send_date;
                        msgText.IsMine = smsItem.is_from_me == 1 ? true : false;
                        //短信显示时间
                        msgText.IsShowTime = true;
                        //Add for use apple message service flag
                        msgText.IsiMessage = smsItem.service.ToLower().Equals("sms") ? false : true;
                        msgText.IsSendOrRecSuccess = smsItem.send_status.Equals(0) ? true : false;
                        Messages.Add(msgText);
                    }
                }
                else
                {
                    // A message without attachments always gets an entry, even when its text is
                    // empty.
                    MessageModel mMessage = new MessageModel(smsItem);

                    if (string.IsNullOrEmpty(smsItem.subject))
                    {
                        mMessage.MsgType = MessageContentType.Text;
                    }
                    else
                    {
                        mMessage.MsgType = MessageContentType.Subject;
                        mMessage.Tag = smsItem.subject;
                    }

                    mMessage.SenderDisplayName = smsItem.sender_name;
                    mMessage.Content = smsItem.text;
                    try
                    {
                        mMessage.SendTime = TimeHelper.ToStr(DateTime.Parse(smsItem.send_date, DateTimeFormatInfo.InvariantInfo));
                    }
                    catch (Exception)
                    {
                        mMessage.SendTime = "0001-01-01 00:00:00";//这个日期展示出来是看不到的
                    }
                    mMessage.IsDeleted = smsItem.is_deleted == 1 ? true : false;
                    mMessage.MsgId = smsItem.guid;
                    mMessage.OriginTime = smsItem.send_date;
                    mMessage.IsMine = smsItem.is_from_me == 1 ? true : false;
                    //短信显示时间
                    mMessage.IsShowTime = true;
                    //Add for use apple message service flag
                    mMessage.IsiMessage = smsItem.service.ToLower().Equals("sms") ? false : true;
                    mMessage.IsSendOrRecSuccess = smsItem.send_status.Equals(0) ? true : false;
                    Messages.Add(mMessage);
                }
            }
        }

        /// <summary>
        /// Sort key for messages: invariant-culture parsing that returns DateTime.MinValue instead
        /// of throwing, so an unreadable date cannot abort the OrderBy.
        /// </summary>
        private static DateTime ParseSendDate(string sendDate)
        {
            DateTime result;
            return DateTime.TryParse(sendDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }
    }
}
