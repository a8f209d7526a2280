/*
 * Keeps member records and per-path media caches in the shared AnalysisVariable dictionaries, and
 * fills display text on chat sessions and messages. Member data is stored in two levels, first by
 * AppType and then by id. Lookups by id fall back to a substring match on the key, and lookups by
 * name scan every value. Media queries read the file-size, duration and video-image caches first,
 * then probe the file on disk through FileUtil and VideoUtil and cache what they find. Values
 * stored with TryAdd are never overwritten by later TryAdd calls for the same path. SetLastInfo
 * and CompletionInfo turn message content types into localized text through DeviceLanguageUtil.
 */
using System;
using System.Linq;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Extends;
using DeviceProcessor.Models.Constants;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Models.Infos.Interlayers;
using DeviceProcessor.Models.Variables;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DeviceProcessor.Utils
{

    public static class AnalysisUtil
    {
        #region 成员操作 +void AddOrUpldateMemberInfo(AppType appType, string id, MemberInfo member)
        /// <summary>
        /// 添加或更新成员信息
        /// </summary>
        /// <param name="appType">APP类型</param>
        /// <param name="id">ID</param> 
        /// <param name="member">成员信息</param>
        public static void AddOrUpldateMemberInfo(AppType appType, string id, MemberInfo member = null)
        {
            // An empty or null id is ignored and nothing is stored.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            // With no member supplied, a blank record is stored whose name is produced from the
            // id.
            if (member == null)
            {
                member = new MemberInfo();
            }

            // hasName is taken before the generated name is filled in. A generated name is
            // therefore used only for a newly inserted member and never overwrites the name of a
            // member already stored.
            var hasName = !string.IsNullOrEmpty(member.Name);
            if (string.IsNullOrEmpty(member.Name))
            {
                member.Name = GetMemberName(id);
            }

            // For an id that is already known, only a caller-supplied Name and a non-empty HeadImg
            // are merged into the stored record. All other fields of the passed member are
            // dropped.
            if (AnalysisVariable.Members.TryGetValue(appType, out var dics))
            {
                if (dics.TryGetValue(id, out var memberInfo))
                {
                    if (hasName)
                    {
                        memberInfo.Name = member.Name;
                    }
                    if (!string.IsNullOrEmpty(member.HeadImg))
                    {
                        memberInfo.HeadImg = member.HeadImg;
                    }
                }
                else
                {
                    // If another call has already inserted this id, TryAdd fails and the passed
                    // member is discarded.
                    dics.TryAdd(id, member);
                }
            }
            else
            {
                // The first member seen for an appType creates that app's inner dictionary, and
                // the dictionary is registered under the appType.
                dics = new System.Collections.Concurrent.ConcurrentDictionary<string, MemberInfo>();
                dics.TryAdd(id, member);
                AnalysisVariable.Members.TryAdd(appType, dics);
            }
        }
        #endregion

        #region 成员获取 +MemberInfo GetMemberInfo(AppType appType, string id) +(string Id, MemberInfo member) GetMemberInfoByName(AppType appType, string name) +string GetMemberIdByName(AppType appType, string name)
        /// <summary>
        /// 获取成员信息
        /// </summary>
        /// <param name="appType">APP类型</param>
        /// <param name="id">ID</param>
        /// <returns></returns>
        public static MemberInfo GetMemberInfo(AppType appType, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            else
            {
                if (AnalysisVariable.Members.TryGetValue(appType, out var dic))
                {
                    if (dic.TryGetValue(id, out var member))
                    {
                        return member;
                    }
                    else
                    {
                        // When the exact key is missing, the first key that contains id as a
                        // substring is returned, so "abc" can match a stored key "abc@x".
                        // ConcurrentDictionary has no defined enumeration order, so with several
                        // matches which one is returned is not defined.
                        var item = dic.FirstOrDefault(x => x.Key.Contains(id));
                        // FirstOrDefault on no match yields a default KeyValuePair whose Value is
                        // null.
                        if (item.Value != null)
                        {
                            return item.Value;
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// 根据名字获取成员信息
        /// </summary>
        /// <param name="appType">APP类型</param>
        /// <param name="name">名字</param>
        /// <returns></returns>
        public static (string Id, MemberInfo member) GetMemberInfoByName(AppType appType, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return (null, null);
            }

            if (AnalysisVariable.Members.TryGetValue(appType, out var dic))
            {
                // The name must match exactly and case-sensitively. If several members share the
                // name, which one is found depends on enumeration order.
                var model = dic.FirstOrDefault(x => x.Value.Name == name);
                // Stored keys are never empty, so a null Key can only be the default pair returned
                // when nothing matched.
                if (model.Key != null)
                {
                    return (model.Key, model.Value);
                }
            }
            return (null, null);
        }
        /// <summary>
        /// 根据名字获取成员ID
        /// </summary>
        /// <param name="appType">APP类型</param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetMemberIdByName(AppType appType, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (AnalysisVariable.Members.TryGetValue(appType, out var dic))
            {
                // Runs the same search as GetMemberInfoByName but returns only the key.
                var model = dic.FirstOrDefault(x => x.Value.Name == name);
                if (model.Key != null)
                {
                    return model.Key;
                }
            }
            return null;
        }
        #endregion

        #region 成员名字转化 +string GetMemberName(string id)
        /// <summary>
        /// 成员名字转化
        /// </summary>
        /// <param name="id">id</param>
        /// <returns></returns>
        public static string GetMemberName(string id)
        {
            // Only the part before the first '@' is formatted. A null id throws here, which is why
            // callers check for empty ids first.
            string tempId = id.Split('@').First();
            // A 13-character part is grouped 2-3-4-4 with a leading '+', so "1234567890123"
            // becomes "+12 345 6789 0123".
            if (13.Equals(tempId.Length))
            {
                tempId = $"+{tempId.Substring(0, 2)} {tempId.Substring(2, 3)} {tempId.Substring(5, 4)} {tempId.Substring(9, 4)}";
                return tempId;
            }
            else if (11.Equals(tempId.Length))
            {
                // An 11-character part is grouped 3-4-4, so "12345678901" becomes "123 4567 8901".
                tempId = $"{tempId.Substring(0, 3)} {tempId.Substring(3, 4)} {tempId.Substring(7, 4)}";
                return tempId;
            }
            // For any other length the whole original id is returned, including any '@' suffix.
            return id;
        }
        #endregion

        #region 获取文件信息+SetFileSizeAndDuration(string path, long fileSize, long duration)
        public static void SetFileSizeAndDuration(string path, long fileSize, long duration = 0)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Only positive values are cached. TryAdd keeps the first value stored for a path, so
            // later calls that pass a different size or duration have no effect.
            if (fileSize > 0)
            {
                AnalysisVariable.FileSizes.TryAdd(path, fileSize);
            }

            if (duration > 0)
            {
                AnalysisVariable.Durations.TryAdd(path, duration);
            }
        }
        #endregion

        #region 设置图片视频信息 +SetVideoImage(string path, string videoImage)
        public static void SetVideoImage(string path, string videoImage)
        {
            AnalysisVariable.VideoImages.AddOrReplace(path, videoImage);
        }
        #endregion

        #region 获取文件大小 -GetFileSize(string path)

        internal static long GetFileSize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            // A cached size wins over the size on disk. A missing file returns 0 without caching,
            // so its existence is checked again on the next call.
            if (AnalysisVariable.FileSizes.TryGetValue(path, out var fileSize))
            {
                return fileSize;
            }

            if (System.IO.File.Exists(path))
            {
                long size = new System.IO.FileInfo(path).Length;
                AnalysisVariable.FileSizes.TryAdd(path, size);
                return size;
            }
            return 0;
        }
        #endregion

        #region 获取视频信息 +GetDuration(string path, string ext=null)
        public static long GetDuration(string path, string ext = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }
            if (AnalysisVariable.Durations.TryGetValue(path, out var duration))
            {
                return duration;
            }

            // Remote URLs are not probed and report a duration of 0.
            if (path.StartsWith("https://") || path.StartsWith("http://"))
            {
                return 0;
            }

            return GetDurationInfo(path, ext);
        }
        #endregion

        #region 获取图片视频信息 +GetVideoImage(string path, string ext=null)
        public static string GetVideoImage(string path, string ext = null, bool isAutoGet = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (AnalysisVariable.VideoImages.TryGetValue(path, out var image))
            {
                return image;
            }

            if (path.StartsWith("https://") || path.StartsWith("http://"))
            {
                return null;
            }
            // The thumbnail goes next to the source file under the same name with a .jpg
            // extension, so "C:\a\clip.mp4" gives "C:\a\clip.jpg".
            var outPath = System.IO.Path.GetDirectoryName(path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(path) + ".jpg";
            // When isAutoGet is false, the path is returned without extracting or caching
            // anything, so the file may not exist.
            if (isAutoGet)
            {
                // GetVideoInfo swallows I/O and process errors, so the returned path may point to
                // a file that was never written.
                GetVideoInfo(path, outPath, ext);
            }
            return outPath;
        }
        #endregion

        #region 获取视频信息
        #region +GetVideoInfo(string path, string outPath, string ext)
        public static void GetVideoInfo(string path, string outPath, string ext = null)
        {
            // Only IOException, AggregateException and Win32Exception are swallowed below. Any
            // other exception reaches the caller.
            try
            {
                if (string.IsNullOrEmpty(ext))
                {
                    ext = FileUtil.GetExtension(path);
                }

                // A file with no detectable extension is handled like a video, as long as it
                // exists.
                if (string.IsNullOrEmpty(ext))
                {
                    if (System.IO.File.Exists(path))
                    {
                        if (System.IO.File.Exists(outPath))
                        {
                            VideoUtil.GetDuration(path);
                        }
                        else
                        {
                            // The first frame is extracted only when no thumbnail exists yet.
                            // Either way the thumbnail path is cached for the source.
                            VideoUtil.GetVideoFirstFrame(path, outPath);
                        }
                        AnalysisVariable.VideoImages.TryAdd(path, outPath);
                    }
                }
                else
                {
                    var type = FileUtil.GteFileTypeByExtension(ext);
                    // An image serves as its own preview, so the source path is cached as its
                    // image. Media types other than image and video cache nothing.
                    if (type.Equals(MediaType.Image))
                    {
                        AnalysisVariable.VideoImages.TryAdd(path, path);
                    }
                    else if (type.Equals(MediaType.Video))
                    {
                        if (System.IO.File.Exists(path))
                        {
                            if (System.IO.File.Exists(outPath))
                            {
                                VideoUtil.GetDuration(path);
                            }
                            else
                            {
                                VideoUtil.GetVideoFirstFrame(path, outPath);
                            }
                            AnalysisVariable.VideoImages.TryAdd(path, outPath);
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (AggregateException)
            {
            }
            catch (System.ComponentModel.Win32Exception)
            { }
        }
        #endregion

        #region +GetVideoFirstFrame(string path, string outPath)

        public static void GetVideoFirstFrame(string path, string outPath)
        {
            try
            {
                // A cached entry ends the call even if that thumbnail file has since been deleted.
                if (AnalysisVariable.VideoImages.TryGetValue(path, out var temp))
                {
                    return;
                }
                // A thumbnail already on disk is reused and cached without being regenerated.
                if (System.IO.File.Exists(outPath))
                {
                    AnalysisVariable.VideoImages.TryAdd(path, outPath);
                    return;
                }
                VideoUtil.GetVideoFirstFrame(path, outPath);
                AnalysisVariable.VideoImages.TryAdd(path, outPath);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Because the path is not cached, the next
                // call tries again.
                LogUtil.Error("GetVideoFirstFrame", ex);
            }
        }
        #endregion

        #region -long GetDurationInfo(string path, string ext)
        private static long GetDurationInfo(string path, string ext)
        {
            long duration = 0;
            if (string.IsNullOrEmpty(ext))
            {
                ext = FileUtil.GetExtension(path);
            }

            // As in GetVideoInfo, a file whose extension can't be found is probed as if it were
            // media.
            if (string.IsNullOrEmpty(ext))
            {
                if (System.IO.File.Exists(path))
                {
                    duration = VideoUtil.GetDuration(path);
                    // A zero or negative result is not cached, so later calls probe the file
                    // again.
                    if (duration > 0)
                    {
                        AnalysisVariable.Durations.TryAdd(path, duration);
                    }
                }
            }
            else
            {
                var type = FileUtil.GteFileTypeByExtension(ext);
                // Only audio and video files are probed; other types return 0.
                if (type.Equals(MediaType.Audio) || type.Equals(MediaType.Video))
                {
                    if (System.IO.File.Exists(path))
                    {
                        duration = VideoUtil.GetDuration(path);
                        if (duration > 0)
                        {
                            AnalysisVariable.Durations.TryAdd(path, duration);
                        }
                    }
                }
            }
            return duration;
        }
        #endregion
        #endregion

        #region 默认头像相关 InitSessionImage(Dictionary<SessionType, string> sessionImages) ToSessionImage(this SessionType type)
        public static void InitSessionImage(Dictionary<SessionType, string> sessionImages)
        {
            // Only the keys in the argument are written; images already stored for other session
            // types are left in place.
            foreach (var pair in sessionImages)
            {
                AnalysisConstants.SessionImages.AddOrReplace(pair.Key, pair.Value);
            }
        }

        public static string ToSessionImage(this SessionType type)
        {
            // An unknown session type leaves image at its default, so null is returned.
            AnalysisConstants.SessionImages.TryGetValue(type, out var image);
            return image;
        }
        #endregion

        #region 清除非法字符 +RemoveControlChars(this string text)
        /// <summary>
        /// \p{C} covers the Unicode categories Cc, Cf, Cs, Co and Cn. Tabs, newlines and zero-width
        /// format characters are therefore removed as well. A null text makes Regex.Replace throw
        /// ArgumentNullException.
        /// </summary>
        static readonly Regex ControlCharRegex = new Regex(@"[\p{C}]", RegexOptions.Compiled);
        public static string RemoveControlChars(this string text)
        {
            return ControlCharRegex.Replace(text, string.Empty);
        }
        #endregion

        #region 会话最后一条记录信息 +SetLastInfo(AnalysisChatSessionInfo sessionInfo)
        public static void SetLastInfo(AnalysisChatSessionInfo sessionInfo)
        {
            // An empty head image is replaced by the default image for the session type.
            if (string.IsNullOrEmpty(sessionInfo.HeadImg))
            {
                sessionInfo.HeadImg = sessionInfo.SessionType.ToSessionImage();
            }
            else if (!sessionInfo.HeadImg.StartsWith("http://") && !sessionInfo.HeadImg.StartsWith("https://"))
            {
                // A local head-image path that no longer exists on disk is replaced by the
                // default. http and https URLs are kept without being checked.
                if (!System.IO.File.Exists(sessionInfo.HeadImg))
                {
                    sessionInfo.HeadImg = sessionInfo.SessionType.ToSessionImage();
                }
            }
            // OrderBy is a stable sort, so among messages with equal SendTime the one later in the
            // list wins. A null or empty Messages list leaves LastTime and LastMessage unchanged.
            var message = sessionInfo.Messages?.OrderBy(x => x.SendTime).LastOrDefault();
            if (message != null)
            {
                sessionInfo.LastTime = message.SendTime;
                // The raw content is set first and then replaced by a localized label for media,
                // call and location types.
                sessionInfo.LastMessage = message.Content;
                switch (message.ContentType)
                {
                    case ChatContentType.Image:
                    case ChatContentType.Sticker:
                    case ChatContentType.Emoji:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("Photo");
                        break;
                    case ChatContentType.Video:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("Video");
                        break;
                    case ChatContentType.Location:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("Location");
                        break;
                    case ChatContentType.Audio:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("Voice");
                        break;
                    case ChatContentType.File:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("Attachment");
                        break;
                    case ChatContentType.ContactCard:
                        // A contact card keeps its content after the localized label, giving a
                        // result such as "label:content".
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("ContactPerson") + ":" + message.Content;
                        break;
                    case ChatContentType.AudioCall:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("AudioCall");
                        break;
                    case ChatContentType.VideoCall:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("VideoCall");
                        break;
                    case ChatContentType.None:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("NotSupportedMessageType");
                        break;
                    case ChatContentType.ShareLocation:
                        sessionInfo.LastMessage = DeviceLanguageUtil.ToLanguage("ShareLocation");
                        break;
                    default:
                        // Text and any type without a label here keep the raw content.
                        sessionInfo.LastMessage = message.Content;
                        break;
                }
            }
        }
        #endregion

        #region +SetFileInfo(AnalysisChatMessageInfo messageInfo, long fileSize, long duration)
        public static void SetFileInfo(AnalysisChatMessageInfo messageInfo, long fileSize, long duration = 0)
        {
            // Without a MediaBackup path nothing is cached and the message is not reclassified.
            if (string.IsNullOrEmpty(messageInfo.MediaBackup))
            {
                return;
            }
            switch (messageInfo.ContentType)
            {
                case ChatContentType.Image:
                case ChatContentType.Audio:
                    // Size and duration are cached under the MediaBackup path, so later
                    // GetFileSize or GetDuration calls for that path read the cache instead of the
                    // disk.
                    SetFileSizeAndDuration(messageInfo.MediaBackup, fileSize, duration);
                    if (ChatContentType.Audio.Equals(messageInfo.ContentType) && duration <= 0)
                    {
                        Task.Run(() => { return messageInfo.Duration; });
                    }
                    break;
                case ChatContentType.Video:
                    SetFileSizeAndDuration(messageInfo.MediaBackup, fileSize, duration);
                    Task.Run(() => { return messageInfo.VideoImage; });
                    if (duration <= 0) Task.Run(() => { return messageInfo.Duration; });
                    break;
                case ChatContentType.Sticker:
                    SetFileSizeAndDuration(messageInfo.MediaBackup, fileSize, duration);
                    break;
                case ChatContentType.File:
                    SetFileSizeAndDuration(messageInfo.MediaBackup, fileSize, duration);
                    // The extension comes from RelativePath first; Path.GetExtension returns it
                    // with the dot, as in ".mp4". If that gives nothing, it is detected from the
                    // MediaBackup file.
                    var ext = string.IsNullOrEmpty(messageInfo.RelativePath) ? null : System.IO.Path.GetExtension(messageInfo.RelativePath);
                    if (string.IsNullOrEmpty(ext))
                    {
                        ext = FileUtil.GetExtension(messageInfo.MediaBackup);
                    }
                    if (!string.IsNullOrEmpty(ext))
                    {
                        // A file recognized as an image or video is reclassified, and every other
                        // type stays File. The reclassification happens after caching, so this
                        // call schedules no thumbnail or duration work for it.
                        switch (FileUtil.GteFileTypeByExtension(ext))
                        {
                            case MediaType.Image:
                                messageInfo.ContentType = ChatContentType.Image;
                                break;
                            case MediaType.Video:
                                messageInfo.ContentType = ChatContentType.Video;
                                break;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 完善消息内容信息 +CompletionInfo(AnalysisChatMessageInfo messageInfo, string name1, string name2)
        public static void CompletionInfo(AnalysisChatMessageInfo messageInfo, string name1, string name2)
        {
            // The localization key is the enum member name, and the localized template receives
            // zero, one or two names depending on the group below.
            switch (messageInfo.ContentType)
            {
                // These templates take no arguments.
                case ChatContentType.GroupBecomeAdmin:
                case ChatContentType.GroupRemoveAdmin:
                case ChatContentType.GroupParticiPantsChanged:
                case ChatContentType.GroupByMessagingGroupAdmins:
                case ChatContentType.GroupParticipantsJoinCommunity:
                case ChatContentType.NyoneCanJoinGroup:
                    messageInfo.Content = DeviceLanguageUtil.ToLanguage(messageInfo.ContentType.ToString());
                    break;

                // These templates get name1 as their single argument.
                case ChatContentType.GroupAdd:
                case ChatContentType.GroupLeft:
                case ChatContentType.GroupCreateGroupNotice:
                case ChatContentType.GroupChangeDescription:
                case ChatContentType.GroupChangeProfile:
                case ChatContentType.GroupAddByLink:
                case ChatContentType.GroupEditOnlyAdmin:
                case ChatContentType.GroupEditAllowAll:
                case ChatContentType.GroupSendOnlyAdmin:
                case ChatContentType.GroupSendAllowAll:
                case ChatContentType.Unsend:
                case ChatContentType.AlreadyJoin:
                case ChatContentType.BecomeCommunityAdmin:
                case ChatContentType.RemoveGroupFromCommunity:
                case ChatContentType.Circulars:
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage(messageInfo.ContentType.ToString()), name1);
                    break;
                // These templates get name1 and name2 as their two arguments.
                case ChatContentType.GroupChangeGroupName:
                case ChatContentType.GroupCreateGroup:
                case ChatContentType.GroupRemoveMember:
                case ChatContentType.InviteContact:
                case ChatContentType.AddGroup:
                case ChatContentType.DeactivatedCommunity:
                case ChatContentType.AddGroupAndAddCommunity:
                case ChatContentType.RemoveGroup:
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage(messageInfo.ContentType.ToString()), name1, name2);
                    break;
                case ChatContentType.ChangeGroupName:
                    // ChangeGroupName, DeleteContact and ContactLeave reuse the templates of other
                    // content types instead of their own keys.
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage("GroupChangeGroupName"), name1, name2);
                    break;
                case ChatContentType.DeleteContact:                  
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage("GroupRemoveMember"), name1, name2);
                    break;                
                case ChatContentType.ContactLeave:
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage("GroupLeft"), name1);
                    break;                                
                case ChatContentType.GroupSelfAdd:
                    // For GroupSelfAdd the GroupAdd template is filled with the localized word for
                    // "You" instead of name1.
                    messageInfo.Content = string.Format(DeviceLanguageUtil.ToLanguage("GroupAdd"), DeviceLanguageUtil.ToLanguage("You"));
                    break;
                case ChatContentType.MessageDeleted:
                    // A deleted message keeps its content but becomes Text with SendState Delete.
                    messageInfo.ContentType = ChatContentType.Text;
                    messageInfo.SendState = SendState.Delete;
                    break;
                case ChatContentType.ShareLocation:
                    messageInfo.Content = DeviceLanguageUtil.ToLanguage("ShareLocation");
                    break;
                // All other content types leave the message unchanged.
                default: break;
            }
        }
        #endregion
    }
}
