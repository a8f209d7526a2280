/*
 * Lists the locally stored iCloud backup records for the signed-in account and starts a local scan
 * of the record the user picks. InitBackupList reads the account's backup root and keeps folders
 * that pass the validity check and contain SaveTime.txt, deleting the rest. It then keeps only the
 * newest record in Items and removes the other folders from disk. ScanData resets the shared
 * singleton view models (DataManageVM, iCloudDataSelectVM, DataSelectVM), switches the main view
 * to DataManageView and rebuilds the data type list. A background task then merges the record's
 * iCloudLocal_N.json files into the iCloud attachment categories and loads the local cache.
 * DeleteBackup drops a record from Items and records it in _deletes, so later rebuilds skip it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Manager;
using ICloudRecovery.Themes.Controls;
using TS.Common.Helper;
using TS.ControlLibV2.Extends;
using TS.Foundation.Data.Backup;
using TS.UI.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Singleton view model. Items, _deletes, SelectedItem and the flags persist across navigations
    /// because the same instance is reused.
    /// </summary>
    public class iCloudListVM : ViewModelBase, IVM
    {
        private static readonly object _lockObj = new object();

        private static  iCloudListVM _instance;

        /// <summary>
        /// Created lazily with double-checked locking. The outer null test skips the lock once the
        /// instance exists. The inner test stops two threads that both saw null from each creating
        /// an instance.
        /// </summary>
        public static iCloudListVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new iCloudListVM();
                        }
                    }
                }

                return _instance;
            }
        }

        public Action Cancel { get; set; }

        public Action Close { get; set; }

        public Action OK { get; set; }

        /// <summary>
        /// Maps IsScanLocalFile to a report label: true gives "History" and false gives "Current".
        /// </summary>
        public string IsScanLocalFileGA
        {
            get { return IsScanLocalFile ? "History" : "Current"; }
        }

        /// <summary>
        /// Only ScanData assigns this in this class, and it sets it to true. That also selects the
        /// "LoadingRecord" scan title instead of "Scanning".
        /// </summary>
        public bool IsScanLocalFile { get; set; }

        private string _userName;
        /// <summary>
        /// When not blank, InitBackupList uses this as the account whose backup folder is listed.
        /// Otherwise it falls back to the stored config value and then to the named-pipe user.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        private string _tip;
        /// <summary>
        /// Holds the "SelectRecordTip" text formatted with the record count. It is refreshed after
        /// a deletion and after the list is rebuilt.
        /// </summary>
        public string Tip
        {
            get
            {
                return _tip;
            }
            set
            {
                _tip = value;
                this.RaisePropertyChanged("Tip");
            }
        }

        /// <summary>
        /// The record last passed to ScanData, assigned before the scan starts.
        /// </summary>
        public iCloudBackModel SelectedItem { get; set; }

        private iCloudBackModel _downLoadItem;
        public iCloudBackModel DownLoadItem
        {
            get { return _downLoadItem; }
            set
            {
                _downLoadItem = value;

                this.RaisePropertyChanged("DownLoadItem");
            }
        }

        /// <summary>
        /// Records the user deleted while this instance lives; entries are never removed. ItemsAdd
        /// skips any path found here, so a background rebuild cannot bring a deleted record back.
        /// DeleteTask deletes their SaveTime.txt markers again.
        /// </summary>
        private List<iCloudBackModel> _deletes = new List<iCloudBackModel>();

        /// <summary>
        /// Bound record list. Background work adds to it through the dispatcher in ItemsAdd.
        /// </summary>
        private ObservableCollection<iCloudBackModel> _items = new ObservableCollection<iCloudBackModel>();

        public ObservableCollection<iCloudBackModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        #region 上一步

        private RelayCommand _backToHomeCommand;
        public RelayCommand BackToHomeCommand
        {
            get
            {
                if (this._backToHomeCommand == null)
                {
                    this._backToHomeCommand = new RelayCommand(BackToHome, null);
                }

                return this._backToHomeCommand;
            }
        }

        /// <summary>
        /// Leaves the login flag set, so the home screen still treats the account as signed in.
        /// </summary>
        private void BackToHome(object para)
        {
            SignIniCloudVM.Instance.HasLogin = true;
            iCloudMethodAction.NavigateHome();
        }
        #endregion

        #region 退出登录并返回首页

        private RelayCommand _existLoginCommand;
        public RelayCommand ExistLoginCommand
        {
            get
            {
                if (this._existLoginCommand == null)
                {
                    this._existLoginCommand = new RelayCommand(ExistLogin, null);
                }

                return this._existLoginCommand;
            }
        }

        /// <summary>
        /// Clears the login flag before LogOut, so the sign-in view model already holds the
        /// signed-out state when logging out runs.
        /// </summary>
        private void ExistLogin(object para)
        {
            SignIniCloudVM.Instance.HasLogin = false;
            SignIniCloudVM.Instance.LogOut();
        }
        #endregion

        private RelayCommand _scanDataCommand;
        public RelayCommand ScanDataCommand
        {
            get
            {
                if (this._scanDataCommand == null)
                {
                    this._scanDataCommand = new RelayCommand(ScanData, null);
                }

                return this._scanDataCommand;
            }
        }

        /// <summary>
        /// Sends the scan reports in this order: one click report for the given coreFunc, one
        /// scan-begin report tagged with the current user name, then one report per data type.
        /// Label2 is "History" in both summary reports, which fits a scan of a stored record. Only
        /// the first report uses the coreFunc parameter; the others use CoreFunc.Device_iCloud.
        /// </summary>
        private void GA_ClickScanBut(CoreFunc coreFunc)
        {
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, 0, GACategory.DataRecover,
GAction.ClickScan, new System.Collections.Generic.Dictionary<string, string>
{
            {"Label1",  "iCloudDrive;Contacts;Reminders;Notes;Calendars;PhotoVideo"},
            {"Label2",  "History"}
   });
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover,
GAction.TriggerScanBegin, new System.Collections.Generic.Dictionary<string, string>
{
            {"Label1",  "iCloudDrive;Contacts;Reminders;Notes;Calendars;PhotoVideo"},
            {"Label2",  "History"},
            {"Label3",  iCloudDataSelectVM.Instance.UserName}
   });

            // The same six names that make up Label1 of the summary reports, each sent in its own
            // report below.
            var list = new List<string>()
            {
                "iCloudDrive",
                "Contacts",
                "Reminders",
                "Notes",
                "Calendars",
                "PhotoVideo"
            };
            foreach (var item in list)
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover,
GAction.Info_ClickScan, new System.Collections.Generic.Dictionary<string, string>
{
            {"Label1",  item}
   });
            }
        }

        /// <summary>
        /// 扫描数据
        /// </summary>
        private void ScanData(object para)
        {
            // Reports are sent before the null check, so they go out even when para is not a
            // record.
            GA_ClickScanBut(CoreFunc.Device_iCloud);
            iCloudBackModel model = para as iCloudBackModel;
            if (model != null)
            {
                DeviceProcessor.Utils.LogUtil.Info(model.BackupPath);
                // Clears data left from any earlier scan before the flags below are reset for the
                // new one.
                DataManageVM.Instance.ClearAllData(false);
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickDownload, "VertifySucess");
                SelectedItem = model;

                // Resets the stop and completion flags on both selector view models.
                // ScaniCloudLocalData checks IsStopped to exit early, so a leftover true would end
                // the new scan at once.
                iCloudDataSelectVM.Instance.IsStopped = false;
                DataSelectVM.Instance.m_bStopped = false;
                iCloudDataSelectVM.Instance.IsDownloadOrScanComplete = false;
                iCloudDataSelectVM.Instance.ResetDataCompleteState(false);

                //刷新数据管理模块数据
                IsScanLocalFile = true;
                DataRecoverVM.Instance.strDeviceName = iCloudDataSelectVM.Instance.UserName;
                DataManageVM.Instance.RecoverTypes.Clear();
                DataManageVM.Instance.ButtonsEnable = false;
                DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
                // IsScanLocalFile was just set to true, so this always picks the "LoadingRecord"
                // title key.
                DataManageVM.Instance.SetSacnTitleKey(Instance.IsScanLocalFile ? "LoadingRecord" : "Scanning");
                DataManageVM.Instance.StopAnalysisBtnEnable = true;
                DataManageVM.Instance.Title = iCloudDataSelectVM.Instance.UserName;
                DataManageVM.Instance.ScanDownDataTip = ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud_IsScanningWaiting");
                // Switches the main view to the data manage screen, with an empty placeholder
                // until the data types are filled in.
                MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
                DataManageVM.Instance.SelectedDataTypeView = new ScanEmptyView();
                DataManageVM.Instance.ShowRecoverToDeviceBtn = Visibility.Hidden;
                // Starts the progress timer. The background task below stops it if loading the
                // local cache fails.
                DataManageVM.Instance.InitTimer(500, 99.98, 0.01, 3);

                iCloudBackModel story = (para as iCloudBackModel);

                // Rebuilds the data type list before the background task starts.
                // ScaniCloudLocalData adds its file count to the iCloud entry created here and
                // finds no entry without it.
                InitDataManageDataTypes();

                if (story != null)
                {
                    // Runs off the UI thread: it sets the shared save path, merges the iCloud file
                    // lists, then loads the local cache. A non-zero result from LoadLocalCache
                    // stops the timer, logs the code and shows the data view.
                    Task.Run(() =>
                    {
                        CommonVar.iColudSavePath = story.BackupPath;
                        ScaniCloudLocalData(story.BackupPath);
                        var ret = iCloudDataSelectVM.Instance.LoadLocalCache(story.BackupPath);
                        if (ret != 0)
                        {
                            DataManageVM.Instance.KillTimer();
                            Logger.Info("Local scan failed: " + ret);
                            DataSelectVM.Instance.BeginShowDataView();
                            return;
                        }
                    });
                }
            }

            // Closes the list popup whether or not para was a record.
            this.CloseCmd?.Execute(null);
        }

        /// <summary>
        /// Reads iCloudLocal_1.json, iCloudLocal_2.json and so on from path, sorts every entry into
        /// a category by extension and merges the categories into the iCloud attachment entry. It
        /// then reorders the categories to CommonVar.iCloudFolderSorts and adds the total entry
        /// count to the iCloud data type. Any exception is logged and the remaining steps are
        /// skipped.
        /// </summary>
        private void ScaniCloudLocalData(string path)
        {
            // NodesTask runs on its own task, in parallel with the file reading below, and nothing
            // here waits for it.
            Task.Run(() =>
            {
                DataSelectVM.Instance.NodesTask();
            });

            try
            {
                AppMediaFilesVM mediaFile = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                List<iCloudFileModel> data = new List<iCloudFileModel>();
                // i starts at 1 and only the break ends the loop. For example, with _1 and _2
                // present and _3 absent, two files are read. A file under 2 bytes, such as an
                // empty one, ends the sequence the same way a missing one does.
                for (int i = 1; i > 0; i++)
                {
                    string filePath = Path.Combine(path, $"iCloudLocal_{i}.json");
                    if (!File.Exists(filePath) || new FileInfo(filePath).Length < 2)
                    {
                        break;
                    }

                    var list = DeviceProcessor.Utils.JsonUtil.ToObject<List<iCloudFileModel>>(File.ReadAllText(filePath));
                    // An empty list adds nothing but does not stop the loop; only a missing or
                    // too-short file does.
                    if (list.Count > 0)
                    {
                        data.AddRange(list);
                    }
                }

                // Maps a language key to its files. The key also becomes the category TypeKey and
                // the lookup key for its display name.
                Dictionary<string, List<iCloudFileModel>> dic = new Dictionary<string, List<iCloudFileModel>>();
                string extension = null;
                foreach (var item in data)
                {
                    // The extension is lowercased before lookup. The sets are checked in the order
                    // documents, images, videos, audios, files, and the first match wins, so the
                    // remaining else branch takes whatever matched none of them.
                    extension = item.Node?.Extension?.ToLower();

                    if (CommonVar.Docs.Contains(extension))
                    {
                        string key = "ListView_Document_Phone";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                    else if (CommonVar.Images.Contains(extension))
                    {
                        string key = "ListView_Document_Photos";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                    else if (CommonVar.Videos.Contains(extension))
                    {
                        string key = "ListView_Document_Videos";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                    else if (CommonVar.Audios.Contains(extension))
                    {
                        string key = "ListView_Document_Audios";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                    else if (CommonVar.Files.Contains(extension))
                    {
                        // Extensions in CommonVar.Files are grouped under the key "Archives".
                        string key = "Archives";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                    else
                    {
                        string key = "ListView_Document_Others";
                        if (!dic.TryGetValue(key, out var list))
                        {
                            list = new List<iCloudFileModel>();
                            dic.Add(key, list);
                        }

                        list.Add(item);
                    }
                }
                // A category whose TypeKey already exists gets the new files appended to both
                // ItemsFilter and Items. Otherwise a new AppDataVM is created with its localized
                // name and added to AppTypes and FilterList. The stop flag is checked once per
                // category.
                foreach (var v in dic)
                {
                    if (iCloudDataSelectVM.Instance.IsStopped) { return; }
                    var fileType = mediaFile.AppTypes.FirstOrDefault(x => x.TypeKey == v.Key);
                    if (fileType == null)
                    {
                        fileType = new AppDataVM();
                        fileType.TypeKey = v.Key;
                        fileType.TypeName = Components.LanSer.GetString(v.Key);
                        fileType.ItemsFilter = new List<object>(v.Value);
                        fileType.Items = new BindableCollection<object>(v.Value);
                        mediaFile.AppTypes.Add(fileType);
                        mediaFile.FilterList.Add(fileType);
                    }
                    else
                    {
                        fileType.ItemsFilter.AddRange(v.Value);
                        fileType.Items.AddRange(v.Value);
                    }
                }

                // Compares key order by serialising both key lists to JSON. If the order differs
                // from CommonVar.iCloudFolderSorts, both collections are rebuilt in that order.
                // Any category whose key is absent from the sort list is dropped: current keys [B,
                // A, C] with sort list [A, B] give [A, B].
                var ls = mediaFile.FilterList.ToList();
                if (DeviceProcessor.Utils.JsonUtil.ToJson(ls.Select(x => x.TypeKey).ToList()) != DeviceProcessor.Utils.JsonUtil.ToJson(CommonVar.iCloudFolderSorts))
                {
                    // The ls snapshot taken above keeps the category objects while both
                    // collections are cleared.
                    mediaFile.FilterList.Clear();
                    mediaFile.AppTypes.Clear();
                    foreach (var v in CommonVar.iCloudFolderSorts)
                    {
                        if (iCloudDataSelectVM.Instance.IsStopped) { return; }
                        var fileType = ls.FirstOrDefault(x => x.TypeKey == v);
                        if (fileType != null)
                        {
                            mediaFile.AppTypes.Add(fileType);
                            mediaFile.FilterList.Add(fileType);
                        }
                    }
                }

                // Adds to the iCloud count rather than setting it. The total starts from the entry
                // that InitDataManageDataTypes created for this scan.
                DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => Equals(DataManageType.iCloud, x.SwitchType)).TypeDataCount += data.Count;
            }
            catch (Exception ex)
            {
                DeviceProcessor.Utils.LogUtil.Error(ex.Message, ex);
            }
        }

        #region 返回数据选择界面
        private RelayCommand _backToDataSelectCommand;
        public RelayCommand BackToDataSelectCommand
        {
            get
            {
                if (this._backToDataSelectCommand == null)
                {
                    this._backToDataSelectCommand = new RelayCommand(BackToDataSelect, null);
                }

                return this._backToDataSelectCommand;
            }
        }

        private void BackToDataSelect(object para)
        {

        }
        #endregion

        #region 删除备份
        private RelayCommand _deleteBackupCommand;
        public RelayCommand DeleteBackupCommand
        {
            get
            {
                if (this._deleteBackupCommand == null)
                {
                    // Enabled only when a parameter is passed.
                    this._deleteBackupCommand = new RelayCommand(DeleteBackup, (o) => { return o != null; });
                }

                return this._deleteBackupCommand;
            }
        }

        /// <summary>
        /// After a Yes answer, the record goes into _deletes and leaves Items first, so the list
        /// updates even if file deletion fails. SaveTime.txt is deleted synchronously, which is
        /// enough for InitBackupList to delete the folder rather than list it. The whole folder is
        /// then removed on a background task whose errors are only logged.
        /// </summary>
        private void DeleteBackup(object para)
        {
            iCloudBackModel story = para as iCloudBackModel;

            // Any answer other than Yes returns and leaves everything unchanged.
            if (YesNoMessageDialogCustom.ShowMessage(ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud_DeleteTip"), "", ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud_Continue"), ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_cancel"), System.Windows.MessageBoxImage.Question, App.Current.MainWindow) != TS.UI.Controls.MessageBoxResult.Yes)
            {
                return;
            }

            _deletes.Add(story);
            Items.Remove(story);

            if (System.IO.Directory.Exists(story.BackupPath))
            {
                try
                {
                    if (System.IO.Directory.Exists(story.BackupPath))
                    {
                        string dataFile = System.IO.Path.Combine(story.BackupPath, "SaveTime.txt");
                        if (File.Exists(dataFile))
                        {
                            DeviceProcessor.Utils.FileUtil.Delete(dataFile);
                        }
                        Task.Run(() =>
                        {
                            try
                            {
                                Directory.Delete(story.BackupPath, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Info(ex.Message);
                            }
                        });
                    }
                }
                catch (Exception)
                {

                }
            }

            // Refreshes the tip with the reduced record count.
            Tip = string.Format(ICloudLanguageKeyHelper.GetString(Components.LanSer, "SelectRecordTip"), Items.Count);
        }

        /// <summary>
        /// Deletes SaveTime.txt for each record in _deletes, so a deleted record whose folder still
        /// exists is not listed again. The try wraps the whole loop, so one failure logs a message
        /// and skips the remaining records.
        /// </summary>
        private void DeleteTask()
        {
            try
            {
                foreach (var item in _deletes)
                {
                    string dataFile = System.IO.Path.Combine(item.BackupPath, "SaveTime.txt");
                    if (File.Exists(dataFile))
                    {
                        DeviceProcessor.Utils.FileUtil.Delete(dataFile);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("DeleteTask:" + e.Message);
            }
        }
        #endregion

        #region 关闭iCloudList弹窗
        private RelayCommand _closeCmd;
        /// <summary>
        /// 关闭
        /// </summary>
        public RelayCommand CloseCmd
        {
            get
            {
                if (this._closeCmd == null)
                {
                    this._closeCmd = new RelayCommand(ExcuteClose, null);
                }

                return this._closeCmd;
            }
        }

        /// <summary>
        /// Hides the list popup on both view models that display it.
        /// </summary>
        private void ExcuteClose(object para)
        {
            iCloudDataSelectVM.Instance.IsShowiCloudList = false;
            DataManageVM.Instance.IsShowiCloudList = false;
        }
        #endregion

        /// <summary>
        /// Clears both data type lists and adds nine entries in display order: iCloud, photos,
        /// photo video, contacts, notes, note attachments, reminders, calendars and calendar
        /// attachments. ThreePartDataTypeItems stays empty. ScaniCloudLocalData looks up the iCloud
        /// entry by its SwitchType. The two attachment entries set no DataType.
        /// </summary>
        private void InitDataManageDataTypes()
        {
            DataManageVM.Instance.DataTypeItems.Clear();
            DataManageVM.Instance.ThreePartDataTypeItems.Clear();

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/iCloud/SignIniCloud_2x.png",
                DataType = BackupOptionType.AppBackupOption,
                SwitchType = DataManageType.iCloud,
                DataCategoryType = DataCategory.iCloud,
                IsNewAppFlag = true,
            });

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "RecoverDevice_DataSelect_Photo"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/iCloud/Photo.png",
                DataType = BackupOptionType.PhotoBackupOption,
                SwitchType = DataManageType.Photos,
                DataCategoryType = DataCategory.VideoPhoto,
            });

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "RecoverDevice_DataSelect_PhotoVideo"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/iCloud/PhotoVideo.png",
                DataType = BackupOptionType.PhotoVideoBackupOption,
                SwitchType = DataManageType.PhotoVideo,
                DataCategoryType = DataCategory.VideoPhoto,
            });

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "RecoverDevice_DataSelect_Contacts"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/iCloud/Contact.png",
                DataType = BackupOptionType.ContactsBackupOption,
                SwitchType = DataManageType.Contacts,
                DataCategoryType = DataCategory.SmsCallHistory
            });

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = Components.LanSer.GetString("ListView_Parameter_Notes"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                DataType = BackupOptionType.NotesBackupOption,
                SwitchType = DataManageType.Notes,
                DataCategoryType = DataCategory.MemOther,
            });
            
            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = Components.LanSer.GetString("ListView_Parameter_NoteAttachements"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                SwitchType = DataManageType.NotesAttachment,
                DataCategoryType = DataCategory.MemOther,
            });
            

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = Components.LanSer.GetString("ListView_Parameter_Reminders"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Reminders.png",
                DataType = BackupOptionType.ReminderBackupOption,
                SwitchType = DataManageType.Reminders,
                DataCategoryType = DataCategory.MemOther
            });

            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = Components.LanSer.GetString("ListView_Parameter_Calendar"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                DataType = BackupOptionType.CalendarBackupOption,
                SwitchType = DataManageType.Calendars,
                DataCategoryType = DataCategory.MemOther
            });
            DataManageVM.Instance.DataTypeItems.Add(new DataModel()
            {
                TypeName = Components.LanSer.GetString("ListView_Parameter_CalendarAttachements"),
                ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                SwitchType = DataManageType.CalendarsAttachment,
                DataCategoryType = DataCategory.MemOther
            });
        }
        /// <summary>
        /// 把存档记录显示到界面
        /// </summary>
        public void InitBackupList()
        {
            // DeleteTask runs at the same time as the folder scan below, so its marker deletions
            // are not guaranteed to finish before folders are checked for SaveTime.txt.
            Task.Run(() =>
            {
                DeleteTask();
            });
            if (Items == null)
                Items = new System.Collections.ObjectModel.ObservableCollection<iCloudBackModel>();
            else
                Items.Clear();

            // Account resolution order: UserName if not blank, else the stored iCloudUser config
            // value, else the named-pipe user name.
            string userName = !string.IsNullOrWhiteSpace(UserName)
                ? UserName
                : ICloudRecovery.Module.Base.SqliteHelperBase<Helper.ConfigSqliteHelper>.Instance.ReadConfig(ICloudRecovery.Module.Enum.ConfigKey.iCloudUser) ??
                  Helper.NamedPipeiCloudBackup.Instance.UserName;

            string rootBackupPath =
                ICloudBackupHistoryHelper.GetAccountBackupRootDirectory(userName);

            // A blank or missing root leaves Items empty and sends no report.
            if (string.IsNullOrWhiteSpace(rootBackupPath) || !Directory.Exists(rootBackupPath))
            {
                return;
            }

            IEnumerable<string> directorys = Enumerable.Empty<string>();
            try
            {
                // Where is lazy, so IsValidBackup runs each time the sequence is enumerated: once
                // for Count() and again in the task's foreach. Only the GetDirectories call itself
                // is guarded by this catch.
                directorys = Directory.GetDirectories(rootBackupPath).Where(ICloudBackupHistoryHelper.IsValidBackup);
            }
            catch (Exception ex)
            {
                Logger.Info("InitBackupList.GetDirectories:" + ex.Message);
                return;
            }

            if (directorys.Count() > 0)
            {
                Task t1 = new Task(() =>
                {
                    try
                    {
                        foreach (string dir in directorys)
                        {
                            // A folder with SaveTime.txt becomes a record. A folder without one is
                            // deleted recursively, and any error is only logged.
                            if (File.Exists(Path.Combine(dir, "SaveTime.txt")))
                            {
                                iCloudBackModel backupInfo = new iCloudBackModel();

                                // If reading the size or the date throws, the record is still
                                // added with the fields set so far, and HasCaculatedSize is set to
                                // true regardless.
                                try
                                {
                                    backupInfo.BackupSize = DiskHelper.GetFolderSize(dir);
                                    backupInfo.BackupAccount = userName;
                                    backupInfo.BackupPath = dir;
                                    var key = ICR_WriteReadDataHelper.ReadData(Path.Combine(dir, "SaveTime.txt"), true);
                                    // The marker text must match "yyyy-MM-dd HH:mm:ss" exactly,
                                    // with a 24-hour clock and invariant culture. Any other text
                                    // throws and leaves BackupDate unset.
                                    backupInfo.BackupDate = DateTime.ParseExact(key, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("iCloudListVM : Failed to Calculate DownLoad File Size. {0}", ex);
                                }
                                backupInfo.HasCaculatedSize = true;
                                ItemsAdd(backupInfo);
                            }
                            else
                            {
                                try
                                {
                                    Directory.Delete(dir, true);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Info(ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("InitBackupList.directorys:" + ex.Message);
                    }
                });
                // Started on the default scheduler, so the folder walk and the size calculation
                // run off the UI thread.
                t1.Start(TaskScheduler.Default);
                // The continuation runs whether the scan succeeded or failed. Items is read here
                // outside the dispatcher and changed on it.
                t1.ContinueWith(t =>
                {
                    try
                    {
                        Tip = string.Format(Components.LanSer.GetString("SelectRecordTip"), Items.Count);
                        if (Items.Count > 0)
                        {
                            // Only the newest record by BackupDate is kept. Each other listed
                            // folder is deleted from disk, then Items is reset to hold just that
                            // record. When dates tie, the record listed first wins, because
                            // OrderByDescending is stable.
                            var first = Items.OrderByDescending(x=>x.BackupDate).First();
                            foreach (var item in Items)
                            {
                                if (item != first)
                                {
                                    try
                                    {
                                        Directory.Delete(item.BackupPath, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Info(ex.Message);
                                    }
                                }
                            }

                            App.Current.Dispatcher.Invoke(() =>
                            {
                                Items.Clear();
                                Items.Add(first);
                            });

                        // Items was just reduced to one record, so the reported count is 1 here.
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iCloudHistory, GAction.HistoryList, string.Format("{0}", Items.Count));
                        }
                        else
                        {
                            // Reports zero when no folder produced a record.
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iCloudHistory, GAction.HistoryList, "0");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("InitBackupList.ContinueWith:" + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Adds a record found by the background scan.
        /// </summary>
        public void ItemsAdd(iCloudBackModel item)
        {
            // Skips a path the user already deleted, so a rebuild running during a deletion cannot
            // bring the record back.
            if (_deletes.Any(x => x.BackupPath == item.BackupPath))
            {
                return;
            }

            // Dispatcher.Invoke blocks the scanning task until the add finishes on the UI thread.
            // The path check inside keeps repeated rebuilds from adding duplicate records.
            App.Current.Dispatcher.Invoke(() =>
                {
                    if (!Items.Any(x => x.BackupPath == item.BackupPath))
                    {
                        Items.Add(item);
                    }
                });
        }
    }
}
