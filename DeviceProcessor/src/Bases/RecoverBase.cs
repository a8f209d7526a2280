/*
 * Copies recovered chat sessions and media attachments from backup paths into output folders, and
 * reports progress, counts and errors through events. StartRecover drives a run. It first calls
 * RecoverChat when ChatDatas has entries, which builds an HTML viewer folder with paged
 * per-session JSON files and a session list. It then calls RecoverAttachment when MediaDatas has
 * entries, which sorts each media file into the image, audio, video or document directory. The
 * per-type success and failure counters, CurrentProgress and ErrorMessages are shared state
 * updated during the run. StopRecover sets IsStop, which the attachment loop checks before each
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Interfaces;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Models.Infos.Interlayers;
using DeviceProcessor.Utils;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// Chat Data Recover
    /// </summary>
    public class RecoverBase : IRecover
    {
        /// <summary>
        /// Kind of data this recoverer handles; the base class gives it no setter, so it reports
        /// the enum's default value unless a subclass overrides it.
        /// </summary>
        public virtual RecoverDataType Type { get; }

        #region Parameter

        /// <summary>
        /// Chat file name
        /// </summary>
        public string ChatFileName { get; set; }

        /// <summary>
        /// Location of saved chat records（directory）
        /// </summary>
        public string ChatPath { get; set; }

        /// <summary>
        /// Save the path of the video data file（directory）
        /// </summary>
        public string VideoPath { get; set; }

        /// <summary>
        /// Save the path of the image data file（directory）
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Save the path of the voice data file（directory）
        /// </summary>
        public string AudioPath { get; set; }

        /// <summary>
        /// Save the path of the file data file（directory）
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Chat title
        /// </summary>
        public string HtmlTitle
        { 
            // RecoverChat substitutes this value for the literal text HtmlTitle in the index.html
            // template.
            get;set;
        }
        /// <summary>
        /// Tips
        /// </summary>
        public string HtmlTip
        {
            get;set;
        }

        /// <summary>
        /// Chat resolution result
        /// </summary>
        public List<AnalysisChatInfo> ChatDatas { get; set; }

        /// <summary>
        /// List of resolved media file data
        /// </summary>
        public List<AnalysisMediaInfo> MediaDatas { get; set; }

        /// <summary>
        /// Current number of file recoveries
        /// </summary>
        public int CurrentProgress { get; set; }

        /// <summary>
        /// The total number of restored files
        /// </summary>
        public int TotalProgress { get; set; }

        /// <summary>
        /// Whether to stop recover
        /// </summary>
        public bool IsStop { get; protected set; }

        /// <summary>
        /// Chat data failed recovery
        /// </summary>
        public int SessionFailNum
        { get;protected set;
        }

        /// <summary>
        /// Chat data recovered successfully
        /// </summary>
        public int SessionSuccessNum
        {
            get;protected set;
        }

        /// <summary>
        /// Picture data Recovery failed
        /// </summary>
        public int ImageFailNum
        {
            get;protected set;
        }

        /// <summary>
        /// Picture data recovery succeeded
        /// </summary>
        public int ImageSuccessNum
        {
            get;protected set;
        }

        /// <summary>
        /// Video data recovery failed
        /// </summary>
        public int VideoFailNum
        {
            get;protected set;
        }

        /// <summary>
        /// Video data recovered successfully
        /// </summary>
        public int VideoSuccessNum
        {
            get;protected set;
        }
        
        /// <summary>
        /// Voice data recovery failed
        /// </summary>
        public int AudioFailNum
        {
            get;protected set;
        }

        /// <summary>
        /// Voice data recovery succeeded
        /// </summary>
        public int AudioSuccessNum
        {
            get;protected set;
        }

        /// <summary>
        /// File data recovery failed
        /// </summary>
        public int FileFailNum
        {
            get;protected set;
        }

        /// <summary>
        /// File data recovery succeeded
        /// </summary>
        public int FileSuccessNum
        {
            get;protected set;
        }

        /// <summary>
        /// total fail
        /// </summary>
        public int TotalFail
        {
            get
            {
                // Sum of the five per-type failure counters; for example, 2 image and 1 video
                // failures give 3.
                return SessionFailNum +ImageFailNum + VideoFailNum + AudioFailNum + FileFailNum;
            }
        }
        
        /// <summary>
        /// total success
        /// </summary>
        public int TotalSuccess
        {
            get
            {
                // Sum of the five per-type success counters; RecoverChat adds one session per
                // exported session and RecoverAttachment adds one per copied file.
                return SessionSuccessNum + ImageSuccessNum + VideoSuccessNum + AudioSuccessNum + FileSuccessNum;
            }
        }

        /// <summary>
        /// Backing flag for IsRecoverEnd; it is cleared at the start of StartRecover and set again
        /// only when both phases finish or the thread is aborted.
        /// </summary>
        bool isRecoverEnd;
		/// <summary>
        /// Whether recovery has ended
        /// </summary>
        public bool IsRecoverEnd {
            get {
                return isRecoverEnd;
            }
        }

        /// <summary>
        /// Start time
        /// </summary>
        protected DateTime StartTime { get; set; }

        /// <summary>
        /// End time
        /// </summary>
        protected DateTime EndTime { get; set; }

        /// <summary>
        /// Time spent
        /// </summary>
        public TimeSpan Take { get { return EndTime - StartTime; } }

        /// <summary>
        /// Error Message
        /// </summary>
        public List<string> ErrorMessages { get; set; } = new List<string>();

        /// <summary>
        /// Failures of this run: the error messages recorded above
        /// </summary>
        public List<string> FailInfo => ErrorMessages;

        /// <summary>
        /// Number of chat sessions selected for recovery
        /// </summary>
        public int SelectedChatDataNum => ChatDatas?.Sum(x => x.Sessions.Count) ?? 0;

        /// <summary>
        /// Callbacks passed to StartRecover are combined here with +=, so each call adds its
        /// delegate to those of earlier calls rather than replacing them.
        /// </summary>
        protected Action WriteHtml;

        #endregion

        #region Operate

        /// <summary>
        /// Start recovery
        /// </summary>
        public virtual void StartRecover(Action writeHtml = null)
        {
            try
            {
                // Cleared so observers see the run as active, even when an earlier run on this
                // instance had ended.
                isRecoverEnd = false;
                // Take is EndTime minus StartTime, so it is meaningful only after a run reaches
                // one of the EndTime assignments below.
                StartTime = DateTime.Now;
                if (writeHtml != null) {
                     WriteHtml += writeHtml;
                }
                // Chat export runs before attachments, and each phase is skipped when its list is
                // null or empty.
                if (ChatDatas?.Count > 0)
                {
                    RecoverChat();
                }

                if (MediaDatas?.Count > 0)
                {
                    RecoverAttachment();
                }
                // Reached only when neither phase threw; an exception from either phase skips
                // these two lines.
                isRecoverEnd = true;
                EndTime = DateTime.Now;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // On thread abort the run is marked ended and the end event fires here; the
                // runtime rethrows ThreadAbortException at the end of this catch block, so the
                // code after the try does not run in that case.
                isRecoverEnd = true;
                EndTime = DateTime.Now;
                recoverEndEvent?.Invoke(this);
            }
            catch (Exception e)
            {
                // Any other failure, including the path checks and the ExternalDiskDisconnection
                // exception thrown by the phases, is reported through the error event, and
                // isRecoverEnd stays false with EndTime unchanged.
                recoverErrorEvent?.Invoke(this, e);
            }
            // Repeated messages, such as the same copy error for many files, are collapsed into a
            // new list; FailInfo reads the property each time, so it sees the new list.
            ErrorMessages = ErrorMessages.Distinct().ToList();
            // When StopRecover was called, it has already raised the end event, so the event is
            // not raised a second time here.
            if (!IsStop)
            {
                recoverEndEvent?.Invoke(this);
            }
        }

        /// <summary>
        /// Stop recovery
        /// </summary>
        public void StopRecover()
        {
            // The attachment loop checks this flag before each item and returns early; RecoverChat
            // does not check it.
            IsStop = true;
            // Raised at once on the calling thread, not when the recovery loop actually exits.
            recoverEndEvent?.Invoke(this);
        }
        /// <summary>
        /// Chat data conversion map
        /// </summary>
        public readonly Dictionary<ChatContentType, string> _chatTypes = new Dictionary<ChatContentType, string>()
        {
            {ChatContentType.Text,"text"},
            {ChatContentType.Image,"photo"},
            {ChatContentType.Sticker,"photo"},
            {ChatContentType.Emoji,"photo"},
            {ChatContentType.BuiltImage,"photo"},
            {ChatContentType.Video,"video"},
            {ChatContentType.Location,"location"},
            {ChatContentType.Audio,"audio"},
            {ChatContentType.File,"document"},
            {ChatContentType.ContactCard,"contact"},
            {ChatContentType.Url,"text"},
            {ChatContentType.AudioCall,"voiceCall"},
            {ChatContentType.VideoCall,"videoCall"},
            {ChatContentType.None,"text"}
        };
        /// <summary>
        /// System message type
        /// </summary>
        public readonly List<ChatContentType> _systemInfos = new List<ChatContentType>()
        {
            ChatContentType.GroupChangeGroupName,
            ChatContentType.GroupAdd,
            ChatContentType.GroupLeft,
            ChatContentType.GroupCreateGroupNotice,
            ChatContentType.GroupCreateGroup,
            ChatContentType.GroupChangeDescription,
            ChatContentType.GroupChangeProfile,
            ChatContentType.GroupRemoveMember,
            ChatContentType.AlreadyJoin,
            ChatContentType.AddGroup,
            ChatContentType.BecomeCommunityAdmin,
            ChatContentType.DeactivatedCommunity,
            ChatContentType.AddGroupAndAddCommunity,
            ChatContentType.GroupParticiPantsChanged,
            ChatContentType.GroupByMessagingGroupAdmins,
            ChatContentType.GroupParticipantsJoinCommunity,
            ChatContentType.RemoveGroupFromCommunity,
            ChatContentType.RemoveGroup,
            ChatContentType.NyoneCanJoinGroup,
            ChatContentType.SystemMessage,
        };
        /// <summary>
        /// Restore chat data
        /// </summary>
        protected virtual void RecoverChat()
        {
            // ChatPath must be set; an empty value throws, which StartRecover turns into the error
            // event.
            if (string.IsNullOrEmpty(this.ChatPath))
            {
                throw new Exception("ChatPath is null");
            }
            if(!Directory.Exists(ChatPath))
            {
                Directory.CreateDirectory(ChatPath);
            }
           
            //index.html
          var indexPath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Htmls\index.html");
            // The viewer page is written only when the template exists in the application's
            // Resources\Htmls folder, with the literal text HtmlTitle replaced by the HtmlTitle
            // property.
            if (File.Exists(indexPath))
            {
                var indexContent = FileUtil.ReadAllText(indexPath,FileUtil.UTF8);
                indexContent = indexContent.Replace("HtmlTitle", this.HtmlTitle);
                File.WriteAllText(Path.Combine(ChatPath, "index.html"), indexContent);
            }
            // Static viewer images, including the default headshots referenced below, are copied
            // into ChatPath\images.
            var cssImagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Htmls\images");
            if (Directory.Exists(cssImagesPath))
            {
                string imagesPath = Path.Combine(ChatPath, "images");
                if (!Directory.Exists(imagesPath))
                {
                    Directory.CreateDirectory(imagesPath);
                }
                FileUtil.CopyFolder(cssImagesPath, imagesPath, true);
            }
            // The viewer shell is written even when there is nothing to export; only the JSON and
            // media output is skipped.
            if (this.ChatDatas == null || 0.Equals(ChatDatas.Count))
            {
                return;
            }
            // Json holds one or more page files per session, and media holds copied attachments
            // referenced by LocalPath and ThumbPath.
            string jsonPath = Path.Combine(ChatPath, "Json");
            if (!Directory.Exists(jsonPath))
            {
                Directory.CreateDirectory(jsonPath);
            }
            var jsonMediaPath = Path.Combine(ChatPath, "media");
            if (!Directory.Exists(jsonMediaPath))
            {
                Directory.CreateDirectory(jsonMediaPath);
            }

            // Session summary list, written to chatContent.json after all sessions are processed.
            var chatDataList = new RecoverChatInfo
            {
                List = new List<RecoverSessionInfo>(),
            };

            // Numbers sessions across all ChatDatas entries and names their JSON files, so a page
            // file matches the Id in the session list.
            int sessionId = 0;
            // Messages per JSON page.
            var messageNumber = 100;
            int messageCount = 0;
            foreach (var item in ChatDatas)
            {
                // The second OrderByDescending re-sorts the whole sequence; because LINQ ordering
                // is stable, deleted sessions come first, and each group is ordered by newest
                // LastTime first.
                foreach(var session in item.Sessions.OrderByDescending(x => x.LastTime).OrderByDescending(x=>x.IsDelete).ToList())
                {
                    var recoverSessionInfo = new RecoverSessionInfo();
                    recoverSessionInfo.Id = sessionId;
                    // When the session has no HeadImg, this falls back to a bundled headshot from
                    // the copied images folder: the group image for Group sessions and the person
                    // image otherwise.
                    recoverSessionInfo.Avatar = !string.IsNullOrEmpty(session.HeadImg) ? session.HeadImg :
                        SessionType.Group.Equals(session.SessionType) ? "images/GroupHeadshot.png" : "images/PersonHeadshot.png";
                    recoverSessionInfo.Time = session.LastTime.ToString("yyyy-MM-dd HH:mm:ss");
                    recoverSessionInfo.Msg = session.LastMessage;
                    // Only Normal sessions are labelled personal; every other session type, not
                    // just Group, is labelled group.
                    recoverSessionInfo.Type = SessionType.Normal.Equals(session.SessionType) ? "personal" : "group";
                    recoverSessionInfo.Total = session.Messages.Count;
                    recoverSessionInfo.Name = session.Title;
                    recoverSessionInfo.Delete = session.IsDelete;
                    chatDataList.List.Add(recoverSessionInfo);

                    // Ceiling division: 250 messages give 2 full pages plus 1 for the remaining
                    // 50, so 3 pages; 100 messages give exactly 1; an empty session gives 0 and
                    // writes no page file.
                    messageCount = session.Messages.Count / messageNumber;
                    if (session.Messages.Count % messageNumber > 0)
                    {
                        messageCount++;
                    }
                    for (int j = 0; j < messageCount; j++)
                    {
                        // Page j holds messages j*100 through j*100+99, in the session's existing
                        // order.
                        var messageDatas = session.Messages.Skip(j * messageNumber).Take(messageNumber).ToList();
                        var list = new RecoverMessageInfo
                        {
                            Head = new RecoverMessageHeadInfo { Name = recoverSessionInfo .Name, Member = new List<string>() { "" } },
                            Body=new List<RecoverMessageBodyInfo>(),
                        };
                        foreach (var messageDataInfo in messageDatas)
                        {
                            RecoverMessageBodyInfo body = new RecoverMessageBodyInfo();
                            // System events such as group membership changes get an empty type;
                            // other content types map through _chatTypes, and unmapped ones are
                            // treated as text.
                            body.Type = _systemInfos.Contains(messageDataInfo.ContentType)?"": ChatContentTypeToType(messageDataInfo.ContentType);
                            body.Avatar = recoverSessionInfo.Avatar;
                            body.SendName = messageDataInfo.SendName;
                            // System events are centred, the device owner's messages go right and
                            // all others go left.
                            body.Position = _systemInfos.Contains(messageDataInfo.ContentType) ? "conter" : messageDataInfo.IsMe ? "right" : "left";
                            body.Time = messageDataInfo.SendTime.ToString("yyyy-MM-dd HH:mm:ss");
                            // Media with a positive Duration shows it formatted as a time span;
                            // otherwise the message content is shown instead.
                            body.MediaTime = messageDataInfo.Duration <= 0 ? messageDataInfo.Content : DateTimeUtil.GetTimeSpan(messageDataInfo.Duration);
                            body.MediaSize =FileUtil.GetFileSize(messageDataInfo.FileSize);
                            // Working file name: Content first, else the file name of MediaBackup,
                            // else empty. It builds LocalPath before being reset to Content
                            // further down.
                            body.MediaName = messageDataInfo.Content;
                            if (string.IsNullOrEmpty(body.MediaName))
                            {
                                body.MediaName = FileUtil.GetFileName (messageDataInfo?.MediaBackup) ?? "";
                            }

                            bool isMediaSource = false;
                            // Only photo, video and location bodies are treated as media sources;
                            // the kind of file in MediaBackup, not the message type, picks the
                            // naming branch.
                            if (body.Type == "photo" || body.Type == "video" || body.Type == "location")
                            {
                                isMediaSource = true;
                                var type = FileUtil.GteFileType(messageDataInfo.MediaBackup);
                                switch (type)
                                {
                                    case MediaType.Image:
                                        try
                                        {
                                            // Image backups get a sanitized name with a .png
                                            // extension, so IMG_01.jpeg becomes IMG_01.png; the
                                            // later copy step writes the backup under that name.
                                            body.MediaName = Path.GetFileNameWithoutExtension(FileUtil.RemoveInvalidChar(body.MediaName)) + ".png";
                                        }
                                        catch (Exception ex)
                                        {
                                            // The name is logged and the exception rethrown, which
                                            // aborts RecoverChat and reaches StartRecover's error
                                            // handler.
                                            LogUtil.Info("RecoverChat ex: " + body.MediaName+", "+ex.ToString());
                                            throw;
                                        }


                                        break;
                                    case MediaType.Video:
                                        // Video messages copy their thumbnail image into media and
                                        // use its name as MediaName, so LocalPath and ThumbPath
                                        // point at the thumbnail, not the video.
                                        var mediaVideoImaePath = Path.Combine(ChatPath, "media", FileUtil.RemoveInvalidChar(PathUtil.GetFileName(messageDataInfo.VideoImage)));
                                        FileUtil.Copy(messageDataInfo.VideoImage, mediaVideoImaePath, false);
                                        body.MediaName = PathUtil.GetFileName(messageDataInfo.VideoImage);

                                        // The video itself is copied separately under its own
                                        // sanitized backup name; when that name has no extension,
                                        // Content's extension is appended.
                                        var path = Path.Combine(ChatPath, "media", FileUtil.RemoveInvalidChar(PathUtil.GetFileName(messageDataInfo.MediaBackup)));
                                        if (!FileUtil.HasExtension(path))
                                        {
                                            path += PathUtil.GetExtension(messageDataInfo.Content);
                                        }
                                        FileUtil.Copy(messageDataInfo.MediaBackup, path, false);
                                        break;
                                }
                            }


                            // Both paths are relative to ChatPath, use a backslash separator and
                            // point at the same file.
                            body.LocalPath = "media\\" + (body.MediaName == null ? null : FileUtil.RemoveInvalidChar(body.MediaName));
                            body.ThumbPath = "media\\" + (body.MediaName == null ? null : FileUtil.RemoveInvalidChar(body.MediaName));

                            // The display name reverts to Content after the paths are fixed, so
                            // the viewer shows the original text while linking to the derived
                            // file.
                            if (!string.IsNullOrEmpty(messageDataInfo.Content))
                            {
                                body.MediaName = messageDataInfo.Content;
                            }

                            body.Delete = SendState.Delete.Equals(messageDataInfo.SendState);
                            body.Identifier = "";
                            body.Msg = messageDataInfo.Content;

                            // Absolute target for the attachment copy, resolved under ChatPath.
                            var mediaPath = Path.Combine(ChatPath, body.LocalPath);

                            if (isMediaSource)
                            {
                                LogUtil.Info(mediaPath);
                                LogUtil.Info(messageDataInfo.MediaBackup);
                            }

                            // The backup is copied into media only when the source exists and the
                            // target does not; when the video branch's thumbnail copy already
                            // created this path, the step is skipped.
                            if (!string.IsNullOrEmpty(messageDataInfo.MediaBackup) && File.Exists(messageDataInfo.MediaBackup)
                                && !File.Exists(mediaPath))
                            {
                                    LogUtil.Info("Copy");
                                FileUtil.Copy(messageDataInfo.MediaBackup, mediaPath, false);
                            }
                            // Location messages fall back to the shared placeholder when
                            // ThumbPath, a relative path, does not resolve to an existing file.
                            if (!File.Exists(body.ThumbPath)  && messageDataInfo.ContentType == ChatContentType.Location)
                            {
                                body.LocalPath = "media\\Location.png";
                                body.ThumbPath = "media\\Location.png";
                            }
                            // Text is HTML-encoded before the line-break markup is added, so only
                            // the inserted tags are live markup.
                            if ("text".Equals(body.Type))
                            {
                                body.Msg = System.Net.WebUtility.HtmlEncode(body.Msg);
                                var sc = body.Msg?.Split('\n');
                                if (sc?.Length > 1)
                                {
                                    StringBuilder content = new StringBuilder();
                                    for (int i = 0; i < sc.Length; i++)
                                    {
                                        // The first line is kept as is and each later line is
                                        // wrapped, so a, b, c on three lines becomes
                                        // a<br>b</br><br>c</br>.
                                        content.Append(0.Equals(i) ? sc[i] : "<br>" + sc[i] + "</br>");
                                    }

                                    body.Msg = content.ToString();
                                }
                            }
                            list.Body.Add(body);
                        }
                        // A single-page session is written as {sessionId}.json and a multi-page
                        // one as {sessionId}-{j}.json; the JSON is wrapped in a
                        // contentCallbackFunc call so the viewer can load it as a script.
                        File.WriteAllText(Path.Combine(jsonPath, 1.Equals(messageCount) ? $"{sessionId}.json" : $"{sessionId}-{j}.json"),
                            "contentCallbackFunc(" + JsonUtil.ToJson(list) + ")");
                    }
                    sessionId++;
                    // Counted after all pages of the session are written; an exception in any page
                    // propagates before this line, so that session is not counted.
                    this.SessionSuccessNum++;
                }
            }
            // The session list is written once at the end, wrapped in listCallbackFunc; an
            // exception earlier in the loop means this file is not written.
            File.WriteAllText(Path.Combine(this.ChatPath, "chatContent.json"),
                "listCallbackFunc(" + JsonUtil.ToJson(chatDataList) + ")");
        }
        /// <summary>
        /// Chat data type conversion
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string ChatContentTypeToType(ChatContentType type) {
            // Returns the viewer type string, with text for any content type missing from
            // _chatTypes.
            if (_chatTypes.ContainsKey(type)) {
                return _chatTypes[type];
            }
            return "text";
        }

        /// <summary>
        /// Whether the chat message has a file
        /// </summary>
        private bool ChatDatasIsHasFile()
        {
            // Scans every message of every session and returns true at the first one with a
            // non-empty MediaBackup.
            if (ChatDatas == null) return false;
            foreach (var item in ChatDatas)
            {
                foreach (var session in item.Sessions)
                {
                    foreach (var message in session.Messages)
                    {
                        if (!  string.IsNullOrEmpty(message.MediaBackup))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Export attachment archive
        /// </summary>
        protected virtual void RecoverAttachment()
        {
            // All four target paths must be set even when MediaDatas holds no item of that type;
            // the first empty one throws.
            if (string.IsNullOrEmpty(this.VideoPath))
            {
                throw new Exception("VideoPath is null");
            }
            if (string.IsNullOrEmpty(this.ImagePath))
            {
                throw new Exception("ImagePath is null");
            }
            if (string.IsNullOrEmpty(this.AudioPath))
            {
                throw new Exception("AudioPath is null");
            }
            if (string.IsNullOrEmpty(this.FilePath))
            {
                throw new Exception("FilePath is null");
            }

            // Each directory is created only when at least one item of its media type exists, so
            // unused types leave no empty folder.
            if (this.MediaDatas != null && this.MediaDatas.Count > 0)
            {
                if (!Directory.Exists(ImagePath))
                {
                    if (MediaDatas.FirstOrDefault(x => x.MediaType == MediaType.Image) != null)
                    {
                        Directory.CreateDirectory(ImagePath);
                    }
                }
                if (!Directory.Exists(AudioPath))
                {
                    if (MediaDatas.FirstOrDefault(x => x.MediaType == MediaType.Audio) != null)
                    {
                        Directory.CreateDirectory(AudioPath);
                    }
                }
                if (!Directory.Exists(VideoPath))
                {
                    if (MediaDatas.FirstOrDefault(x => x.MediaType == MediaType.Video) != null)
                    {
                        Directory.CreateDirectory(VideoPath);
                    }
                }
                if (!Directory.Exists(FilePath))
                {
                    if (MediaDatas.FirstOrDefault(x => x.MediaType == MediaType.Document) != null)
                    {
                        Directory.CreateDirectory(FilePath);
                    }
                }
            }

            string targetPath = null;
            foreach (var item in MediaDatas)
            {
                //Stop
                if (IsStop)
                {
                    // Checked before each item; files already copied stay in place, and no
                    // progress is reported for the skipped remainder.
                    return;
                }
                // Items whose backup file is missing are skipped without counting as success or
                // failure and without a progress step.
                if (File.Exists(item.BackupPath))
                {
                    switch (item.MediaType)
                    {
                        case MediaType.Image:
                            targetPath = ImagePath;
                            break;
                        case MediaType.Audio:
                            targetPath = AudioPath;
                            break;
                        case MediaType.Video:
                            targetPath = VideoPath;
                            break;
                        case MediaType.Document:
                            targetPath = FilePath;
                            break;
                    }
                    // Name choice: the last segment of MediaName, else the file name of
                    // RelativePath, else that of BackupPath.
                    var mediaName = GetLeafName(item.MediaName);
                    var fileName = !string.IsNullOrEmpty(mediaName) ? mediaName : string.IsNullOrEmpty(item.RelativePath) ? 
                        FileUtil.GetFileName(item.BackupPath) :
                        FileUtil.GetFileName(item.RelativePath);
                    // Images without an extension get .jpg, while other types keep the name as is.
                    if (!Path.HasExtension(fileName)&&MediaType.Image.Equals(item.MediaType)) {
                        fileName += ".jpg";

                    }
                    var filePath = targetPath + "\\" + fileName;


                    // A target directory that is missing at this point throws and ends the whole
                    // attachment phase, instead of counting one failure.
                    if (Directory.Exists(targetPath))
                    {
                        try
                        {
                            // Picks a free numbered name, so earlier output with the same name is
                            // not overwritten.
                            filePath = this.CheckPath(filePath);
                            FileUtil.Copy(item.BackupPath, filePath, false);
                            switch (item.MediaType)
                            {
                                case MediaType.Image:
                                    this.ImageSuccessNum++;
                                    break;
                                case MediaType.Audio:
                                    this.AudioSuccessNum++;
                                    break;
                                case MediaType.Video:
                                    this.VideoSuccessNum++;
                                    break;
                                case MediaType.Document:
                                    this.FileSuccessNum++;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A copy failure is recorded and counted for its type, and the loop
                            // continues with the next item.
                            this.ErrorMessages.Add(ex.Message);
                            switch (item.MediaType)
                            {
                                case MediaType.Image:
                                    this.ImageFailNum++;
                                    break;
                                case MediaType.Audio:
                                    this.AudioFailNum++;
                                    break;
                                case MediaType.Video:
                                    this.VideoFailNum++;
                                    break;
                                case MediaType.Document:
                                    this.FileFailNum++;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("ExternalDiskDisconnection");
                    }
                    // One progress step per existing backup, whether its copy succeeded or failed.
                    this.RecoverProgress();
                }
            }

        }
        /// <summary>
        /// Last segment of a name that may contain folder separators
        /// </summary>
        private static string GetLeafName(string name)
        {
            // Null or empty names are returned unchanged, so the caller falls back to the other
            // name sources.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            // Both separators are accepted, so a\b/c.mp4 yields c.mp4, and a name ending in a
            // separator yields an empty leaf.
            var index = name.LastIndexOfAny(new[] { '\\', '/' });
            var leaf = index < 0 ? name : name.Substring(index + 1);
            // Dot segments yield empty, so the caller falls back instead of producing a path that
            // refers to the folder itself or its parent.
            return leaf == "." || leaf == ".." ? string.Empty : leaf;
        }

        /// <summary>
        /// Check save file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string CheckPath(string path)
        {
            // Appends (1), (2) and so on before the extension until a free name is found: with
            // photo.jpg and photo(1).jpg present, photo(2).jpg is returned; a path that does not
            // exist is returned unchanged.
            if (File.Exists(path))
            {
                var directory = Path.GetDirectoryName(path);
                var name = Path.GetFileNameWithoutExtension(path);
                var ext = Path.GetExtension(path);
                var index = 1;
                while (true)
                {
                    path = Path.Combine(directory, $"{name}({index}){ext}");
                    if (!File.Exists(path))
                    {
                        break;
                    }
                    index++;
                }
            }

            return path;
        }

        /// <summary>
        /// Obtain the total number of items to be restored
        /// </summary>
        public int GetFileTotalNumber()
        {
            // Recomputed from scratch as one unit per session plus one per media item, so 2
            // entries with 3 and 4 sessions plus 10 media files give 17.
            this.TotalProgress = 0;
            if (this.ChatDatas?.Count > 0)
            {
                foreach (var item in this.ChatDatas)
                {
                    foreach (var session in item.Sessions)
                    {
                        TotalProgress++;
                    }
                }
            }
            if (this.MediaDatas?.Count > 0)
            {
                this.TotalProgress += MediaDatas.Count;
            }
            return this.TotalProgress;
        }

        /// <summary>
        /// Display recovery progress
        /// </summary>
        public event Action<int, int, bool> RecoverProgressEvent { add { recoverProgressEvent += value; } remove { recoverProgressEvent -= value; } }
        /// <summary>
        /// Private delegate fields behind the public events let this class invoke them, while
        /// outside code can only add and remove handlers.
        /// </summary>
        event Action<int, int, bool> recoverProgressEvent;

        /// <summary>
        /// End of restoration message
        /// </summary>
        public event Action<object> RecoverEndEvent { add { recoverEndEvent += value; } remove { recoverEndEvent -= value; } }
        event Action<object> recoverEndEvent;

        /// <summary>
        /// Recovery error reporting method
        /// </summary>
        public event Action<object, Exception> RecoverErrorEvent { add { recoverErrorEvent += value; } remove { recoverErrorEvent -= value; } }
        event Action<object, Exception> recoverErrorEvent;

        /// <summary>
        /// Display recovery progress
        /// </summary>
        protected virtual void RecoverProgress(int progressValue = 1)
        {
            // Adds progressValue, default 1, then reports the current count, the total and the
            // stop flag to listeners.
            this.CurrentProgress = this.CurrentProgress + progressValue;
            if (null != recoverProgressEvent)
            {
                recoverProgressEvent(this.CurrentProgress, this.TotalProgress, this.IsStop);
            }
        }
        #endregion
    }
   /// <summary>
/// Session model base class, holds generic file list structure
/// </summary>
    public abstract class SessionModelBase
    {
        /// <summary>
        /// Serialized and read under the JSON name msg_file_list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("msg_file_list")]
        public virtual List<string> MsgFileList { get; set; }
    }

}
