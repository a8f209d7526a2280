/*
 * Caches the scanned results to disk, decides whether a backup is needed, relays progress, and
 * stops or restarts scanning and device backup. AddCache runs on a background task and feeds every
 * manager view model's filtered lists into one DataCacheHelper, closing it at the end. StopOperate
 * sets the shared stop flags first, then halts analysis and backup, each only while it is still
 * unfinished. DoBackupSecond runs on the UI thread, asks for a password in a modal dialog, and
 * starts DoBackup again only when the dialog reports success.
 */
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using DeviceProcessor.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Device;
using TS.Foundation.Message.iTunesDecrypt;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor
    {
        #region 緩存數據
        /// <summary>
        /// Returns at once and does the work on a thread-pool task, so callers cannot wait for it
        /// or see its failures. Everything is read from the singleton view models at the moment the
        /// task runs.
        /// </summary>
        public void AddCache(string path)
        {
            Task.Run(() =>
            {
                try
                {
                    // The item lists are copied with ToList before they are handed over, so the
                    // cache receives a snapshot rather than the live collections.
                    DataCacheHelper cacheHelper = new DataCacheHelper(path);
                    cacheHelper.AddDataTypeItems(DataManageVM.Instance.DataTypeItems.ToList());
                    cacheHelper.AddThreePartDataTypeItems(DataManageVM.Instance.ThreePartDataTypeItems.ToList());
                    string toPath = null;
                    // Thumbnails are gathered under a SaveImage folder inside the cache path,
                    // which is created if it does not exist yet.
                    string baseToPath = Path.Combine(path, "SaveImage");
                    if (!Directory.Exists(baseToPath)) Directory.CreateDirectory(baseToPath);
                    // Each thumbnail is copied by file name into SaveImage, and the model is
                    // pointed at the copy only when FileUtil.Copy reports success. A failed copy
                    // leaves the old path in place.
                    foreach (PhotoModel item in PhotoManagerVM.Instance.ListPhotoFileter)
                    {
                        toPath = Path.Combine(baseToPath, Path.GetFileName(item.Thumbnail));
                        if (FileUtil.Copy(item.Thumbnail, toPath))
                            item.Thumbnail = toPath;
                    }
                    // Photo and video thumbnails both land in the same SaveImage folder, so the
                    // target is chosen by file name alone.
                    foreach (PhotoModel item in PhotoVideoManageVM.Instance.ListPhotoVideoFileter)
                    {
                        toPath = Path.Combine(baseToPath, Path.GetFileName(item.Thumbnail));
                        if (FileUtil.Copy(item.Thumbnail, toPath))
                            item.Thumbnail = toPath;
                    }
                    // These calls come after the thumbnail loops, so the models handed to
                    // AddAttachs already point at the copied thumbnails.
                    cacheHelper.AddAttachs(DataCacheType.Photo, PhotoManagerVM.Instance.ListPhotoFileter);
                    cacheHelper.AddAttachs(DataCacheType.VideoInPhoto, PhotoVideoManageVM.Instance.ListPhotoVideoFileter);
                    cacheHelper.AddAttachs(DataCacheType.TvVideo, ViewModels.Manager.Videos.VideoManagerVM.Instance.VideoList);
                    cacheHelper.AddAttachs(DataCacheType.Music, MusicManagerVM.Instance.MusicList);
                    cacheHelper.AddAttachs(DataCacheType.MessageAttach, AttachmentsVM.Instance.MessageAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.CallRecordingAttach, AttachmentsVM.Instance.CallRecordingAttachementItems);
                    cacheHelper.AddAttachs(DataCacheType.NotesAttach, AttachmentsVM.Instance.NotesAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.ReminderAttach, AttachmentsVM.Instance.ReminderAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.CalendarAttach, AttachmentsVM.Instance.CalendarAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.CalculatorAttach, AttachmentsVM.Instance.CalculatorAttachementItems);
                    cacheHelper.AddAttachs(DataCacheType.WhatsAppAttach, AttachmentsVM.Instance.WhatsAppAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.LINEAttach, AttachmentsVM.Instance.LineAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.KakaoTalkAttach, AttachmentsVM.Instance.KakaoTalkAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.WeChatAttach, AttachmentsVM.Instance.WeChatAttachItems);
                    cacheHelper.AddAttachs(DataCacheType.ViberAttach, AttachmentsVM.Instance.ViberAttachItems);
                    // App media is split by its media type. Only the photo, video, audio and
                    // document kinds are cached; the iCloud, Videos and Music cases, and any other
                    // value, add nothing.
                    foreach ( AppMediaFilesVM item in AttachmentsVM.Instance.AppDataItems)
                    {
                        switch (item.AppmediaType)
                        {
                            case global::ICloudRecovery.Module.Enum.FileMediaType.AppPhoto:
                                cacheHelper.AddAttachs(DataCacheType.AppPhoto, item.AppTypes.ToList());
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.AppVideo:
                                cacheHelper.AddAttachs(DataCacheType.AppVideo, item.AppTypes.ToList());
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.AppAudio:
                                cacheHelper.AddAttachs(DataCacheType.AppAudio, item.AppTypes.ToList());
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.AppDocument:
                                cacheHelper.AddAttachs(DataCacheType.AppDocument, item.AppTypes.ToList());
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.iCloud:
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.Videos:
                                break;
                            case global::ICloudRecovery.Module.Enum.FileMediaType.Music:
                                break;
                        }
                    }
                    // The chat-style records are added per data type from each view model's
                    // filtered list, so only what passes the current filters goes into the cache.
                    cacheHelper.AddChats<ContactModel>(DataCacheType.Contacts, ContactsVM.Instance.ContactsFileterList);
                    cacheHelper.AddChats<ChatModel>(DataCacheType.Message, MessageVM.Instance.ChatsFileterList);
                    cacheHelper.AddChats<NoteModel>(DataCacheType.CallRecording, CallRecordingVM.Instance.NoteFilterList);
                    cacheHelper.AddChats<CallModel>(DataCacheType.CallHistory, CallVM.Instance.CallFilterList);
                    cacheHelper.AddChats<NoteModel>(DataCacheType.Notes, NoteVM.Instance.NoteFilterList);
                    cacheHelper.AddChats<VoiceMemoModel>(DataCacheType.VoiceMemos, VoiceMemoVM.Instance.VoiceMemoFilterList);
                    cacheHelper.AddChats<RemindersModel>(DataCacheType.Reminder, RemindersVM.Instance.ReminderFilterList);
                    cacheHelper.AddChats<CalendarModel>(DataCacheType.Calendar, CalendarVM.Instance.CalendarFilterList);
                    cacheHelper.AddChats<CalculatorInfo>(DataCacheType.CalculatorHistory, CalculatorVM.Instance.FilterList);
                    cacheHelper.AddChats<NoteModel>(DataCacheType.CalculatorMathNotes, CalculatorMathNotesVM.Instance.NoteFilterList);
                    cacheHelper.AddChats<CallModel>(DataCacheType.FaceTime, FaceTimeVM.Instance.FaceTimeFilterList);
                    cacheHelper.AddChats<SafariBookmarkModel>(DataCacheType.Safari, SafariBookmarkVM.Instance.SafariBookmarkFilterList);
                    cacheHelper.AddChats<SafariHistoryModel>(DataCacheType.SafariHistory, SafariHistoryVM.Instance.SafariHistoryFilterList);
                    // WhatsApp, KakaoTalk and Viber take their items from the selected chat list.
                    // When no list is selected, the null-conditional passes null to AddChats.
                    cacheHelper.AddChats<ChatVM>(DataCacheType.WhatsApp, global::ICloudRecovery.Module.ViewModels.Manager.WeChat.WhatsAppAccountVM.Instance.SelectedChatListVM?.FilterItems);
                    // LINE and WeChat use an overload that takes the filtered account list
                    // together with that view model's number filter items.
                    cacheHelper.AddChats(DataCacheType.LINE,
                        global::ICloudRecovery.Module.ViewModels.Manager.WeChat.LineAccountVM.Instance.AccountFileterList,
                        global::ICloudRecovery.Module.ViewModels.Manager.WeChat.LineAccountVM.Instance.NumberFiltersItems);
                    cacheHelper.AddChats(DataCacheType.WeChat,
                        WeChatAccountVM.Instance.AccountFileterList,
                        WeChatAccountVM.Instance.NumberFiltersItems);
                    cacheHelper.AddChats<ChatVM>(DataCacheType.KakaoTalk,
                        global::ICloudRecovery.Module.ViewModels.Manager.WeChat.KakaoTalkVM.Instance.SelectedChatListVM?.FilterItems);
                    cacheHelper.AddChats<ViberCallModel>(DataCacheType.ViberCallRecording,
                        ViberCallVM.Instance.ViberCallFilterList);
                    cacheHelper.AddChats<ChatVM>(DataCacheType.Viber,
                        ViberAccountVM.Instance.SelectedChatListVM?.FilterItems);
                    // Close is reached only when every step before it succeeded.
                    cacheHelper.Close();
                }
                catch (Exception ex)
                {
                    // Any exception ends the run at the step where it happened and is only logged,
                    // so the cache may be left partly written.
                    LogUtil.Error(ex.Message, ex);
                }
            
        });
        }
        #endregion

        #region 开始备份
        /// <summary>
        /// Returns true when uiDataType has any bit set outside the excluded mask. For example,
        /// 0x100000 masks to 0 and gives false, while 0x100001 leaves 0x1 and gives true.
        /// </summary>
        private bool NeedBackup(uint uiDataType)
        {
            uint uDataType5Module = 0x100100u;

            // When CanExportVoiceMemo is set, bit 0x800 is also excluded. A type of exactly 0x800
            // then gives false instead of true.
            if (CanExportVoiceMemo) uDataType5Module |= 0x800u;
            if ((uiDataType & (~uDataType5Module)) != 0) return true;
            return false;
        }
        #endregion

        #region IProgressor
        /// <summary>
        /// Only the increment is used; ori and sender are ignored, and the increment is added to
        /// the shared progress in DataManageVM.
        /// </summary>
        public void SetProgressInfo(double inc, double ori, object sender)
        {
            DataManageVM.Instance.ProgressIncrease(inc);
        }
        #endregion

        #region 取消备份
        /// <summary>
        /// True while either the dialog held in _okMessageDialogCustom or a window found by the
        /// type name SingleChildWindow is still present.
        /// </summary>
        public bool HaveBackupFailMsg()
        {
            if (_okMessageDialogCustom != null) return true;
            if (ICR_WindowsHelper.GetWindowByTypeName("SingleChildWindow") != null) return true;
            return false;
        }

        /// <summary>
        /// Clearing the field after closing makes HaveBackupFailMsg return false for that dialog
        /// afterwards. Both windows are closed when both exist.
        /// </summary>
        public void CloseBackupFailMsg()
        {
            if (_okMessageDialogCustom != null)
            {
                _okMessageDialogCustom.Close();
                _okMessageDialogCustom = null;
            }
            var item = ICR_WindowsHelper.GetWindowByTypeName("SingleChildWindow");
            if (item != null)
            {
                item.Close();
                item = null;
            }
        }

        /// <summary>
        /// Sets the stop flags before anything else. The analysis block and the backup block are
        /// checked separately, so one call can stop both.
        /// </summary>
        public void StopOperate()
        {
            Logger.Info("Stop begin..."+"at "+ DataManageVM.Instance.ScanPercent.ToString());
            Instance.m_bStopped = true;
            // The export stop flag is raised only while an export is running.
            if (m_bIsExporting)
                m_bStopExport = true;
            if (!AnalysisFinished)
            {
                // A stop is reported to GA here only for the iTunes recovery mode; other modes
                // send nothing.
                switch (MainViewModel.Instance.DataRecoveryMode)
                {
                    case DataRecoveryMode.FromiTunes:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes,
                            GAction.ScaniTunesProgress, "ScanClickStop001");
                        break;
                }

                // The UI side of the analysis is stopped synchronously on the calling thread
                // through a new wrapper created with 0.
                DataAnalysisWrapper wrapper = new DataAnalysisWrapper(0);
                if (wrapper != null)
                {
                    Logger.Info("Stop UI");
                    wrapper.StopAnalysis_UI();
                    Logger.Info("Stop UI finish");
                }
                // When the native analysis has already finished, the timer is stopped. The
                // analysis is finished here only when no tasks are undone, no database writes are
                // pending and a sender was recorded.
                if (AnalysisFinished_Dll)
                {
                    DataManageVM.Instance.KillTimer();
                    if (AnalysisFinished_Dll && Instance.m_UndoneTasks == 0 && Common.WritingDBCount == 0 && ObjSender!=null)
                        ActualFinishOneAnalysis(ObjSender);
                }
                else
                {
                    // Otherwise the native analysis is stopped on a separate task, so the calling
                    // thread does not wait for it to return.
                    Task.Factory.StartNew(() =>
                    {
                        DataAnalysisWrapper wrapper1 = new DataAnalysisWrapper(0);
                        if (wrapper1 != null)
                        {
                            Logger.Info("Stop Dll");
                            wrapper1.StopAnalysis_Dll();
                            Logger.Info("Stop Dll finish");
                        }
                    });
                }
            }
            // The device backup is stopped only while it is unfinished, and a GA stop report is
            // sent only in the from-device mode.
            if (!BackupFinished)
            {
                switch (MainViewModel.Instance.DataRecoveryMode)
                {
                    case DataRecoveryMode.FromDevice:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice,
                            GAction.ScanDeviceProgress, "ScanClickStop");
                        break;
                }

                DeviceManager.GetInstance().StopBackupDevice();
            }
            Logger.Info("Stop end...");
        }
        #endregion

        #region 二次開始備份
        /// <summary>
        /// Only BackupSolution values 2 and 5 do anything; any other value returns without effect.
        /// Both branches follow the same steps and differ in the dialog mode, the preset password
        /// and the arguments passed to DoBackup.
        /// </summary>
        public void DoBackupSecond()
        {
            if (BackupSolution == 2)
            {
                // The body runs on the UI thread because it opens a modal dialog.
                Execute.OnUIThread(() =>
                {
                    var deviceMode = DeviceManager.GetInstance().GetCurDeviceMode();
                    // Any device mode other than 0 stops the retry. The data view is shown only if
                    // DataManageView is the current main view.
                    if (deviceMode != 0)
                    {
                        Logger.Info("DoBackupSecond abort because of no device: " + deviceMode);
                        if (MainViewModel.Instance.MainView is DataManageView)
                            BeginShowDataView();
                        return;
                    }
                    // Dialog mode 0 is prefilled with the password stored in m_strPwd.
                    inputPwdDialog = ShowInputPwdDialog.GetInstance(0, m_strPwd);
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
                    }
                    // ShowDialog blocks until the user closes the dialog, and only then is the
                    // result checked.
                    inputPwdDialog.ShowDialog();
                    if (inputPwdDialog != null && inputPwdDialog.IsOperateSucces)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.SecondAnalyDevice, "");
                        // Backs up again the data types held in m_iSecondDataType, with 2 passed
                        // for the solution argument.
                        DoBackup(m_iSecondDataType, false, false, false, 2, false);
                    }
                    else
                        BeginShowDataView();
                    // The field is cleared on both the success and the cancel path once the dialog
                    // has been handled.
                    inputPwdDialog = null;
                });
            }
            else if (BackupSolution == 5)
            {
                Execute.OnUIThread(() =>
                {
                    // Same device check as in the branch above, with the same logging and return.
                    var deviceMode = DeviceManager.GetInstance().GetCurDeviceMode();
                    if (deviceMode != 0)
                    {
                        Logger.Info("DoBackupSecond abort because of no device: " + deviceMode);
                        if (MainViewModel.Instance.MainView is DataManageView)
                            BeginShowDataView();
                        return;
                    }

                    // Dialog mode 1 is prefilled with the preset password from DeviceManager
                    // instead of m_strPwd.
                    inputPwdDialog = ShowInputPwdDialog.GetInstance(1, DeviceManager.GetInstance().GetPresetPassword());
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
                    }
                    // Blocks until the password dialog closes; a cancelled or failed dialog falls
                    // back to the data view.
                    inputPwdDialog.ShowDialog();
                    if (inputPwdDialog != null && inputPwdDialog.IsOperateSucces)
                    {
                        // This branch also reports Encrypt1Success before the second-analysis
                        // event.
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.Encrypt1Success, "");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.SecondAnalyDevice, "");
                        // Retries with solution argument 1 and the final flag set to true, unlike
                        // the first branch.
                        DoBackup(m_iSecondDataType, false, false, false, 1, true);
                    }
                    else
                    {
                        BeginShowDataView();
                    }
                    // Cleared here as well, so after the retry the field no longer refers to a
                    // dialog.
                    inputPwdDialog = null;
                });
            }
        }
        #endregion
    }
}
