/*
 * Backs a singleton progress view model for recovering data either to the PC or to a device, and
 * writes contacts out as vCard or CSV files. LoadAndInit is the entry point. For device recovery
 * it runs RecoverDataToDevice on a background task. For PC recovery it waits until DataManageVM
 * reports the export size, checks free disk space on the target drive, then calls InsFileDownload
 * and, only when that returns false, RecoverDataToPC. The StopRecovery flag is shared by every
 * loop here and is polled between units of work, so setting it ends waiting, downloading and
 * exporting at the next check. DownloadiCloudFiles and Download fetch selected iCloud files with
 * retries and report progress through RecoverPercent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;

using AppService;
using AppService.Component;
using AppService.Core;
using log4net;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Manager;
using TS.UI.Presentations;
using TS.Common.Helper;
using AppService.VVM;

using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Processor.Contact;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.WebHelper;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Service.Processor;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using DeviceProcessor.Utils;
using TS.Foundation.Data.Contact;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    partial class DataRecoverVM : ViewModelBase, IProgressor
    {
        #region 构造函数和字段

        /// <summary>
        /// Lazily creates the single instance with double-checked locking, so Init runs exactly
        /// once, when the first caller creates the instance.
        /// </summary>
        public static DataRecoverVM Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check under
                // the lock stops two threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new DataRecoverVM();
                            _instance.Init();
                        }
                    }
                }
                return _instance;
            }
        }

        private string _successTip = "";
        public string SuccessTip
        {
            get { return _successTip; }
            set
            {
                _successTip = value;
                RaisePropertyChangedOnUi("SuccessTip");
            }
        }
        private string _recoverTip = "";
        public string RecoverTip
        {
            get { return _recoverTip; }
            set
            {
                _recoverTip = value;
                RaisePropertyChangedOnUi("RecoverTip");
            }
        }

        private double _recoverPercent = 0.0;
        public double RecoverPercent
        {
            get { return _recoverPercent; }
            set
            {
                _recoverPercent = value;
                RaisePropertyChangedOnUi("RecoverPercent");
            }
        }

        private int _current = 0;
        public int Current
        {
            get { return _current; }
            set
            {
                _current = value;
                RaisePropertyChangedOnUi("Current");
            }
        }

        public int _downFailNum = 0;
        /// <summary>
        /// Derived on each read rather than stored. For example, Total 10 and SuccessNum 7 give 3.
        /// </summary>
        public int _exportFailNum
        {
            get
            {
                return Total - SuccessNum;
            }
        }

        private string _failTip;
        public string FailTip
        {
            get { return _failTip; }
            set
            {
                _failTip = value;
                RaisePropertyChangedOnUi("FailTip");
            }
        }

        public iCloudFileModel iCloudFileModel = null;

        private string _exportTitle = "";
        public string ExportTitle
        {
            get { return _exportTitle; }
            set
            {
                _exportTitle = value;
                RaisePropertyChangedOnUi("ExportTitle");
            }
        }

        private int _exportTotal = 0;
        private int _total = 0;
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                RaisePropertyChangedOnUi("Total");
            }
        }
        public long TotalSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from RecoverSettingVM on every access, so a path change in the settings takes
        /// effect on the next read without resetting this view model.
        /// </summary>
        public string RecoverPath
        {
            get { return RecoverSettingVM.Instance.GetRecoverPath(); }
        }

        public string FolderToOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Polled by the wait loop in LoadAndInit, by DownloadiCloudFiles and by ExportToVCF. The
        /// device-recovery task and the low-disk-space path reset it to false.
        /// </summary>
        public bool StopRecovery { get; set; }
        public bool FinishFlag { get; set; }

        public string strDeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// Limits the disconnected-device message from JudgeNoDevice to one per load; LoadAndInit
        /// and Init clear it.
        /// </summary>
        private bool bNoDeviceMsg
        {
            get;
            set;
        }

        public DataRecoverType RecoverType { get; set; }
        public string recoverSingleFilePath { get; set; }
        public string recoverSingleFileName { get; set; }

        Visibility showCurrentAndTotal = Visibility.Visible;
        public Visibility ShowCurrentAndTotal
        {
            get { return showCurrentAndTotal; }
            set
            {
                showCurrentAndTotal = value;
                RaisePropertyChangedOnUi("ShowCurrentAndTotal");
            }
        }

        Visibility showCalculating = Visibility.Visible;
        public Visibility ShowCalculating
        {
            get { return showCalculating; }
            set
            {
                showCalculating = value;
                RaisePropertyChangedOnUi("ShowCalculating");
            }
        }

        private static DataRecoverVM _instance = null;
        public event RecoverFinishEventHandler eventRecoverFinish;
        #endregion

        #region 属性
        private List<DataManageType> _selectedTypes;
        public List<DataManageType> SelectedTypes
        {
            get
            {
                return _selectedTypes;
            }
            set
            {
                _selectedTypes = value;
                RaisePropertyChanged("SelectedTypes");
            }
        }

        private System.Timers.Timer m_timer;
        public bool _isDownloadFile = false;
        public int SuccessNum = 0;
        public int _currentDownloadCount = 0;
        public int _totalDownloadCount = 0;
        /// <summary>
        /// Maps download progress onto 0 to 70 of the overall percentage. With 3 of 10 files done
        /// it gives 3 * 70.0 / 10 = 21.0. UpdateProgress reads it only after DownloadiCloudFiles
        /// has set a nonzero total.
        /// </summary>
        public double _downloadProgress
        {
            get { return _currentDownloadCount * 70.0 / _totalDownloadCount; }
        }
        public bool isRightMenuMode { get; set; } = false;
        #endregion

        #region 命令
        private RelayCommand _cancelRecoverCommand;
        public RelayCommand CancelRecoverCommand
        {
            get
            {
                if (_cancelRecoverCommand == null)
                {
                    _cancelRecoverCommand = new RelayCommand(CancelRecover);
                }
                return _cancelRecoverCommand;
            }
        }
        void CancelRecover(object para)
        {

        }

        private RelayCommand _loadedCommand;
        public RelayCommand LoadedCommand
        {
            get
            {
                if (_loadedCommand == null)
                {
                    _loadedCommand = new RelayCommand(LoadAndInit);
                }
                return _loadedCommand;
            }
        }

        /// <summary>
        /// 恢复文件的页面开始加载时运行。相当于Load。
        /// 
        /// </summary>
        /// <param name="para"></param>
        void LoadAndInit(object para)
        {
            // Clears the flag so a new load can show the disconnected-device message again, even
            // if an earlier run already showed it.
            bNoDeviceMsg = false;

            // RecoverToPC_Size of -1 means the calling page has not finished computing the export
            // size. In PC mode the calculating indicator shows only in that case. Device mode
            // never shows it.
            ShowCalculating = (RecoverType == DataRecoverType.RecoverToDevice
                ) ? Visibility.Collapsed : DataManageVM.Instance.RecoverToPC_Size == -1 ? Visibility.Visible : Visibility.Collapsed;

            // The reverse of ShowCalculating for PC mode: counts appear only once the size is
            // known. Device mode uses Hidden instead of Collapsed, so the counts keep their layout
            // space.
            ShowCurrentAndTotal = RecoverType == DataRecoverType.RecoverToDevice ? Visibility.Hidden : ((DataManageVM.Instance.RecoverToPC_Size == -1) ? Visibility.Collapsed : Visibility.Visible);

            if (RecoverType == DataRecoverType.RecoverToDevice)
            {
                // Device recovery skips the size and disk checks. After RecoverDataToDevice
                // returns, the task resets the shared selection state so the next run starts
                // clean.
                Task.Factory.StartNew(() =>
                  {
                      RecoverDataToDevice();
                      iCloudFileModel = null;
                      isRightMenuMode = false;
                      StopRecovery = false;
                  });
                return;
            }
            // Created without starting, so the continuation below can be attached before Start is
            // called at the end.
            var t = new Task(() =>
            {
                //ShowCalculating==Collapsed说明上级页面已经准备好了大小，无需计算
                if (ShowCalculating == Visibility.Visible)
                {
                    RecoverTip = Components.LanSer.GetString("ICR_ExportingDataIsBeingCalculated");
                    ExportTitle = Components.LanSer.GetString("ICR_RecoveringDataTip");
                    // Starts the timer before the polling wait and stops it right after, whether
                    // the wait ended because the size arrived or because of a stop request.
                    InitTimer(300.0, 0.3);

                    // Polls every 500 ms until another component replaces the -1 size or a stop is
                    // requested. This blocks only the worker task, not the UI thread.
                    while (DataManageVM.Instance.RecoverToPC_Size == -1 && !StopRecovery)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    KillTimer();
                    // Returning here leaves only this task. The continuation still runs, which is
                    // why it checks StopRecovery again.
                    if (StopRecovery)
                    {
                        return;
                    }

                    ShowCalculating = Visibility.Collapsed;
                    ShowCurrentAndTotal = Visibility.Visible;
                }
            });
            // Runs after the sizing task finishes, on either path. It performs the disk-space
            // check and then starts the actual recovery.
            t.ContinueWith((p) =>
            {
                if (StopRecovery)
                {
                    return;
                }
                // Free space is measured on the directory that RecoverPath returns at this moment.
                long recoverFreeSpace = DiskHelper.GetSpecifyDirectoryFreeSpace(Instance.RecoverPath);
                // Skipped while the size is still -1. Otherwise recovery is refused when the data
                // would not fit; for example, a 5 GB export against 2 GB of free space shows the
                // change-path message.
                if (DataManageVM.Instance.RecoverToPC_Size != -1 && recoverFreeSpace < DataManageVM.Instance.RecoverToPC_Size)
                {
                    // The message gets the first character of RecoverPath as the drive and the
                    // needed size formatted by FileSizeHelper.
                    string tip = string.Format(Components.LanSer.GetString("ICR_RecoverToPC_ChangePath"), Instance.RecoverPath.Substring(0, 1), FileSizeHelper.GetFileSize(DataManageVM.Instance.RecoverToPC_Size));
                    // The state reset, dialog close and message box are marshalled to the UI
                    // thread, because the continuation runs on a worker thread.
                    Execute.OnUIThread(() =>
                    {
                        iCloudFileModel = null;
                        isRightMenuMode = false;
                        StopRecovery = false;
                        DataManageVM.Instance.CloseRecoverDialog();
                        OkMessageDialogCustom.ShowMessage(tip, "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    });
                    return;
                }


                // RecoverDataToPC is called only when InsFileDownload returns false.
                if (!InsFileDownload())
                {
                    RecoverDataToPC();
                }

            });
            t.Start();

        }

        #endregion

        #region 方法
        /// <summary>
        /// Sets every counter, flag and tip back to its starting value and makes RecoverToPC the
        /// default mode. The Instance getter calls it once, at creation.
        /// </summary>
        private void Init()
        {
            SelectedTypes = new List<DataManageType>();
            RecoverPercent = 0;
            Current = 0;
            Total = 0;
            _exportTotal = 0;
            FailTip = "";
            _downFailNum = 0;
            TotalSize = 0;
            StopRecovery = false;
            FinishFlag = false;
            bNoDeviceMsg = false;
            RecoverType = DataRecoverType.RecoverToPC;
        }

        /// <summary>
        /// Runs in two phases: first it collects the selected iCloud files that still need
        /// downloading, then it downloads them one at a time and advances progress after each file.
        /// </summary>
        private void DownloadiCloudFiles()
        {
            List<iCloudFileModel> files = new List<iCloudFileModel>();
            // Takes the filter groups of the first app-data entry whose media type is iCloud.
            var appData = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud).FilterList;
            foreach (var appdata in appData)
            {
                if (StopRecovery)
                {
                    break;
                }
                foreach (var item in appdata.ItemsFilter)
                {
                    if (StopRecovery)
                    {
                        break;
                    }
                    iCloudFileModel iCloudFile;
                    // object.Equals(true, ...) admits only items whose IsSelected equals true;
                    // false, or any value that is not a boolean true, skips the item.
                    if ((iCloudFile = item as iCloudFileModel) != null && object.Equals(true, iCloudFile.IsSelected))
                    {
                        // A file already marked DownloadSuccess is downloaded again only if its
                        // local file no longer exists.
                        if (iCloudFile.Status != DownloadFileStatus.DownloadSuccess || !File.Exists(iCloudFile.Path))
                        {
                            files.Add(iCloudFile);
                        }
                    }
                }
            }

            // Counters are reset before the loop so that _downloadProgress starts at 0 for this
            // batch.
            _currentDownloadCount = 0;
            _totalDownloadCount = files.Count;
            // A stop request ends the batch between files, never partway through a file.
            foreach (var item in files)
            {
                if (StopRecovery)
                {
                    return;
                }
                // Progress advances after every attempt, failed ones included, so a full batch
                // always reaches 70 percent.
                Download(item);
                UpdateProgress();
            }
        }
        /// <summary>
        /// Sets item.Status and, on success, item.Path. A missing node fails at once. A file
        /// recorded in the local SQLite cache and still on disk is reused without any network
        /// access.
        /// </summary>
        private void Download(iCloudFileModel item)
        {
            if (item.Node == null)
            {
                item.Status = DownloadFileStatus.DownloadFailed;
                return;
            }
            // The cache is keyed by the node's DownloadID.
            var file = NetworkFileInfoSqliteHelper.Instance.GetItemByUrl(item.Node.DownloadID);
            if (file != null && System.IO.File.Exists(file.Path))
            {
                // When the cache entry has a VideoImage path, that path is used instead of the
                // file path.
                item.Path = string.IsNullOrEmpty(file.VideoImage) ? file.Path : file.VideoImage;
                item.Status = DownloadFileStatus.DownloadSuccess;
                return;
            }
            item.Status = DownloadFileStatus.Downloading;
            // The target is the iCloud save folder plus the node name with invalid characters
            // replaced by "_", then a dot and the node extension.
            string path = Path.Combine(CommonVar.iColudSavePath, FileUtil.RemoveInvalidChar(item.Node.Name, "_") + "." + item.Node.Extension);
            using (WebClientPro client = new WebClientPro(item.Node.Size))
            {
                bool DownloadPicres = false;
                // Makes up to three attempts. An exception clears the URL and moves on to the next
                // attempt; a successful client download ends the loop early.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        // Status was set to Downloading just above, so this condition holds on
                        // every attempt and a fresh download URL is requested each time.
                        if (string.IsNullOrEmpty(item.Node.URL) || item.Status != DownloadFileStatus.DownloadSuccess)
                        {
                            item.Node.URL = null;
                            item.Node.URL = SignIniCloudVM.Instance.iCloud.DownloadDiskFile(item.Node.DownloadID, item.Node.Name);
                            if (string.IsNullOrEmpty(item.Node.URL))
                            {
                                // An empty URL from the iCloud service ends all retries, because
                                // another attempt would have nothing to download.
                                break;
                            }
                        }
                        DownloadPicres = client.Download(item.Node.URL, path, 1);

                    }
                    catch (Exception)
                    {
                        item.Node.URL = null;
                    }
                    if (DownloadPicres)
                    {
                        break;
                    }
                }
                // Success is judged by whether the file exists at the target path, not by the
                // client's return value. A successful download is then recorded in the cache so
                // the next call can reuse it.
                if (System.IO.File.Exists(path))
                {
                    item.Status = DownloadFileStatus.DownloadSuccess;
                    item.Path = path;
                    NetworkFileInfoSqliteHelper.Instance.AddOrReplace(item.Node.DownloadID, item.Path, null);
                }
                else
                {
                    item.Status = DownloadFileStatus.DownloadFailed;
                }
            }
        }
        /// <summary>
        /// The count is incremented before the read, so after the last of N files the percentage is
        /// N * 70 / N = 70.
        /// </summary>
        private void UpdateProgress()
        {
            _currentDownloadCount++;
            RecoverPercent = _downloadProgress;
        }

        #region 恢复数据至设备
        #endregion

        #region 恢复数据至PC
        /// <summary>
        /// Returns true when recovering from a device and the current device is not in Normal mode.
        /// The warning dialog appears only the first time per load, but every later call still
        /// returns true.
        /// </summary>
        private bool JudgeNoDevice()
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice && DeviceManager.GetInstance().GetCurDeviceMode() != TS.Foundation.Data.Device.DeviceMode.Normal)
            {
                if (!bNoDeviceMsg)
                {
                    bNoDeviceMsg = true;
                    Execute.OnUIThread(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_RecoverToPC_Failed_DisConnected"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    });
                }
                return true;
            }
            return false;
        }
        #endregion

        #region 通讯录保存为vcf


        /// <summary>
        /// Writes one .vcf file per contact under localPath. isDelete and headImages are read at
        /// the same index as items, so each must have at least as many entries. Returns Success
        /// when every contact is written, Complete when only some are, and Fail when none are,
        /// which includes an empty list.
        /// </summary>
        private RecoverResult ExportToVCF(string localPath, List<ContactInfoWrapper> items, List<int> isDelete, List<string> headImages)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            StringBuilder sb = null;
            int successCount = 0;
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (StopRecovery)
                    {
                        break;
                    }
                    string name = ContactExportProcessor.FormatToFull(items[i].Prefix, items[i].FirstName, items[i].MiddleName, items[i].LastName, items[i].Suffix);
                    // Contacts marked 1 in isDelete fall back straight to the unknown label. Any
                    // other contact tries its first non-empty phone number, then its first
                    // non-empty email, then the no-name label.
                    if (isDelete[i] == 1)
                    {
                        if (string.IsNullOrEmpty(name))
                        {
                            name = Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(name))
                        {
                            if (items[i].PhoneNumbers != null)
                            {
                                foreach (var number in items[i].PhoneNumbers)
                                {
                                    if (!string.IsNullOrEmpty(number.Number))
                                    {
                                        // Values longer than 20 characters are cut to 17
                                        // characters plus "...", so a 25-character number becomes
                                        // a 20-character name.
                                        if (number.Number.Length > 20)
                                        {
                                            name = number.Number.Substring(0, 17) + "...";
                                        }
                                        else
                                        {
                                            name = number.Number;
                                        }
                                        break;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(name) && items[i].Emails != null)
                            {
                                foreach (var email in items[i].Emails)
                                {
                                    if (!string.IsNullOrEmpty(email.Email))
                                    {
                                        if (email.Email.Length > 20)
                                        {
                                            name = email.Email.Substring(0, 17) + "...";
                                        }
                                        else
                                        {
                                            name = email.Email;
                                        }
                                        break;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(name))
                            {
                                name = Components.LanSer.GetString("ICR_ListView_CallHistory_NoName");
                            }
                        }
                    }
                    // The file name is the chosen display name with invalid characters replaced by
                    // "_" and a .vcf extension, passed through DiskHelper.GenerateLoadFileName
                    // before the file is created.
                    fs = new FileStream(DiskHelper.GenerateLoadFileName(localPath + "\\" + ICR_FilePathHelper.ReplaceInvalidChars(name, "_") + ".vcf", 0), FileMode.Create, FileAccess.Write, FileShare.None);
                    // Passing false gives UTF-8 output with no byte-order mark.
                    UTF8Encoding u = new UTF8Encoding(false);
                    sw = new StreamWriter(fs, u);
                    sb = new StringBuilder();
                    // Builds a vCard 3.0 record with CRLF line endings.
                    sb.Append("BEGIN:VCARD\r\n");
                    sb.Append("VERSION:3.0\r\n");
                    sb.Append("FN:");
                    if (!string.IsNullOrEmpty(name))
                    {
                        sb.Append(name);
                    }
                    sb.Append("\r\n");
                    // The N value keeps all five semicolon-separated slots in the order
                    // last;first;middle;prefix;suffix, and an empty part leaves its slot blank so
                    // later parts stay in position.
                    sb.Append("N:");
                    if (!string.IsNullOrEmpty(items[i].LastName))
                    {
                        sb.Append(items[i].LastName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[i].FirstName))
                    {
                        sb.Append(items[i].FirstName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[i].MiddleName))
                    {
                        sb.Append(items[i].MiddleName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[i].Prefix))
                    {
                        sb.Append(items[i].Prefix);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[i].Suffix))
                    {
                        sb.Append(items[i].Suffix);
                    }
                    sb.Append("\r\n");

                    if (!string.IsNullOrEmpty(items[i].NickName))
                    {
                        sb.Append("NICKNAME:");
                        sb.Append(items[i].NickName);
                        sb.Append("\r\n");
                    }
                    if (!string.IsNullOrEmpty(items[i].Birthday))
                    {
                        sb.Append("BDAY;VALUE=DATE:");
                        string bd = null;
                        // The first 10 characters are kept only if they form a dddd-dd-dd date.
                        // Since the pattern is also 10 characters long, the match covers the whole
                        // substring. A 5-character "dd-dd" value gets a 1604- year prefix, so
                        // "03-15" becomes "1604-03-15". Any other length leaves the BDAY value
                        // empty.
                        if (items[i].Birthday.Length >= 10)
                        {
                            bd = items[i].Birthday.Substring(0, 10);
                            if (System.Text.RegularExpressions.Regex.IsMatch(bd, @"[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                sb.Append(bd);
                            }
                        }
                        else if (items[i].Birthday.Length == 5)
                        {
                            bd = items[i].Birthday.Substring(0, 5);
                            if (System.Text.RegularExpressions.Regex.IsMatch(bd, @"[0-9]{2}-[0-9]{2}"))
                            {
                                sb.Append(string.Format("1604-{0}", bd));
                            }
                        }
                        sb.Append("\r\n");
                    }
                    if (!string.IsNullOrEmpty(items[i].Company) || !string.IsNullOrEmpty(items[i].Department))
                    {
                        sb.Append("ORG:");
                        if (!string.IsNullOrEmpty(items[i].Company))
                        {
                            sb.Append(items[i].Company);
                        }
                        sb.Append(";");
                        if (!string.IsNullOrEmpty(items[i].Department))
                        {
                            sb.Append(items[i].Department);
                        }
                        sb.Append("\r\n");
                    }
                    if (!string.IsNullOrEmpty(items[i].Job))
                    {
                        sb.Append("TITLE:");
                        sb.Append(items[i].Job);
                        sb.Append("\r\n");
                    }
                    if (!string.IsNullOrEmpty(items[i].Note))
                    {
                        sb.Append("NOTE:");
                        // Backslashes are doubled before newlines become literal \n, so the
                        // backslash that escapes a newline is not doubled as well. For example,
                        // a\b followed by a newline becomes a\\b\n.
                        string note = items[i].Note.Replace(@"\", @"\\");
                        note = note.Replace("\n", @"\n");
                        sb.Append(note);
                        sb.Append("\r\n");
                    }
                    if (items[i].PhoneNumbers != null && items[i].PhoneNumbers.Count > 0)
                    {
                        foreach (var number in items[i].PhoneNumbers)
                        {
                            // Phone types are uppercased. Email and URL types below are written as
                            // stored.
                            sb.Append("TEL;");
                            if (!string.IsNullOrEmpty(number.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(number.Type.ToUpper());
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(number.Number))
                            {
                                sb.Append(number.Number);
                            }
                            sb.Append("\r\n");
                        }
                    }
                    if (items[i].Emails != null && items[i].Emails.Count > 0)
                    {
                        foreach (var email in items[i].Emails)
                        {
                            sb.Append("EMAIL;");
                            if (!string.IsNullOrEmpty(email.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(email.Type);
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(email.Email))
                            {
                                sb.Append(email.Email);
                            }
                            sb.Append("\r\n");
                        }
                    }
                    if (items[i].Urls != null && items[i].Urls.Count > 0)
                    {
                        foreach (var url in items[i].Urls)
                        {
                            sb.Append("URL;");
                            if (!string.IsNullOrEmpty(url.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(url.Type);
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(url.Url))
                            {
                                sb.Append(url.Url);
                            }
                            sb.Append("\r\n");
                        }
                    }
                    // One counter numbers the itemN groups across IMs, addresses, dates and
                    // related names, so group numbers never repeat within a card. With two IMs and
                    // one address, the address is item3.
                    int itemIndex = 0;
                    if (items[i].IMs != null && items[i].IMs.Count > 0)
                    {
                        foreach (var item in items[i].IMs)
                        {
                            itemIndex++;
                            sb.Append(string.Format("item{0}.", itemIndex));
                            sb.Append("IMPP;X-SERVICE-TYPE=");
                            if (!string.IsNullOrEmpty(item.Label))
                            {
                                sb.Append(item.Label);
                                sb.Append(":");
                                sb.Append(item.Service);
                                sb.Append(":");
                            }
                            if (!string.IsNullOrEmpty(item.User))
                            {
                                sb.Append(item.User);
                            }
                            sb.Append("\r\n");
                            sb.Append(string.Format("item{0}.", itemIndex));
                            if (!string.IsNullOrEmpty(item.Service))
                            {
                                sb.Append("X-ABLabel:");
                            }
                            sb.Append("\r\n");
                        }
                    }
                    if (items[i].Addresses != null && items[i].Addresses.Count > 0)
                    {
                        foreach (var addr in items[i].Addresses)
                        {
                            itemIndex++;
                            // The value starts with two empty components, followed by street,
                            // city, state, postal code and country from AssemblyAddress.
                            sb.Append(string.Format("item{0}.ADR", itemIndex));
                            if (!string.IsNullOrEmpty(addr.Type))
                            {
                                // Only the lowercase "other" type drops the TYPE parameter and
                                // takes a custom X-ABLabel from addr.Label. Any other type is
                                // uppercased into TYPE.
                                if (addr.Type == "other")
                                {
                                    sb.Append(string.Format(":;;"));
                                    AssemblyAddress(addr, ref sb);
                                    sb.Append("\r\n");
                                    sb.Append(string.Format("item{0}.X-ABLabel:", itemIndex));
                                    sb.Append(addr.Label);
                                }
                                else
                                {
                                    sb.Append(";");
                                    sb.Append("TYPE=");
                                    sb.Append(addr.Type.ToUpper());
                                    sb.Append(":;;");
                                    AssemblyAddress(addr, ref sb);
                                }
                            }
                            else
                            {
                                sb.Append(":;;");
                                AssemblyAddress(addr, ref sb);
                            }
                            sb.Append("\r\n");
                            // X-ABADR is written for every address, even one with an empty Type.
                            // With an empty Type the ADR line carries no TYPE parameter.
                            sb.Append(string.Format("item{0}.X-ABADR:", itemIndex));
                            sb.Append(addr.CountryCode);
                            sb.Append("\r\n");
                        }
                    }
                    if (items[i].Dates != null && items[i].Dates.Count > 0)
                    {
                        foreach (var date in items[i].Dates)
                        {
                            if (!string.IsNullOrEmpty(date.Date))
                            {
                                itemIndex++;
                                sb.Append(string.Format("ITEM{0}.X-ABDATE:", itemIndex));
                                // Strips a " 20:00:00" time suffix and then applies the same
                                // 10-character and 5-character date rules used for the birthday.
                                string dt = date.Date.Replace(" 20:00:00", "");
                                string dtStr = null;

                                if (dt.Length >= 10)
                                {
                                    dtStr = dt.Substring(0, 10);
                                    if (System.Text.RegularExpressions.Regex.IsMatch(dtStr, @"[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                                    {
                                        sb.Append(dtStr);
                                    }
                                }
                                else if (dt.Length == 5)
                                {
                                    dtStr = dt.Substring(0, 5);
                                    if (System.Text.RegularExpressions.Regex.IsMatch(dtStr, @"[0-9]{2}-[0-9]{2}"))
                                    {
                                        sb.Append(string.Format("1604-{0}", dtStr));
                                    }
                                }
                                sb.Append("\r\n");

                                if (!string.IsNullOrEmpty(date.Type))
                                {
                                    sb.Append(string.Format("ITEM{0}.X-ABLABEL:", itemIndex));
                                    string tmp = date.Type;
                                    // The first letter of the type is uppercased and the result is
                                    // wrapped in _$!<...>!$_, so "anniversary" becomes
                                    // "_$!<Anniversary>!$_". A one-letter type also works, because
                                    // Substring(1) returns empty.
                                    tmp = tmp.Substring(0, 1).ToUpper() + tmp.Substring(1);
                                    sb.Append(string.Format("_$!<{0}>!$_", tmp));
                                    sb.Append("\r\n");
                                }
                            }
                        }
                    }
                    if (items[i].Relateds != null && items[i].Relateds.Count > 0)
                    {
                        foreach (var item in items[i].Relateds)
                        {
                            if (!string.IsNullOrEmpty(item.Related))
                            {
                                itemIndex++;
                                sb.Append(string.Format("ITEM{0}.X-ABRELATEDNAMES:", itemIndex));
                                sb.Append(item.Related);
                                sb.Append("\r\n");
                                if (!string.IsNullOrEmpty(item.Type))
                                {
                                    sb.Append(string.Format("ITEM{0}.X-ABLABEL:", itemIndex));
                                    // Here the match is on capitalised "Other", unlike the
                                    // lowercase check for addresses. That type writes the raw
                                    // Label, while any other type gets the wrapped, capitalised
                                    // form.
                                    if (item.Type == "Other")
                                    {
                                        sb.Append(item.Label);
                                    }
                                    else
                                    {
                                        string tmp = item.Type;
                                        tmp = tmp.Substring(0, 1).ToUpper() + tmp.Substring(1);
                                        sb.Append(string.Format("_$!<{0}>!$_", tmp));
                                    }
                                    sb.Append("\r\n");
                                }
                            }
                        }
                    }

                    // A non-empty head-image path is read in full and embedded as a base64 JPEG
                    // PHOTO line.
                    string image = headImages[i];
                    if (!string.IsNullOrEmpty(image))
                    {
                        sb.Append("PHOTO;ENCODING=b;TYPE=JPEG:");
                        sb.Append(Convert.ToBase64String(File.ReadAllBytes(image)));
                        sb.Append("\r\n");
                    }

                    sb.Append("END:VCARD");
                    // A write failure is logged and leaves that contact out of successCount, and
                    // the loop goes on to the next contact. Exceptions thrown earlier in the
                    // iteration fall to the outer catch and end the whole export.
                    try
                    {
                        sw.WriteLine(sb.ToString());
                        successCount++;
                    }
                    catch (Exception exc)
                    {
                        _logger.Error("ContactManagerViewModel : Failed to Export Contact to vCard. Exception : " + exc.Message);
                    }
                    // Both streams are disposed at the end of each iteration, before the next
                    // contact opens its own file.
                    if (sw != null)
                    {
                        sw.Dispose();
                    }
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("ContactManagerViewModel : Failed to Export Contacts to vCard. Exception : " + e.Message);
            }
            // A stop request breaks the loop early, which yields Complete when some contacts were
            // written and Fail when none were.
            RecoverResult result = RecoverResult.Success;
            if (successCount == 0)
            {
                result = RecoverResult.Fail;
            }
            else if (successCount < items.Count)
            {
                result = RecoverResult.Complete;
            }
            return result;
        }

        /// <summary>
        /// Writes all contacts into one Contacts.csv under localPath with the service's CSV writer.
        /// </summary>
        private RecoverResult ExportToCSV(string localPath, List<ContactInfoWrapper> items)
        {
            // A zero result from the processor maps to Success and any other value to Fail.
            return ContactExportProcessor.ExportToCSV(Path.Combine(localPath, "Contacts.csv"), items) == 0 ? RecoverResult.Success : RecoverResult.Fail;
        }

        /// <summary>
        /// Appends street;city;state;postal code;country. The four separators are written even for
        /// empty parts, so each component stays in its position. Newlines are escaped as literal \n
        /// in every part except the postal code.
        /// </summary>
        private void AssemblyAddress(AddressInfoWrapper obj, ref StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(obj.Street))
            {
                string tmp = obj.Street.Replace("\n", "\\n");
                sb.Append(tmp);
            }
            sb.Append(";");
            if (!string.IsNullOrEmpty(obj.City))
            {
                string tmp = obj.City.Replace("\n", "\\n");
                sb.Append(tmp);
            }
            sb.Append(";");
            if (!string.IsNullOrEmpty(obj.State))
            {
                string tmp = obj.State.Replace("\n", "\\n");
                sb.Append(tmp);
            }
            sb.Append(";");
            if (!string.IsNullOrEmpty(obj.PostalCode))
            {
                sb.Append(obj.PostalCode);
            }
            sb.Append(";");
            if (!string.IsNullOrEmpty(obj.Country))
            {
                string tmp = obj.Country.Replace("\n", "\\n");
                sb.Append(tmp);
            }
        }
        #endregion
        #endregion

        #region 恢复数据至pdf/mhtml
        #endregion
    }
}
