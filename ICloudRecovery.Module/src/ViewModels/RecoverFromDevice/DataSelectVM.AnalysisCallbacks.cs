/*
 * Handles the callbacks raised by the data-analysis library while a scan runs, and turns them into
 * view-model state. Instagram results are normalized on the calling thread and then added to the
 * shared Instagram account view model through a blocking dispatcher call. Media requests get back
 * a local path, or the original URL when a download fails. Completion is tracked with three shared
 * values: the library's finish flag, the undone-task counter and the count of database writes in
 * progress. Whichever callback sees all three settle at zero starts the final progress timer, and
 * ActualFinishOneAnalysis then decides, by recovery mode and backup step, whether to show data or
 * run a second backup step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using static AppService.Component.Components;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Service.Core;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Extends;
using DeviceProcessor.Utils;
using TS.Foundation;
using TS.Foundation.Message.iTunesDecrypt;
using TS.ControlLibV2.Extends;
using ICloudRecovery.Module.WebHelper;
using DeviceProcessor;
using ICloudRecovery.Module.ViewModels.Manager;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        #region 分析结果信息回调处理

        /// <summary>
        /// Duration conversion runs on the calling thread before the UI work, so every message is
        /// normalized even when the data has no sessions. The UI part then runs through Invoke,
        /// which blocks the analysis thread until the account has been added.
        /// </summary>
        public void Wrap_eventAnalysisInstagram(object sender, UltDataLibs.DataAnalysis.StructWechatData data)
        {
            try
            {
                foreach (var session in data.sessions)
                {
                    foreach (var message in session.messages)
                    {
                        UpdateDuration(message);
                        MarkFileExpired(message);
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole payload is logged as JSON before the error, and the exception is
                // thrown again so the caller still sees the failure.
                Logger.Info(JsonUtil.ToJson(data));
                Logger.Error("Wrap_eventAnalysisInstagram", ex);
                throw ex;
            }

            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // An empty result adds no account and does not advance countInstagram, so
                    // generated account numbers stay consecutive across non-empty results only.
                    if (data.sessions.Count == 0)
                    {
                        return;
                    }
                    countInstagram++;
                    var newacc = new ChatListVM(data, IMType.Instagram);

                    //消息中的账户名，手机号，md5sign
                    string number = string.IsNullOrEmpty(data.wx_name) ? (string.IsNullOrEmpty(data.phone) ? string.Format(AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_Account"), countInstagram.ToString()) : data.phone) : data.wx_name;
                    // The account label prefers wx_name, then phone, and only then a localized
                    // label built from the running count, e.g. the third non-empty account with
                    // neither value gets the template filled with "3".
                    string md5 = data.user_md5;
                    newacc.UniqueIdentifyCode = md5;

                    // Accounts with the same label share one number filter; only the first one
                    // seen adds the entry, with SearchCode taken from its user_md5.
                    if (!InstagramAccountVM.Instance.NumberFiltersItems.Any(x => x.FiterStr.Equals(number)))
                    {
                        string type = string.Empty;
                        if (string.IsNullOrEmpty(data.wx_name) && string.IsNullOrEmpty(data.phone))
                        {
                            // Type "0" marks a filter whose label was generated rather than read
                            // from the data.
                            type = "0";
                        }
                        InstagramAccountVM.Instance.NumberFiltersItems.Add(new NumberFilterModel
                        {
                            FiterType = type,
                            FiterStr = number,
                            AccountIndex = countInstagram.ToString(),
                            SearchCode = md5
                        });
                    }

                    InstagramAccountVM.Instance.AccountItems.Add(newacc);
                    InstagramAccountVM.Instance.AccountFileterList.Add(newacc);
                    // The selection is reset to the first account, so the counts set below always
                    // describe that first account, not the one just added.
                    InstagramAccountVM.Instance.SelectedChatListVM = InstagramAccountVM.Instance.AccountItems.FirstOrDefault();
                    var instadatatype = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Instagram);
                    if (instadatatype != null)
                    {
                        // 为了能及时更新数据数量，进行集合赋值
                        instadatatype.TypeDataCount = InstagramAccountVM.Instance.SelectedChatListVM.Items.Count;
                    }

                    // These lines expect filter entries of type "0", "1" and "2" to exist, holding
                    // the total, deleted and not-deleted message counts of the selected account.
                    InstagramAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount =
                          InstagramAccountVM.Instance.SelectedChatListVM.Items.Count;
                    InstagramAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount =
                        InstagramAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted);
                    InstagramAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount =
                        InstagramAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted == false);
                    // The number filter is reset to the first entry after each new account.
                    InstagramAccountVM.Instance.NumberSelectedFilter = InstagramAccountVM.Instance.NumberFiltersItems.First();

                    UpdateMainCheckStatus(DataManageType.Instagram);
                }
                catch (Exception ex)
                {
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisInstagram", ex);
                    throw ex;
                }

            }));
        }

        /// <summary>
        /// The returned string is where the message should look for the media: a local path after a
        /// successful download, or the unchanged URL when nothing was downloaded or the download
        /// failed.
        /// </summary>
        public string Wrap_eventDownloadMedia(object sender, UltDataLibs.DataAnalysis.DownloadMedia data)
        {
            try
            {
                string retpath = null;
                switch (data.Type)
                {
                    case UltDataLibs.DataAnalysis.EnumScanType.TYPE_INS_MESSAGE: //instagram附件目录
                        {
                            // For message attachments the file is downloaded into
                            // FolderToAnalysis, and the folder itself is returned, not a file
                            // path.
                            retpath = FolderToAnalysis;
                            if (ICR_FileHelper.DownloadFile(data.Url, retpath, 3) == false)
                            {
                                // A failed download hands back the URL so the caller can still
                                // refer to the remote file.
                                return data.Url;
                            }
                        }
                        break;
                    case UltDataLibs.DataAnalysis.EnumScanType.TYPE_INS_PROFILE:
                        {
                            // Profile media are not downloaded; the URL is passed straight back.
                            retpath = data.Url;
                        }
                        break;
                    case UltDataLibs.DataAnalysis.EnumScanType.TYPE_INS_SHARE:
                        {
                            // Shared images are named by the current timestamp in the temp folder.
                            // A unique suffix keeps downloads in the same timestamp unit apart.
                            retpath = Path.Combine(Path.GetTempPath(), $"{ DateTime.Now.ToTimestamp()}_{Guid.NewGuid():N}.jpg");
                            // The client is disposed when the block ends, including on the early
                            // return after a failed download.
                            using (var web = new WebClientPro(30000))
                            {
                                if (!web.Download(data.Url, retpath, 3))
                                {
                                    return data.Url;
                                }
                            }
                        }
                        break;
                    default:
                        {
                            retpath = data.Url;
                        }
                        break;
                }
                return retpath;
            }
            catch (Exception ex)
            {
                Logger.Info(JsonUtil.ToJson(data));
                Logger.Error("Wrap_eventDownloadMedia", ex);
                throw ex;
            }

        }

        internal void Wrap_eventVideoImage(object sender, string video, string image)
        {
            // Produces the video's first frame at the given image path; no result or error is
            // returned here.
            AnalysisUtil.GetVideoFirstFrame(video, image);
        }


        private void UpdateDuration(UltDataLibs.DataAnalysis.StructWechatMessage message)
        {
            // Empty or non-integer durations are left untouched.
            if (string.IsNullOrEmpty(message.duration) || !int.TryParse(message.duration, out int duration))
            {
                return;
            }
            // Integer division drops the remainder, e.g. "2500" becomes "2" and "999" becomes "0".
            // The value is changed in place, so each message must pass through here only once.
            message.duration = (duration / 1000).ToString();
        }
        private void MarkFileExpired(UltDataLibs.DataAnalysis.StructWechatMessage message)
        {
            switch (message.content_type)
            {
                case "1": //视频文件
                case "3": //图片文件
                    if (message.text != "keep_in_chat") //保存到聊天，则不过期。
                    {
                        //由于加解密，这里不再处理视频过期。
                    }
                    break;
            }
        }
        #endregion

        #region 结果误差信息
        /// <summary>
        /// 分析结果错误信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="errorCode"></param>
        public void Wrap_eventAnalysisError(object sender, int errorCode)
        {
            // Only the last error code is kept on the shared instance; earlier codes are
            // overwritten.
            Logger.Error("Wrap_eventAnalysisError: " + errorCode.ToString());
            Instance.m_iAnalysisError = errorCode;
        }

        public void Wrap_eventAnalysisUninit(object sender)
        {
            Logger.Info("Wrap_eventAnalysisUninit");
            Execute.OnUIThread(() =>
            {
               // The timer targets 0.02 below the stage maximum, e.g. 99.98 in FromiTunes mode; in
               // modes where GetStageMaxProgress returns 0 the target is -0.02.
               DataManageVM.Instance.InitTimer(8000, GetStageMaxProgress() - 0.02, 0.01, 0);
            });
        }

        /// <summary>
        /// Only flags 1 and 0 change the counter; any other flag is ignored without logging.
        /// </summary>
        public void Wrap_eventAnalysisUndone(object sender, int flag, int type)//flag 1表示加入未完成统计 0表示减少未完成任务
        {
            if (flag == 1)
            {
                Instance.m_UndoneTasks++;
                Logger.Info("Wrap_eventAnalysisUndone: " + flag.ToString() + ", " + type.ToString() + ", cur value: " + m_UndoneTasks.ToString());
            }
            else if (flag == 0)
            {
                Instance.m_UndoneTasks--;
                Logger.Info("Wrap_eventAnalysisUndone: " + flag.ToString() + ", " + type.ToString() + ", cur value: " + m_UndoneTasks.ToString());

                // Completion needs the finish flag, no undone tasks and no pending database
                // writes; checking here covers the case where the last undone task ends after the
                // library has already reported finishing.
                if ((AnalysisFinished_Dll == true) && (Instance.m_UndoneTasks == 0) && ((Common.WritingDBCount == 0)))
                {
                    DoFinish();
                }
            }

           
        }

        /// <summary>
        /// Same completion test as the other callbacks, for when the last database write ends after
        /// both the finish event and the undone tasks.
        /// </summary>
        internal void DBFinish()
        {
            if ((AnalysisFinished_Dll == true) && (Instance.m_UndoneTasks == 0) && ((Common.WritingDBCount == 0)))
            {
                DoFinish();
            }
        }

        #endregion

        //==================================================
        public void Wrap_eventAnalysisOneTypeFinish(object sender, System.Enum dataType)
        {
            // The boxed enum is cast to the library's scan type; values without a case mark
            // nothing as completed.
            switch ((UltDataLibs.DataAnalysis.EnumScanType)dataType)
            {
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_VIBER_CALL_HISTORT:
                    ViberCallVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_VIBER_NOTES: //语音备忘录
                    VoiceMemoVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_VIBER_STARRED_MESSAGES://语音邮件
                    VoiceMailVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_BACKUP_CALL_RECORDS://通话记录
                    // Call records complete both the call list and the FaceTime list, since both
                    // come from the same scan type.
                    CallVM.Instance.IsAnalysisCompleted = true;
                    FaceTimeVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_BACKUP_SAFARI_BOOKMARKS://Safari书签
                    SafariBookmarkVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_BACKUP_CONTACT_RECORDS://联系人
                    ContactsVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_IMESSAGE_ALL_NEW: //iMessage v2.1.0 迭代2
                    MessageVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_BACKUP_NOTES_RECORDS://备忘录
                    NoteVM.Instance.IsAnalysisCompleted = true;             
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPESYSCALENDAR://备份日历事件
                    CalendarVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPESYSREMINDER://备份提醒事项
                    RemindersVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPEAPPBROWSERHISTORY://Safari历史记录，包含浏览网页
                    SafariHistoryVM.Instance.IsAnalysisCompleted = true;
                    break;
                case UltDataLibs.DataAnalysis.EnumScanType.TYPE_SNAPCHAT_MESSAGE: //Snapchat聊天
                    MessengerVM.Instance.IsAnalysisCompleted = true;
                    break;
            }
        }
        #region 结束处理
        public void Wrap_eventAnalysisFinish(object sender)
        {
            // The timing report with the scan start, Instagram start and current time is sent only
            // in FromDevice mode, and any error it throws is logged and swallowed so finishing
            // still proceeds.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                try
                {
                    SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment, 
                        GAction.InsAttachListTime, new Dictionary<string, string>() { 
                        { "Label1",TimeHelper.ToStr(startTime, "yyyyMMddHHmmss") },
                        { "Label2", TimeHelper.ToStr(stratInsTime, "yyyyMMddHHmmss") },
                        { "Label3", TimeHelper.ToStr(DateTime.Now, "yyyyMMddHHmmss") } });
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("GAction InsAttachListTime error:{0}", e));
                }
            }
            // The attachment-count report is sent in every recovery mode and is not guarded, so an
            // exception here stops the finish handling below.
            SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment,
                GAction.InsAttachNum, new Dictionary<string, string>() {
                 { "Label1",_insImageNum.ToString() },
                { "Label2",_insVideoNum.ToString() },
                { "Label3", _insAudioNum.ToString() } });
            //分析完成事件，
            AnalysisFinished_Dll = true;
            Logger.Info("Wrap_eventAnalysisFinish");
            // The sender is stored before the completion check so later steps can still reach the
            // wrapper that finished.
            ObjSender = sender;
            // If undone tasks or database writes remain, finishing is left to
            // Wrap_eventAnalysisUndone or DBFinish once they reach zero.
            if ((Instance.m_UndoneTasks == 0) && ((Common.WritingDBCount == 0)))
            {
                DoFinish();
            }
        }

        public void DoFinish()
        {
            // Nothing happens unless the scan is still in the Scanning state.
            if (Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
            {
                Execute.OnUIThread(() =>
                {
                    // Runs the final timer up to the full stage maximum on the UI thread.
                    DataManageVM.Instance.InitTimer(500, GetStageMaxProgress(), 2, 1);
                });
            }
        }

        public void ActualFinishOneAnalysis(object sender)
        {
            AnalysisFinished = true;

            #region 备份手机版/网页版,避免通行证，避免过期。
            // File-based modes show data at once, with no backup steps to chain.
            if (Equals(DataRecoveryMode.FromiTunes, MainViewModel.Instance.DataRecoveryMode)
                || Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode)
                || Equals(DataRecoveryMode.IMBackupRestore, MainViewModel.Instance.DataRecoveryMode)
                )
            {
                //直接显示数据
                BeginShowDataView();
            }
            else if (Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode)
                || Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode))
            {
                // In device and backup modes nothing is shown unless the sender is the analysis
                // wrapper and the backup has finished; otherwise only the reordering below runs.
                if (sender is UltDataLibs.DataAnalysis.DataAnalysisWrapper Wrap)
                {
                    var mode = (DataAnalysisHelper.AnalysisMode)Wrap.GetAnalysisMode();
                    if (BackupFinished == true)
                    {
                        // Solution 2 treats BackupFolder analysis as the first step and
                        // BackupFiles as the second; solution 5 below uses the reverse order. Any
                        // other solution shows data after a single pass.
                        if (BackupSolution == 2) //备份网页版，则都不用第二步操作还原，显示数据。
                        {
                            if (mode == DataAnalysisHelper.AnalysisMode.BackupFolder)//第一步备份，可进入第二步，特殊处理
                            {
                                // A stopped scan shows what it has instead of starting the second
                                // step.
                                if (Instance.m_bStopped == true)
                                {
                                    BeginShowDataView(); //偶然进入该过程
                                }
                                else
                                {
                                    DoBackupSecond();
                                }
                            }
                            else  if (mode == DataAnalysisHelper.AnalysisMode.BackupFiles)//第二步分析完，显示数据
                            {
                                BeginShowDataView();
                            }
                        }
						else if (BackupSolution == 5)//备份手机版，备份-》还原-》删除数据恢复
						{
                            if (mode == DataAnalysisHelper.AnalysisMode.BackupFiles)//第一步备份，可进入第二步，特殊处理
                            {
								if (Instance.m_bStopped == true)
								{
									BeginShowDataView(); //偶然进入该过程
								}
								else
								{
									DoBackupSecond();
								}
							}
							else if (mode == DataAnalysisHelper.AnalysisMode.BackupFolder)//第二步分析完，显示数据
							{
                                BeginShowDataView();

							}
						}
                        else
                        {
                            BeginShowDataView();
                        }
                    }
                }
            }
            #endregion
            // Runs in every mode, after the branch above.
            CallRecordingVM cm = CallRecordingVM.Instance;
            if (cm.NoteFilterList.Any())
            {
                // Ordering by the boolean descending puts deleted items first; LINQ ordering is
                // stable, so each group keeps its earlier order. The list is replaced, then Items
                // is refilled from it.
                cm.NoteFilterList = cm.NoteFilterList.OrderByDescending(x => x.IsDeleted).ToList();
                cm.Items.Clear();
                cm.Items.AddRange(cm.NoteFilterList);
            }

            CalculatorMathNotesVM cmn = CalculatorMathNotesVM.Instance;
            if (cmn.NoteFilterList.Any())
            {
                cmn.NoteFilterList = cmn.NoteFilterList.OrderByDescending(x => x.IsDeleted).ToList();
                cmn.Items.Clear();
                cmn.Items.AddRange(cmn.NoteFilterList);
            }
        }


        /// <summary>
        /// Returns 100 for FromiTunes and IMBackupRestore, the stored stage maximum for FromDevice,
        /// and 0 in any other mode, which callers then use as their timer target.
        /// </summary>
        private double GetStageMaxProgress()
        {
            double value = 0;
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes
                || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                value = 100;
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                value = m_dbStageMaxProgressValue;
            }
            return value;
        }
        // 暗示所有的文件的集合，根据云盘的文件剪枝
        public void InitNetworkFileInfo()
        {
            // Replaces any previously loaded set with every row the SQLite helper reads.
            _allNetworkFiles = NetworkFileInfoSqliteHelper.Instance.ReadAll();
        }
        #endregion
        #region iCloud
        /// <summary>
        /// Each node is queued in the order received; an empty list still refreshes the iCloud
        /// check status.
        /// </summary>
        public void Wrapper_eventQueryiCloudDisk(object sender, List<UltDataLibs.iCloudWrapper.iCloudNode> nodes)
        {
            foreach (var node in nodes)
            {
                _nodes.Enqueue(node);
            }
            UpdateMainCheckStatus(DataManageType.iCloud);
        }
        #endregion
    }
}
