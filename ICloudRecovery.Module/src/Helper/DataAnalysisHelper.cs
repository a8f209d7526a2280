/*
 * Sets up one analysis session on a DataAnalysisWrapper and routes its results to a DataSelectVM.
 * A constructor prepares folders, records a low-disk flag and initializes the wrapper. It also
 * subscribes the view model's handlers and, depending on the backup solution and which media items
 * are selected, decides where photo and voice memo exports go. Callers then register scan types
 * with AddAnalysisType, which subscribes the matching result events. Input comes either as a
 * folder through StartAnalysis or as JSON file descriptions through AddAnalysisFile followed by
 * AddAnalysisFileFinish, each gated by the mode. Event handlers come from the caller cast to
 * DataSelectVM, while flags and selections are read from DataSelectVM.Instance.
 */
using AppService.Core;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Manager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using UltDataLibs.DataAnalysis;
using UltDataLibs.JsonAnalysis;
using GalaSoft.MvvmLight.Messaging;
using ICloudRecovery.Module.Model;
using System.Linq.Expressions;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Collections.Concurrent;
using TS.Common.Helper;
using BackupOptionType = TS.Foundation.Data.Backup.BackupOptionType;

namespace ICloudRecovery.Module.Helper
{
    public class DataAnalysisHelper
    {
        /// <summary>
        /// Wrapper owned by this helper; every subscription made here is on this single instance.
        /// </summary>
        private DataAnalysisWrapper wrap;
        /// <summary>
        /// Decides which input path is active: StartAnalysis acts only in BackupFolder mode,
        /// AddAnalysisFile and AddAnalysisFileFinish only in BackupFiles mode.
        /// </summary>
        AnalysisMode mode;
        /// <summary>
        /// Receiver of the wrapper's events; it is null when the caller is not a DataSelectVM, and
        /// only the progress handler checks for that.
        /// </summary>
        DataSelectVM vm;
        /// <summary>
        /// Weight applied to each progress increase before it is forwarded, so this session can
        /// count as a share of a larger progress bar.
        /// </summary>
        double ratio;
        /// <summary>
        /// Highest percentage reported so far; it starts at 0 and only grows.
        /// </summary>
        double progress;

        /// <summary>
        /// isScanSocialAppBackup set to true skips the photo and voice memo export routing further
        /// down.
        /// </summary>
        public DataAnalysisHelper(AnalysisMode setMode, object caller, double fRatio, bool isScanSocialAppBackup = false)
        {
            mode = setMode;
            vm = caller as DataSelectVM;
            ratio = fRatio;

            // The log folder and the "config" folder under the application base are both handed to
            // wrap.Init below.
            var strLog = ICloudRecovery.Module.Hosting.ICloudRecoveryLogManager.GetAnalysisLogDirectory();
            var strFrameWorkPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "config");

            // The analysis folder is derived from the current device id and is created if it is
            // missing, before the free-space check and Init use it.
            string devceId = DeviceManager.GetInstance().GetCurDeviceId();
            var analysis_path = ICR_DiskSpaceHelper.GetUltdataAnalysisPath(devceId);
            if (!Directory.Exists(analysis_path))
            {
                System.IO.Directory.CreateDirectory(analysis_path);
            }           
            // The enum is passed as its int value: BackupFolder 1, BackupFiles 2.
            wrap = new DataAnalysisWrapper((int)setMode);
            if (null != wrap)
            {
                // The threshold is 200 MiB (209,715,200 bytes). The result only sets the flag on
                // the shared instance, and Init runs either way.
                if (TS.Common.Helper.DiskHelper.GetSpecifyDirectoryFreeSpace(analysis_path) < 200 * 1024 * 1024)
                {

                    DataSelectVM.Instance.m_bPCSpaceNotEnough = true;
                }
                else
                {

                    DataSelectVM.Instance.m_bPCSpaceNotEnough = false;
                }
                wrap.Init(strLog, strFrameWorkPath, analysis_path);
                // Removing a handler before adding it keeps at most one subscription of it,
                // because removing a delegate that was never added does nothing.
                wrap.eventAnalysisProgress -= new AnalysisProgressEventHandler(Wrap_eventAnalysisProgress);
                wrap.eventAnalysisProgress += new AnalysisProgressEventHandler(Wrap_eventAnalysisProgress);

                // Finish, error, uninit, undone and one-type-finish go straight to the view model,
                // whereas progress goes through this helper so it can be weighted.
                wrap.eventAnalysisFinish -= new AnalysisFinishEventHandler(vm.Wrap_eventAnalysisFinish);
                wrap.eventAnalysisFinish += new AnalysisFinishEventHandler(vm.Wrap_eventAnalysisFinish);

                wrap.eventAnalysisError -= new AnalysisErrorEventHandler(vm.Wrap_eventAnalysisError);
                wrap.eventAnalysisError += new AnalysisErrorEventHandler(vm.Wrap_eventAnalysisError);

                wrap.eventAnalysisUninit -= new AnalysisUninitEventHandler(vm.Wrap_eventAnalysisUninit);
                wrap.eventAnalysisUninit += new AnalysisUninitEventHandler(vm.Wrap_eventAnalysisUninit);

                wrap.eventAnalysisUndone -= new AnalysisUndoneEventHandler(vm.Wrap_eventAnalysisUndone);
                wrap.eventAnalysisUndone += new AnalysisUndoneEventHandler(vm.Wrap_eventAnalysisUndone);

                wrap.eventAnalysisOneTypeFinish -= new AnalysisOneTypeFinishEventHandler(vm.Wrap_eventAnalysisOneTypeFinish);
                wrap.eventAnalysisOneTypeFinish += new AnalysisOneTypeFinishEventHandler(vm.Wrap_eventAnalysisOneTypeFinish);

                // StartCallback is called only for file-fed sessions, before any routing or files
                // are added.
                if (mode == AnalysisMode.BackupFiles)
                {
                    wrap.StartCallback();
                }
                if (isScanSocialAppBackup == false)
                {
                    // BackupSolution is stored as an int, so it is compared against the enum cast
                    // to int.
                    var type = DataSelectVM.Instance.BackupSolution;
                    var bHavePhoto = DataSelectVM.Instance.m_bHaveExportPhoto;
                    var bHaveVoiceMemo = DataSelectVM.Instance.m_bHaveExportVoiceMemo;
                    var aaa = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaTvVideos);
                    var bbb = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaMusic);
                    var ccc = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaRingtones);
                    // Photo routing depends on TV videos or music being selected, and voice memo
                    // routing on ringtones. An item absent from DataTypeItems counts as not selected.
                    var bMedia = aaa?.IsSelected == true || bbb?.IsSelected == true;
                    var bMediaRingtones = ccc?.IsSelected == true;

                    // For C30 and Mixed, routing happens only in BackupFiles mode. The photo
                    // handler is reattached only for Mixed with TV videos or music selected. For
                    // example, C30 with music selected leaves the photo handler detached but still
                    // adds the export folder.
                    if (type == (int)ICloudRecovery.Module.Manager.BackupSolution.C30 || type == (int)ICloudRecovery.Module.Manager.BackupSolution.Mixed)
                    {
                        if (mode == AnalysisMode.BackupFiles)
                        {
                            if (bHavePhoto)
                            {
                                this.wrap.eventAnalysisPhoto -= vm.Wrap_eventAnalysisPhoto;
                                if (bMedia && type == (int)ICloudRecovery.Module.Manager.BackupSolution.Mixed)
                                {
                                    this.wrap.eventAnalysisPhoto += vm.Wrap_eventAnalysisPhoto;
                                }
                                // Photos are exported to <save path>/Export_<device id>/PhotoData,
                                // whether or not the handler was reattached.
                                var photoFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "PhotoData");
                                this.wrap.AddExportPhotoDir(photoFilePath);
                            }
                            if (bHaveVoiceMemo)
                            {
                                this.wrap.eventAnalysisVoiceMemo -= vm.Wrap_eventAnalysisVoiceMemo;
                                // The voice memo handler follows the same rule as photos, but it
                                // is keyed on ringtones being selected.
                                if (bMediaRingtones && type == (int)ICloudRecovery.Module.Manager.BackupSolution.Mixed)
                                {
                                    this.wrap.eventAnalysisVoiceMemo += vm.Wrap_eventAnalysisVoiceMemo;
                                }
                                // Voice memos are exported to <save path>/Export_<device
                                // id>/Recordings.
                                var mediaFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "Recordings");
                                this.wrap.AddExportVoiceMemoDir(mediaFilePath);
                            }
                        }
                    }
                    else if (type != (int)ICloudRecovery.Module.Manager.BackupSolution.NeteaseBackup)
                    {
                        if (bHavePhoto)
                        {
                            this.wrap.eventAnalysisPhoto -= vm.Wrap_eventAnalysisPhoto;
                            if (bMedia)
                            {
                                this.wrap.eventAnalysisPhoto += vm.Wrap_eventAnalysisPhoto;
                            }
                            var photoFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "PhotoData");
                            this.wrap.AddExportPhotoDir(photoFilePath);
                        }
                        if (bHaveVoiceMemo)
                        {
                            this.wrap.eventAnalysisVoiceMemo -= vm.Wrap_eventAnalysisVoiceMemo;
                            if (bMediaRingtones)
                            {
                                this.wrap.eventAnalysisVoiceMemo += vm.Wrap_eventAnalysisVoiceMemo;
                            }
                            var mediaFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "Recordings");
                            this.wrap.AddExportVoiceMemoDir(mediaFilePath);
                        }
                        // For this solution AddFinish is already called during construction.
                        if (type == (int)ICloudRecovery.Module.Manager.BackupSolution.UltDataWeiXinBackup)
                        {
                            this.wrap.AddFinish();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Always builds a BackupFiles wrapper. However, the mode field keeps its default, Unknown,
        /// so StartAnalysis, AddAnalysisFile and AddAnalysisFileFinish do nothing on an instance
        /// built this way. No progress, finish or error handlers are subscribed here.
        /// </summary>
        public DataAnalysisHelper(object caller)
        {
            vm = caller as DataSelectVM;


            var strLog = ICloudRecovery.Module.Hosting.ICloudRecoveryLogManager.GetAnalysisLogDirectory();
            var strFrameWorkPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "config");

            // The save path, not the per-device analysis path, is used for both the free-space
            // check and Init, and it is not created if missing.
            var analysis_path = ICR_DiskSpaceHelper.GetUltdataSavePath();
            string devceId = DeviceManager.GetInstance().GetCurDeviceId();

            wrap = new DataAnalysisWrapper((int)AnalysisMode.BackupFiles);
            if (null != wrap)
            {
                if (TS.Common.Helper.DiskHelper.GetSpecifyDirectoryFreeSpace(analysis_path) < 200 * 1024 * 1024)
                {

                    DataSelectVM.Instance.m_bPCSpaceNotEnough = true;
                }
                else
                {

                    DataSelectVM.Instance.m_bPCSpaceNotEnough = false;
                }
                wrap.Init(strLog, strFrameWorkPath, analysis_path);
                // Unlike the first constructor, StartCallback runs unconditionally here, right
                // after Init.
                wrap.StartCallback();

                var bHavePhoto = DataSelectVM.Instance.m_bHaveExportPhoto;
                var bHaveVoiceMemo = DataSelectVM.Instance.m_bHaveExportVoiceMemo;
                var aaa = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaTvVideos);
                var bbb = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaMusic);
                var ccc = DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.MediaRingtones);
                // Counts an item as selected only if it exists in DataTypeItems and IsSelected is
                // true; a missing item counts as unselected.
                var bMedia = aaa?.IsSelected == true || bbb?.IsSelected == true;
                var bMediaRingtones = ccc?.IsSelected == true;
                // Applies the same routing as the first constructor's non-C30 branch, with no
                // check of the backup solution.
                if (bHavePhoto)
                {
                    this.wrap.eventAnalysisPhoto -= vm.Wrap_eventAnalysisPhoto;
                    if (bMedia)
                    {
                        this.wrap.eventAnalysisPhoto += vm.Wrap_eventAnalysisPhoto;
                    }
                    var photoFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "PhotoData");
                    this.wrap.AddExportPhotoDir(photoFilePath);
                }
                if (bHaveVoiceMemo)
                {
                    this.wrap.eventAnalysisVoiceMemo -= vm.Wrap_eventAnalysisVoiceMemo;
                    if (bMediaRingtones)
                    {
                        this.wrap.eventAnalysisVoiceMemo += vm.Wrap_eventAnalysisVoiceMemo;
                    }
                    var mediaFilePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + devceId, "Recordings");
                    this.wrap.AddExportVoiceMemoDir(mediaFilePath);
                }                

                // Ends the add-file phase at once, so this instance only covers the photo and
                // voice memo export directories added above.
                this.wrap.AddFinish();
            }
        }

        /// <summary>
        /// Converts the wrapper's absolute percentage into an increment for the view model.
        /// Example: with ratio 0.5, progress 20 and curPercent 30, the step is 5, and
        /// SetProgressInfo gets (5, 30, this). A later report of 25 is then ignored.
        /// </summary>
        private void Wrap_eventAnalysisProgress(object sender, double curPercent)
        {
            // A report that repeats or goes below the last value is dropped, so steps are never
            // zero or negative.
            if (curPercent <= progress)
            {
                return;
            }

            double step = (curPercent - progress) * ratio;

            if (vm != null)
            {
                vm.SetProgressInfo(step, curPercent, this);
            }

            // Stored even when vm is null, so later steps stay relative to the last report.
            progress = curPercent;
        }

        /// <summary>
        /// Adds the media library database as a single file entry when TV videos or music are to be
        /// exported. It calls wrap.AddFile directly, without the mode and null checks that
        /// AddAnalysisFile uses.
        /// </summary>
        public void AddTvVideo()
        {
            if (DataSelectVM.Instance.m_bHaveExportTvVideos || DataSelectVM.Instance.m_bHaveExportMusic)
            {
                List<FileInfoItem> jo = new List<FileInfoItem>();
                FileInfoItem item = new FileInfoItem();
                var strTvDBPath = DataSelectVM.Instance.TvVideoPath;
                // The source is the local copy at TvVideoPath, and the relative path is where that
                // database sits in the device file tree.
                item.src_fullpath = strTvDBPath;
                item.relative_fullpath = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";
                jo.Add(item);
                JsonAnalysisWrapper wrapper = new JsonAnalysisWrapper();
                string strJson = wrapper.serialization_add_file_info(jo);
                // The length passed is the string's character count.
                wrap.AddFile(strJson, strJson.Length);
            }
        }
        /// <summary>
        /// Registers one scan type, then subscribes every event that type can raise. Call it once
        /// per type; repeated calls do not double any handler because of the remove-then-add
        /// pattern.
        /// </summary>
        public void AddAnalysisType(UltDataLibs.DataAnalysis.EnumScanType type)
        {
            if (null != wrap)
            {
                wrap.AddScanType(type);
                if (type == EnumScanType.Contact)
                {
                    this.wrap.eventAnalysisContact -= vm.Wrap_eventAnalysisContact;
                    this.wrap.eventAnalysisContact += vm.Wrap_eventAnalysisContact;
                }
                if (type == EnumScanType.Photo)
                {
                    this.wrap.eventAnalysisPhoto -= vm.Wrap_eventAnalysisPhoto;
                    this.wrap.eventAnalysisPhoto += vm.Wrap_eventAnalysisPhoto;
                }

                // These types all deliver attachments through the shared media event. Some also
                // get their own event below: SMS, Note, Wechat, Viber, Whatsapp, Line, Instagram,
                // KakaoTalk and Kik.
                if (type == EnumScanType.VideosMusic || type == EnumScanType.CameraRoll || type == EnumScanType.PhotoVideos || type == EnumScanType.PhotoStream ||
                    type == EnumScanType.Viber || type == EnumScanType.Line || type == EnumScanType.Whatsapp || type == EnumScanType.Wechat ||
                    type == EnumScanType.SMS || type == EnumScanType.Note || type == EnumScanType.Calendar || type == EnumScanType.Reminder ||
                    type == EnumScanType.Instagram || type == EnumScanType.KakaoTalk || type == EnumScanType.Kik)
                {
                    this.wrap.eventAnalysisMedia -= vm.Wrap_eventAnalysisMedia;
                    this.wrap.eventAnalysisMedia += vm.Wrap_eventAnalysisMedia;
                }

                if (type == EnumScanType.Call)
                {
                    this.wrap.eventAnalysisCall -= vm.Wrap_eventAnalysisCall;
                    this.wrap.eventAnalysisCall += vm.Wrap_eventAnalysisCall;
                }

                if (type == EnumScanType.SafariBookmarks)
                {
                    this.wrap.eventAnalysisSafariBookmark -= vm.Wrap_eventAnalysisSafariBookmark;
                    this.wrap.eventAnalysisSafariBookmark += vm.Wrap_eventAnalysisSafariBookmark;
                }

                if (type == EnumScanType.SMS)
                {
                    this.wrap.eventAnalysisSMS -= vm.Wrap_eventAnalysisSMS;
                    this.wrap.eventAnalysisSMS += vm.Wrap_eventAnalysisSMS;
                }
                if (type == EnumScanType.Note)
                {
                    // A Note scan also subscribes call recordings.
                    this.wrap.eventAnalysisNote -= vm.Wrap_eventAnalysisNote;
                    this.wrap.eventAnalysisNote += vm.Wrap_eventAnalysisNote;

                    this.wrap.eventAnalysisCallRecording -= vm.Wrap_eventAnalysisCallRecording;
                    this.wrap.eventAnalysisCallRecording += vm.Wrap_eventAnalysisCallRecording;
                }
                if (type == EnumScanType.Calendar)
                {
                    this.wrap.eventAnalysisCalendar -= vm.Wrap_eventAnalysisCalendar;
                    this.wrap.eventAnalysisCalendar += vm.Wrap_eventAnalysisCalendar;
                }
                if (type == EnumScanType.Reminder)
                {
                    this.wrap.eventAnalysisReminder -= vm.Wrap_eventAnalysisReminder;
                    this.wrap.eventAnalysisReminder += vm.Wrap_eventAnalysisReminder;
                }
                if (type == EnumScanType.SafariHistory)
                {
                    this.wrap.eventAnalysisSafariHistory -= vm.Wrap_eventAnalysisSafariHistory;
                    this.wrap.eventAnalysisSafariHistory += vm.Wrap_eventAnalysisSafariHistory;
                }
                if (type == EnumScanType.Wechat)
                {
                    this.wrap.eventAnalysisWechat -= vm.Wrap_eventAnalysisWechat;
                    this.wrap.eventAnalysisWechat += vm.Wrap_eventAnalysisWechat;
                }
                if (type == EnumScanType.VoiceMemo)
                {
                    this.wrap.eventAnalysisVoiceMemo -= vm.Wrap_eventAnalysisVoiceMemo;
                    this.wrap.eventAnalysisVoiceMemo += vm.Wrap_eventAnalysisVoiceMemo;
                }
                // The enum member is spelled Mssengers; it selects the messenger event.
                if (type == EnumScanType.Mssengers)
                {
                    this.wrap.eventAnalysisMessenger -= vm.Wrap_eventAnalysisMessenger;
                    this.wrap.eventAnalysisMessenger += vm.Wrap_eventAnalysisMessenger;
                }
                // A Viber scan reports calls and messages through two separate events, both
                // subscribed here.
                if (type == EnumScanType.Viber)
                {
                    this.wrap.eventAnalysisViberCall -= vm.Wrap_eventAnalysisViberCall;
                    this.wrap.eventAnalysisViberMsg -= vm.Wrap_eventAnalysisViberMsg;
                    this.wrap.eventAnalysisViberCall += vm.Wrap_eventAnalysisViberCall;
                    this.wrap.eventAnalysisViberMsg += vm.Wrap_eventAnalysisViberMsg;
                }
                if (type == EnumScanType.VoiceMail)
                {
                    this.wrap.eventAnalysisVoiceMail -= vm.Wrap_eventAnalysisVoiceMail;
                    this.wrap.eventAnalysisVoiceMail += vm.Wrap_eventAnalysisVoiceMail;
                }
                if (type == EnumScanType.Whatsapp)
                {
                    this.wrap.eventAnalysisWhatsapp -= vm.Wrap_eventAnalysisWhatsapp;
                    this.wrap.eventAnalysisWhatsapp += vm.Wrap_eventAnalysisWhatsapp;
                }
                if (type == EnumScanType.Line)
                {
                    this.wrap.eventAnalysisLine -= vm.Wrap_eventAnalysisLine;
                    this.wrap.eventAnalysisLine += vm.Wrap_eventAnalysisLine;
                }
                if (type == EnumScanType.Instagram)
                {
                    this.wrap.eventAnalysisInstagram -= vm.Wrap_eventAnalysisInstagram;
                    this.wrap.eventAnalysisInstagram += vm.Wrap_eventAnalysisInstagram;
                }
                if (type == EnumScanType.KakaoTalk)
                {
                    this.wrap.eventAnalysisKakaoTalk -= vm.Wrap_eventAnalysisKakaoTalk;
                    this.wrap.eventAnalysisKakaoTalk += vm.Wrap_eventAnalysisKakaoTalk;
                }
                if (type == EnumScanType.Kik)
                {
                    this.wrap.eventAnalysisKik -= vm.Wrap_eventAnalysisKik;
                    this.wrap.eventAnalysisKik += vm.Wrap_eventAnalysisKik;
                }
                // MathNotes subscribes both calculator events.
                if (type == EnumScanType.MathNotes)
                {
                    this.wrap.eventAnalysisCalculator -= vm.Wrap_eventAnalysisCalculator;
                    this.wrap.eventAnalysisCalculator += vm.Wrap_eventAnalysisCalculator;
                    this.wrap.eventAnalysisCalculatorMathNotes -= vm.Wrap_eventAnalysisCalculatorMathNotes;
                    this.wrap.eventAnalysisCalculatorMathNotes += vm.Wrap_eventAnalysisCalculatorMathNotes;
                }
                // Equals on the enum compares values the same way == does. This type subscribes
                // both the video and the music events.
                if (EnumScanType.NeteaseMessagerVideo.Equals(type))
                {
                    this.wrap.eventAnalysisVideos -= vm.Wrap_eventAnalysisVideos;
                    this.wrap.eventAnalysisVideos += vm.Wrap_eventAnalysisVideos;

                    this.wrap.eventAnalysisMusic -= vm.Wrap_eventAnalysisMusic;
                    this.wrap.eventAnalysisMusic += vm.Wrap_eventAnalysisMusic;
                }

                
                // Download-media and video-image events are subscribed for every scan type,
                // including types not listed above.
                this.wrap.eventDownloadMedia -= vm.Wrap_eventDownloadMedia;
                this.wrap.eventDownloadMedia += vm.Wrap_eventDownloadMedia;

                this.wrap.eventVideoImage -= vm.Wrap_eventVideoImage;
                this.wrap.eventVideoImage += vm.Wrap_eventVideoImage;
                
            }
        }

        /// <summary>
        /// Folder input applies only in BackupFolder mode; in any other mode the call does nothing.
        /// </summary>
        public void StartAnalysis(string strFolder)
        {
            if (mode == AnalysisMode.BackupFolder && null != wrap)
            {
                wrap.StartAnalysis(strFolder);
            }
        }

        /// <summary>
        /// 文件模式
        /// </summary>
        public void AddAnalysisFile(string json, int len)
        {
            // File input applies only in BackupFiles mode. The JSON and its length are passed
            // through unchanged.
            if (mode == AnalysisMode.BackupFiles)
            {
                // Records the start time on the view model whenever a file under that path is
                // added, even if wrap is null.
                if (json.Contains("Library/Application Support/DirectSQLiteDatabase"))
                {
                    vm.stratInsTime = DateTime.Now;
                }
                if (null != wrap)
                {
                    wrap.AddFile(json, len);
                }
            }
        }
        /// <summary>
        /// Signals that no more files will be added; this has an effect only in BackupFiles mode.
        /// </summary>
        public void AddAnalysisFileFinish()
        {
            if (mode == AnalysisMode.BackupFiles && null != wrap)
            {
                wrap.AddFinish();
            }
        }

        /// <summary>
        /// Unknown is the default value (0). It is the mode left by the single-argument
        /// constructor, where all mode-gated methods do nothing.
        /// </summary>
        public enum AnalysisMode
        {
            Unknown,
            BackupFolder,
            BackupFiles
        }
    }
}
