
/*
 * Turns the selected chats of the device-recovery view model into the session and message
 * structure used for export, and gets Instagram attachments downloaded before that export runs.
 * InsFileDownload gathers head-image and media keys from the selected Instagram chats and starts a
 * bulk download. FileHelper_DownloadProgressChanged mirrors progress into the view model's
 * progress properties and calls RecoverDataToPC once every file is accounted for. GetChatDatas
 * then reads the download records from InsFileRecordSqliteHelper, copies finished files into the
 * attachment folder and points each message at its copy or at a status placeholder. GetChatType
 * maps a message content type onto the module's ChatType using ChatTypes and
 * WhatsAppGroupEventTypes.
 */
using DeviceProcessor.Models.Converts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppService.VVM;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Extends;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.CustomizeEventArgs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using DeviceProcessor.Models.Infos.Interlayers;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Service.Core;
using System.IO;
namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    internal partial class DataRecoverVM : ViewModelBase, IProgressor
    {
        #region 组织好流式结构的聊天类
        /// <summary>
        /// Builds one AnalysisChatInfo holding a session for every chat whose SelectedType is not
        /// UnSelect, and returns it as the only element of the list. An empty or fully unselected
        /// input still gives a one-element list whose info has no sessions added. strAttachDir is
        /// the folder that downloaded Instagram files are copied into, so message and member image
        /// paths point at those copies.
        /// </summary>
        private List<AnalysisChatInfo> GetChatDatas(List<ChatVM> selectItems, string strAttachDir)
        {
            List<AnalysisChatInfo> chatInfos = new List<AnalysisChatInfo>();
            AnalysisChatInfo chatInfo = new AnalysisChatInfo();
            foreach (ChatVM item in selectItems)
            {
                if (item.SelectedType == DataSelectedType.UnSelect)
                {
                    continue;
                }
                // appType comes back as an out value and decides every Instagram-only branch
                // below, both for members and for messages.
                List<MsgModel> msgModels = Common.GetFullChatContentFromDB(item, out var appType);

                AnalysisChatSessionInfo session = new AnalysisChatSessionInfo();
                session.Id = item.ChatId;
                session.Title = item.DisplayName;
                session.SessionType = item.IsGroup ? SessionType.Group : SessionType.Normal;
                // The second argument picks a bundled fallback headshot image, a group one or a
                // person one depending on IsGroup.
                session.HeadImg = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.GetPath(item.HeadImage, item.IsGroup ? "images\\GroupHeadshot.png" : "images\\PersonHeadshot.png");
                session.IsDelete = item.IsDeleted;
                if (item.IsGroup)
                {
                    // Each group member is registered under its own strId, whereas a one-to-one
                    // chat further down registers the chat partner under item.ChatId.
                    foreach (UltDataLibs.DataAnalysis.StructSessionMember member in item.Data.members)
                    {
                        // The full profile backup path is preferred, and the thumbnail path is
                        // used only when the full path is null or empty.
                        MemberInfo memberInfo = new MemberInfo
                        {
                            Name = member.strName,
                            HeadImg = string.IsNullOrEmpty(member.profile_backup_path) ? member.profile_thumb_backup_path : member.profile_backup_path
                        };
                        if (AppType.Instagram == appType)
                        {
                            // The head image path serves as the lookup key into the download
                            // records. Only a DownloadSuccess record replaces HeadImg with a copy
                            // in strAttachDir. A missing record, or any other status, leaves the
                            // original path in place.
                            var record = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(memberInfo.HeadImg);
                            if (DownloadFileStatus.DownloadSuccess == record?.Status)
                            {
                                var fileName = Path.Combine(strAttachDir, Path.GetFileName(record.Path));
                                ICR_FileHelper.CopyFile(record.Path, fileName);
                                memberInfo.HeadImg = fileName;
                            }
                        }
                        AnalysisUtil.AddOrUpldateMemberInfo(appType, member.strId, memberInfo);
                    }
                }
                else
                {
                    MemberInfo memberInfo = new MemberInfo
                    {
                        Name = item.DisplayName,
                        HeadImg = item.HeadImage
                    };
                    if (AppType.Instagram == appType)
                    {
                        var record = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(memberInfo.HeadImg);
                        if (DownloadFileStatus.DownloadSuccess == record?.Status)
                        {
                            var fileName = Path.Combine(strAttachDir, Path.GetFileName(record.Path));
                            ICR_FileHelper.CopyFile(record.Path, fileName);
                            memberInfo.HeadImg = fileName;
                        }
                    }
                    AnalysisUtil.AddOrUpldateMemberInfo(appType, item.ChatId, memberInfo);
                }

                // Messages are mutated in place here (Content, media_backup), so the changes are
                // visible later when the last message is read for the session preview.
                foreach (MsgModel m in msgModels)
                {
                    string newMediaback = null;
                    var type = m.Data.content_type.ToChatContentType();
                    // Entered when at least one of media_backup, file_size or duration is
                    // non-empty. A message with size or duration but no media key gets a fresh
                    // GUID as its key, so SetFileSizeAndDuration has something to file the values
                    // under. Duration is multiplied by 1000 before it is stored; for example "12"
                    // is passed as 12000.
                    if (!(String.IsNullOrEmpty(m.Data.media_backup) && String.IsNullOrEmpty(m.Data.file_size) && String.IsNullOrEmpty(m.Data.duration)))
                    {
                        if (string.IsNullOrEmpty(m.Data.media_backup))
                        {
                            newMediaback = Guid.NewGuid().ToString();
                            m.Data.media_backup = newMediaback;
                        }
                        AnalysisUtil.SetFileSizeAndDuration(m.Data.media_backup, m.Data.file_size.TryLong(), m.Data.duration.TryLong() * 1000);
                    }
                    // For calls, m.Data.text carries either a marker for start, end or missed, or
                    // anything else. In the default case m.Content is treated as a numeric length
                    // and formatted with the duration label in front.
                    if (MsgType.Audio_Call == m.MessageType)
                    {
                        switch (m.Data.text)
                        {
                            case "start_call":
                                m.Content = App.GetLang("ICR_ListView_Messages_VoiceCall");
                                break;
                            case "end_call":
                                m.Content = App.GetLang("ICR_VoiceCallEnd");
                                break;
                            case "missed_call":
                                m.Content = App.GetLang("ICR_MissedVoiceCall");
                                break;
                            default:
                                //语音通话时长
                                m.Content = App.GetLang("ListView_CallHistory_Duration") + " " + TimeHelper.NumberToDuration(m.Content);
                                break;
                        }
                    }
                    else if (MsgType.Video_Call == m.MessageType)
                    {
                        switch (m.Data.text)
                        {
                            case "start_call":
                                m.Content = App.GetLang("ICR_ListView_Messages_VideoCall");
                                break;
                            case "end_call":
                                m.Content = App.GetLang("ICR_VideoCallEnd");
                                break;
                            case "missed_call":
                                m.Content = App.GetLang("ICR_MissedVideoCall");
                                break;
                            default:
                                //视频通话时长
                                m.Content = App.GetLang("ListView_CallHistory_Duration") + " " + TimeHelper.NumberToDuration(m.Content);
                                break;
                        }
                    }
                    else if (MsgType.Url == m.MessageType)
                    {
                        m.Content = m.Data.text;
                    }

                    // The download record is looked up by media_backup, which may be the GUID just
                    // generated. The same record drives the Instagram status handling further
                    // down.
                    AnalysisChatMessageInfo message = null;
                    var record = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(m.Data.media_backup);
                    // A finished download gives a message with only the downloaded path and no
                    // text Content. The else branch builds the message from the stored message
                    // fields instead.
                    if (DownloadFileStatus.DownloadSuccess == record?.Status)
                    {
                        message = new AnalysisChatMessageInfo(appType, m.SenderDisplayName)
                        {
                            Id = m.Id.ToString(),
                            ContentType = type,
                            MediaBackup = record.Path,
                            SendTime = m.SendTime,
                            IsMe = m.IsMine,
                            SendState = m.IsDelete ? SendState.Delete : SendState.Success
                        };
                    }
                    else
                    {
                        // Tag takes priority over Content when it is non-empty. MediaBackup falls
                        // back to the thumbnail path when the media backup file does not exist on
                        // disk.
                        message = new AnalysisChatMessageInfo(appType, m.SenderDisplayName)
                        {
                            Id = m.Id.ToString(),
                            ContentType = type,
                            //失效时
                            Content = string.IsNullOrEmpty(m.Tag) ? m.Content : m.Tag,
                            RelativePath = m.Data.media_path,
                            MediaBackup = File.Exists(m.Data.media_backup) ? m.Data.media_backup : m.Data.thumb_backup,
                            SendTime = m.SendTime,
                            IsMe = m.IsMine,
                            SendState = m.IsDelete ? SendState.Delete : SendState.Success
                        };
                        // The overrides run in order, so a generated GUID key wins over the
                        // BuiltImage path stored in Content.
                        if (MsgType.BuiltImage == m.MessageType)
                        {
                            message.MediaBackup = m.Content;
                        }
                        if (!string.IsNullOrEmpty(newMediaback))
                        {
                            message.MediaBackup = newMediaback;
                        }
                        // For pure attachments the text becomes just the file name of the relative
                        // path, or null when there is no relative path.
                        if (ChatContentType.Image == message.ContentType
                            || ChatContentType.Sticker == message.ContentType
                            || ChatContentType.BuiltImage == message.ContentType
                            || ChatContentType.Audio == message.ContentType
                            || ChatContentType.Video == message.ContentType)
                        {
                            //Ins单纯是附件
                            message.Content = string.IsNullOrEmpty(message.RelativePath) ? null : Path.GetFileName(message.RelativePath);
                        }
                    }
                    // Runs for both branches above, so an Instagram link always ends up as the
                    // text and the URL on two lines.
                    if (ChatContentType.Url == type
                        && AppType.Instagram == appType)
                    {
                        //需要解析
                        message.Content = m.Content + "\r\n" + m.Data.url;
                    }
                    // For Instagram this block has the last word on Content and MediaBackup,
                    // overriding what both branches above set.
                    if (AppType.Instagram == appType)
                    {
                        //插件中不存在的类型，使用占位符
                        if (null == record)
                        {
                            // When no download record exists at all, media messages show the
                            // expired text, but their MediaBackup keeps whatever path was set
                            // above.
                            if (ChatContentType.Image == message.ContentType
                                || ChatContentType.Sticker == message.ContentType
                                || ChatContentType.BuiltImage == message.ContentType
                                || ChatContentType.Audio == message.ContentType
                                || ChatContentType.Video == message.ContentType)
                            {
                                message.Content = AppService.Component.Components.LanSer.GetString("ICR_FileExpired");
                            }
                        }
                        else
                        {
                            switch (record.Status)
                            {
                                case DownloadFileStatus.DownloadSuccess:
                                    // The downloaded file is copied into strAttachDir. When the
                                    // record also has a VideoImage, that image is copied as well
                                    // and MediaBackup ends up pointing at the image copy rather
                                    // than at the media file itself.
                                    var fileName = Path.Combine(strAttachDir, Path.GetFileName(record.Path));
                                    ICR_FileHelper.CopyFile(record.Path, fileName);
                                    if (!string.IsNullOrEmpty(record.VideoImage))
                                    {
                                        fileName = Path.Combine(strAttachDir, Path.GetFileName(record.VideoImage));
                                        ICR_FileHelper.CopyFile(record.VideoImage, fileName);
                                    }
                                    message.MediaBackup = fileName;
                                    break;
                                case DownloadFileStatus.Downloading:
                                    message.Content = AppService.Component.Components.LanSer.GetString("ICR_Downloading");
                                    // Every unfinished status gets localized status text plus a
                                    // placeholder image from the application's Resource folder.
                                    // Expired files use a different image from the other failures.
                                    message.MediaBackup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource\\exportFailed.png");
                                    break;
                                case DownloadFileStatus.DownloadFailed:
                                    message.Content = AppService.Component.Components.LanSer.GetString("ICR_DownloadFailed");
                                    message.MediaBackup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource\\exportFailed.png");
                                    break;
                                case DownloadFileStatus.FileExpired:
                                    message.Content = AppService.Component.Components.LanSer.GetString("ICR_FileExpired");
                                    message.MediaBackup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource\\expired.png");
                                    break;
                                case DownloadFileStatus.NetworkError:
                                    message.Content = AppService.Component.Components.LanSer.GetString("ICR_NetworkError");
                                    message.MediaBackup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource\\exportFailed.png");
                                    break;
                                case DownloadFileStatus.LackOfSpace:
                                    // The first character of the application base directory is
                                    // passed into the format string. For "C:\App\" that is "C".
                                    message.Content = string.Format(AppService.Component.Components.LanSer.GetString("ICR_LackOfSpace"), AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1));
                                    message.MediaBackup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource\\exportFailed.png");
                                    break;
                                // Any other status keeps the message exactly as it was built
                                // above.
                                default:
                                    break;
                            }
                        }
                    }
                    session.Messages.Add(message);
                }
                // The preview comes from the last element of msgModels as it was returned, after
                // the in-place edits made above. Codes not listed fall through to its possibly
                // rewritten Content.
                var last = msgModels.LastOrDefault();
                if (null != last)
                {
                    session.LastTime = last.SendTime;
                    switch (last.Data.content_type)
                    {
                        case "1":
                        case "6":
                        case "17":
                        case "82":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_Image");
                            break;
                        case "2":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_Audio");
                            break;
                        case "3":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_Video");
                            break;
                        case "4":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_Attachment");
                            break;
                        case "7":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Safari_Location");
                            break;
                        case "8":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_ContactCard");
                            break;
                        case "30":
                            // This code uses the message's own title instead of a localized label.
                            session.LastMessage = last.Data.title;
                            break;
                        case "9":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_VoiceCall");
                            break;
                        case "10":
                            session.LastMessage = AppService.Component.Components.LanSer.GetString("ICR_ListView_Messages_VideoCall");
                            break;
                        default:
                            session.LastMessage = last.Content;
                            break;
                    }
                }
                else
                {
                    // A chat with no messages still gets a session, with the current time as its
                    // LastTime.
                    session.LastTime = DateTime.Now;
                }
                chatInfo.Sessions.Add(session);
            }
            chatInfos.Add(chatInfo);
            return chatInfos;
        }
        #endregion
        #region 数据类型
        /// <summary>
        /// A new dictionary is built on every read, so GetChatType builds it twice for a type it
        /// finds. Callers that modify the returned dictionary do not affect later reads.
        /// </summary>
        public Dictionary<ChatContentType, Enum.ChatType> ChatTypes
        {
            get
            {
                Dictionary<ChatContentType, Enum.ChatType> types = new Dictionary<ChatContentType, Enum.ChatType>();
                types.Add(ChatContentType.Emoji, Enum.ChatType.Message);
                types.Add(ChatContentType.Image, Enum.ChatType.Image);
                types.Add(ChatContentType.Sticker, Enum.ChatType.Image);
                types.Add(ChatContentType.BuiltImage, Enum.ChatType.Image);
                types.Add(ChatContentType.Video, Enum.ChatType.Video);
                types.Add(ChatContentType.Location, Enum.ChatType.Location);
                types.Add(ChatContentType.Audio, Enum.ChatType.Audio);
                types.Add(ChatContentType.File, Enum.ChatType.File);
                types.Add(ChatContentType.ContactCard, Enum.ChatType.ContactSingle);
                types.Add(ChatContentType.Url, Enum.ChatType.Url);
                //语音通话
                types.Add(ChatContentType.AudioCall, Enum.ChatType.AudioCall);
                //视频通话
                types.Add(ChatContentType.VideoCall, Enum.ChatType.VideoCall);
                types.Add(ChatContentType.None, Enum.ChatType.None);
                return types;
            }
        }
        /// <summary>
        /// A new list is built on every read. Every type in it, including the Instagram like type,
        /// is classified as System by GetChatType.
        /// </summary>
        public List<ChatContentType> WhatsAppGroupEventTypes
        {
            get
            {
                List<ChatContentType> types = new List<ChatContentType>();
                //WhatsApp群事件
                types.Add(ChatContentType.WhatsAppGroupEvent);
                types.Add(ChatContentType.GroupAdd);
                types.Add(ChatContentType.GroupLeft);
                types.Add(ChatContentType.GroupCreateGroupNotice);
                types.Add(ChatContentType.GroupCreateGroup);
                types.Add(ChatContentType.GroupChangeDescription);
                types.Add(ChatContentType.GroupChangeProfile);
                types.Add(ChatContentType.GroupRemoveMember);
                types.Add(ChatContentType.AlreadyJoin);
                types.Add(ChatContentType.AddGroup);
                types.Add(ChatContentType.BecomeCommunityAdmin);
                types.Add(ChatContentType.DeactivatedCommunity);
                types.Add(ChatContentType.AddGroupAndAddCommunity);
                types.Add(ChatContentType.GroupParticiPantsChanged);
                types.Add(ChatContentType.GroupByMessagingGroupAdmins);
                types.Add(ChatContentType.GroupParticipantsJoinCommunity);
                types.Add(ChatContentType.RemoveGroupFromCommunity);
                types.Add(ChatContentType.RemoveGroup);
                types.Add(ChatContentType.NyoneCanJoinGroup);
                //Instagram 点赞
                types.Add(ChatContentType.ShareLike);
                return types;
            }
        }
        //转换类型
        public Enum.ChatType GetChatType(ChatContentType type)
        {
            // Emoji and Url are checked first. Url therefore returns Message
            // even though the table maps it to Url.
            if (ChatContentType.Emoji == type)
            {
                return Enum.ChatType.Message;
            }
            if (ChatContentType.Url == type)
            {
                return Enum.ChatType.Message;
            }
            // Order of checks: explicit overrides first, then the table, then the group-event
            // list. Anything still unmatched is logged and yields None.
            if (ChatTypes.ContainsKey(type))
            {
                return ChatTypes[type];
            }
            if (WhatsAppGroupEventTypes.Contains(type))
            {
                return Enum.ChatType.System;
            }
            LogUtil.Info("ChatContentType:" + type);
            return Enum.ChatType.None;
        }
        #endregion

        /// <summary>
        /// Returns true only when a bulk download was actually started. In that case the progress
        /// handler stays subscribed and later drives RecoverDataToPC. A false result means no
        /// Instagram data type is selected, or there was nothing to download.
        /// </summary>
        private bool InsFileDownload()
        {
            // Any running download is stopped first, before the Instagram check, so a call that
            // returns false still stops it.
            ICR_FileHelper.Stop();
            if (!SelectedTypes.Any(x => DataManageType.Instagram == x))
            {
                return false;
            }
            RecoverTip = AppService.Component.Components.LanSer.GetString("ICR_ExportingDataIsBeingCalculated");
            ExportTitle = AppService.Component.Components.LanSer.GetString("ICR_RecoveringDataTip");
            // Progress counters are reset so that stale values from an earlier run are not shown
            // before the first progress event arrives.
            RecoverPercent = 0;
            Current = 0;
            Total = 0;
            bool any = false;
            List<string> urls = new List<string>();
            //附件下载
            List<ChatVM> selectItems = new List<ChatVM>();
            // Analytics labels: Label1 is always present. Labels 2 to 4 are added at most once
            // each, when an image-like, video or audio message with media is found.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Label1", "chat");//Ins附件导出（聊天框）
            // Every selected or partly selected chat contributes its head image to the URL list,
            // even if none of its messages are downloaded.
            InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ForEach(y =>
            {
                if (y.SelectedType != DataSelectedType.UnSelect)
                {
                    selectItems.Add(y);
                    urls.Add(y.HeadImage);
                }
            });

            foreach (ChatVM item in selectItems)
            {
                List<MsgModel> msgModels = SqliteDBHelper.Instance.GetMessageListByChatId(item.ChatId, typeof(InstagramMessageModel));
                if (DataSelectedType.PartSelect == item.SelectedType)
                {
                    // With no stored check-state list for this ImType, the loop is left entirely,
                    // so this chat and all later chats add no message media.
                    if (!Common.IMMessageCheckedStateDic.ContainsKey(item.ImType))
                    {
                        break;
                    }
                    //根据选中情况选择需要导出的数据
                    List<bool> state = Common.IMMessageCheckedStateDic[item.ImType];
                    List<MsgModel> results = new List<MsgModel>();
                    foreach (MsgModel m in msgModels)
                    {
                        // The state list is indexed by UniqId. A message whose UniqId is not below
                        // state.Count is dropped from the export, and is left without its
                        // IsSelected flag updated.
                        if (state.Count > m.UniqId)
                        {
                            m.IsSelected = state[m.UniqId];
                            if (m.IsSelected)
                            {
                                results.Add(m);
                            }
                        }
                    }
                    msgModels = results;
                }
                foreach (MsgModel m in msgModels)
                {
                    // Messages without a media key have nothing to download and set no analytics
                    // label.
                    if (string.IsNullOrEmpty(m.Data.media_backup))
                    {
                        continue;
                    }
                    urls.Add(m.Data.media_backup);
                    if (MsgType.Image == m.MessageType
                        || MsgType.Sticker == m.MessageType
                        || MsgType.Emoji == m.MessageType)
                    {
                        if (!dict.ContainsKey("Label2"))
                        {
                            dict.Add("Label2", "Image");
                        }
                    }
                    else if (MsgType.Video == m.MessageType)
                    {
                        if (!dict.ContainsKey("Label3"))
                        {
                            dict.Add("Label3", "Video");
                        }
                    }
                    else if (MsgType.Audio == m.MessageType)
                    {
                        if (!dict.ContainsKey("Label4"))
                        {
                            dict.Add("Label4", "Audio");
                        }
                    }
                }
            }
            SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment, GAction.SelectTypeReocvery, dict);
            if (urls.Any())
            {
                SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment, GAction.InsAttachExport, new Dictionary<string, string>() { { "Label1", urls.Count.ToString() }, { "Label2", TimeHelper.ToStr(DateTime.Now, "yyyyMMddHHmmss") } });
                // The handler is attached before DownloadRange so that no early progress events
                // are missed. It is detached again only if nothing was queued; otherwise the
                // handler detaches itself when all files are done.
                ICR_FileHelper.DownloadProgressChanged += FileHelper_DownloadProgressChanged;
                RecoverTip = AppService.Component.Components.LanSer.GetString("ICR_DownloadingInsFileTip");
                if (SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.DownloadRange(urls) > 0)
                {
                    any = true;
                }
                else
                {
                    ICR_FileHelper.DownloadProgressChanged -= FileHelper_DownloadProgressChanged;
                }
            }

            return any;
        }
        /// <summary>
        /// Copies each progress event into the bound properties. A non-zero FailProgress sets
        /// FailTip, and _downFailNum always takes the latest fail count.
        /// </summary>
        public void FileHelper_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            RecoverPercent = e.ProgressValue;
            Current = e.CurrentProgress;
            Total = e.TotalProgress;
            _downFailNum = e.FailProgress;

            if (e.FailProgress > 0)
            {
                FailTip = string.Format(AppService.Component.Components.LanSer.GetString("ICR_InsFileDownFailedTip1"), e.FailProgress);
            }
            // Completion means CurrentProgress has reached TotalProgress and is above zero, so an
            // empty run never triggers it. The handler detaches itself before calling
            // RecoverDataToPC so that a late event cannot start the export a second time. The
            // reported success count is total minus failed; for example 10 and 2 give "8".
            if (e.CurrentProgress > 0 && e.CurrentProgress == e.TotalProgress)
            {
                ICR_FileHelper.DownloadProgressChanged -= FileHelper_DownloadProgressChanged;
                SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment, GAction.InsAttachExportSucc, new Dictionary<string, string>() { { "Label1", (e.TotalProgress - e.FailProgress).ToString() }, { "Label2", TimeHelper.ToStr(DateTime.Now, "yyyyMMddHHmmss") }, { "Label3", FileSizeHelper.GetFileSize(e.FileSize) } });
                RecoverDataToPC();
            }
        }
        /// <summary>
        /// Sets FailTip from _exportFailNum only when it is positive. A zero count leaves any
        /// earlier FailTip, such as the download-failure text, untouched.
        /// </summary>
        private void ExportFailed()
        {
            if (_exportFailNum > 0)
            {
                FailTip = string.Format(AppService.Component.Components.LanSer.GetString("ICR_ExportFailedTip"), _exportFailNum);
            }
        }

        /// <summary>
        /// Wraps File.Copy with overwrite on by default. Any exception from the copy is caught and
        /// discarded, so the caller gets no indication when the copy does not happen.
        /// </summary>
        private void CopyFile(string sourceFileName, string destFileName, bool overwrite = true)
        {
            try
            {
                File.Copy(sourceFileName, destFileName, overwrite);
            }
            catch (Exception)
            {
            }
        }
    }
}
