/*
 * Builds the list of device backups the user can pick from, then hands the chosen one to the
 * data-selection step. LoadBackupFileInfos collects backup folders from every user profile's two
 * MobileSync locations through LoadiTunesBackupFileInfos, sorts them newest first into
 * ViewData.BackedupFiles, selects the first and fills in folder sizes on a background task. The
 * folder-picker import goes through AddBackupToList, which reports its outcome as a numeric code
 * and inserts new entries at the top. ButtonView_Click decrypts encrypted backups when needed,
 * caching the decrypted folder, then configures DataSelectVM and either scans at once or switches
 * pages. A single BackupInfoHelper is shared by all of these paths: each Parse call loads one
 * backup and the getter calls that follow read from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppService;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Service;
using log4net;
using TS.UI.Presentations;
using AppService.Component;
using TS.Common.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Base;
using TS.Foundation.Data.Backup;
using ICloudRecovery.Themes.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiTunes
{
    /// <summary>
    /// BackupBrowserViewModel
    /// </summary>
    public class BackupBrowserViewModel : AppService.VVM.ViewModelBase, IVM
    {
        #region "Fields"
        /// <summary>
        /// Create New Instance
        /// </summary>
        private static BackupBrowserViewModel _instance;
        /// <summary>
        /// ApplicationContext
        /// </summary>
        private ApplicationContext _AppContext;
        private ILog _logger = LogManager.GetLogger("BackupBrowserViewModel");

        /// <summary>
        /// Stateful parser shared by the scan and the import path; GetProductType, GetName, GetDate
        /// and the other getters only describe the folder passed to the most recent successful
        /// Parse call.
        /// </summary>
        private BackupInfoHelper _BackupInfoAnalysiser;
        private RelayCommand import_BackupList_Command;
        /// <summary>
        /// Select backup
        /// </summary>
        private RelayCommand _leftBtnDownSelectCommand;
        /// <summary>
        /// Back to home Command
        /// </summary>
        private RelayCommand _backToHomeCommand;
        private RelayCommand _nextCommand;


        /// <summary>
        /// Both locations are probed per user folder inside LoadiTunesBackupFileInfos, which builds
        /// them from each profile folder name rather than reading these fields.
        /// </summary>
        private readonly string ITUNES_BACKUP_PATH_FOR_NORMAL = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                                                                + "\\Apple Computer\\MobileSync\\Backup";
        private readonly string ITUNES_BACKUP_PATH_FOR_STORE = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                                                                                + "\\Apple\\MobileSync\\Backup";

        public System.Action Cancel { get; set; }
        public System.Action Close { get; set; }
        public System.Action OK { get; set; }

        /// <summary>
        /// Maps an encrypted backup's original path to the folder produced by the decrypt dialog;
        /// ButtonView_Click reuses an entry only while that folder still exists and holds
        /// Manifest.mbdb or Manifest.db, otherwise it asks for the password again.
        /// </summary>
        public Dictionary<string, string> dicEncryptBackups = new Dictionary<string, string>();

        #endregion
        #region "Properties"
        /// <summary>
        /// Create New Instance
        /// </summary>
        public static BackupBrowserViewModel Instance
        {
            get
            {
                // The first check skips the lock once the instance exists, and the second check
                // inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new BackupBrowserViewModel();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Holds the bound list, the selected entry and the empty-state flag that every method here
        /// reads and updates.
        /// </summary>
        private BackupBrowserViewData _ViewData = new BackupBrowserViewData();

        #endregion

        #region constructor and destructor
        /// <summary>
        /// constructor
        /// </summary>
        public BackupBrowserViewModel()
        {
            _AppContext = ApplicationContext.SignAppContext;
            _BackupInfoAnalysiser = new ICloudRecovery.Module.Helper.BackupInfoHelper();
            // The list is filled at construction only when this check passes; otherwise it stays
            // empty until OnViewLoaded runs.
            if (SendGAManager.GetInstance().IsSendGAInfo("isiTunesListLoad"))
            {
                LoadBackupFileInfos();
            }
        }

        /// <summary>
        /// SelectedBackInfo
        /// </summary>
        public BackupFileInfo SelectedBackInfo { get; set; }

        /// <summary>
        /// _viewLoaded
        /// </summary>
        /// <param name="view"></param>
        public override void OnViewLoaded(IView view)
        {
            // Reloads on every view load, and the reload clears the list first, so entries added
            // by import are dropped unless their folder is under one of the scanned locations.
            LoadBackupFileInfos();
        }

        /// <summary>
        /// ViewData
        /// </summary>
        public BackupBrowserViewData ViewData
        {
            get
            {
                return _ViewData;
            }
            set
            {
                _ViewData = value;
                // Raising the change lets bindings pick up a replacement ViewData object, not just
                // changes inside the existing one.
                this.RaisePropertyChanged("ViewData");
            }
        }

        /// <summary>
        /// Import_BackupList_Command
        /// </summary>
        public RelayCommand Import_BackupList_Command
        {
            get
            {
                // Created lazily once, so bindings always get the same command instance.
                if (import_BackupList_Command == null)
                {
                    import_BackupList_Command = new RelayCommand(importBackupInList, null);
                }

                return import_BackupList_Command;
            }
        }

        private void importBackupInList(object para)
        {
            // Reports the current number of listed backups as Label1 before the folder picker
            // opens.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0, GACategory.iTunes, GAction.Click_ImportBackup,
                new Dictionary<string, string>()
                {
                    ["Label1"] = ViewData.BackedupFiles.Count.ToString(),
                }
                );

            ButtonBrowser_Click();
        }

        /// <summary>
        /// LeftBtnDownSelectCommand
        /// </summary>
        public RelayCommand LeftBtnDownSelectCommand
        {
            get
            {
                if (_leftBtnDownSelectCommand == null)
                {
                    _leftBtnDownSelectCommand = new RelayCommand(SelectData, null);
                }

                return _leftBtnDownSelectCommand;
            }
        }

        /// <summary>
        /// SelectData
        /// </summary>
        /// <param name="para"></param>
        private void SelectData(object para)
        {
            // Anything that is not a BackupFileInfoWrapper, including null, is ignored and leaves
            // the selection unchanged.
            BackupFileInfoWrapper tmpWrapper = para as BackupFileInfoWrapper;

            if (tmpWrapper != null)
            {
                // Clearing every flag before setting one keeps at most one entry marked selected;
                // ViewData.SelectedInfo is not changed here.
                foreach (var wrapperTmp in ViewData.BackedupFiles)
                {
                    wrapperTmp.IsSelected = false;
                }

                tmpWrapper.IsSelected = true;
            }
        }

        /// <summary>
        /// ButtonBrowser_Click
        /// </summary>
        public void ButtonBrowser_Click()
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "ImportiTunes");

            var dialog = new CommonOpenFileDialog { IsFolderPicker = true };
            dialog.EnsurePathExists = true;
            dialog.AllowNonFileSystemItems = false;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;
            // The default folder is the path saved by AddBackupToList after the last successful
            // import, so the picker reopens where the user last chose a backup.
            dialog.DefaultDirectory = ICR_ConfigHelper.GetKeyValue("SelectediTunesBackupPath");

            // Cancelling or closing the picker returns without touching the list.
            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }

            string path;
            try
            {
                // Reading FileName can throw; any exception here is logged and shown as a warning
                // dialog instead of reaching the caller.
                path = dialog.FileName;
            }
            catch (Exception e)
            {
                Logger.Info("Import backup exception: " + e.ToString());
                OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("RecoveriTunes_ImportPathTooLong"), "", AppService.Component.Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                return;
            }

            // Both flags are true, so failures show a message and the added or already-listed
            // backup becomes the selection.
            var addError = AddBackupToList(path, true, true);
            _logger.Info(string.Format("Import single backup: {0}", addError));
            // Only a return of 0 counts as a successful import; -2 (already listed) still selects
            // the existing entry but sends no success report.
            if (addError == 0)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "ImportiTunesSuccess");
            }
        }

        /// <summary>
        /// Returns 0 when a new entry was inserted, -1 for a null or blank path, -2 when the path
        /// is already listed, and -3 when parsing failed, threw, or yielded neither a model nor a
        /// name.
        /// </summary>
        public int AddBackupToList(string selectPath, bool needErrorMsg, bool needSelectLatest)
        {
            if (string.IsNullOrWhiteSpace(selectPath))
            {
                return -1;
            }

            // The duplicate check is an exact, case-sensitive string comparison, so "C:\b\X" and
            // "C:\b\X\" or a differently cased path are treated as different backups.
            for (int i = 0; i < ViewData.BackedupFiles.Count; i++)
            {
                if (ViewData.BackedupFiles[i].Info != null && ViewData.BackedupFiles[i].Info.Path == selectPath)
                {
                    if (needSelectLatest)
                    {
                        ViewData.SelectedInfo = ViewData.BackedupFiles[i];
                        foreach (var wrapperTmp in ViewData.BackedupFiles)
                        {
                            wrapperTmp.IsSelected = false;
                        }

                        ViewData.BackedupFiles[i].IsSelected = true;
                    }

                    return -2;
                }
            }

            BackupFileInfoWrapper backupInfoWrapper = null;

            try
            {
                // When Parse returns false the wrapper stays null and the method falls through to
                // the -3 branch.
                if (_BackupInfoAnalysiser.Parse(selectPath))
                {
                    #region Backup Analysiser +++"
                    BackupFileInfo backupInfoData = new BackupFileInfo();
                    // Product Type
                    var productType = _BackupInfoAnalysiser.GetProductType();
                    var productName = DeviceManager.GetInstance().ProductTypeToModel(productType);
                    // A model name "X" and version "13.5" give "X (13.5)"; ButtonView_Click later
                    // reads the text after the last '(' to decide the iOS 13 flag.
                    backupInfoData.Model = string.Format("{0} ({1})", productName, _BackupInfoAnalysiser.GetProductVersion());

                    backupInfoData.Name = _BackupInfoAnalysiser.GetName();

                    // A backup is accepted only if it has a model name or a device name; with both
                    // empty the wrapper stays null and -3 is returned.
                    if (!string.IsNullOrEmpty(productName) || !string.IsNullOrEmpty(backupInfoData.Name))
                    {
                        // Date
                        backupInfoData.Date = TimeHelper.ToStr(_BackupInfoAnalysiser.GetDate());
                        backupInfoData.Path = selectPath;
                        backupInfoData.Owner = _BackupInfoAnalysiser.IsCustomized() ? "UltData" : "iTunes";
                        // Size starts at 0 and is filled in by the background task, while Options
                        // is set to all bits here, whereas the scan path takes it from GetOptions.
                        backupInfoData.Size = 0;
                        backupInfoData.Options = uint.MaxValue;
                        backupInfoData.IsEncrypted = _BackupInfoAnalysiser.IsEncrypted();
                        backupInfoData.Uuid = _BackupInfoAnalysiser.GetUuid();

                        backupInfoWrapper = new BackupFileInfoWrapper(backupInfoData);

                        // The wrapper is returned before the size is known; Calculated is set
                        // after the attempt even if it failed, so the size remains 0 and it is not
                        // retried.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                backupInfoData.Size = (ulong)DiskHelper.GetFolderSize(backupInfoData.Path);
                            }
                            catch (Exception e)
                            {
                                _logger.Error("BackupListViewModel : Failed to Calculate Backup File Size. Exception : " + e.Message);
                            }
                            backupInfoWrapper.Calculated = true;
                        });
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any exception while reading the backup discards a partly built wrapper, so the
                // result is -3.
                backupInfoWrapper = null;
                _logger.Error("BackupListViewModel : Failed to Import Backup File Info. Exception : " + e.Message);
            }

            if (backupInfoWrapper == null)
            {
                if (needErrorMsg)
                {
                    // The message is chosen only by whether Manifest.plist exists in the chosen
                    // folder: without it the no-backup text is shown, with it the corrupt-backup
                    // text.
                    if (!File.Exists(Path.Combine(selectPath, "Manifest.plist")))
                        OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("devicePassword_tips_Select_Nobackup"), "", AppService.Component.Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                    else
                        OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("devicePassword_tips_Select_Corrupt"), "", AppService.Component.Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                }
                return -3;
            }

            // New imports go to the top of the list rather than into date order.
            ViewData.BackedupFiles.Insert(0, backupInfoWrapper);

            if (needSelectLatest)
            {
                ViewData.SelectedInfo = backupInfoWrapper;

                foreach (var wrapperTmp in ViewData.BackedupFiles)
                {
                    wrapperTmp.IsSelected = false;
                }

                ViewData.BackedupFiles[0].IsSelected = true;
                // Saving the path here is what sets the picker's default folder for the next
                // import.
                ICR_ConfigHelper.AddKey("SelectediTunesBackupPath", selectPath);
            }

            // After the insert the count is at least one, so the empty-state flag is always
            // cleared here.
            if (ViewData.BackedupFiles.Count >0)
            {
                ViewData.IsEmptyData = false;
            }

            return 0;
        }

        /// <summary>
        /// ButtonView_Click
        /// </summary>
        public void ButtonView_Click(BackupFileInfoWrapper fileInfo)
        {
            if (null == fileInfo)
            {
                // Without a selection the user gets a warning and nothing else changes.
                OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("RecoveriTunes_tips_selectBackup"), "", AppService.Component.Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                return;
            }

            // directory is not exsit,return
            if (string.IsNullOrEmpty(fileInfo.Info.Path) || !Directory.Exists(fileInfo.Info.Path))
            {
                // A listed backup whose folder has since been removed is skipped without a
                // message.
                return;
            }

            fileInfo.IsSelected = true;

            // The size sent as Label2 can still be 0 if the background size calculation has not
            // finished.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0, GACategory.iTunes, GAction.Click_StartScan,
                new Dictionary<string, string>()
                {
                    ["Label1"] = ViewData.BackedupFiles.Count.ToString(),
                    ["Label2"] = FileSizeHelper.GetFileSize((long)fileInfo.Info.Size),
                }
                );

            // update Folder members in the corresponding fileInfo if the backup of fileInfo is encrypted.
            // 更新解密后的child备份文件夹路径.
            if (fileInfo.Info.IsEncrypted)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.EncryptBackup, "Null");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "iTunesBackupEncrypt");

                string decryptedBackupPath = string.Empty;
                // A cached decrypted folder is used only if it still contains one of the two
                // manifest formats; otherwise decryptedBackupPath stays empty and the dialog is
                // shown.
                if (dicEncryptBackups.ContainsKey(fileInfo.Info.Path))
                {
                    //backup: deviceID/child
                    string dirDeviceBackup = dicEncryptBackups[fileInfo.Info.Path];

                    if (Directory.Exists(dirDeviceBackup))
                    {
                        //检测该目录下是否存在Manifest.mbdb或Manifest.db
                        string mbdb = Path.Combine(dirDeviceBackup, "Manifest.mbdb");
                        string db = Path.Combine(dirDeviceBackup, "Manifest.db");
                        if (File.Exists(mbdb) || File.Exists(db))
                        {
                            decryptedBackupPath = dirDeviceBackup;
                        }
                    }
                }
                if (string.IsNullOrEmpty(decryptedBackupPath))
                {
                    var dlg = new BackupDecryptDialog(fileInfo.Info, false);
                    dlg.Owner = App.Current.MainWindow;
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.EnterPass, "Null");
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The dialog blocks until closed; if decryption did not succeed the method
                    // returns and neither the cache nor the wrapper changes.
                    dlg.ShowDialog();

                    if (!dlg.IsDecrypted)
                    {
                        return;
                    }

                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.DecryptSucc, "Null");
                    // Caching the decrypted folder and clearing IsEncrypted means a later click on
                    // this entry skips the encrypted branch and reuses fileInfo.Folder directly.
                    dicEncryptBackups[fileInfo.Info.Path] = dlg.DecryptedFolder;
                    fileInfo.Folder = dlg.DecryptedFolder;
                    fileInfo.Info.IsEncrypted = false;
                }
                else
                {
                    fileInfo.Folder = decryptedBackupPath;
                }
            }
            else
            {
                // For unencrypted backups fileInfo.Folder is left as the wrapper already holds it.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.UnencryptedBackup, "Null");
            }

            SelectedBackInfo = fileInfo.Info;

            var model= SelectedBackInfo.Model;
            // For "X (13.5)" the text after the last '(' is "13.5)", and trimming gives "13.5";
            // with no '(' at all, LastIndexOf returns -1 and the whole string is kept.
            var strVer = model.Substring(model.LastIndexOf('(')+1).TrimEnd(')');

            Version ver ;
            // A bare major number such as "13" or a non-numeric string fails TryParse, and then
            // m_bOverIOS13 keeps whatever value the previous selection left.
            if (Version.TryParse(strVer,out ver))
            {
                // Version 13.0 and anything above it, such as 13.5 or 14.2, set the flag; 12.4
                // clears it.
                if (ver >= new Version(13, 0))
                {
                    DataSelectVM.Instance.m_bOverIOS13 = true;
                }
                else
                {
                    DataSelectVM.Instance.m_bOverIOS13 = false;
                }
            }

            //统计当前备份的大小
            ulong Count = fileInfo.Info.Size / 1024 / 1024;
            // Integer division truncates, so 1,572,864,000 bytes gives "1500 MB" and anything
            // under 1 MB gives "0 MB".
            string backupSize = Count.ToString() + " MB";
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesBackupSize, backupSize);

            // Characters that ReplaceInvalidChars rejects in the device name are replaced with
            // '_'.
            DataRecoverVM.Instance.strDeviceName = ICR_FilePathHelper.ReplaceInvalidChars(fileInfo.Info.Name, "_");
            // InitDataType is called before the folder, UUID and type mask are set; uint.MaxValue
            // turns on every type bit.
            DataSelectVM.Instance.InitDataType();
            DataSelectVM.Instance.FolderToAnalysis = fileInfo.Folder;
            DataSelectVM.Instance.iTunesBackupUUID = fileInfo.UUID;
            DataSelectVM.Instance.m_uiiTunesTypes = uint.MaxValue;

            // In History mode the load and scan commands run immediately in that order; otherwise
            // the app navigates to the data-type selection page.
            if (Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode))
            {
                DataSelectVM.Instance.LoadedCommand.Execute(null);
                DataSelectVM.Instance.ScanDataCommand.Execute(null);
            }
            else
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.SelectType, "Null");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.ClickIntoSelectDataType, "");
                MainViewModel.Instance.Switch(DevicePageToken.NewDataSelectView);
            }

        }
        #endregion

        /// <summary>
        /// LoadBackupFileInfos
        /// </summary>
        private void LoadBackupFileInfos()
        {
            // Clearing first means a reload replaces the whole list, including entries added by
            // import.
            ViewData.BackedupFiles.Clear();

            var bfiws = new List<BackupFileInfoWrapper>();

            try
            {
                // The list is passed by reference and filled in place, so backups found before a
                // failure are kept.
                LoadiTunesBackupFileInfos(ref bfiws);
            }
            catch (Exception e)
            {
                _logger.Error("BackupListViewModel : Failed to Import Backup File Info. Exception : " + e.Message);
            }

            // With nothing found the empty state is shown and no entry is selected, which keeps
            // the index 0 accesses below from running on an empty list.
            if (bfiws.Count <= 0)
            {
                if (GALabel.GetInstance().SendGAOnlyOnce(9))
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesBackupList, "NoiTunesBackup");
                }
                ViewData.IsEmptyData = true;
                return;
            }

            // Both branches call SendGAOnlyOnce with the same argument, so the empty and non-empty
            // reports share one gate.
            if (GALabel.GetInstance().SendGAOnlyOnce(9))
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesBackupList, "hasiTunesBackup" + bfiws.Count);
            }

            foreach (var tmp in bfiws)
            {
                try
                {
                    // A date that does not parse with the invariant culture is replaced by the
                    // minimum date, so the sort below cannot throw and such backups end up last.
                    var tmpDate = DateTime.Parse(tmp.Info.Date, DateTimeFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                    tmp.Info.Date = "0001-01-01 00:00:00";
                }
            }

            // Newest first; LINQ ordering is stable, so backups with equal dates keep the order in
            // which they were found.
            var sortedFiles = from r in bfiws
                              orderby DateTime.Parse(r.Info.Date, DateTimeFormatInfo.InvariantInfo) descending
                              select r ;

            foreach (var tmp in sortedFiles.ToList())
            {
                ViewData.BackedupFiles.Add(tmp);
            }

            // The newest backup becomes the default selection; the list is known to be non-empty
            // at this point.
            ViewData.SelectedInfo = ViewData.BackedupFiles[0];
            ViewData.BackedupFiles[0].IsSelected = true;

            // Always true here because the empty case returned above.
            if (bfiws.Count > 0)
            {
                ViewData.IsEmptyData = false;
            }


            // Sizes are filled into the same wrapper objects shown in the list; the task is
            // started on the default scheduler, so the folder walks run off the calling thread.
            Task calcFileSizeTask = new Task(() =>
            {
                foreach (var wrapperTmp in bfiws)
                {
                    if (!wrapperTmp.Calculated)
                    {
                        try
                        {
                            wrapperTmp.Info.Size = (ulong)DiskHelper.GetFolderSize(wrapperTmp.Info.Path);
                        }
                        catch (Exception e)
                        {
                            Logger.Error("BackupListViewModel : Failed to Calculate Backup File Size. {0}", e);
                        }
                        wrapperTmp.Calculated = true;
                    }
                }
            });

            calcFileSizeTask.Start(TaskScheduler.Default);
        }

        /// <summary>
        /// Load
        /// </summary>
        private void LoadiTunesBackupFileInfos(ref List<BackupFileInfoWrapper> bfiws)
        {
            try
            {
                List<string> childBackup = new List<string>();

                // The parent of the current profile is scanned, so with a profile at
                // "C:\Users\someone" every folder under "C:\Users" is checked for backups.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (path.Length > 0)
                {
                    // Without a backslash the index is -1, Substring throws, and the catch below
                    // logs it, leaving the list empty.
                    var index = path.LastIndexOf("\\");
                    var rPath = path.Substring(0, index);
                    DirectoryInfo theFolder = new DirectoryInfo(rPath);
                    foreach (var d in theFolder.GetDirectories())
                    {
                        string user = d.Name;
                        // Each user's roaming application-data backup location; every subfolder of
                        // it is treated as a candidate backup.
                        string pathBU = rPath+ "\\"+user + "\\AppData\\Roaming\\Apple Computer\\MobileSync\\Backup";
                        if (Directory.Exists(pathBU))
                        {
                            var ile = Directory.GetDirectories(pathBU);
                            if (ile != null && ile.Length > 0)
                            {
                                foreach (var item in ile)
                                {
                                    childBackup.Add(item);
                                }
                            }
                        }

                        // The second location sits directly under the profile folder; candidates
                        // from both places are collected when both exist.
                        pathBU = rPath + "\\" + user + "\\Apple\\MobileSync\\Backup";
                        if (Directory.Exists(pathBU))
                        {
                            var ile = Directory.GetDirectories(pathBU);
                            if (ile != null && ile.Length > 0)
                            {
                                foreach (var item in ile)
                                {
                                    childBackup.Add(item);
                                }
                            }
                        }
                    }

                }
               
                if (childBackup.Count > 0)
                {
                    foreach (var item in childBackup)
                    {
                        // Folders that fail to parse are skipped silently, and unlike
                        // AddBackupToList there is no requirement for a model or device name.
                        if (_BackupInfoAnalysiser.Parse(item))
                        {
                            BackupFileInfo backupInfoData = new BackupFileInfo();

                            var productType = _BackupInfoAnalysiser.GetProductType();
                            productType = DeviceManager.GetInstance().ProductTypeToModel(productType);
                            backupInfoData.Model = String.Format("{0} ({1})", productType, _BackupInfoAnalysiser.GetProductVersion());

                            backupInfoData.Name = _BackupInfoAnalysiser.GetName();

                            // The date is stored as text; LoadBackupFileInfos parses it back with
                            // the invariant culture for sorting.
                            backupInfoData.Date = TimeHelper.ToStr(_BackupInfoAnalysiser.GetDate());
                            backupInfoData.Path = item;
                            backupInfoData.Owner = _BackupInfoAnalysiser.IsCustomized() ? "UltData" : "iTunes";
                            backupInfoData.Size = 0;
                            backupInfoData.Options = _BackupInfoAnalysiser.GetOptions();
                            backupInfoData.IsEncrypted = _BackupInfoAnalysiser.IsEncrypted();
                            backupInfoData.Uuid = _BackupInfoAnalysiser.GetUuid();

                            bfiws.Add(new BackupFileInfoWrapper(backupInfoData));
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // An exception here stops the scan, but entries already added to bfiws are kept
                // and displayed.
                Logger.Error("BackupListViewModel : Failed to Load iTunes Backup File Info. {0}", e);
            }

        }

        /// <summary>
        /// ExecuteBackHome
        /// </summary>
        public RelayCommand ExecuteBackHome
        {
            get
            {
                if (_backToHomeCommand == null)
                {
                    _backToHomeCommand = new RelayCommand(BackToHome, null);
                }

                return _backToHomeCommand;
            }
        }

        /// <summary>
        /// BackToHome
        /// </summary>
        /// <param name="para"></param>
        private void BackToHome(object para)
        {
            // Going home resets the title and the recovery mode before switching pages, so the
            // home view starts in device mode.
            MainViewModel.Instance.TitleString.Value = "ultdata";
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.FromDevice;
            MainViewModel.Instance.Switch(DevicePageToken.HomeView);
        }

        /// <summary>
        /// Device Next Command
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                // Created lazily once, so bindings always get the same command instance.
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(NextData, null);
                }

                return _nextCommand;
            }
        }


        /// <summary>
        /// NextData
        /// </summary>
        /// <param name="para"></param>
        private void NextData(object para)
        {
        }
        #region Lock
        /// <summary>
        /// Used only by the Instance getter's lock; static initializers run before that getter can
        /// first be used.
        /// </summary>
        private static readonly object _lockObj = new object();
        #endregion
    }
}
