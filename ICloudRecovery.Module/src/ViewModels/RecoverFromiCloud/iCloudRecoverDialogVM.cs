/*
 * Drives the progress dialog that writes selected iCloud scan results either to the connected
 * device as contacts or to a folder on the PC. OnLoaded starts a long-running worker. For PC
 * output it groups Files by ScanType and hands each group to a handler that copies local files,
 * downloads missing ones through NamedPipeiCloudScan, or renders contacts, notes, reminders and
 * calendars as HTML, PDF, VCF or CSV. Every handler adds to one shared recoveredCount and pushes
 * Progress as a percentage of the whole Files list. A continuation then turns the final count into
 * completion text or a failure message. The static IsStop flag, raised by the stop and close
 * commands after the user confirms, is polled by the copy and download loops and inside CopyFile
 * between chunks.
 */
namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    using AppService.Component;
    using AppService.Core;
    using ICloudRecovery.Module.Enum;
    using ICloudRecovery.Module.Helper;
    using ICloudRecovery.Module.Manager;
    using ICloudRecovery.Module.Model.iCloud;
    using ICloudRecovery.Service.ManagerEncaps;
    using ICloudRecovery.Themes.Controls;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using TS.Foundation.Data.Contact;
    using TS.MvvmLight;
    using TS.MvvmLight.Command;
    using TS.MvvmLight.Threading;

    /// <summary>
    /// Bound to the recovery dialog: the view fires the four commands and reads Progress,
    /// IsCompleted, CompleteTitle and CompleteTip, while the owner supplies Files, RecoverToDevice,
    /// RecoveryPath and Closed before the Loaded command runs.
    /// </summary>
    public class iCloudRecoverDialogVM : ViewModelBase
    {
        /// <summary>
        /// Each getter builds a new DelegateCommand on every read, so the binding gets a fresh
        /// instance each time; all four only forward to the private handlers further down.
        /// </summary>
        public DelegateCommand ExecuteLoaded => new DelegateCommand(OnLoaded);
        public DelegateCommand ExecuteStop => new DelegateCommand(OnStop);
        public DelegateCommand ExecuteViewResult => new DelegateCommand(OnViewResult);
        public DelegateCommand ExecuteClose => new DelegateCommand(OnClose);

        /// <summary>
        /// Percentage of the whole Files list handled so far, written by each handler; for example,
        /// 5 recovered out of 20 selected gives 25.
        /// </summary>
        private double _progress;
        public double Progress
        {
            get => _progress;
            set
            {
                // Raising PropertyChanged only on a real change avoids redundant UI refreshes when
                // a handler reports the same percentage twice.
                if (_progress != value)
                {
                    _progress = value;
                    RaisePropertyChanged("Progress");
                }
            }
        }

        private bool _isCompleted;
        /// <summary>
        /// Set to true only by the completion continuation; IsStopRecovery treats true as
        /// permission to close without asking the user.
        /// </summary>
        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                if (_isCompleted != value)
                {
                    _isCompleted = value;
                    RaisePropertyChanged("IsCompleted");
                }
            }
        }

        private string _completeTitle;
        /// <summary>
        /// Filled in by the completion continuation with a localized heading chosen from the
        /// outcome.
        /// </summary>
        public string CompleteTitle
        {
            get => _completeTitle;
            set
            {
                if (_completeTitle != value)
                {
                    _completeTitle = value;
                    RaisePropertyChanged("CompleteTitle");
                }
            }
        }

        private string _completeTip;
        /// <summary>
        /// Filled in by the completion continuation with a localized sentence that carries either
        /// the recovered count or the failed count.
        /// </summary>
        public string CompleteTip
        {
            get => _completeTip;
            set
            {
                if (_completeTip != value)
                {
                    _completeTip = value;
                    RaisePropertyChanged("CompleteTip");
                }
            }
        }

        /// <summary>
        /// Stored as a long so it can go through Interlocked, because the UI thread writes it and
        /// the worker thread reads it. Being static, it is shared by every instance and by the
        /// static CopyFile.
        /// </summary>
        private static long _isStop;
        public static bool IsStop
        {
            // A value of 1 means a stop was requested; Interlocked.Read gives an atomic 64-bit
            // read on any platform.
            get => Interlocked.Read(ref _isStop) == 1;
            private set => Interlocked.Exchange(ref _isStop, value ? 1 : 0);
        }

        /// <summary>
        /// The selection to recover. Its Count is the denominator of every progress figure and the
        /// target of every success comparison, so it must not change while a run is in progress.
        /// </summary>
        public List<DiskFile> Files { get; set; }
        /// <summary>
        /// Chooses between importing contacts into the current device and writing files under
        /// RecoveryPath; it is read again by the continuation and by OnViewResult.
        /// </summary>
        public bool RecoverToDevice { get; set; }
        /// <summary>
        /// Root folder for PC output; each category writes into a localized subfolder beneath it.
        /// </summary>
        public string RecoveryPath { get; set; }

        /// <summary>
        /// Callback the owner uses to close the dialog. It is invoked with ?. so leaving it null
        /// just skips the close.
        /// </summary>
        public Action Closed { get; set; }

        /// <summary>
        /// Starts the recovery on a worker task and registers a continuation that publishes the
        /// result. The worker returns the final flag, the recovered count and the recovered byte
        /// total.
        /// </summary>
        private void OnLoaded()
        {
            ICR_LogHelper.WriteLog("start icloud recovery");
            // IsStop is static, so a stop left over from an earlier dialog would otherwise abort
            // this run at its first check.
            IsStop = false;
            IsCompleted = false;
            // LongRunning asks the scheduler for a dedicated thread, because the file copies,
            // downloads and exports below can run for a long time.
            var task = Task.Factory.StartNew(() =>
            {
                var begTime = System.DateTime.Now;
                // resFlag keeps the result of the most recently processed group; the two counters
                // are passed by ref into every handler so they accumulate across groups.
                var resFlag = 0;
                ulong recoveredCount = 0;
                ulong recoveredTotolSize = 0;
                // Analytics failures are swallowed here so they cannot prevent the recovery itself
                // from running.
                try
                {
                    // Builds one entry per category with its file count, joined by semicolons; two
                    // photos and one note, for example, give two entries such as
                    // "name(2);name(1)".
                    var label1 = string.Join(";", Files.GroupBy(p => p.CategoryType).Select(p => $"{ICloudType.GetDataManageType(p.Key)}({p.Count()})"));
                    var label2 = RecoverToDevice ? "Device" : "PC";
                    var label3 = NamedPipeiCloudScan.IsScanHistory ? "History" : "Current";
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        CoreFunc.Device_iCloud, null, 0,
                        GACategory.DataRecover, GAction.TriggerRecover,
                        new Dictionary<string, string>
                        {
                            {"Label1", label1 },
                            {"Label2", label2 },
                            {"Label3", label3 }
                        }, null);

                    var listLabel1 = iCloudMethodAction.GetICloudScanCategoryLabel();
                    var listLabel2 = iCloudMethodAction.GetICloudRecoverSource();
                    iCloudMethodAction.NotifyGa(
                        "iCloudV1_DataRecover",
                        "Trigger_Recover",
                        iCloudMethodAction.ResolveFuncName(true),
                        new Dictionary<string, string>
                        {
                            { "Label1", listLabel1 },
                            { "Label2", listLabel2 }
                        });
                }
                catch { }
                // Start event for the recovery-rate category, split by destination; unlike the
                // block above it is not wrapped in a try.
                if (RecoverToDevice) SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudStartRecoveryDevice, string.Empty);
                else SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudStartRecoveryPC, string.Empty);

                try
                {
                    // The device path is all-or-nothing: every file is converted to a contact and
                    // imported in one call.
                    if (RecoverToDevice)
                    {
                        // ConvertContactStruct returns null for files whose Key is missing or
                        // deserializes to null, so the list handed to ImportContacts can contain
                        // null entries.
                        var importResult = new ContactManager().ImportContacts(Singleton<ICloudRecovery.Module.Manager.DeviceManager>.GetInstance().GetCurDeviceId(), Files.Select(p => ConvertContactStruct(p)).ToList());
                        ICR_LogHelper.WriteLog("Recover contact to device: " + importResult);
                        // Only a return of 0 counts, and then it counts every file; any other code
                        // leaves recoveredCount at 0, which the continuation reports as a failure.
                        if (importResult == 0)
                        {
                            recoveredCount = (ulong)Files.Count;
                        }
                    }
                    else
                    {
                        // Created up front so the per-file directory checks in the handlers pass
                        // on a fresh path.
                        if (!System.IO.Directory.Exists(RecoveryPath)) System.IO.Directory.CreateDirectory(RecoveryPath);
                        // Groups are processed in descending order of the ScanType enum value.
                        // Because resFlag is overwritten per group, the value returned is the one
                        // from the last group handled.
                        foreach (var group in Files.GroupBy(p => p.ScanType).OrderByDescending(p => (int)p.Key))
                        {
                            // Scan types without a case are skipped and add nothing to
                            // recoveredCount, so they end up counted as not recovered.
                            switch (group.Key)
                            {
                                case FileScanType.ICLOUD_DISK_SCAN:
                                    resFlag = OnRecoveryiCloudDiskFiles(group, ref recoveredCount, ref recoveredTotolSize);
                                    break;
                                case FileScanType.ICLOUD_PHOTO_SCAN:
                                case FileScanType.ICLOUD_VIDEO_SCAN:
                                case FileScanType.ICLOUD_NOTE_ATTACH_SCAN:
                                case FileScanType.ICLOUD_CALENDAR_ATTACH_SCAN:
                                    resFlag = OnRecoveryiCloudExistFiles(group, ref recoveredCount, ref recoveredTotolSize);
                                    break;
                                case FileScanType.ICLOUD_CONTACT_SCAN:
                                    resFlag = OnRecoveryContactsFiles(group, ref recoveredCount);
                                    break;
                                case FileScanType.ICLOUD_NOTE_SCAN:
                                    resFlag = OnRecoveryNoteFiles(group, ref recoveredCount);
                                    break;
                                case FileScanType.ICLOUD_REMINDER_SCAN:
                                    resFlag = OnRecoveryReminderFiles(group, ref recoveredCount);
                                    break;
                                case FileScanType.ICLOUD_CALENDAR_SCAN:
                                    resFlag = OnRecoveryCalendarFiles(group, ref recoveredCount);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any handler stops the remaining groups, but the counts
                    // already added by ref are kept and reported.
                    ICR_LogHelper.WriteLog(ex);
                }
                try
                {
                    // The success action is sent once the work returns, whatever recoveredCount
                    // is; the actual outcome is carried by the ResultRecover labels below.
                    if (RecoverToDevice) SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudRecoveryDeviceSuccess, string.Empty);
                    else SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudRecoveryPCSuccess, string.Empty);
                    // Three-way outcome: 10 of 10 gives "Success", 4 of 10 gives "Complete", and 0
                    // of 10 stays "Fail".
                    string label3 = "Fail";
                    if ((int)recoveredCount == Files.Count) label3 = "Success";
                    else if (recoveredCount > 0) label3 = "Complete";
                    // Label1 carries the elapsed whole seconds formatted by SizeStringHelper, and
                    // Label2 is a strict pass/fail on recovering every file.
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        CoreFunc.Device_iCloud, null, 0,
                        GACategory.DataRecover, GAction.ResultRecover,
                        new Dictionary<string, string>
                        {
                            {"Label1", SizeStringHelper.ToString((int)(System.DateTime.Now - begTime).TotalSeconds) },
                            {"Label2", (int)recoveredCount == Files.Count ? "Success" : "Fail" },
                            {"Label3", label3 },
                            {"Label4", NamedPipeiCloudScan.IsScanHistory ? "History" : "Current" }
                        }, null);

                    // Clamped at zero so a clock moved backwards cannot report a negative
                    // duration.
                    var seconds = Math.Max(0, (int)(System.DateTime.Now - begTime).TotalSeconds);
                    var label = (int)recoveredCount == Files.Count ? "Success" : "Fail";

                    // Label5 is the string "null" when the last flag was 0, and the numeric flag
                    // otherwise.
                    iCloudMethodAction.NotifyGa(
                        "iCloudV1_DataRecover",
                        "Trigger_iCloudRecoverEnd",
                        iCloudMethodAction.ResolveFuncName(true),
                        new Dictionary<string, string>
                        {
                            {  "Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                            {"Label2", iCloudMethodAction.GetICloudRecoverSource() },
                            {"Label3", seconds.ToString() },
                            {"Label4", label },
                            {"Label5", resFlag == 0 ? "null" : resFlag.ToString() }
                        });
                }
                catch { }
                // Item1 is the last flag, Item2 the recovered count and Item3 the byte total; the
                // continuation reads Item1 and Item2.
                return Tuple.Create(resFlag, recoveredCount, recoveredTotolSize);
            }, TaskCreationOptions.LongRunning);

            // ConfigureAwait(true) makes the continuation resume on the captured context, so the
            // property writes run where OnLoaded was invoked. By then the task has finished, so
            // task.Result does not block; if the worker faulted, Result rethrows and the empty
            // catch swallows it.
            task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    IsCompleted = true;
                    // Clearing the static flag here keeps a stop requested during this run from
                    // leaking into the next one.
                    IsStop = false;
                    // The cases are tried in order. A device import with anything recovered shows
                    // a completion title. A zero count on either destination closes the dialog and
                    // warns. A full PC recovery shows the saved count. A partial PC recovery shows
                    // how many failed.
                    if (RecoverToDevice && task.Result.Item2 != 0) CompleteTitle = Components.LanSer.GetString("DataRecoveryComplete");
                    else if (task.Result.Item2 == 0)
                    {
                        // The dialog is closed before the modal warning opens, and the warning is
                        // owned by the main window instead.
                        Closed?.Invoke();
                        var OKtxt = Components.LanSer.GetString("btn_ok");
                        OkMessageDialogCustom.ShowMessage(
                            Components.LanSer.GetString("RecoverToPC_RecoverFailed"), "",
                            OKtxt, MessageBoxImage.Warning, App.Current.MainWindow
                            );
                    }
                    else if (Files.Count == (int)task.Result.Item2)
                    {
                        CompleteTitle = Components.LanSer.GetString("SaveOver_Title");
                        // Save_tips is a format string whose placeholder receives the recovered
                        // count.
                        CompleteTip = string.Format(Components.LanSer.GetString("Save_tips"), task.Result.Item2);
                    }
                    else
                    {
                        CompleteTitle = Components.LanSer.GetString("SaveOver_Title");
                        // The placeholder receives the number not recovered; 10 selected and 7
                        // recovered gives 3.
                        CompleteTip = string.Format(Components.LanSer.GetString("InsFileDownFailedTip1"), Files.Count - (int)task.Result.Item2);
                    }
                    // Only the final flag is logged here, not the count.
                    ICR_LogHelper.WriteLog(string.Format("end icloud recovery,num ;{0}", task.Result.Item1));
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// 恢复iCloud目录
        /// </summary>
        /// <returns>0：恢复成功，-2：已停止或恢复目录不存在，-3：网络不可用</returns>
        private int OnRecoveryiCloudDiskFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount, ref ulong recoveredTotolSize)
        {
            // Copies files already on disk and downloads the rest, adding to the shared counters.
            // Besides the documented codes, the value can be any code StartRecovery returns for
            // the last file attempted.
            int retFlag = 0;
            // Maps each StartRecovery return code to how many times it occurred, for the summary
            // log line.
            Dictionary<int, int> resultDictionary = new Dictionary<int, int>();
            foreach (var info in files)
            {
                try
                {
                    // Checked before each file, so a stop takes effect at the next file boundary;
                    // a copy already running is cut short inside CopyFile.
                    if (IsStop)
                    {
                        retFlag = -2;
                        break;
                    }
                    // Re-checked per file because the target drive or folder can disappear during
                    // a long run.
                    if (!System.IO.Directory.Exists(RecoveryPath))
                    {
                        retFlag = -2;
                        ICR_LogHelper.WriteLog("Recovery Directory is not exist :" + RecoveryPath);
                        break;
                    }

                    // The subfolder is the localized iCloud name plus the folder type, for example
                    // RecoveryPath\<iCloud>\<Photos>.
                    var destPath = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(info.ScanType, info.FolderType));
                    if (!System.IO.Directory.Exists(destPath)) System.IO.Directory.CreateDirectory(destPath);
                    // Gets a target name from ICR_DiskSpaceHelper; CopyFile still adds its own _1,
                    // _2 suffix if that path exists when the copy starts.
                    var needRecoveryFullName = ICR_DiskSpaceHelper.GetUniqueFilePath(destPath, info.FileName);

                    // Files already present locally are copied from SourcePath, and only the
                    // others need the network.
                    if (info.IsExist)
                    {
                        // CopyFile returns nothing, so the count below rises even when the source
                        // was missing or the copy was cut short by a stop.
                        CopyFile(info.SourcePath, needRecoveryFullName, System.IO.Path.GetFileNameWithoutExtension(info.FileName), 1);
                        
                        recoveredCount++;
                        // A null Size contributes 0 bytes to the total.
                        var totalSize = info.Size != null ? info.Size.Value : 0;
                        recoveredTotolSize += totalSize;
                    }
                    else
                    {
                        // Without a network connection the whole group stops with -3 rather than
                        // failing file by file.
                        if (!NetworkStatus.IsAvailable)
                        {
                            ICR_LogHelper.WriteLog("recovery no netwrok...");
                            retFlag = -3;
                            break;
                        }
                        // Downloads from the file's ThumbnailUrl into the chosen path through the
                        // pipe client; 0 means success.
                        retFlag = NamedPipeiCloudScan.Instance.StartRecovery(info.ThumbnailUrl, needRecoveryFullName);

                        // Tallies the code; three downloads returning 0, 0 and 5 end as two for 0
                        // and one for 5.
                        if (!resultDictionary.ContainsKey(retFlag)) resultDictionary.Add(retFlag, 0);
                        resultDictionary[retFlag]++;

                        if (retFlag == 0)
                        {
                            recoveredCount++;
                            var totalSize = info.Size != null ? info.Size.Value : 0;
                            recoveredTotolSize += totalSize;
                        }
                    }

                    // Computed against the full Files list, not this group, so the bar keeps
                    // rising across groups; 6 done out of 24 gives 25.
                    var curProgress = (double)recoveredCount / Files.Count * 100;
                    DispatcherHelper.SyncRunOnUI(() =>
                    {
                        // For a local copy retFlag is not reset, so the status mirrors the most
                        // recent download result in this group, or 0 if none has run yet; 1 marks
                        // success and 2 marks failure.
                        info.DownloadStatus = retFlag == 0 ? 1 : 2;
                        Progress = curProgress;
                    });
                }
                catch (Exception ex) { }
            }
            // Summary line with the group size and the serialized code histogram.
            ICR_LogHelper.WriteLog($"Recovery icloud disk Files :{files.Count()},Recovery Return Detail:{SerializableHelper.JsonSerialize(resultDictionary)}");
            return retFlag;
        }

        /// <summary>
        /// 恢复iCloud复制已有文件
        /// </summary>
        /// <returns>0：恢复成功，-2：已停止或恢复目录不存在</returns>
        private int OnRecoveryiCloudExistFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount, ref ulong recoveredTotolSize)
        {
            // Copies only files expected on local disk, with no network step; besides a stop or a
            // missing directory it returns 0.
            int retFlag = 0;
            foreach (var info in files)
            {
                try
                {
                    // A stop or a missing root ends the group with -2; files already copied stay
                    // counted.
                    if (IsStop)
                    {
                        retFlag = -2;
                        break;
                    }
                    if (!System.IO.Directory.Exists(RecoveryPath))
                    {
                        retFlag = -2;
                        ICR_LogHelper.WriteLog("Recovery Directory is not exist :" + RecoveryPath);
                        break;
                    }
                    // Progress is reported before this file is copied, so it shows the files
                    // finished before this one.
                    var curProgress = (double)recoveredCount / Files.Count * 100;
                    DispatcherHelper.SyncRunOnUI(() =>
                    {
                        Progress = curProgress;
                    });

                    var destPath = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(info.ScanType, info.FolderType));
                    if (!System.IO.Directory.Exists(destPath)) System.IO.Directory.CreateDirectory(destPath);
                    var needRecoveryFullName = ICR_DiskSpaceHelper.GetUniqueFilePath(destPath, info.FileName);

                    // The copy number starts at 1, so a clash produces name_1.ext, then
                    // name_2.ext.
                    CopyFile(info.SourcePath, needRecoveryFullName, System.IO.Path.GetFileNameWithoutExtension(info.FileName), 1);

                    // Counted whenever CopyFile returns without throwing, including when it
                    // skipped a missing source.
                    recoveredCount++;
                    var totalSize = info.Size != null ? info.Size.Value : 0;
                    recoveredTotolSize += totalSize;

                }
                catch (Exception ex) { }
            }
            return retFlag;
        }

        /// <summary>
        /// 恢复日历
        /// </summary>
        private int OnRecoveryCalendarFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount)
        {
            // Nine localized headers; the order must match the nine values added per record below.
            var titles = new List<string>();
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Title"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_StartTime"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_EndTime"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Location"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_URL"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Calendar"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_InvitedPeople"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Attachement"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Note"));

            var valueList = new List<List<string>>();
            // Rows are written newest first by Create_time.
            foreach (var info in files.OrderByDescending(p => p.Create_time))
            {
                // Key holds JSON describing the calendar event, which supplies location,
                // organizer, attachments and description.
                var content = SerializableHelper.JsonDerialize<CalendarContent>(info.Key);
                var record = new List<string>();
                record.Add(info.FileName);
                // Create_time fills the start column. If TimestampToDataTime returns null, .Value
                // throws and the exception leaves this method, ending the remaining groups via
                // OnLoaded's catch.
                record.Add(ICloudDataHelper.TimestampToDataTime(info.Create_time).Value.ToString("yyyy-MM-dd HH:mm:ss"));
                // Modify_time fills the end-time column.
                record.Add(ICloudDataHelper.TimestampToDataTime(info.Modify_time).Value.ToString("yyyy-MM-dd HH:mm:ss"));
                record.Add(content.Location);
                record.Add(info.ThumbnailUrl);
                record.Add(info.TagName);
                record.Add(content.Organizer);
                record.Add(content.Attachs);
                record.Add(content.Description);
                valueList.Add(record);
            }

            // One export per category, written into its localized folder; passing AllType has no
            // effect because GetPathLanguge uses the folder type only for disk and attachment
            // scans.
            var outPutName = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(FileScanType.ICLOUD_CALENDAR_SCAN, FolderType.AllType));
            if (!System.IO.Directory.Exists(outPutName)) System.IO.Directory.CreateDirectory(outPutName);
            // The HTML file is always written, and when PDF output is chosen it is the source for
            // the PDF.
            var htmlPath = ICR_PathHelper.Combine(outPutName, "Calendar.html");
            var pdfPath = ICR_PathHelper.Combine(outPutName, "Calendar.pdf");
            try
            {
                // Every row counts as recovered before the export is attempted, so a failed save
                // still leaves the count raised.
                recoveredCount += (ulong)valueList.Count;
                var curProgress = (double)recoveredCount / Files.Count * 100;
                DispatcherHelper.SyncRunOnUI(() =>
                {
                    Progress = curProgress;
                });
            }
            catch (Exception ex) { }
            // The user's chosen format for calendars decides whether a PDF is also produced.
            var needPdf = RecoverSettingVM.Instance.GetRecoverFormat(DataManageType.Calendars) == RecoverFormat.RF_pdf;

            // The search help text is omitted when the HTML only serves as PDF input.
            var resFlag = HtmlHelper.Save(htmlPath, "Calendar", needPdf ? "" : Components.LanSer.GetString("RecoverToPC_SearchHelp"), titles, valueList);
            if (needPdf)
            {
                // On PDF success the HTML gets attributes from ICR_FilePathHelper and the flag
                // becomes 0; on failure the flag is -2 regardless of the HTML result.
                if (PdfGenerator.GeneratePdf(htmlPath, pdfPath))
                {
                    System.IO.File.SetAttributes(htmlPath, ICR_FilePathHelper.GetAttibuteByInt(2));
                    resFlag = 0;
                }
                else resFlag = -2;
            }
            // The flag becomes resFlag in OnLoaded if this is the last group processed.
            return resFlag;
        }

        /// <summary>
        /// 恢复提醒事项
        /// </summary>
        private int OnRecoveryReminderFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount)
        {
            // Ten headers; the four columns with no data are filled with empty strings below so
            // every row keeps ten cells.
            var titles = new List<string>();
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Title"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_List"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Statues"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_FlagMarks"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_ReminderTime"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Priority"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Location"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_URL"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Notes"));
            titles.Add(Components.LanSer.GetString("ListView_Reminder_Image"));

            var valueList = new List<List<string>>();
            // Newest reminders first, matching the calendar export.
            foreach (var info in files.OrderByDescending(p => p.Create_time))
            {
                var record = new List<string>();
                record.Add(info.FileName);
                record.Add(info.TagName);
                // IsExist is read as a status flag here: true is shown as Incomplete and false as
                // Complete.
                record.Add(info.IsExist ? Components.LanSer.GetString("ListView_Reminder_Incomplete") : Components.LanSer.GetString("ListView_Reminder_Complete"));
                // Flag-marks column left empty.
                record.Add(string.Empty);
                record.Add(ICloudDataHelper.TimestampToDataTime(info.Create_time).Value.ToString("yyyy-MM-dd HH:mm:ss"));
                record.Add(string.Empty);
                // The location column is taken from ThumbnailUrl, and the notes column further
                // down from Key.
                record.Add(info.ThumbnailUrl);
                record.Add(string.Empty);
                record.Add(info.Key);
                record.Add(string.Empty);
                valueList.Add(record);
            }

            var outPutName = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(FileScanType.ICLOUD_REMINDER_SCAN, FolderType.AllType));
            if (!System.IO.Directory.Exists(outPutName)) System.IO.Directory.CreateDirectory(outPutName);
            var htmlPath = ICR_PathHelper.Combine(outPutName, "Reminder.html");
            var pdfPath = ICR_PathHelper.Combine(outPutName, "Reminder.pdf");
            try
            {
                // Same counting rule as the calendar: all rows count before the export runs.
                recoveredCount += (ulong)valueList.Count;
                var curProgress = (double)recoveredCount / Files.Count * 100;
                DispatcherHelper.SyncRunOnUI(() =>
                {
                    Progress = curProgress;
                });
            }
            catch (Exception ex) { }
            var needPdf = RecoverSettingVM.Instance.GetRecoverFormat(DataManageType.Reminders) == RecoverFormat.RF_pdf;
            // Same HTML-then-PDF sequence as the calendar export, with -2 when PDF generation
            // fails.
            var resFlag = HtmlHelper.Save(htmlPath, "Reminder", needPdf ? "" : Components.LanSer.GetString("RecoverToPC_SearchHelp"), titles, valueList);
            if (needPdf)
            {
                if (PdfGenerator.GeneratePdf(htmlPath, pdfPath))
                {
                    System.IO.File.SetAttributes(htmlPath, ICR_FilePathHelper.GetAttibuteByInt(2));
                    resFlag = 0;
                }
                else resFlag = -2;
            }
            return resFlag;
        }

        /// <summary>
        /// 恢复备忘录
        /// </summary>
        private int OnRecoveryNoteFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount)
        {
            // Three columns: title, date and the note body.
            var titles = new List<string>();
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Title"));
            titles.Add(Components.LanSer.GetString("ListView_CallHistory_DateTime"));
            titles.Add(Components.LanSer.GetString("ListView_Calendar_Note"));

            var valueList = new List<List<string>>();
            foreach (var info in files.OrderByDescending(p => p.Create_time))
            {
                var record = new List<string>();
                record.Add(info.FileName);
                record.Add(ICloudDataHelper.TimestampToDataTime(info.Create_time).Value.ToString("yyyy-MM-dd HH:mm:ss"));
                // A note with no Key gets an empty body cell so the row still has three cells.
                if (info.Key != null)
                {
                    // Key is a JSON list of LabelField; each Label becomes one line of the body,
                    // so three entries give three lines each ending in a newline.
                    var content = SerializableHelper.JsonDerialize<List<LabelField>>(info.Key);
                    StringBuilder sb = new StringBuilder();
                    foreach (var text in content)
                    {
                        sb.AppendLine(text.Label);
                    }
                    record.Add(sb.ToString());
                }
                else record.Add(string.Empty);
                valueList.Add(record);
            }

            // Written as Note.html, plus Note.pdf when the notes format is PDF.
            var outPutName = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(FileScanType.ICLOUD_NOTE_SCAN, FolderType.AllType));
            if (!System.IO.Directory.Exists(outPutName)) System.IO.Directory.CreateDirectory(outPutName);
            var htmlPath = ICR_PathHelper.Combine(outPutName, "Note.html");
            var pdfPath = ICR_PathHelper.Combine(outPutName, "Note.pdf");
            try
            {
                // All notes count as recovered before the export.
                recoveredCount += (ulong)valueList.Count;
                var curProgress = (double)recoveredCount / Files.Count * 100;
                DispatcherHelper.SyncRunOnUI(() =>
                {
                    Progress = curProgress;
                });
            }
            catch (Exception ex) { }
            var needPdf = RecoverSettingVM.Instance.GetRecoverFormat(DataManageType.Notes) == RecoverFormat.RF_pdf;
            // Same HTML-then-PDF sequence as the other text exports.
            var resFlag = HtmlHelper.Save(htmlPath, "Note", needPdf ? "" : Components.LanSer.GetString("RecoverToPC_SearchHelp"), titles, valueList);
            if (needPdf)
            {
                if (PdfGenerator.GeneratePdf(htmlPath, pdfPath))
                {
                    System.IO.File.SetAttributes(htmlPath, ICR_FilePathHelper.GetAttibuteByInt(2));
                    resFlag = 0;
                }
                else resFlag = -2;
            }
            return resFlag;
        }

        /// <summary>
        /// 恢复联系人
        /// </summary>
        /// <returns>0：恢复完成</returns>
        private int OnRecoveryContactsFiles(IEnumerable<DiskFile> files, ref ulong recoveredCount)
        {
            // Builds one contacts export and always returns 0; the file produced depends on the
            // contacts format chosen in settings.
            var outPutName = System.IO.Path.Combine(RecoveryPath, GetPathLanguge(FileScanType.ICLOUD_CONTACT_SCAN, FolderType.AllType));
            if (!System.IO.Directory.Exists(outPutName)) System.IO.Directory.CreateDirectory(outPutName);
            // Avatar images go into an Image subfolder next to the export.
            var photoDirPath = System.IO.Path.Combine(outPutName, "Image");
            if (!System.IO.Directory.Exists(photoDirPath)) System.IO.Directory.CreateDirectory(photoDirPath);
            // The title converter turns a field type and raw label into a display caption, and the
            // value converter flattens structured address and IM values into text.
            var convert = new ICloudRecovery.Module.Converters.ContactTitleConverter();
            var convert2 = new ICloudRecovery.Module.Converters.ContactValueConverter();
            // Per-category maximum entry counts across all contacts: 0 phones, 1 emails, 2 URLs, 3
            // addresses, 4 dates, 5 related names and 6 IMs plus profiles combined. The array is
            // passed to the CSV writer.
            int[] maxCount = new int[7];
            var contactList = new List<ContactBase>();
            var htmlImage = new List<Tuple<string, string>>();
            var htmlContact = new List<List<Tuple<string, string>>>();

            // Numbers only contacts that have their own photo, so images are named 1.png, 2.png
            // and so on with no gaps.
            int photoIndex = 0;
            // Sorted by name so the photo numbering and the row order follow the same sequence.
            foreach (var info in files.OrderBy(p => p.FileName))
            {
                //处理头像
                string photoPath = string.Empty;
                // A photo is used only when SourcePath is set and the file still exists on disk.
                if (!string.IsNullOrWhiteSpace(info.SourcePath) && System.IO.File.Exists(info.SourcePath))
                {
                    photoIndex++;
                    // The copy is named after photoIndex; an existing 3.png, for example, makes
                    // CopyFile write 3_1.png.
                    photoPath = System.IO.Path.Combine(photoDirPath, $"{photoIndex}.png");
                    CopyFile(info.SourcePath, photoPath, $"{photoIndex}");
                }
                else
                {
                    // Contacts without a photo share one User.png, which is drawn from the app
                    // resource only the first time it is missing.
                    photoPath = System.IO.Path.Combine(photoDirPath, "User.png");
                    if (!System.IO.File.Exists(photoPath))
                    {
                        // The resource may not be a DrawingImage, in which case no default image
                        // is written.
                        var image = Application.Current.Resources["ICR_Icon_Cloud_Contact"] as DrawingImage;
                        if (image != null) image.SaveToFile(photoPath, 96);
                    }
                }
                // htmlImage and htmlContact are filled in step, so index i in both lists refers to
                // the same contact.
                htmlImage.Add(Tuple.Create(photoPath, info.FileName));

                //处理联系人
                var list = new List<Tuple<string, string>>();
                // Added before it is filled; the rows appended below still land in htmlContact
                // because the list is shared by reference.
                htmlContact.Add(list);

                // A null or malformed Key makes the property reads below throw, and that exception
                // leaves the method.
                var value = SerializableHelper.JsonDerialize<ContactBase>(info.Key);
                contactList.Add(value);
                // Optional text fields are added only when they hold non-whitespace text, each
                // with a localized caption.
                if (!string.IsNullOrWhiteSpace(value.PhoneticFirstName))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("Contact_FirstNamePY"), value.PhoneticFirstName));
                }
                if (!string.IsNullOrWhiteSpace(value.PhoneticLastName))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("Contact_LastNamePY"), value.PhoneticLastName));
                }
                if (!string.IsNullOrWhiteSpace(value.NickName))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("Contact_NickName"), value.NickName));
                }
                if (!string.IsNullOrWhiteSpace(value.CompanyName))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("ListView_Head_Company"), value.CompanyName));
                }
                if (!string.IsNullOrWhiteSpace(value.Department))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("Contact_Department"), value.Department));
                }
                if (!string.IsNullOrWhiteSpace(value.JobTitle))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("Contact_JobTitle"), value.JobTitle));
                }
                if (value.Phones != null)
                {
                    // Keeps the largest count seen; contacts with 2 and 3 phones leave maxCount[0]
                    // at 3.
                    maxCount[0] = Math.Max(maxCount[0], value.Phones.Count);
                    foreach (var item in value.Phones)
                    {
                        // The first array slot is left null; the converter builds the caption from
                        // the field type and the raw label.
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.Phone, item.Label }, null, null, null)?.ToString(), item.Field));
                    }
                }
                if (value.EmailAddresses != null)
                {
                    maxCount[1] = Math.Max(maxCount[1], value.EmailAddresses.Count);
                    foreach (var item in value.EmailAddresses)
                    {
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.Email, item.Label }, null, null, null)?.ToString(), item.Field));
                    }
                }
                if (value.Urls != null)
                {
                    maxCount[2] = Math.Max(maxCount[2], value.Urls.Count);
                    foreach (var item in value.Urls)
                    {
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.Url, item.Label }, null, null, null)?.ToString(), item.Field));
                    }
                }
                if (value.StreetAddresses != null)
                {
                    maxCount[3] = Math.Max(maxCount[3], value.StreetAddresses.Count);
                    foreach (var item in value.StreetAddresses)
                    {
                        // Addresses are structured, so both the caption and the value pass through
                        // converters.
                        list.Add(Tuple.Create(
                            convert.Convert(new object[] { null, ContactTitleType.Address, item.Label }, null, null, null)?.ToString(),
                            convert2.Convert(item.Field, null, ContactTitleType.Address, null)?.ToString()
                            ));
                    }
                }
                if (value.Dates != null)
                {
                    maxCount[4] = Math.Max(maxCount[4], value.Dates.Count);
                    foreach (var item in value.Dates)
                    {
                        list.Add(Tuple.Create(
                            convert.Convert(new object[] { null, ContactTitleType.Date, item.Label }, null, null, null)?.ToString(),
                            item.Field
                            ));
                    }
                }
                if (value.RelatedNames != null)
                {
                    maxCount[5] = Math.Max(maxCount[5], value.RelatedNames.Count);
                    foreach (var item in value.RelatedNames)
                    {
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.Relate, item.Label }, null, null, null)?.ToString(), item.Field));
                    }
                }
                // IMs and profiles share one bucket; 1 IM plus 2 profiles gives otherCount 3.
                int otherCount = 0;
                if (value.IMs != null)
                {
                    otherCount += value.IMs.Count;
                    foreach (var item in value.IMs)
                    {
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.IM, item.Label }, null, null, null)?.ToString(),
                            convert2.Convert(item.Field, null, ContactTitleType.IM, null)?.ToString()));
                    }
                }
                if (value.Profiles != null)
                {
                    otherCount += value.Profiles.Count;
                    foreach (var item in value.Profiles)
                    {
                        list.Add(Tuple.Create(convert.Convert(new object[] { null, ContactTitleType.Profile, item.Label }, null, null, null)?.ToString(), item.User));
                    }
                }
                // Updated once per contact, after both lists have been counted.
                maxCount[6] = Math.Max(maxCount[6], otherCount);
                if (!string.IsNullOrWhiteSpace(value.Notes))
                {
                    list.Add(Tuple.Create(Components.LanSer.GetString("ListView_Calendar_Note"), value.Notes));
                }
            }
            try
            {
                // One unit per contact processed, counted before the export is written.
                recoveredCount += (ulong)htmlContact.Count;
                var curProgress = (double)recoveredCount / Files.Count * 100;
                DispatcherHelper.SyncRunOnUI(() =>
                {
                    Progress = curProgress;
                });
            }
            catch (Exception ex) { }

            //处理导出格式
            var resFormat = RecoverSettingVM.Instance.GetRecoverFormat(DataManageType.Contacts);
            // VCF gets the folder, the image list and the parsed contacts. CSV gets the names in
            // order and the column maxima. Any other format produces the HTML table built above.
            if (resFormat == RecoverFormat.RF_vcf)
            {
                HtmlHelper.SaveToVCF(outPutName, htmlImage, contactList);
            }
            else if (resFormat == RecoverFormat.RF_csv)
            {
                HtmlHelper.SaveToCSV(ICR_PathHelper.Combine(outPutName, "Contacts.csv"), htmlImage.Select(p => p.Item2).ToList(), maxCount, contactList);
            }
            else HtmlHelper.Save(ICR_PathHelper.Combine(outPutName, "Contacts.html"), "Contacts", Components.LanSer.GetString("RecoverToPC_SearchHelp"), htmlImage, htmlContact);
            // Clearing after the export releases the parsed contacts and row lists as soon as they
            // have been written.
            contactList.Clear();
            htmlImage.Clear();
            htmlContact.Clear();
            // The export writers' results are not checked, so the group reports 0 once the export
            // calls have returned.
            return 0;
        }

        /// <summary>
        /// Maps a scan type to its localized output subfolder; disk and attachment types add a
        /// second level for the folder type. Scan types without a case return an empty string,
        /// which leaves the path at RecoveryPath itself.
        /// </summary>
        private static string GetPathLanguge(FileScanType scanType, FolderType type)
        {
            string text = string.Empty;
            switch (scanType)
            {
                case FileScanType.ICLOUD_DISK_SCAN:
                    // The backslash is written literally, so the two levels form a Windows
                    // relative path.
                    text = Components.LanSer.GetString("iCloud") + "\\" + GetTypeString(type);
                    break;
                case FileScanType.ICLOUD_PHOTO_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_Photo");
                    break;
                case FileScanType.ICLOUD_VIDEO_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_PhotoVideo");
                    break;
                case FileScanType.ICLOUD_CONTACT_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_Contacts");
                    break;
                case FileScanType.ICLOUD_NOTE_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_Notes");
                    break;
                case FileScanType.ICLOUD_NOTE_ATTACH_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_NoteAttachements") + "\\" + GetTypeString(type);
                    break;
                case FileScanType.ICLOUD_REMINDER_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_Reminders");
                    break;
                case FileScanType.ICLOUD_CALENDAR_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_Calendar");
                    break;
                case FileScanType.ICLOUD_CALENDAR_ATTACH_SCAN:
                    text = Components.LanSer.GetString("ListView_Parameter_CalendarAttachements") + "\\" + GetTypeString(type);
                    break;
            }
            return text;
        }

        /// <summary>
        /// Localized name of the second-level folder. Types not listed, such as AllType, give an
        /// empty string, which leaves a trailing separator in the combined path.
        /// </summary>
        private static string GetTypeString(FolderType type)
        {
            string text = string.Empty;
            switch (type)
            {
                case FolderType.BPhoto:
                    text = Components.LanSer.GetString("ListView_Document_Photos");
                    break;
                case FolderType.DDocument:
                    text = Components.LanSer.GetString("ListView_Document_Phone");
                    break;
                case FolderType.CVideo:
                    text = Components.LanSer.GetString("ListView_Document_Videos");
                    break;
                case FolderType.EAudio:
                    text = Components.LanSer.GetString("ListView_Document_Audios");
                    break;
                case FolderType.FArchive:
                    text = Components.LanSer.GetString("Archives");
                    break;
                case FolderType.IOther:
                    text = Components.LanSer.GetString("ListView_Document_Others");
                    break;
            }
            return text;
        }

        /// <summary>
        /// Streams sourceFile into destFile; if destFile exists it retries as destFileName_no plus
        /// the extension in the same folder, raising no each time. With a.jpg present, for example,
        /// it tries a_1.jpg, then a_2.jpg, always building on the base name rather than the
        /// previous attempt.
        /// </summary>
        private static void CopyFile(string sourceFile, string destFile, string destFileName, int no = 1)
        {
            // A missing source is skipped silently with no error signalled to the caller.
            if (!System.IO.File.Exists(sourceFile)) return;
            if (!System.IO.File.Exists(destFile))
            {
                using (System.IO.FileStream from = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    var count = 0L;
                    using (System.IO.FileStream to = new System.IO.FileStream(destFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        int read;
                        // Reads in 2 MiB chunks, so the stop flag is checked after every chunk.
                        byte[] buffer = new byte[1024 * 1024 * 2];
                        // Read runs before the IsStop test, so after a stop one more chunk may be
                        // read but is not written.
                        while ((read = from.Read(buffer, 0, buffer.Length)) > 0 && !IsStop)
                        {
                            count += read;
                            to.Write(buffer, 0, read);
                        }
                    }
                    // A copy interrupted by a stop leaves fewer bytes than the source, so the
                    // partial target is deleted; a copy that finished just before the stop is
                    // kept.
                    if (IsStop && count < from.Length)
                    {
                        CmdHelper.DelFile(destFile);
                    }
                }
            }
            else
            {
                // The name is rebuilt from the destination's folder and extension plus the fixed
                // base name and the current number.
                var newPath = System.IO.Path.Combine(ICR_PathHelper.GetDirectoryName(destFile), $"{destFileName}_{no}{ICR_PathHelper.GetExtension(destFile)}");
                CopyFile(sourceFile, newPath, destFileName, no + 1);
            }
        }

        /// <summary>
        /// Turns one scanned contact into the wrapper the device import takes; returns null when
        /// Key is null or cannot be turned into a contact.
        /// </summary>
        private static ContactInfoWrapper ConvertContactStruct(DiskFile data)
        {
            // Key carries the contact as JSON; null values become empty strings below so the
            // wrapper holds no null text fields.
            var value = data.Key != null ? SerializableHelper.JsonDerialize<ContactBase>(data.Key) : null;
            if (value == null) return null;
            var result = new ContactInfoWrapper();
            result.LastName = value.LastName ?? "";
            result.FirstName = value.FirstName ?? "";
            result.MiddleName = value.MiddleName ?? "";
            result.Note = value.Notes ?? "";
            result.Company = value.CompanyName ?? "";
            // The iCloud contact id is kept in Key, while ContactID is set to 0 just below.
            result.Key = value.ContactId ?? "";
            result.FirstNameYomi = value.PhoneticFirstName ?? "";
            result.MiddleNameYomi = "";
            result.LastNameYomi = value.PhoneticLastName ?? "";
            result.Department = value.Department ?? "";
            result.Job = value.JobTitle ?? "";
            result.NickName = value.NickName ?? "";
            result.Prefix = value.Prefix ?? "";
            result.Suffix = value.Suffix ?? "";
            result.ContactID = 0;
            string bitth = string.Empty;
            // A five-character birthday is prefixed so it parses as a full date; "05-12" becomes
            // "1604-05-12".
            if (value?.Birthday?.Length == 5) bitth = "1604-" + value.Birthday;
            else bitth = value.Birthday ?? "";
            try
            {
                if (!string.IsNullOrWhiteSpace(bitth))
                {
                    // A parsable value is reformatted to yyyy-MM-dd and given a fixed 20:00:00
                    // time, so "1604-05-12" becomes "1604-05-12 20:00:00". If parsing fails, the
                    // unparsed string is kept.
                    bitth = TimeHelper.ToStr(DateTime.Parse(bitth, DateTimeFormatInfo.InvariantInfo), "yyyy-MM-dd") + " 20:00:00";
                }
            }
            catch (Exception ex) { }
            result.Birthday = bitth ?? "";
            // The avatar is read as raw bytes only when the photo file exists.
            if (!string.IsNullOrWhiteSpace(data.SourcePath) && System.IO.File.Exists(data.SourcePath)) result.Headshot = System.IO.File.ReadAllBytes(data.SourcePath);
            // The multi-value fields are filled by the helper below, after all the single-value
            // fields.
            ConvertContactStructByiCloud(result, value);
            return result;
        }

        /// <summary>
        /// Copies each multi-value field into wrapper lists, creating a list only when the source
        /// has entries. Labels the converter knows are normalized into a Type and Label pair, and
        /// unknown labels are passed through unchanged with Type "other".
        /// </summary>
        private static void ConvertContactStructByiCloud(ContactInfoWrapper wrap, ContactBase data)
        {
            var convert = new ICloudRecovery.Module.Converters.ContactTitleConverter();
            if (data.EmailAddresses != null && data.EmailAddresses.Count > 0)
            {
                wrap.Emails = new List<EmailInfoWrapper>();
                foreach (var p in data.EmailAddresses)
                {
                    var key = new EmailInfoWrapper();
                    // Recognized labels are normalized; an unrecognized label is kept as its raw
                    // text with Type "other".
                    if (convert.IsExist(ContactTitleType.Email, p.Label))
                    {
                        var label = p.Label;
                        var defaultLabel = "";
                        // An empty, "other" or "default" label becomes Type "other" with the label
                        // string shown on the following line.
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                            key.Email = p.Field;
                        }
                        else if (label.ToLower() == "school")
                        {
                            key.Label = "_$!<School>!$_";
                            key.Type = "other";
                            key.Email = p.Field;
                        }
                        else if (label.ToLower() == "icloud")
                        {
                            key.Type = "other";
                            key.Label = "iCloud";
                            key.Email = p.Field;
                        }
                        else
                        {
                            // Other recognized labels become the lowercased type with an empty
                            // label; "Work" gives Type "work" and Label "".
                            key.Type = label.ToLower();
                            key.Label = defaultLabel;
                            key.Email = p.Field;
                        }
                    }
                    else
                    {
                        // Unknown labels keep their original text so the device can still display
                        // it.
                        key.Type = "other";
                        key.Label = p.Label;
                        key.Email = p.Field;
                    }
                    wrap.Emails.Add(key);
                }
            }
            if (data.Phones != null && data.Phones.Count > 0)
            {
                wrap.PhoneNumbers = new List<PhoneNumberInfoWrapper>();
                foreach (var p in data.Phones)
                {
                    var key = new PhoneNumberInfoWrapper();
                    if (convert.IsExist(ContactTitleType.Phone, p.Label))
                    {
                        var label = p.Label;
                        var defaultLabel = "";
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                            key.Number = p.Field;
                        }
                        else if (label.ToLower() == "school")
                        {
                            key.Type = "other";
                            key.Label = "_$!<School>!$_";
                            key.Number = p.Field;
                        }
                        else if (label.ToLower() == "iphone")
                        {
                            key.Type = "other";
                            key.Label = "iPhone";
                            key.Number = p.Field;
                        }
                        else
                        {
                            key.Type = label.ToLower();
                            key.Label = defaultLabel;
                            key.Number = p.Field;
                        }
                    }
                    else
                    {
                        key.Type = "other";
                        key.Label = p.Label;
                        key.Number = p.Field;
                    }
                    wrap.PhoneNumbers.Add(key);
                }
            }
            if (data.Urls != null && data.Urls.Count > 0)
            {
                wrap.Urls = new List<UrlInfoWrapper>();
                foreach (var p in data.Urls)
                {
                    var key = new UrlInfoWrapper();
                    if (convert.IsExist(ContactTitleType.Url, p.Label))
                    {
                        var label = p.Label;
                        var defaultLabel = "";
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                            key.Url = p.Field;
                        }
                        else if (label.ToLower() == "school")
                        {
                            key.Label = "_$!<School>!$_";
                            key.Type = "other";
                            key.Url = p.Field;
                        }
                        else if (label.ToLower() == "homepage")
                        {
                            key.Label = "_$!<HomePage>!$_";
                            key.Type = "other";
                            key.Url = p.Field;
                        }
                        else
                        {
                            key.Type = label.ToLower();
                            key.Label = defaultLabel;
                            key.Url = p.Field;
                        }
                    }
                    else
                    {
                        key.Type = "other";
                        key.Label = p.Label;
                        key.Url = p.Field;
                    }
                    wrap.Urls.Add(key);
                }
            }
            if (data.RelatedNames != null && data.RelatedNames.Count > 0)
            {
                wrap.Relateds = new List<RelatedInfoWrapper>();
                foreach (var p in data.RelatedNames)
                {
                    var key = new RelatedInfoWrapper();
                    if (convert.IsExist(ContactTitleType.Relate, p.Label))
                    {
                        var label = p.Label;
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                        }
                        else
                        {
                            // Related names that are recognized use Type "Other" with a capital O
                            // and a label from the lookup below, which is empty for names the
                            // lookup does not list.
                            key.Type = "Other";
                            key.Label = GetContactRelateNameLabelInDevice(label);
                        }
                        key.Related = p.Field;
                    }
                    else
                    {
                        key.Type = "other";
                        key.Label = p.Label;
                        key.Related = p.Field;
                    }
                    wrap.Relateds.Add(key);
                }
            }
            if (data.Dates != null && data.Dates.Count > 0)
            {
                wrap.Dates = new List<DateInfoWrapper>();
                foreach (var p in data.Dates)
                {
                    var key = new DateInfoWrapper();
                    if (convert.IsExist(ContactTitleType.Date, p.Label))
                    {
                        var label = p.Label;
                        var defaultLabel = "";
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                        }
                        else
                        {
                            key.Type = label.ToLower();
                            key.Label = defaultLabel;
                        }
                    }
                    else
                    {
                        key.Type = "other";
                        key.Label = p.Label;
                    }
                    var date = string.Empty;
                    // A five-character date gets the same "1604-" prefix as birthdays, and every
                    // date gets " 20:00:00" appended; a null Field yields just " 20:00:00".
                    if (p.Field != null && p.Field.Length == 5) date = "1604-" + p.Field + " 20:00:00";
                    else date = p.Field + " 20:00:00";
                    key.Date = date;
                    wrap.Dates.Add(key);
                }
            }
            if (data.StreetAddresses != null && data.StreetAddresses.Count > 0)
            {
                wrap.Addresses = new List<AddressInfoWrapper>();
                foreach (var p in data.StreetAddresses)
                {
                    var key = new AddressInfoWrapper();
                    if (convert.IsExist(ContactTitleType.Address, p.Label))
                    {
                        var label = p.Label;
                        var defaultLabel = "";
                        if (string.IsNullOrEmpty(label) || label.ToLower() == "other" || label.ToLower() == "default")
                        {
                            key.Type = "other";
                            key.Label = "_$!<Other>!$_";
                        }
                        else if (label.ToLower() == "school")
                        {
                            key.Label = "_$!<School>!$_";
                            key.Type = "other";
                        }
                        else
                        {
                            key.Type = label.ToLower();
                            key.Label = defaultLabel;
                        }
                    }
                    else
                    {
                        key.Type = "other";
                        key.Label = p.Label;
                    }
                    // Only the first structured address entry is used; extra entries are ignored.
                    if (p.Field != null && p.Field.Count > 0)
                    {
                        var last = p.Field[0];
                        key.CountryCode = last.CountryCode ?? "";
                        key.PostalCode = last.PostalCode ?? "";
                        key.Country = last.Country ?? "";
                        key.State = last.State ?? "";
                        key.City = last.City ?? "";
                        key.Street = last.Street ?? "";
                        // SubLocality is appended to the street on a new line.
                        if (!string.IsNullOrWhiteSpace(last.SubLocality))
                        {
                            key.Street = last.Street + "\n" + last.SubLocality;
                        }
                    }
                    wrap.Addresses.Add(key);
                }
            }
            if (data.IMs != null && data.IMs.Count > 0)
            {
                wrap.IMs = new List<IMInfoWrapper>();
                foreach (var p in data.IMs)
                {
                    var key = new IMInfoWrapper();
                    // IMs skip the label check: Type is always "Other" and the raw label is kept;
                    // Service and User come from the first field entry.
                    key.Type = "Other";
                    key.Label = p.Label;
                    if (p.Field != null && p.Field.Count > 0)
                    {
                        var last = p.Field[0];
                        key.Service = last.IMService ?? "";
                        key.User = last.UserName ?? "";
                    }
                    wrap.IMs.Add(key);
                }
            }
            if (data.Profiles != null && data.Profiles.Count > 0)
            {
                // Profiles are appended to the IM list, created here if no IMs existed, with an
                // empty Service.
                if (wrap.IMs == null) wrap.IMs = new List<IMInfoWrapper>();
                foreach (var p in data.Profiles)
                {
                    var key = new IMInfoWrapper();
                    key.Type = "Other";
                    key.Label = p.Label;
                    key.Service = "";
                    key.User = p.User ?? "";
                    wrap.IMs.Add(key);
                }
            }
        }

        /// <summary>
        /// Maps an iCloud relation label, compared case-insensitively, to one of twenty device
        /// label strings; anything else returns an empty string. Callers pass only non-empty
        /// labels, which ToLower requires.
        /// </summary>
        private static string GetContactRelateNameLabelInDevice(string icloudLabel)
        {
            string codeLabel = string.Empty;
            var str = icloudLabel.ToLower();
            if (str.Equals("parent"))
            {
                codeLabel = "_$!<Parent>!$_";
            }
            else if (str.Equals("brother"))
            {
                codeLabel = "_$!<Brother>!$_";
            }
            else if (str.Equals("mother"))
            {
                codeLabel = "_$!<Mother>!$_";
            }
            else if (str.Equals("father"))
            {
                codeLabel = "_$!<Father>!$_";
            }
            else if (str.Equals("sister"))
            {
                codeLabel = "_$!<Sister>!$_";
            }
            else if (str.Equals("elderbrother"))
            {
                codeLabel = "_$!<ElderBrother>!$_";
            }
            else if (str.Equals("eldersister"))
            {
                codeLabel = "_$!<ElderSister>!$_";
            }
            else if (str.Equals("youngerbrother"))
            {
                codeLabel = "_$!<YoungerBrother>!$_";
            }
            else if (str.Equals("youngersister"))
            {
                codeLabel = "_$!<YoungerSister>!$_";
            }
            else if (str.Equals("husband"))
            {
                codeLabel = "_$!<Husband>!$_";
            }
            else if (str.Equals("wife"))
            {
                codeLabel = "_$!<Wife>!$_";
            }
            else if (str.Equals("colleague"))
            {
                codeLabel = "_$!<Colleague>!$_";
            }
            else if (str.Equals("son"))
            {
                codeLabel = "_$!<Son>!$_";
            }
            else if (str.Equals("daughter"))
            {
                codeLabel = "_$!<Daughter>!$_";
            }
            else if (str.Equals("child"))
            {
                codeLabel = "_$!<Child>!$_";
            }
            else if (str.Equals("friend"))
            {
                codeLabel = "_$!<Friend>!$_";
            }
            else if (str.Equals("spouse"))
            {
                codeLabel = "_$!<Spouse>!$_";
            }
            else if (str.Equals("partner"))
            {
                codeLabel = "_$!<Partner>!$_";
            }
            else if (str.Equals("assistant"))
            {
                codeLabel = "_$!<Assistant>!$_";
            }
            else if (str.Equals("manager"))
            {
                codeLabel = "_$!<Manager>!$_";
            }
            return codeLabel;
        }


        /// <summary>
        /// Opens Explorer on the output folder for PC recoveries, then closes the dialog.
        /// </summary>
        private void OnViewResult()
        {
            try
            {
                // Only the drive root is checked, so a removed drive skips Explorer while a
                // missing subfolder does not.
                if (!RecoverToDevice && System.IO.Directory.Exists(System.IO.Path.GetPathRoot(RecoveryPath)))
                {
                    // The path is quoted so folders with spaces reach Explorer as one argument.
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + RecoveryPath + "\"");
                }
                // Runs even when Explorer was skipped, so this command always closes the dialog
                // unless an exception occurs first.
                Closed?.Invoke();
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog($"OnViewResult", ex);
            }
        }

        /// <summary>
        /// The result is ignored: a confirmed stop only raises the flag and lets the worker wind
        /// down.
        /// </summary>
        private void OnStop() => IsStopRecovery();
        private void OnClose()
        {
            // Closes only after completion; while a run is active it asks about stopping and keeps
            // the dialog open.
            if (IsStopRecovery()) Closed?.Invoke();
        }

        /// <summary>
        /// Returns true only when the run has completed. Otherwise it asks the user and, on Yes,
        /// requests a stop; it returns false in both cases.
        /// </summary>
        private bool IsStopRecovery()
        {
            if (IsCompleted) return true;

            // The confirmation is modal and owned by the main window, so the worker keeps running
            // while the question is open.
            if (YesNoMessageDialogCustom.ShowMessage(
                    Components.LanSer.GetString("Canel_StopSaveTips"),
                    Components.LanSer.GetString("Canel_StopSaveTitles"),
                    Components.LanSer.GetString("btn_yes"), Components.LanSer.GetString("btn_no"),
                    MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
            {
                // Raising the flag first makes the copy loops and CopyFile stop at their next
                // check.
                IsStop = true;
                // The pipe stop request runs on its own task, so a slow reply cannot block the UI
                // thread.
                Task.Factory.StartNew(() => NamedPipeiCloudScan.Instance.StopRecovery(), TaskCreationOptions.PreferFairness);
            }
            // After a stop, the dialog closes or shows its result through the completion
            // continuation once the worker returns.
            return false;
        }
    }
}
