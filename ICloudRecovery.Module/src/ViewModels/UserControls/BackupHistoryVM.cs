/*
 * Backs the backup-history page. It keeps a list of history records loaded from the SQLite store,
 * newest first, and lets the user open a record, delete a record with its files, or import a
 * picked folder as a new record. Opening a record parses its folder on a background task and
 * passes it to DataManageVM.ShowCache, whose finish event swaps the main view; the loading flags
 * on MainViewModel cover this work. Importing parses the folder with the shared BackupInfoHelper
 * and reuses any record with the same FolderPath; otherwise it stores a new record and fills in
 * its size later in the background.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using SystemControl = System.Windows.Controls;
using System.Linq;
using TS.ControlLibV2.Controls;
using TS.Common.Helper;
using AppService.Core;
using TS.ControlLibV2.Extends;
using DeviceProcessor.Utils;
using log4net;
using TS.Foundation.Data.Device;
using TS.ControlLibV2.Commands;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.ViewModels.UserControls
{
    public class BackupHistoryVM : ViewModelBase
    {
        /// <summary>
        /// Lazily creates the single instance with double-checked locking on _lockObj, so
        /// concurrent first calls build only one; the constructor is private, so this is the only
        /// way to get one.
        /// </summary>
        public static BackupHistoryVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new BackupHistoryVM();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Ordered newest first: the constructor sorts by Date descending and AddRecord inserts at
        /// index 0.
        /// </summary>
        public BindableCollection<HistoryRecord> Records { get; set; } = new BindableCollection<HistoryRecord>();

        public HistoryRecord Record
        {
            get
            {
                return _record;
            }

            set
            {
                // Skips the change notification when the same record is assigned again.
                if (_record == value)
                {
                    return;
                }

                _record = value;
                RaisePropertyChanged("Record");
            }
        }

        #region cmd

        /// <summary>
        /// Each get builds a new RelayCommand wrapping the handler; the command parameter is the
        /// record the view passes in.
        /// </summary>
        public RelayCommand<HistoryRecord> SeeCmd
        {
            get
            {
                return new RelayCommand<HistoryRecord>(See);
            }
        }

        public RelayCommand<HistoryRecord> DeleteCmd
        {
            get
            {
                return new RelayCommand<HistoryRecord>(Delete);
            }
        }

        public RelayCommand BackToHomeCmd
        {
            get
            {
                return new RelayCommand(BackToHome);
            }
        }

        public RelayCommand ImportBackupFileCmd
        {
            get
            {
                return new RelayCommand(ImportBackupFile);
            }
        }

        public RelayCommand GoToBackupCmd
        {
            get
            {
                return new RelayCommand(GoToBackup);
            }
        }

        #endregion

        /// <summary>
        /// Shared parser: See and ImportBackupFile both call Parse on it, and the import path reads
        /// parsed values from it right afterwards, so its state reflects the last folder parsed.
        /// </summary>
        private ICloudRecovery.Module.Helper.BackupInfoHelper _BackupInfoAnalysiser = new ICloudRecovery.Module.Helper.BackupInfoHelper();
        private ILog _logger = LogManager.GetLogger("BackupHistoryVM");

        /// <summary>
        /// Maps the current recovery mode to the page BackToHome returns to; both listed modes lead
        /// to the backup home page, and any other mode falls back to CommonVar.MainView.
        /// </summary>
        private ConcurrentDictionary<DataRecoveryMode, DevicePageToken> _backViews = new ConcurrentDictionary<DataRecoveryMode, DevicePageToken>()
        {
            [DataRecoveryMode.Backup] = DevicePageToken.BackupHomeView,
            [DataRecoveryMode.History] = DevicePageToken.BackupHomeView,
        };

        private BackupHistoryVM()
        {
            // Loads every stored record once, when the singleton is first built.
            Records.AddRange(HistoryRecordSqliteHelper.Instance.ReadAll()
                .OrderByDescending(x => x.Date).ToList());
        }

        private void See(HistoryRecord item)
        {
            // Shows the loading overlay before the background work; it is cleared by the
            // continuation below or by the finish handler.
            MainViewModel.Instance.IsOcclusion = true;
            MainViewModel.Instance.IsLoading = true;
            DataSelectVM.Instance.startTime = DateTime.Now;
            Task.Run(() =>
            {

                #region 读取iCloud数据
                _logger.Info(item.FolderPath);
                // Reports the view click with the size in MB to two decimals, e.g. Size 1572864
                // bytes gives 1572864 / 1024 / 1024 = 1.50, label "1.50MB".
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, default, default, GACategory.HistoricalBackup, GAction.Click_View, new Dictionary<string, string>
                {
                    ["label1"] = (item.Size / 1024.0d / 1024.0d).ToString("f2") + "MB"
                });
                // When the folder cannot be parsed, the record may still have cached scan data;
                // the open is abandoned only when both cache lookups come back empty.
                if (!_BackupInfoAnalysiser.Parse(item.FolderPath))
                {
                    DataCacheHelper dataCacheHelper = new DataCacheHelper(item.FolderPath);
                    if (!dataCacheHelper.GetDataTypeItems().Any() && !dataCacheHelper.GetThreePartDataTypeItems().Any())
                    {
                        // The dialog has to run on the UI thread because this code runs on a pool
                        // thread; choosing Yes opens the import folder picker.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            string outText;
                            if (MessageBoxResult.Yes == TS.ControlLibV2.Controls.MessageBox.Show(System.Windows.Application.Current.MainWindow, out outText, AppService.Component.Components.LanSer.GetString("ImportBackupFileFailTip"), "",
                        MessageBoxButton.YesNo, MessageBoxImage.Hand, AppService.Component.Components.LanSer.GetString("Reimport"),
                                    AppService.Component.Components.LanSer.GetString("btn_ok")))
                            {
                                ImportBackupFile();
                            }
                        });
                        return;
                    }
                }

                #endregion

                // Removing the handler before adding it keeps a single subscription after several
                // opens, so the view switch runs once per finish event.
                DataManageVM.Instance.DataTypeItemsInitFinishEvent -= Instance_DataTypeItemsInitFinishEvent;
                DataManageVM.Instance.DataTypeItemsInitFinishEvent += Instance_DataTypeItemsInitFinishEvent;
                DataManageVM.Instance.ShowCache(item);


            }).ContinueWith(t =>
            {
                // Runs after the background body ends, whether it returned early, finished or
                // threw, so the overlay flags are cleared on every path.
                MainViewModel.Instance.IsOcclusion = false;
                MainViewModel.Instance.IsLoading = false;
            });

        }

        /// <summary>
        /// Raised by DataManageVM when its data types are ready; clears the overlay and, on the UI
        /// thread, replaces the main view with a new DataManageView bound to the shared
        /// DataManageVM.
        /// </summary>
        private void Instance_DataTypeItemsInitFinishEvent(object sender, EventArgs e)
        {
            MainViewModel.Instance.IsOcclusion = false;
            MainViewModel.Instance.IsLoading = false;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                MainViewModel.Instance.MainView = new DataManageView() { DataContext = DataManageVM.Instance };
            });
        }

        private void Delete(HistoryRecord item)
        {
            // Nothing is removed unless the user confirms with Yes.
            if (TS.ControlLibV2.Controls.MessageBox.Show(System.Windows.Application.Current.MainWindow, AppService.Component.Components.LanSer.GetString("DeleteBackupTip"), null, MessageBoxButton.YesNo)
                != MessageBoxResult.Yes)
            {
                return;
            }

            // For an imported record, only the DataBases subfolder under the chosen folder is
            // removed (its files first, then the folder), so the rest of that folder is left
            // alone; for other records the whole folder is deleted.
            if (item.IsImport)
            {
                try
                {
                    string dir = Path.Combine(item.FolderPath, "DataBases");
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        FileUtil.Delete(file, false);
                    }

                    DiskHelper.DeleteDirectory(dir);
                }
                catch
                {

                }
            }
            else
            {
                try
                {
                    DiskHelper.DeleteDirectory(item.FolderPath);
                }
                catch
                {

                }
            }

            // Disk errors are swallowed above, so the stored row and the list entry are removed
            // even when deletion on disk fails.
            HistoryRecordSqliteHelper.Instance.Delete(item);
            Records.Remove(item);
        }

        private void BackToHome()
        {
            DevicePageToken backView;
            if (_backViews.TryGetValue(MainViewModel.Instance.DataRecoveryMode, out backView))
            {
                MainViewModel.Instance.Switch(backView);
            }
            else
            {
                MainViewModel.Instance.MainView = CommonVar.MainView;
            }
        }

        private void ImportBackupFile()
        {
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, default, default, GACategory.HistoricalBackup, GAction.Click_Import, new Dictionary<string, string>
            {
            });

            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = false };
            // Opens the picker at the last imported path, which the import below saves under the
            // same key.
            folderBrowserDialog.SelectedPath = ICR_ConfigHelper.GetKeyValue("SelectediTunesBackupPath");
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            string selectedPath;
            // Reading SelectedPath is guarded; if it throws, a warning is shown and the import
            // stops.
            try
            {
                selectedPath = folderBrowserDialog.SelectedPath;
            }
            catch (Exception ex)
            {
                Logger.Info("Import backup exception: " + ex.ToString());
                OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("RecoveriTunes_ImportPathTooLong"), "",
                    AppService.Component.Components.LanSer.GetString("btn_ok"), System.Windows.MessageBoxImage.Warning, System.Windows.Application.Current.MainWindow);
                return;
            }

            ImportBackupFile(selectedPath);
        }

        private void ImportBackupFile(string selectPath)
        {
            // An empty or blank path ends the import without any message.
            if (string.IsNullOrWhiteSpace(selectPath))
            {
                return;
            }

            BackupFileInfoWrapper backup = null;

            try
            {
                // If Parse returns false, backup stays null, and any exception in this block also
                // sets it to null, so both cases fall into the failure branch below.
                if (_BackupInfoAnalysiser.Parse(selectPath))
                {
                    var info = new TS.Foundation.Data.Backup.BackupFileInfo();

                    string model = _BackupInfoAnalysiser.GetProductType();
                    model = Singleton<DeviceManager>.GetInstance().ProductTypeToModel(model);
                    // Combines the mapped model with the product version, e.g. model "M" and
                    // version "16.1" give "M (16.1)".
                    info.Model = $"{model} ({_BackupInfoAnalysiser.GetProductVersion()})";
                    info.Name = _BackupInfoAnalysiser.GetName();
                    info.Date = TimeHelper.ToStr(_BackupInfoAnalysiser.GetDate(), null);
                    info.Path = selectPath;
                    info.Owner = _BackupInfoAnalysiser.IsCustomized() ? "UltData" : "iTunes";
                    info.Size = 0UL;
                    info.Options = uint.MaxValue;
                    info.IsEncrypted = _BackupInfoAnalysiser.IsEncrypted();
                    info.Uuid = _BackupInfoAnalysiser.GetUuid();
                    backup = new BackupFileInfoWrapper(info);
                }
            }
            catch (Exception ex)
            {
                backup = null;
                _logger.Error("BackupListViewModel : Failed to Import Backup File Info. Exception : " + ex.Message);
            }
            if (backup == null)
            {
                // The failure message depends on whether Manifest.plist exists in the folder:
                // without it, the folder is reported as holding no backup; with it, the import is
                // reported as failed. Each case sends its own failure label.
                if (!File.Exists(Path.Combine(selectPath, "Manifest.plist")))
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, default, default, GACategory.HistoricalBackup, GAction.ImportFailed, new Dictionary<string, string>
                    {
                        ["label1"] = "其他失败"
                    });
                    OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("devicePassword_tips_Select_Nobackup"), "",
                        AppService.Component.Components.LanSer.GetString("btn_ok"), System.Windows.MessageBoxImage.Warning, System.Windows.Application.Current.MainWindow);
                }
                else
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, default, default, GACategory.HistoricalBackup, GAction.ImportFailed, new Dictionary<string, string>
                    {
                        ["label1"] = "路径损坏"
                    });
                    OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("ImportBackupFileFailTip"), "",
                        AppService.Component.Components.LanSer.GetString("btn_ok"), System.Windows.MessageBoxImage.Warning, System.Windows.Application.Current.MainWindow);
                }

                return;
            }

            // A folder already in the list is not added again: the existing record is selected and
            // the path is remembered.
            var item = Records.FirstOrDefault(x => x.FolderPath == selectPath);
            if (item != null)
            {
                Record = item;
                ICR_ConfigHelper.AddKey("SelectediTunesBackupPath", selectPath);
                return;
            }

            // Size starts at -1 and is replaced by the background task below; Date is the folder's
            // creation time, not the date parsed above.
            item = new HistoryRecord()
            {
                Uuid = backup.UUID,
                DeviceName = backup.Info.Name,
                DeviceModel = backup.Info.Model,
                FolderPath = selectPath,
                Date = Directory.GetCreationTime(selectPath),
                ScanTypes = "",
                IsImport = true,
                Size = -1L,
            };
            // AddRecord puts the record at the top of the list and selects nothing, so Record is
            // set explicitly; Id comes from Insert before the size task starts.
            AddRecord(item);
            Record = item;
            item.Id = HistoryRecordSqliteHelper.Instance.Insert(item);

            Task.Run(() =>
            {
                try
                {
                    // Folder size is computed off the UI thread; a failure leaves Size at -1, and
                    // the record is updated in the store either way.
                    item.Size = DiskHelper.GetFolderSize(item.FolderPath);
                }
                catch
                {

                }

                HistoryRecordSqliteHelper.Instance.Update(item);

                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, default, default, GACategory.HistoricalBackup, GAction.ImportSuccessful, new Dictionary<string, string>
                {
                    ["label1"] = (item.Size / 1024.0d / 1024.0d).ToString("f2") + "MB"
                });
            });

            // Remembered so the next folder picker opens here.
            ICR_ConfigHelper.AddKey("SelectediTunesBackupPath", selectPath);
        }

        private void GoToBackup()
        {
            // Runs BackupHomeVM's BackupCmd, which as shown runs its Loaded handler.
            BackupHomeVM.Instance.BackupCmd.Execute(null);
        }

        /// <summary>
        /// Skips any record whose FolderPath is already listed and inserts the rest at index 0, so
        /// the list stays newest first.
        /// </summary>
        public void AddRecord(HistoryRecord item)
        {
            if (Records.Any(x => x.FolderPath == item.FolderPath))
            {
                return;
            }

            Records.Insert(0, item);
        }

        private HistoryRecord _record;

        private static readonly object _lockObj = new object();
        private static BackupHistoryVM _instance;

    }
}
