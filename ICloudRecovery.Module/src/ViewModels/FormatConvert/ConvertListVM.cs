/*
 * Runs the format-conversion list page as a single shared view model. It checks HEIC or EPUB files
 * passed in through ConvertAddVM, converts them in the background to JPG or PDF under a folder on
 * the save drive, and then lets paying users copy the results to a folder they choose. Each
 * assignment to PageStatus makes UpdateCtrls rewrite every button enable flag and visibility.
 * ConvertAll queues pending items and starts a long-running task that runs one or two
 * ExecuteInOrder workers plus one CheckProgressAndKill monitor. The workers and the monitor
 * coordinate only through the procedureType of the items in AllFiles, and the batch ends when no
 * item is Ready, QueueWaiting or Converting.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Views.Manager.Photo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.FormatConvert
{
    /// <summary>
    /// Implements the drag-and-drop interface only to forward dropped files to ConvertAddVM. The
    /// constructor is private, so every caller goes through Instance.
    /// </summary>
    public class ConvertListVM : ViewModelBase, TS.ControlLibV2.Interfaces.IDragDropFiles
    {
        /// <summary>
        /// Static lock that guards creation of the singleton in Instance.
        /// </summary>
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Time of the last accepted preview click. PreviewSingle ignores clicks within 2 seconds
        /// of it, and LoadPage resets it, so a click in the first 2 seconds after the page loads is
        /// also ignored.
        /// </summary>
        private DateTime _datetimeLastPreview = default(DateTime);
        /// <summary>
        /// ExecuteInOrder checks this before each item, and ConvertAll clears it at the start of
        /// every batch.
        /// </summary>
        private bool _stopConvert = false;
        /// <summary>
        /// Running total of source file sizes. AddToList adds to it, and ConvertAll reports it when
        /// a batch starts; SaveAll computes its own total instead.
        /// </summary>
        private long _allFilesSize = 0;
        /// <summary>
        /// Start of the current batch, used to report its duration in seconds when a worker sees
        /// the batch finish.
        /// </summary>
        private DateTime _datetimeStartConvert = default(DateTime);
        /// <summary>
        /// Start of a save, used to report how long the save dialog ran.
        /// </summary>
        private DateTime _datetimeStartSave = default(DateTime);

        private ILanguageService _languageSer = null;

        private static ConvertListVM _instance = null;
        public static ConvertListVM Instance
        {
            get
            {
                // Double-checked locking: the outer null test skips the lock once the instance
                // exists, and the inner test stops two threads that both passed the outer test
                // from each building an instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ConvertListVM();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Folder where converted outputs are first written; AddToList builds every targetPath from
        /// it.
        /// </summary>
        private string _savePath = string.Empty;
        /// <summary>
        /// Folder picked in SaveAll. ViewAll opens it, so before any save it is empty and ViewAll
        /// only logs.
        /// </summary>
        private string _userSavePath = string.Empty;
        /// <summary>
        /// Read by the UI, the workers and the monitor. Only AddToList adds items, and each item's
        /// procedureType is the only signal the background threads use to coordinate.
        /// </summary>
        private ObservableCollection<ConvertListDataStruct> allFiles = new ObservableCollection<ConvertListDataStruct>();
        private string _titleShow = string.Empty;
        private string _statusShow = string.Empty;
        /// <summary>
        /// The enable and visibility flags below are bound by the page, and UpdateCtrls rewrites
        /// them as a set whenever PageStatus changes.
        /// </summary>
        private bool enableAddFile = true;
        private bool enableDeleteAll = true;
        private bool enableConvertAll = true;
        private bool enableSaveAll = false;
        private Visibility visibleConvertAll = Visibility.Visible;
        private Visibility visibleViewFile = Visibility.Collapsed;
        private Visibility visibleSaveAll = Visibility.Collapsed;

        private ConvertPageStatus _pageStatus = ConvertPageStatus.ConvertBefore;
        private RelayCommand _loadPageCommand;
        private RelayCommand _addFileCommand;
        private RelayCommand _convertAllCommand;
        private RelayCommand _viewAllCommand;
        private RelayCommand _saveAllCommand;
        private RelayCommand _previewSingleCommand;

        /// <summary>
        /// Subscribes to language changes and prepares _savePath. Any exception is logged and
        /// swallowed, so creating the instance never throws.
        /// </summary>
        private ConvertListVM()
        {
            try
            {
                // The language service may be missing from IoC; in that case the title is
                // refreshed only by LoadPage.
                _languageSer = IoC.Get<ILanguageService>();
                if (_languageSer != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription,
                    // because removing a handler that was never added does nothing.
                    _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                    _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
                }

                // Only the drive root of the helper's save path is kept, so outputs go into a
                // fixed two-level folder at the top of that drive; for example, a save path on D:
                // gives D:\ plus those two folders.
                string path_root = Path.GetPathRoot(ICR_DiskSpaceHelper.GetUltdataSavePath());
                _savePath = Path.Combine(path_root, "Peldabex UltData","Convert");
                if (!Directory.Exists(_savePath))
                {
                    Directory.CreateDirectory(_savePath);
                }
                // Applies the attributes that ICR_FilePathHelper returns for its argument, even
                // when the folder already existed.
                File.SetAttributes(_savePath, ICR_FilePathHelper.GetAttibuteByInt(2));
            }
            catch (Exception ex)
            {
                Logger.Info("ConvertListVM ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// The title key depends on ConvertAddVM's current function type: HeicToJpg gets the HEIC
        /// title, and any other type gets the EPUB one.
        /// </summary>
        public void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            TitleShow = Components.LanSer.GetString(ConvertAddVM.Instance.functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_heic2jpg" : "ICR_text1030_epub2pdf");
        }

        public ObservableCollection<ConvertListDataStruct> AllFiles
        {
            get
            {
                return allFiles;
            }
            set
            {
                allFiles = value;
                RaisePropertyChanged("AllFiles");
            }
        }
        public string TitleShow
        {
            get
            {
                return _titleShow;
            }
            set
            {
                _titleShow = value;
                RaisePropertyChanged("TitleShow");
            }
        }
        public string StatusShow
        {
            get
            {
                return _statusShow;
            }
            set
            {
                _statusShow = value;
                RaisePropertyChanged("StatusShow");
            }
        }
        public bool EnableAddFile
        {
            get
            {
                return enableAddFile;
            }
            set
            {
                enableAddFile = value;
                RaisePropertyChanged("EnableAddFile");
            }
        }
        public bool EnableDeleteAll
        {
            get
            {
                return enableDeleteAll;
            }
            set
            {
                enableDeleteAll = value;
                RaisePropertyChanged("EnableDeleteAll");
            }
        }
        public bool EnableConvertAll
        {
            get
            {
                return enableConvertAll;
            }
            set
            {
                enableConvertAll = value;
                RaisePropertyChanged("EnableConvertAll");
            }
        }
        public bool EnableSaveAll
        {
            get
            {
                return enableSaveAll;
            }
            set
            {
                enableSaveAll = value;
                RaisePropertyChanged("EnableSaveAll");
            }
        }
        public Visibility VisibleConvertAll
        {
            get
            {
                return visibleConvertAll;
            }
            set
            {
                visibleConvertAll = value;
                RaisePropertyChanged("VisibleConvertAll");
            }
        }
        public Visibility VisibleViewFile
        {
            get
            {
                return visibleViewFile;
            }
            set
            {
                visibleViewFile = value;
                RaisePropertyChanged("VisibleViewFile");
            }
        }
        public Visibility VisibleSaveAll
        {
            get
            {
                return visibleSaveAll;
            }
            set
            {
                visibleSaveAll = value;
                RaisePropertyChanged("VisibleSaveAll");
            }
        }
        public ConvertPageStatus PageStatus
        {
            get
            {
                return _pageStatus;
            }
            set
            {
                // The setter raises no change notification for PageStatus itself; the page sees
                // the new state only through the flags that UpdateCtrls sets.
                _pageStatus = value;
                UpdateCtrls();
            }
        }

        public RelayCommand LoadPageCommand
        {
            get
            {
                if (_loadPageCommand == null)
                {
                    _loadPageCommand = new RelayCommand(LoadPage);
                }

                return _loadPageCommand;
            }
        }
        /// <summary>
        /// Runs when the page loads. It sets the title the same way LanguageChangedEventHandler
        /// does and starts the preview throttle window.
        /// </summary>
        private void LoadPage(object para)
        {
            TitleShow = Components.LanSer.GetString(ConvertAddVM.Instance.functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_heic2jpg" : "ICR_text1030_epub2pdf");
            _datetimeLastPreview = DateTime.Now;
        }
        public RelayCommand AddFileCommand
        {
            get
            {
                if (_addFileCommand == null)
                {
                    _addFileCommand = new RelayCommand(AddFile);
                }

                return _addFileCommand;
            }
        }
        /// <summary>
        /// Delegates to the add page's command with the parameter "ListAddFileButton", so
        /// ConvertAddVM handles file picking for both pages.
        /// </summary>
        private void AddFile(object para)
        {
            ConvertAddVM.Instance.AddFileCommand.Execute("ListAddFileButton");
        }
        public RelayCommand ConvertAllCommand
        {
            get
            {
                if (_convertAllCommand == null)
                {
                    _convertAllCommand = new RelayCommand(ConvertAll);
                }

                return _convertAllCommand;
            }
        }
        /// <summary>
        /// Starts a batch from the UI thread and returns at once. The work runs on a long-running
        /// task so the page stays responsive.
        /// </summary>
        private void ConvertAll(object para)
        {
            int parallelNum = 0;

            // GA report
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                ICR_GAHelper.GetAllCoreFuncSource(),
                null,
                0,
                GACategory.FormatConversion,
                GAction.Trigger_Conversion,
                new Dictionary<string, string>()
                {
                    { "Label1", AllFiles.Count.ToString() },
                    { "Label2", FileSizeHelper.GetFileSize(_allFilesSize) },
                },
                null
            );

            // The start time and the cleared stop flag must be set before the workers start,
            // because ExecuteInOrder reads both.
            _datetimeStartConvert = DateTime.Now;
            _stopConvert = false;
            // Converting disables add, delete, convert and save until a worker sets ConvertAfter.
            PageStatus = ConvertPageStatus.Converting;
            // Only Ready and ConvertFail items are queued, so a second run retries failures and
            // leaves ConvertSuccess items alone; workers convert only QueueWaiting items.
            foreach (ConvertListDataStruct item in AllFiles)
            {
                if (item.procedureType == ConvertProcedureType.Ready ||
                    item.procedureType == ConvertProcedureType.ConvertFail)
                {
                    item.procedureType = ConvertProcedureType.QueueWaiting;
                    item.showProgressValue = 0;
                    item.showProgressText = "0%";
                }
            }

            // Parallel task number:
            //    number of Processor: 1 -> 1,     2 or more cpu cores -> 2
            //    total number:        2 process,  3 process
            try
            {
                parallelNum = Environment.ProcessorCount >= 2 ? 2 : 1;
                parallelNum = parallelNum > 1 ? parallelNum : 1;
            }
            catch
            {
                parallelNum = 1;
            }
            // Adds one slot for the monitor. One core gives 2 slots (one worker, one monitor), and
            // 8 cores give 3 slots (two workers, one monitor).
            parallelNum += 1;

            // Logs the item count, the core count and the total slot count including the monitor.
            Logger.Info(string.Format("Convert All Start: {0}Tasks, {1}Processors, {2}threads", AllFiles.Count, Environment.ProcessorCount, parallelNum));

            // Parallel do convert
            MainViewModel.Instance.EnableModuleSwitch(false, false, false, false, true);
            // LongRunning suits this body because Parallel.ForEach blocks until the monitor and
            // every worker return, which lasts for the whole batch.
            Task.Factory.StartNew(() =>
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    ICR_GAHelper.GetAllCoreFuncSource(),
                    null,
                    0,
                    GACategory.FormatConversion,
                    GAction.Trigger_Conversion,
                    new Dictionary<string, string>()
                    {
                        { "Label1", AllFiles.Count.ToString() },
                        { "Label2", FileSizeHelper.GetFileSize(_allFilesSize) },
                    },
                    null
                );

                // Each index from 0 to parallelNum-1 becomes one branch. Setting
                // MaxDegreeOfParallelism to that count lets all branches run at once, which
                // matters because the monitor never returns until the batch ends.
                Parallel.ForEach(Enumerable.Range(0, parallelNum),
                                 new ParallelOptions
                                 {
                                     CancellationToken = CancellationToken.None,
                                     MaxDegreeOfParallelism = parallelNum,
                                     TaskScheduler = TaskScheduler.Default
                                 },
                                 (threadIndex) =>
                                 {
                                     // The highest index is the monitor and the rest are workers
                                     // striding by the worker count. For example, with 3 slots
                                     // worker 0 takes items 0, 2, 4 and worker 1 takes items 1, 3,
                                     // 5.
                                     if (threadIndex == parallelNum - 1)
                                     {
                                         // Returns only when no item is pending, so this branch
                                         // lasts as long as the batch.
                                         CheckProgressAndKill();
                                     }
                                     else
                                     {
                                         // skipCount equals the worker count, so the workers split
                                         // the list without sharing any index; with one core the
                                         // single worker gets skipCount 1 and walks every item.
                                         ExecuteInOrder(threadIndex, parallelNum - 1);
                                     }
                                 });
            }, TaskCreationOptions.LongRunning);
        }
        public RelayCommand ViewAllCommand
        {
            get
            {
                if (_viewAllCommand == null)
                {
                    _viewAllCommand = new RelayCommand(ViewAll);
                }

                return _viewAllCommand;
            }
        }
        /// <summary>
        /// Opens Explorer on the folder chosen in the last save. Before any save, or if that folder
        /// no longer exists, it only logs.
        /// </summary>
        private void ViewAll(object para)
        {
            if (Directory.Exists(_userSavePath))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "explorer.exe";
                startInfo.Arguments = _userSavePath;
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            else
            {
                Logger.Info("ViewAll dir not exist: " + _userSavePath);
            }
        }
        public RelayCommand SaveAllCommand
        {
            get
            {
                if (_saveAllCommand == null)
                {
                    _saveAllCommand = new RelayCommand(SaveAll);
                }

                return _saveAllCommand;
            }
        }
        /// <summary>
        /// Non-paying users get purchase analytics and the register limit dialog instead of a save.
        /// Paying users pick a folder, and FormatConvertSaveDialog copies the outputs there.
        /// </summary>
        private void SaveAll(object para)
        {
            // In this file FileSize is 0 when a file is added and becomes the output size after a
            // successful conversion, so this sums converted output sizes rather than the source
            // sizes in _allFilesSize. A null list gives 0.
            long allFilesSize = AllFiles?.Sum(item => item?.FileSize) ?? 0;
            // GA report
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                ICR_GAHelper.GetAllCoreFuncSource(),
                null,
                0,
                GACategory.FormatConversion,
                GAction.Click_Store,
                new Dictionary<string, string>()
                {
                    { "Label1", AllFiles.Count.ToString() },
                    { "Label2", FileSizeHelper.GetFileSize(allFilesSize) },
                    { "Label3", "BottomButton" },
                },
                null
            );

            if (!iCloudMethodAction.IsPayUser)
            {
                // The purchase labels are stored on ICR_GAHelper as well as sent, and the same
                // label pair goes out through both SendGAManager and NotifyGa.
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Convert_Restore";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                                                                               null,
                                                                               0,
                                                                               GACategory.AllPurchase,
                                                                               GAction.Show_Buy,
                                                                               new Dictionary<string, string>()
                                                                               {
                                                                                   { "Label1", "Upgrade" },
                                                                                   { "Label2", "Upgrade_Convert_Restore" },
                                                                               },
                                                                               null);

                iCloudMethodAction.NotifyGa("AllPurchase",
                             "Show_Buy",
                             "Device_iCloud",
                             new Dictionary<string, string>()
                             {
                                 { "Label1", "Upgrade" },
                                 { "Label2", "Upgrade_Convert_Restore" }
                             });

                // The limit dialog is owned by the main window, and LimitValue plus the upgrade
                // source mark it as raised from a format-convert save.
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    Owner = App.Current.MainWindow,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    LimitValue = "FormatConvert",
                    GetShowUpgradeSource = ShowUpgradeSource.ClickRecover,
                });
            }
            else
            {
                // Uses the WinForms folder picker. Cancelling it changes no state and sends no
                // store report.
                System.Windows.Forms.FolderBrowserDialog path_dlg = new System.Windows.Forms.FolderBrowserDialog();
                path_dlg.ShowNewFolderButton = true;
                if (path_dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        ICR_GAHelper.GetAllCoreFuncSource(),
                        null,
                        0,
                        GACategory.FormatConversion,
                        GAction.Trigger_Store,
                        new Dictionary<string, string>()
                        {
                            { "Label1", AllFiles.Count.ToString() },
                            { "Label2", FileSizeHelper.GetFileSize(allFilesSize) },
                            { "Label3", "BottomButton" },
                        },
                        null
                    );

                    _datetimeStartSave = DateTime.Now;
                    // Stored before the dialog runs so that ViewAll can open the folder
                    // afterwards.
                    _userSavePath = path_dlg.SelectedPath;
                    // Saving hides the convert button and disables every button while the modal
                    // dialog runs.
                    PageStatus = ConvertPageStatus.Saving;

                    FormatConvertSaveDialog saveDialog = new FormatConvertSaveDialog();
                    saveDialog.SetTargetPath(_userSavePath);
                    saveDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    saveDialog.Owner = App.Current.MainWindow;
                    // ShowDialog blocks until the save dialog closes, so the results read next are
                    // final.
                    saveDialog.ShowDialog();

                    bool isAllFail = saveDialog.IsAllFail();
                    string failReason = saveDialog.GetFailReason();
                    // The result is SaveFail only when IsAllFail is true; otherwise it is
                    // SaveSuccess, which also shows the view-files button.
                    PageStatus = isAllFail ? ConvertPageStatus.SaveFail : ConvertPageStatus.SaveSuccess;

                    // The dialog's duration in seconds, reported rounded to a whole number; for
                    // example, 12.6 becomes "13".
                    double time = (DateTime.Now - _datetimeStartSave).TotalSeconds;
                    string con = isAllFail ? "Fail" : "Success";

                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        ICR_GAHelper.GetAllCoreFuncSource(),
                        null,
                        0,
                        GACategory.FormatConversion,
                        GAction.Result_Store,
                        new Dictionary<string, string>()
                        {
                            { "Label1", time.ToString("0") },
                            { "Label2", con },
                            { "Label3", failReason },
                            { "Label4", "BottomButton" },
                        },
                        null
                    );
                }
            }
        }
        public RelayCommand PreviewSingleCommand
        {
            get
            {
                if (_previewSingleCommand == null)
                {
                    _previewSingleCommand = new RelayCommand(PreviewSingle);
                }

                return _previewSingleCommand;
            }
        }
        /// <summary>
        /// Opens the preview window on one converted item and passes the whole list as the set to
        /// browse.
        /// </summary>
        private void PreviewSingle(object para)
        {
            TimeSpan timeDiff = DateTime.Now - _datetimeLastPreview;
            double secondDiff = timeDiff.TotalSeconds;
            Logger.Info(string.Format("============last time preview: {0}", secondDiff));
            // Throttles repeat clicks. A click 1.5 seconds after the last accepted one returns
            // here without resetting the clock, while a click at 2.5 seconds is accepted and
            // restarts it.
            if (secondDiff < 2)
            {
                return;
            }
            else
            {
                _datetimeLastPreview = DateTime.Now;
            }

            ConvertListDataStruct struct_tmp;
            if ((struct_tmp = para as ConvertListDataStruct) != null)
            {
                // Only items whose output file exists can be previewed, so a click before
                // conversion only logs.
                if (File.Exists(struct_tmp.targetPath))
                {
                    List<IPreview> files = new List<IPreview>();
                    // The preview receives a copied list of the items as IPreview, so items added
                    // to AllFiles later are not part of the set passed here.
                    AllFiles.ToList().ForEach(x => { files.Add(x); });
                    PreviewWindow.Show(files, struct_tmp, false);
                }
                else
                {
                    Logger.Info("PreviewSingle file not exist: " + struct_tmp.targetPath);
                }
            }
            else
            {
                Logger.Info("PreviewSingle struct error: " + para.ToString());
            }
        }

        /// <summary>
        /// Checks one file and appends it as a Ready item. Returns 0 on success, or one error code:
        /// 1 missing file, 2 wrong extension, 4 size not above zero, 8 already listed, 16 access
        /// denied, 32 any other exception.
        /// </summary>
        public int AddToList(string file, AddFileMethod afm)
        {
            int errorCode = 0;
            // Analytics label for where the add came from; any method other than drag-drop or the
            // add view counts as the bottom button.
            string alc = "";
            switch (afm)
            {
                case AddFileMethod.AddFromDragDrop:
                    alc = "Drag";
                    break;
                case AddFileMethod.AddFromAddView:
                    alc = "HomeButton";
                    break;
                default:
                    alc = "BottomButton";
                    break;
            }

            try
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    ICR_GAHelper.GetAllCoreFuncSource(),
                    null,
                    0,
                    GACategory.FormatConversion,
                    GAction.Trigger_Add,
                    new Dictionary<string, string>()
                    {
                        { "Label1", alc },
                    },
                    null
                );

                // Early returns still pass through finally, so every call sends exactly one
                // Result_Add report carrying its code.
                if (!File.Exists(file))
                {
                    errorCode = 1;
                    return errorCode;
                }

                // The accepted extension follows the current function type, and the comparison
                // ignores case, so "IMG.HEIC" passes in HEIC mode.
                string ext_type = ConvertAddVM.Instance.functionType == ConvertFunctionType.HeicToJpg ? ".heic" : ".epub";
                if (!Path.GetExtension(file).Equals(ext_type, StringComparison.CurrentCultureIgnoreCase))
                {
                    errorCode = 2;
                    return errorCode;
                }

                // Any size the helper reports at or below zero, such as an empty file, is rejected
                // with 4.
                long file_size = FileSizeHelper.GetSortSize(file);
                if (file_size <= 0)
                {
                    errorCode = 4;
                    return errorCode;
                }

                // Duplicates are matched on the source path, ignoring case. Two different files
                // that share a base name get distinct targetPaths in _savePath.
                if (AllFiles.Any(x => x.sourcePath.Equals(file, StringComparison.CurrentCultureIgnoreCase)))
                {
                    errorCode = 8;
                    return errorCode;
                }

                // Opening for read with FileShare.Read fails if another process holds the file
                // open for writing. The resulting IOException is reported through the general
                // handler as 32.
                using (FileStream fs_file = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long test_read = fs_file.Length;
                }

                // Controls are disabled only after every check has passed. AddFinish re-enables
                // them and returns the page to ConvertBefore.
                EnableAddFile = false;
                EnableDeleteAll = false;
                EnableConvertAll = false;
                // The status text names the file being added and is also shown as an in-progress
                // toast.
                StatusShow = string.Format(Components.LanSer.GetString("ICR_text1030_addingfile"), Path.GetFileName(file));

                ToastHelper.ShowToast(ToastIcon.TI_Execute, StatusShow, 3);

                bool isHeic2Jpg = ConvertAddVM.Instance.functionType == ConvertFunctionType.HeicToJpg;
                string targetExtName = isHeic2Jpg ? ".jpg" : ".pdf";
                string baseName = Path.GetFileNameWithoutExtension(file);
                // Adds a numeric suffix until no listed target matches. For example, with
                // IMG_1.jpg and IMG_1(1).jpg already taken, a third IMG_1.heic gets IMG_1(2).jpg.
                // Only targets already in the list are compared, not files already on disk.
                string uniqueTargetPath = Path.Combine(_savePath, baseName + targetExtName);
                for (int n = 1; AllFiles.Any(x => string.Equals(x.targetPath, uniqueTargetPath, StringComparison.CurrentCultureIgnoreCase)); n++)
                {
                    uniqueTargetPath = Path.Combine(_savePath, baseName + "(" + n + ")" + targetExtName);
                }
                // The lowercase members hold the row's display values. FileName, FileSize and Path
                // start empty and are filled by DoConvert on success.
                AllFiles.Add(new ConvertListDataStruct()
                {
                    convertType = ConvertAddVM.Instance.functionType,
                    procedureType = ConvertProcedureType.Ready,
                    thumbImage = isHeic2Jpg ? "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/heic.png" : "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/epub.png",
                    fileName = Path.GetFileName(file),
                    fileSize = FileSizeHelper.GetFileSize(file),
                    showProgressText = "0%",
                    showProgressValue = 0,
                    errorMsg = "",
                    sourcePath = file,
                    targetPath = uniqueTargetPath,
                    IsSelected = false,
                    FileName = "",
                    FileSize = 0,
                    Path = "",
                    PreviewImage = "",
                    Type = isHeic2Jpg ? FileType.Image : FileType.Document,
                });
                // Counted only after the item is in the list, so rejected files never add to the
                // total.
                _allFilesSize += file_size;
            }
            catch (FileNotFoundException ex_1)
            {
                Logger.Info("AddToList exception1: " + file + ", " + ex_1.ToString());
                // Uses the same code, 1, as the File.Exists check above.
                errorCode = 0b0001;
            }
            catch (UnauthorizedAccessException ex_2)
            {
                Logger.Info("AddToList exception2: " + file + ", " + ex_2.ToString());
                errorCode = 0b0001_0000;
            }
            catch (Exception ex_3)
            {
                Logger.Info("AddToList exception3: " + file + ", " + ex_3.ToString());
                // Covers an IOException from a locked file and any other failure not caught above.
                errorCode = 0b0010_0000;
            }
            finally
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    ICR_GAHelper.GetAllCoreFuncSource(),
                    null,
                    0,
                    GACategory.FormatConversion,
                    GAction.Result_Add,
                    new Dictionary<string, string>()
                    {
                        { "Label1", alc },
                        { "Label2", errorCode == 0 ? "Success" : "Failed" },
                        { "Label3", errorCode.ToString() },
                    },
                    null
                );
            }

            return errorCode;
        }
        /// <summary>
        /// Ends an add batch. Resetting PageStatus to ConvertBefore runs UpdateCtrls, which then
        /// sets delete and convert from whether the list has items, overriding the true values set
        /// just before.
        /// </summary>
        public int AddFinish()
        {
            EnableAddFile = true;
            EnableDeleteAll = true;
            EnableConvertAll = true;
            PageStatus = ConvertPageStatus.ConvertBefore;
            StatusShow = Components.LanSer.GetString("ICR_text1030_addfilefinish");
            ToastHelper.ShowToast(ToastIcon.TI_Success, StatusShow, 3);

            return 0;
        }
        /// <summary>
        /// Converts one item synchronously on the calling worker thread and records the outcome on
        /// the item. It always leaves the item in ConvertSuccess or ConvertFail, even after an
        /// exception, which lets the monitor's end test be met.
        /// </summary>
        public int DoConvert(ConvertListDataStruct clds)
        {
            int errorCode = 0;
            try
            {
                // Converting is set first so the monitor starts advancing this item's shown
                // progress.
                clds.procedureType = ConvertProcedureType.Converting;
                if (clds.convertType == ConvertFunctionType.HeicToJpg)
                {
                    errorCode = DeviceManager.GetInstance().ConverterHeicPhoto(clds.sourcePath, clds.targetPath, 100);
                    if (errorCode == 0)
                    {
                        clds.procedureType = ConvertProcedureType.ConvertSuccess;
                        // The thumbnail is written beside the output as targetPath plus ".thumb"
                        // and becomes the row image.
                        ImageHelper.SaveThubmFile(clds.targetPath, clds.targetPath + ".thumb", 40, false);
                        clds.thumbImage = clds.targetPath + ".thumb";
                        clds.FileName = Path.GetFileName(clds.targetPath);
                        clds.fileName = clds.FileName;
                        // FileSize becomes the output size reported by GetSortSize, which SaveAll
                        // later sums.
                        clds.FileSize = FileSizeHelper.GetSortSize(clds.targetPath);
                        clds.Path = clds.targetPath;
                    }
                    else
                    {
                        Logger.Info(string.Format("ConverterHeicPhoto fail: {0}, {1}", Path.GetFileName(clds.sourcePath), errorCode));
                        clds.procedureType = ConvertProcedureType.ConvertFail;
                        clds.errorMsg = Components.LanSer.GetString("ICR_text1030_convertfailretry");
                    }
                }
                else
                {
                    string num, str;
                    // Runs the EPUB converter through CallCmdHelper; num and str are used only in
                    // the failure log.
                    errorCode = CallCmdHelper.CallEpub2Pdf(clds.sourcePath, clds.targetPath, out num, out str);
                    if (errorCode == 0)
                    {
                        clds.procedureType = ConvertProcedureType.ConvertSuccess;
                        // EPUB results use a fixed PDF icon instead of a generated thumbnail.
                        clds.thumbImage = "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/pdf.png";
                        clds.FileName = Path.GetFileName(clds.targetPath);
                        clds.fileName = clds.FileName;
                        clds.FileSize = FileSizeHelper.GetSortSize(clds.targetPath);
                        clds.Path = clds.targetPath;
                    }
                    else
                    {
                        Logger.Info(string.Format("CallEpub2Pdf fail: {0}, {1}, {2}, {3}", Path.GetFileName(clds.sourcePath), errorCode, num, str));
                        clds.procedureType = ConvertProcedureType.ConvertFail;
                        string key = "ICR_text1030_convertfailretry";
                        // Codes 1 and 2 get specific messages; any other non-zero code keeps the
                        // generic retry text.
                        switch (errorCode)
                        {
                            case 0b0001:
                                key = "ICR_text1030_readfilefail";
                                break;
                            case 0b0010:
                                key = "ICR_text1030_openinputfail";
                                break;
                        }
                        string key_error = key;

                        // The message is looked up through ICloudLanguageKeyHelper, unlike the
                        // HEIC branch, which reads the language service directly.
                        clds.errorMsg = ICloudLanguageKeyHelper.GetString(Components.LanSer, key_error);
                    }
                }
            }
            catch (Exception e)
            {
                // errorCode keeps whatever the converter returned before the exception, for
                // example 0 if the thumbnail step threw after a successful HEIC conversion.
                // ExecuteInOrder ignores the return value and relies on procedureType.
                Logger.Info("DoConvertAsync ex: file is " + clds.sourcePath + ", msg is " + e.ToString());
                clds.procedureType = ConvertProcedureType.ConvertFail;
                clds.errorMsg = Components.LanSer.GetString("ICR_text1030_convertfailretry");
            }

            return errorCode;
        }
        /// <summary>
        /// Maps PageStatus to the full set of flags. AllFiles.Count decides the flags that need
        /// items, so an empty list in ConvertBefore leaves delete and convert disabled.
        /// </summary>
        public int UpdateCtrls()
        {
            int totalNum = AllFiles.Count;
            switch (PageStatus)
            {
                // Before converting, adding is always allowed, and delete and convert need at
                // least one item.
                case ConvertPageStatus.ConvertBefore:
                    EnableAddFile = true;
                    EnableDeleteAll = totalNum > 0;
                    EnableConvertAll = totalNum > 0;
                    EnableSaveAll = false;
                    VisibleConvertAll = Visibility.Visible;
                    VisibleViewFile = Visibility.Collapsed;
                    VisibleSaveAll = Visibility.Collapsed;
                    break;
                // Converting keeps the convert button visible but disables every button.
                case ConvertPageStatus.Converting:
                    EnableAddFile = false;
                    EnableDeleteAll = false;
                    EnableConvertAll = false;
                    EnableSaveAll = false;
                    VisibleConvertAll = Visibility.Visible;
                    VisibleViewFile = Visibility.Collapsed;
                    VisibleSaveAll = Visibility.Collapsed;
                    break;
                // After converting, only delete and save can stay enabled, and the save button
                // replaces the convert button.
                case ConvertPageStatus.ConvertAfter:
                    EnableAddFile = false;
                    EnableDeleteAll = totalNum > 0;
                    EnableConvertAll = false;
                    EnableSaveAll = totalNum > 0;
                    VisibleConvertAll = Visibility.Collapsed;
                    VisibleViewFile = Visibility.Collapsed;
                    VisibleSaveAll = Visibility.Visible;
                    break;
                case ConvertPageStatus.Saving:
                    EnableAddFile = false;
                    EnableDeleteAll = false;
                    EnableConvertAll = false;
                    EnableSaveAll = false;
                    VisibleConvertAll = Visibility.Collapsed;
                    VisibleViewFile = Visibility.Collapsed;
                    VisibleSaveAll = Visibility.Visible;
                    break;
                // SaveFail keeps save enabled for another attempt but keeps the view-files button
                // hidden.
                case ConvertPageStatus.SaveFail:
                    EnableAddFile = false;
                    EnableDeleteAll = false;
                    EnableConvertAll = false;
                    EnableSaveAll = totalNum > 0;
                    VisibleConvertAll = Visibility.Collapsed;
                    VisibleViewFile = Visibility.Collapsed;
                    VisibleSaveAll = Visibility.Visible;
                    break;
                // SaveSuccess is the only state that shows the view-files button.
                case ConvertPageStatus.SaveSuccess:
                    EnableAddFile = false;
                    EnableDeleteAll = false;
                    EnableConvertAll = false;
                    EnableSaveAll = totalNum > 0;
                    VisibleConvertAll = Visibility.Collapsed;
                    VisibleViewFile = Visibility.Visible;
                    VisibleSaveAll = Visibility.Visible;
                    break;
            }

            return 0;
        }
        /// <summary>
        /// Drops on the list page take the same path as drops on the add page.
        /// </summary>
        public void DropFiles(string name, string[] files)
        {
            ConvertAddVM.Instance.DropFiles(name, files);
        }

        /// <summary>
        /// Kills each running process with this name whose working set exceeds largeMemoryUse
        /// megabytes. The bytes are divided by 1024 twice, so 1,610,612,736 bytes is 1536 MB, which
        /// exceeds a limit of 1024. The method always returns 0.
        /// </summary>
        public int FindAndKillProcess(string processName, long largeMemoryUse)
        {
            foreach (Process pro in Process.GetProcessesByName(processName))
            {
                long tmp = (pro.WorkingSet64 / 1024 / 1024);
                if (tmp > largeMemoryUse)
                {
                    Logger.Info(string.Format("FindAndKillProcess: {0}, {1} MB", pro.Id, tmp));
                    pro.Kill();
                }
            }

            return 0;
        }
        /// <summary>
        /// Reports whether committed memory use is at or above threshold percent. If that counter
        /// throws, it falls back to (total - available) / total from two other counters; for
        /// example, 16000 MB total and 4000 available gives 75, which passes a threshold of 70. A
        /// total of zero returns false.
        /// </summary>
        public bool IsMemoryUsageOverPercent(float threshold)
        {
            try
            {
                PerformanceCounter memCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");
                float mem = memCounter.NextValue();
                return mem >= threshold;
            }
            catch (Exception ex)
            {
                Logger.Info("Memory usage exception: " + ex.ToString());
                PerformanceCounter memCounter = new PerformanceCounter("Memory", "Available MBytes");
                float availableMemory = memCounter.NextValue();
                PerformanceCounter memCounter2 = new PerformanceCounter("Memory", "Total MBytes");
                float totalPhysicalMemory = memCounter2.NextValue();
                if (totalPhysicalMemory > 0)
                {
                    float occupied = ((totalPhysicalMemory - availableMemory) / totalPhysicalMemory) * 100;
                    return occupied >= threshold;
                }
            }

            return false;
        }
        /// <summary>
        /// Worker loop that visits items startPos, startPos+skipCount and so on, converting only
        /// QueueWaiting ones. After each visit it counts states across the whole list, and once
        /// none is Ready, QueueWaiting or Converting, it reports the result, sets ConvertAfter and
        /// re-enables module switching.
        /// </summary>
        public int ExecuteInOrder(int startPos, int skipCount)
        {
            for (int i = startPos; i < AllFiles.Count; i = i + skipCount)
            {
                if (i >= AllFiles.Count)
                {
                    break;
                }
                // Checked before each item, so stopping lets a running conversion finish but
                // starts no new one.
                if (_stopConvert == true)
                {
                    Logger.Info(string.Format("ExecuteInOrder stopped: {0}", _stopConvert));
                    break;
                }

                ConvertListDataStruct clds = AllFiles.ElementAt(i);
                // Items already finished, such as ConvertSuccess from an earlier batch, are
                // skipped but still lead to the end check below.
                if (clds.procedureType == ConvertProcedureType.QueueWaiting)
                {
                    DoConvert(clds);
                    GC.Collect();
                }

                int cntReady = AllFiles.Count(x => x.procedureType == ConvertProcedureType.Ready);
                int cntQueueWaiting = AllFiles.Count(x => x.procedureType == ConvertProcedureType.QueueWaiting);
                int cntConverting = AllFiles.Count(x => x.procedureType == ConvertProcedureType.Converting);
                int cntSuccess = AllFiles.Count(x => x.procedureType == ConvertProcedureType.ConvertSuccess);
                int cntFail = AllFiles.Count(x => x.procedureType == ConvertProcedureType.ConvertFail);
                if (cntReady == 0 && cntQueueWaiting == 0 && cntConverting == 0)
                {
                    // GA report
                    double time = (DateTime.Now - _datetimeStartConvert).TotalSeconds;
                    // For example, 3 successes and 0 failures give "Success", 0 and 2 give "Fail",
                    // and 2 and 1 give "SucAndFail".
                    string status = cntFail == 0 ? "Success" : (cntSuccess == 0 ? "Fail" : "SucAndFail");
                    // Failure messages are deduplicated, so two files that fail with the same
                    // retry text report it once.
                    string error = string.Join("; ", AllFiles.Where(x => x.procedureType == ConvertProcedureType.ConvertFail).Select(y => y.errorMsg).Distinct());
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        ICR_GAHelper.GetAllCoreFuncSource(),
                        null,
                        0,
                        GACategory.FormatConversion,
                        GAction.Result_Conversion,
                        new Dictionary<string, string>()
                        {
                            { "Label1", time.ToString("0") },
                            { "Label2", status },
                            { "Label3", error },
                        },
                        null
                    );

                    PageStatus = ConvertPageStatus.ConvertAfter;
                    MainViewModel.Instance.EnableModuleSwitch(true, true, true, true, true);
                    GC.Collect();
                    // The break ends only this worker; the other worker and the monitor end
                    // through their own checks.
                    break;
                }
            }

            return 0;
        }
        /// <summary>
        /// Monitor loop with one tick per second. It advances each Converting item's shown progress
        /// by one point up to 99 and exits once no item is Ready, QueueWaiting or Converting. While
        /// memory use is at 70 percent or more, it kills converter processes above 1024 MB.
        /// </summary>
        public int CheckProgressAndKill()
        {
            // The converter process name is fixed from the function type when the monitor starts.
            string exeProcessName = ConvertAddVM.Instance.functionType == ConvertFunctionType.HeicToJpg ? "magick" : "epub2pdf";
            while (true)
            {
                bool isAllEnd = true;
                foreach (ConvertListDataStruct clds in AllFiles)
                {
                    if (clds.procedureType == ConvertProcedureType.Ready ||
                        clds.procedureType == ConvertProcedureType.QueueWaiting ||
                        clds.procedureType == ConvertProcedureType.Converting)
                    {
                        isAllEnd = false;
                    }

                    if (clds.procedureType == ConvertProcedureType.Converting)
                    {
                        // Progress is based on elapsed ticks, not on reports from the converter.
                        // An item converting for 30 ticks shows 30%, and one that runs longer
                        // stays at 99% until it leaves Converting.
                        clds.showProgressValue = clds.showProgressValue < 99 ? (clds.showProgressValue + 1) : 99;
                        clds.showProgressText = (clds.showProgressValue).ToString("0") + "%";
                    }
                }

                if (isAllEnd)
                {
                    break;
                }

                if (IsMemoryUsageOverPercent(70))
                {
                    FindAndKillProcess(exeProcessName, 1024);
                }

                // The one-second sleep sets both the progress rate and how often memory is
                // checked.
                Thread.Sleep(1 * 1000);
            }

            return 0;
        }
    }
}
