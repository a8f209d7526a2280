/*
 * Lists the device backup folders found under every user profile on the machine and lets the user
 * pick a messaging app (WhatsApp, LINE, Viber, WeChat) to back up or restore. The first read of
 * Instance runs the constructor, which fills IMTypes and then calls GetiTunesBackupList. That
 * method uses LoadiTunesList to scan and parse folders, makes every date parseable, sorts newest
 * first into BackupItemsByiTunes, and starts a task that fills in folder sizes on those same
 * objects. OptIM sends analytics reports, resets the chosen app item and swaps the main view to
 * the backup/restore view, while BackHome restores the home view.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Views.Manager.IMBackRestore;
using log4net;
using TS.Common.Helper;
using TS.Foundation.Data.Backup;
using TS.UI.Presentations;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.ViewModels.Manager.IMBackRestore
{
    public class IMBackRestoreVM : ViewModelBase
    {
        private static readonly object _lockObj = new object();
        private static IMBackRestoreVM _instance;
        /// <summary>
        /// Lazy singleton using double-checked locking; the first access runs the constructor,
        /// which does the full scan of backup folders.
        /// </summary>
        public static IMBackRestoreVM Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each building an instance and scanning the
                // disk twice.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new IMBackRestoreVM();
                        }
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// 表示 备份样本的列表, 通过遍历 此列表 可以拿到 备份文件的 绝对地址
        /// </summary>
        public List<BackupModel> BackupItemsByiTunes { get; set; } = new List<BackupModel>();

        private BackupInfoHelper _backupInfoAnalysiser;
        private ILog _logger = LogManager.GetLogger("IMBackRestoreVM");

        /// <summary>
        /// 存储所有加密的iTunes备份文件的路径
        /// </summary>
        public Dictionary<string, string> dicEncryptBackups = new Dictionary<string, string>();
        /// <summary>
        /// Scans backups on construction, so building this object touches the disk and starts a
        /// background size calculation.
        /// </summary>
        public IMBackRestoreVM()
        {
            _backupInfoAnalysiser = new BackupInfoHelper();
            InitIMVMTypes();
            GetiTunesBackupList();
        }

        /// <summary>
        /// iM类型集合
        /// </summary>
        public List<IMTypeVM> IMTypes { get; private set; }
        /// <summary>
        /// 选中项
        /// </summary>
		public IMTypeVM SelectedItem { get; set; }

        public int DataDisplayFrom { get; set; }

        public int ReadyToRestoreFrom { get; set; }

        #region Define Command

        /// <summary>
        /// 返回到用户界面的命令
        /// </summary>
        private RelayCommand _backHomeCommand;

        public RelayCommand BackHomeCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // object.
                if (_backHomeCommand == null)
                {
                    _backHomeCommand = new RelayCommand(BackHome);
                }

                return _backHomeCommand;
            }
        }

        /// <summary>
        ///回到首页
        /// </summary>
        /// <param name="para"></param>
        private void BackHome(object para)
        {
            // Clears the flag that OptIM sets to true, so the recorded state again shows no app
            // chosen.
            GALabel.GetInstance().IsUserClickIMBackupRestore = false;
            MainViewModel.Instance.MainView = CommonVar.MainView;
        }
        private RelayCommand _optIMCommand;
        /// <summary>
        /// 选中某项类型的社交工具
        /// </summary>
        public RelayCommand OptIMCommand
        {
            get
            {
                if (_optIMCommand == null)
                {
                    // The command is enabled only when a parameter is passed; OptIM still assumes
                    // it is an IMTypeVM and fails on any other type.
                    _optIMCommand = new RelayCommand(OptIM, o => o != null);
                }
                return _optIMCommand;
            }
        }
        private void OptIM(object obj)
        {
            GALabel.GetInstance().IsUserClickIMBackupRestore = true;
            IMTypeVM imTypeVM = obj as IMTypeVM;
            // SelectedItem raises no change notification, so it only records the latest choice for
            // code that reads it later.
            SelectedItem = imTypeVM;
            // IMType values outside these four cases send no per-app reports and set no
            // AppFunctionSelect, but still get the general SocialApp reports and the view change
            // below.
            switch (imTypeVM.IMType)
            {
                case IMType.WeChat:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectAppCategory, GAction.Wechat, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.BackupHome, GAction.Click_WeChat, "null");

                    GALabel.GetInstance().AppFunctionSelect = "Wechat";
                    break;
                case IMType.WhatsApp:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectAppCategory, GAction.WhatsApp, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.BackupHome, GAction.Click_WhatsApp, "null");

                    GALabel.GetInstance().AppFunctionSelect = "WhatsApp";
                    break;
                case IMType.Line:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectAppCategory, GAction.LINE, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.BackupHome, GAction.Click_Line, "null");

                    GALabel.GetInstance().AppFunctionSelect = "LINE";
                    break;
                case IMType.Viber:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectAppCategory, GAction.Viber, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.BackupHome, GAction.Click_Viber, "null");

                    GALabel.GetInstance().AppFunctionSelect = "Viber";
                    break;
            }

            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialApp, GAction.SelectApp, $"{imTypeVM.IMType}");
            GALabel.GetInstance().UserClickPage = "Interface";
            SocialAppHelper.SetCurrentSocialAppType(imTypeVM.IMType);
            //默认到点击备份按钮
            imTypeVM.State = BackUpOrRestoreState.ReadyToBackUp;
            // The localized format string gets the app's display name put into its placeholder, so
            // the tip names the chosen app.
            imTypeVM.BackupInfoTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_OneKeyToBackup"), imTypeVM.IMName);

            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialApp, GAction.SelectProgram, $"{imTypeVM.IMType}");

            ICR_GAHelper.GetBackupType(imTypeVM.IMType);

            // Replaces the main view; the new view is bound to the chosen app item rather than to
            // this view model.
            MainViewModel.Instance.MainView = new IMBackupRestoreView { DataContext = imTypeVM };
        }

        #endregion

        private void InitIMVMTypes()
        {
            // IMTypes is null only on the first call; clearing on later calls lets the list be
            // rebuilt without duplicate entries.
            if (IMTypes == null)
            {
                IMTypes = new List<IMTypeVM>();
            }
            else
            {
                IMTypes.Clear();
            }

            // List order here is the display order of the app choices.
            IMTypes.Add(new IMTypeVM("IM_WhasApp") { IMType = ICloudRecovery.Module.Enum.IMType.WhatsApp });
            IMTypes.Add(new IMTypeVM("IM_Line") { IMType = ICloudRecovery.Module.Enum.IMType.Line });
            IMTypes.Add(new IMTypeVM("IM_Viber") { IMType = ICloudRecovery.Module.Enum.IMType.Viber });
            IMTypes.Add(new IMTypeVM("IM_WeChat") { IMType = ICloudRecovery.Module.Enum.IMType.WeChat });
        }

        /// <summary>
        /// 加载iTunes备份文件列表
        /// </summary>
        /// <returns></returns>
        private void GetiTunesBackupList()
        {
            // Passed by ref so that entries LoadiTunesList added before any failure are still here
            // after it returns.
            var bfiws = new List<BackupFileInfoWrapper>();

            try
            {
                // LoadiTunesList catches its own exceptions, so this catch only guards against a
                // failure outside that method's try block.
                LoadiTunesList(ref bfiws);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to Import Backup File Info. Exception : {e.Message}");
            }

            // Backups whose date does not parse get a minimum-date string, so the ordering below
            // cannot throw and they sort last.
            foreach (var info in bfiws)
            {
                try
                {
                    // The parsed value is discarded; the call only tests whether the stored string
                    // parses with invariant culture.
                    DateTime.Parse(info.Info.Date, DateTimeFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                    info.Info.Date = "0001-01-01 00:00:00";
                }
            }

            // Newest backups come first.
            foreach (var bfiw in bfiws.OrderByDescending(r => DateTime.Parse(r.Info.Date, DateTimeFormatInfo.InvariantInfo)).ToList())
            {
                BackupModel newb = new BackupModel();
                newb.IsiTunesBackup = true;
                newb.BackupPath = bfiw.Info.Path;
                // SysVersion gets the combined text built in LoadiTunesList, shaped like "{model}
                // (iOS {version})", not a bare version number.
                newb.SysVersion = bfiw.Info.Model;
                newb.AppVersion = bfiw.Info.SocialAppVersion;
                // 先记录下备份时间
                newb.BackupDate = DateTime.Parse(bfiw.Info.Date, DateTimeFormatInfo.InvariantInfo);
                newb.BackupDeviceName = bfiw.Info.Name;
                newb.IsEncrypted = bfiw.Info.IsEncrypted;
                newb.UUID = bfiw.Info.Uuid;

                // Entries are appended without clearing, so the list stays correct only because
                // this method runs once, from the constructor of the single instance.
                BackupItemsByiTunes.Add(newb);
            }

            // Sizes are computed off the UI thread because walking each backup folder can be slow;
            // HasCaculatedSize is set even on failure so no folder is retried.
            var sizeCalcThread = new Task(() =>
            {
                // 计算备份路径的大小
                foreach (var b in BackupItemsByiTunes)
                {
                    if (!b.HasCaculatedSize)
                    {
                        try
                        {
                            // BackupSize is written on a pool thread while the list may already be
                            // bound and shown, so sizes appear after the list does.
                            b.BackupSize = DiskHelper.GetFolderSize(b.BackupPath);
                        }
                        catch (Exception e)
                        {
                            Logger.Error("BackupListViewModel : Failed to Calculate Backup File Size. {0}", e);
                        }

                        b.HasCaculatedSize = true;
                    }
                }
            });

            // The task is started and not awaited; BackupSize fills in after the list is already
            // shown.
            sizeCalcThread.Start(TaskScheduler.Default);
        }

        private void LoadiTunesList(ref List<BackupFileInfoWrapper> bfiws)
        {
            try
            {
                List<string> lp = new List<string>();
                // An empty profile path skips the scan entirely and leaves the list empty.
                var userPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // Takes the parent of the current profile folder, e.g. C:\Users\Ann gives
                // C:\Users, and then looks through every profile folder under it.
                if (userPath.Length > 0)
                {
                    //获取当前路径，然后返回当前电脑上的其他用户路径
                    int pos = userPath.LastIndexOf(@"\");
                    // If the profile path holds no backslash, pos is -1 and Substring throws; the
                    // outer catch then logs it and no backups are listed.
                    string userDir = userPath.Substring(0, pos);
                    DirectoryInfo dirInfo = new DirectoryInfo(userDir);
                    //遍历一遍,所有用户的目录，添加到列表中
                    foreach (var dir in dirInfo.GetDirectories())
                    {
                        // Every folder under the parent is tried as a profile name; folders
                        // without a backup location are dropped by the Directory.Exists checks.
                        var u = dir.Name;

                        // Win XP 以后的版本
                        var dirToFindWin = userDir + @"\" + u + @"\AppData\Roaming\Apple Computer\MobileSync\Backup";

                        if (Directory.Exists(dirToFindWin))
                        {
                            // Every subfolder of a backup location becomes a candidate; whether it
                            // is a real backup is decided later by Parse.
                            string[] bs = Directory.GetDirectories(dirToFindWin);
                            if (bs != null && bs.Length > 0)
                                foreach (var b in bs)
                                {
                                    lp.Add(b);
                                }
                        }

                        // A second possible backup location under the same profile is checked as
                        // well, and candidates from both locations are added.
                        dirToFindWin = userDir + @"\" + u + @"\Apple\MobileSync\Backup";

                        if (Directory.Exists(dirToFindWin))
                        {
                            string[] bs = Directory.GetDirectories(dirToFindWin);
                            if (bs != null && bs.Length > 0)
                                foreach (var b in bs)
                                {
                                    lp.Add(b);
                                }
                        }
                    }
                }

                // With no candidates nothing is parsed and bfiws stays as it was passed in.
                if (lp.Count > 0)
                {
                    foreach (var bp in lp)
                    {
                        // Only folders that Parse accepts are turned into entries; the rest are
                        // skipped silently.
                        if (_backupInfoAnalysiser.Parse(bp))
                        {
                            // The getters below are read right after Parse succeeds for bp, and
                            // the same helper is reused for the next folder, so this order must
                            // hold.
                            BackupFileInfo fi = new BackupFileInfo();

                            var prodTemp = _backupInfoAnalysiser.GetProductType();
                            // Turns the raw product type from the backup into the model name that
                            // DeviceManager maps it to.
                            prodTemp = Singleton<DeviceManager>.GetInstance().ProductTypeToModel(prodTemp);

                            fi.Model = $"{prodTemp} (iOS {_backupInfoAnalysiser.GetProductVersion()})";
                            fi.Name = _backupInfoAnalysiser.GetName();
                            // The date is kept as text and parsed again with invariant culture in
                            // GetiTunesBackupList; if that parse fails, the date becomes the
                            // minimum and the backup sorts last.
                            fi.Date = _backupInfoAnalysiser.GetDate().ToStr();
                            fi.Path = bp;
                            fi.Owner = _backupInfoAnalysiser.IsCustomized() ? "UltData" : "iTunes"; //区别备份文件是由iTunes备份还是本软件备份
                            // Size starts at zero here; the real size is worked out later by the
                            // background task.
                            fi.Size = 0;
                            fi.Options = _backupInfoAnalysiser.GetOptions();
                            fi.IsEncrypted = _backupInfoAnalysiser.IsEncrypted();
                            fi.Uuid = _backupInfoAnalysiser.GetUuid();
                            // Each wrapper holds a fully filled BackupFileInfo, and
                            // GetiTunesBackupList reads it through the wrapper's Info property.
                            bfiws.Add(new BackupFileInfoWrapper(fi));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here stops the loop, so the remaining folders are skipped, but
                // entries already added to bfiws stay in the list.
                Logger.Error("IMBackRestoreVM : Failed to Load iTunes Backup File Info. {0}", e);
            }
        }
    }
}
