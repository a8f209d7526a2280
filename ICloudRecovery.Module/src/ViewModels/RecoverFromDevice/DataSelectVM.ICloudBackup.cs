/*
 * Builds the lists of recoverable data types and takes a downloaded iCloud backup through type
 * selection, a disk space check, download and scan. InitDataType rebuilds DataTypeItems and
 * ThreePartDataTypeItems with new items. The chosen types are stored as a bitmask of
 * BackupOptionType flags in _iCloudBackupSelectedTypes, and ApplyICloudBackupSelectedTypes
 * reapplies that mask after a rebuild. PrepareDownloadedICloudBackupForScan points the shared
 * BackupBrowserViewModel, DataRecoverVM and MainViewModel singletons at the downloaded backup and
 * sets FolderToAnalysis and iTunesBackupUUID, which StartDownloadedICloudBackupDirectScan logs
 * before it calls ScanData. The IProgressor callbacks and the decrypt-begin handler take no
 * action, and OnProgressCancelled returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.ViewModels.RecoverFromiTunes;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using TS.Foundation.Data.Backup;
using UltDataLibs.DataAnalysis;
using TS.Foundation.Message.iTunesDecrypt;
using System.Reflection;
using System.Net.Http;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using TS.Common.Helper;
using TS.Json;
using System.Net.Http.Headers;
using System.IO;
using TS.Foundation.Data;
using System.Security.Cryptography;
using DeviceProcessor.iCloud;
using TS.MvvmLight;
using System.Windows.Threading;
using TS.Common;
using CYSAREX.Preview;
using System.Windows.Documents;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : AppService.VVM.ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Empties or creates the four type collections, then fills the device list and the
        /// third-party list again. ScanDataTypeOthers and ScanDataTypeIOS13 are only reset here and
        /// are not filled. Every call adds new DataModel objects, so IsSelected values from earlier
        /// items do not carry over.
        /// </summary>
        public void InitDataType()
        {
            //Reset Member Param
            if (DataTypeItems == null || ThreePartDataTypeItems == null || ScanDataTypeOthers == null || ScanDataTypeIOS13 == null)
            {
                // If any one of the four collections is null, all four are replaced with new
                // instances rather than cleared.
                DataTypeItems = new BindableCollection<DataModel>();
                ThreePartDataTypeItems = new BindableCollection<DataModel>();
                ScanDataTypeOthers = new List<EnumScanType>();
                ScanDataTypeIOS13 = new List<EnumScanType>();
            }
            else
            {
                // Clearing keeps the existing instances, so code that already holds these
                // collections sees them emptied and then refilled.
                DataTypeItems.Clear();
                ThreePartDataTypeItems.Clear();
                ScanDataTypeOthers.Clear();
                ScanDataTypeIOS13.Clear();
            }

            //Device funcitons
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Photo"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Photos.png", DataType = BackupOptionType.Photos, SwitchType = DataManageType.Photos, DataCategoryType = DataCategory.VideoPhoto });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_PhotoVideo"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/PhotoVideo.png", DataType = BackupOptionType.PhotoVideo, SwitchType = DataManageType.PhotoVideo, DataCategoryType = DataCategory.VideoPhoto });
            // Videos and Music are offered only in the FromDevice and Backup modes. In every other
            // mode these two entries are left out.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice
                || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
            {
                DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_TvVideo"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/TvVideo.png", DataType = BackupOptionType.Videos, SwitchType = DataManageType.Videos, DataCategoryType = DataCategory.VideoPhoto });
                DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_MusicAudio"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/MusicAudio.png", DataType = BackupOptionType.Music, SwitchType = DataManageType.Music, DataCategoryType = DataCategory.VideoPhoto });
            }
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Messages"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Messages.png", DataType = BackupOptionType.Messages, SwitchType = DataManageType.Messages, DataCategoryType = DataCategory.SmsCallHistory });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Contacts"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Contacts.png", DataType = BackupOptionType.Contacts, SwitchType = DataManageType.Contacts, DataCategoryType = DataCategory.SmsCallHistory });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Voicemail"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Voicemail.png", DataType = BackupOptionType.Voicemails, SwitchType = DataManageType.Voicemails, DataCategoryType = DataCategory.SmsCallHistory });

            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Notes"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png", DataType = BackupOptionType.Notes, SwitchType = DataManageType.Notes, DataCategoryType = DataCategory.MemOther });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_VoiceMemos"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/VoiceMemos.png", DataType = BackupOptionType.VoiceMemos, SwitchType = DataManageType.VoiceMemos, DataCategoryType = DataCategory.MemOther });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Reminders"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Reminders.png", DataType = BackupOptionType.Reminders, SwitchType = DataManageType.Reminders, DataCategoryType = DataCategory.MemOther });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Calendar"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png", DataType = BackupOptionType.Calendars, SwitchType = DataManageType.Calendars, DataCategoryType = DataCategory.MemOther });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_Calculator"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calculator.png", DataType = BackupOptionType.Calculator, SwitchType = DataManageType.Calculator, DataCategoryType = DataCategory.MemOther, IsNewAppFlag = true });
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariBookmarks"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Safari.png", DataType = BackupOptionType.Bookmarks, SwitchType = DataManageType.Bookmarks, DataCategoryType = DataCategory.MemOther });

            // For an iTunes backup outside the iCloud backup flow, Safari history, call history
            // and FaceTime are gated on the backup's version and encryption. In the iCloud flow,
            // in other modes, or when no backup is selected, the else branch always adds them.
            if (!IsICloudBackupFlow
                && MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes
                && BackupBrowserViewModel.Instance.SelectedBackInfo != null)
            {
                var add = false;
                var dtstr = BackupBrowserViewModel.Instance.SelectedBackInfo.Model;
                // Takes the text after the last '(' and trims any trailing ')', so a model of
                // "iPhone (12.4)" yields "12.4". With no '(' in the string, LastIndexOf returns -1
                // and the whole string is parsed instead.
                var ver = dtstr.Substring(dtstr.LastIndexOf('(') + 1).TrimEnd(')');
                var success = Version.TryParse(ver, out var v);
                // A backup counts as encrypted if its path is in dicEncryptBackups or its own
                // IsEncrypted flag is set.
                var enc = BackupBrowserViewModel.Instance.dicEncryptBackups.ContainsKey(BackupBrowserViewModel.Instance.SelectedBackInfo.Path) || BackupBrowserViewModel.Instance.SelectedBackInfo.IsEncrypted;
                // The three types are added only when the version parses and the backup is
                // encrypted or below 13.0.0. For example, an unencrypted "12.4" passes and an
                // unencrypted "14.2" does not. A two-part "13.0" compares below "13.0.0" because
                // its missing build part counts as -1. If parsing fails, nothing is added, even
                // for an encrypted backup.
                if (success && (enc || v < new Version("13.0.0")))
                    add = true;
                if (add)
                {
                    DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariHiICR_story"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Safari.png", DataType = BackupOptionType.SafariHistory, SwitchType = DataManageType.SafariHistory, DataCategoryType = DataCategory.MemOther });
                    DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_CallHiICR_story"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Phone.png", DataType = BackupOptionType.CallHistory, SwitchType = DataManageType.CallHistory, DataCategoryType = DataCategory.SmsCallHistory });
                    DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_FaceTime"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/FaceTime.png", DataType = BackupOptionType.FaceTime, SwitchType = DataManageType.FaceTime, DataCategoryType = DataCategory.SmsCallHistory });
                }
            }
            else
            {
                DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariHiICR_story"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Safari.png", DataType = BackupOptionType.SafariHistory, SwitchType = DataManageType.SafariHistory, DataCategoryType = DataCategory.MemOther });
                DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_CallHiICR_story"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Phone.png", DataType = BackupOptionType.CallHistory, SwitchType = DataManageType.CallHistory, DataCategoryType = DataCategory.SmsCallHistory });
                DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_FaceTime"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/FaceTime.png", DataType = BackupOptionType.FaceTime, SwitchType = DataManageType.FaceTime, DataCategoryType = DataCategory.SmsCallHistory });
            }

            //call recording
            DataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_CallRecording"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/CallRecording.png", DataType = BackupOptionType.Notes, SwitchType = DataManageType.CallRecording, DataCategoryType = DataCategory.SmsCallHistory, IsNewAppFlag = true });

            // Third-party app entries all use the ThirdApp category.
            // ApplyICloudBackupSelectedTypes counts this list to set the third-party tri-state.
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_WhatsApp"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WhatsApp.png", DataType = BackupOptionType.WhatsApp, SwitchType = DataManageType.WhatsApp, DataCategoryType = DataCategory.ThirdApp, IsNewAppFlag = false });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Line"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png", DataType = BackupOptionType.Line, SwitchType = DataManageType.Line, DataCategoryType = DataCategory.ThirdApp, IsNewAppFlag = false });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_ListView_Parameter_Messenger"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Messenger.png", DataType = BackupOptionType.Messenger, SwitchType = DataManageType.Messenger, DataCategoryType = DataCategory.ThirdApp });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Instagram"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Instagram.png", DataType = BackupOptionType.Instagram, SwitchType = DataManageType.Instagram, DataCategoryType = DataCategory.ThirdApp, IsNewAppFlag = false });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_kakaotalk"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kakaotalk.png", DataType = BackupOptionType.KakaoTalk, SwitchType = DataManageType.KakaoTalk, DataCategoryType = DataCategory.ThirdApp, IsNewAppFlag = false });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_WeChat"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WeChat.png", DataType = BackupOptionType.WeChat, SwitchType = DataManageType.WeChat, DataCategoryType = DataCategory.ThirdApp });
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_RecoverDevice_DataSelect_Viber"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png", DataType = BackupOptionType.Viber, SwitchType = DataManageType.Viber, DataCategoryType = DataCategory.ThirdApp });

            // The "other apps" entry is carried by the AppPhotos flag.
            ThreePartDataTypeItems.Add(new DataModel { TypeName = LanSer.GetString("ICR_other_apps"), ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/OtherApp.png", DataType = BackupOptionType.AppPhotos, SwitchType = DataManageType.AppPhotos, DataCategoryType = DataCategory.ThirdApp });
        }

        /// <summary>
        /// Marks every device and third-party entry as selected. It needs InitDataType to have run
        /// first, since iterating a null collection throws.
        /// </summary>
        public void InitAllTypesSelectedForICloudBackup()
        {
            foreach (var model in DataTypeItems)
            {
                model.IsSelected = true;
            }

            foreach (var model in ThreePartDataTypeItems)
            {
                model.IsSelected = true;
            }

            // Runs only after every IsSelected flag is set, so it sees the final selection. The
            // tri-state is set straight to AllSelect because no third-party item can be unselected
            // at this point.
            DataSelectTypeFilt();
            ThirdPartAppSelectType = DataSelectedType.AllSelect;
        }

        /// <summary>
        /// Folds the selected entries into one mask by OR-ing each DataType cast to uint. For
        /// example, Photos and Messages give (uint)Photos | (uint)Messages. Entries that share a
        /// DataType set the same bit, so repeats do not change the result.
        /// </summary>
        private void SaveICloudBackupSelectedTypes()
        {
            uint selectedTypes = 0;
            foreach (var model in DataTypeItems.Where(x => x.IsSelected))
            {
                selectedTypes |= (uint)model.DataType;
            }

            foreach (var model in ThreePartDataTypeItems.Where(x => x.IsSelected))
            {
                selectedTypes |= (uint)model.DataType;
            }

            // An empty selection ORs to 0 and is stored as uint.MaxValue. That is the same value
            // ResetICloudBackupTypeSelection uses, so "nothing selected" is saved as "every bit
            // set".
            _iCloudBackupSelectedTypes = selectedTypes == 0 ? uint.MaxValue : selectedTypes;
        }

        /// <summary>
        /// Sets the mask to uint.MaxValue, so the next ApplyICloudBackupSelectedTypes passes every
        /// bit to SetTypeCheck.
        /// </summary>
        public void ResetICloudBackupTypeSelection()
        {
            _iCloudBackupSelectedTypes = uint.MaxValue;
        }

        /// <summary>
        /// Collects one analytics label per selected entry, device list first and then third-party
        /// list. Null or blank labels are dropped, which covers the null returned for a null item.
        /// </summary>
        private List<string> GetICloudBackupSelectedTypeLabels()
        {
            var labels = new List<string>();
            foreach (var model in DataTypeItems.Where(x => x.IsSelected))
            {
                labels.Add(GetICloudBackupGaTypeName(model));
            }

            foreach (var model in ThreePartDataTypeItems.Where(x => x.IsSelected))
            {
                labels.Add(GetICloudBackupGaTypeName(model));
            }

            return labels.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        /// <summary>
        /// Chooses the label in three steps. A null item gives null, and a None DataType or
        /// SwitchType gives the fixed text "iCloudDrive". Otherwise the GA mapping's enum name is
        /// used when the mapping is not None, and the SwitchType's own enum name is the fallback.
        /// </summary>
        private string GetICloudBackupGaTypeName(DataModel item)
        {
            if (item == null)
                return null;

            if (item.DataType == BackupOptionType.None || item.SwitchType == DataManageType.None)
                return "iCloudDrive";

            var reportType = item.SwitchType.ToGAShowDataType();
            if (reportType != GAShowDataType.None)
                return reportType.ToString();

            return item.SwitchType.ToString();
        }

        /// <summary>
        /// Rebuilds the lists and then checks entries from the saved mask. The third-party
        /// tri-state is derived from the count of selected third-party items.
        /// </summary>
        private void ApplyICloudBackupSelectedTypes()
        {
            // Starting from new items means only the mask decides what is checked. Nothing
            // selected on older items can linger.
            InitDataType();
            SetTypeCheck(_iCloudBackupSelectedTypes);
            DataSelectTypeFilt();
            // With the eight third-party entries from InitDataType, 0 selected gives UnSelect, 8
            // gives AllSelect, and 3 gives PartSelect.
            var appTypeCount = ThreePartDataTypeItems.Count(x => x.IsSelected);
            if (appTypeCount == 0)
                ThirdPartAppSelectType = DataSelectedType.UnSelect;
            else if (appTypeCount == ThreePartDataTypeItems.Count)
                ThirdPartAppSelectType = DataSelectedType.AllSelect;
            else
                ThirdPartAppSelectType = DataSelectedType.PartSelect;
        }

        /// <summary>
        /// Switches straight from type selection to scanning an already downloaded backup. It runs
        /// the filter, clears the iCloud selection state, moves to the data manage page and calls
        /// ScanData. The begin and end log lines record the mode, folder, UUID and page token
        /// around the switch.
        /// </summary>
        public void StartDownloadedICloudBackupDirectScan()
        {
            ICR_LogHelper.WriteLog($"DataSelectVM.StartDownloadedICloudBackupDirectScan begin: mode={MainViewModel.Instance.DataRecoveryMode}, folder='{FolderToAnalysis ?? "null"}', uuid='{iTunesBackupUUID ?? "null"}'.");
            DataSelectTypeFilt();
            ICloudBackupSelectionState.Clear(false);
            // The mode is forced to FromiTunes so the downloaded backup is scanned on the iTunes
            // path. IsICloudBackupScanContext returns true only in this mode.
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.FromiTunes;
            // A new DataManageView is created on each call and bound to the shared DataManageVM
            // instance. It is set as both Content and MainView.
            var view = new DataManageView { DataContext = DataManageVM.Instance };
            // Buttons on the data manage page are disabled before the scan is started.
            DataManageVM.Instance.ButtonsEnable = false;
            MainViewModel.Instance.Content = view;
            MainViewModel.Instance.MainView = view;

            ScanData();
            ICR_LogHelper.WriteLog($"DataSelectVM.StartDownloadedICloudBackupDirectScan end: mode={MainViewModel.Instance.DataRecoveryMode}, pageToken={MainViewModel.Instance.PageToken}.");
        }

        /// <summary>
        /// Returns true only in FromiTunes mode when the selected backup's Owner is "ICR_iCloud".
        /// Any null along the chain compares as not equal, so the result is false.
        /// </summary>
        private bool IsICloudBackupScanContext()
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                return BackupBrowserViewModel.Instance?.ViewData?.SelectedInfo?.Info?.Owner == "ICR_iCloud";
            }

            return false;
        }

        /// <summary>
        /// Returns without changing anything if the wrapper, its Info or the path is missing or
        /// blank. Otherwise it writes the backup into the shared singletons, sets FromiTunes mode
        /// and refreshes the type selection. With resetTypeSelection true, the lists are rebuilt
        /// with every type selected. With false, the current items are kept and only filtered
        /// again.
        /// </summary>
        public void PrepareDownloadedICloudBackupForScan(BackupFileInfoWrapper wrapper, string backupPath, string backupUuid, bool resetTypeSelection = false)
        {
            if (wrapper?.Info == null || string.IsNullOrWhiteSpace(backupPath))
            {
                return;
            }

            BackupBrowserViewModel.Instance.SelectedBackInfo = wrapper.Info;
            BackupBrowserViewModel.Instance.ViewData.SelectedInfo = wrapper;
            // The device name passes through ReplaceInvalidChars with "_" before it is stored on
            // DataRecoverVM. DeviceName below keeps the raw name.
            DataRecoverVM.Instance.strDeviceName = ICR_FilePathHelper.ReplaceInvalidChars(wrapper.Info.Name, "_");
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.FromiTunes;
            if (resetTypeSelection)
            {
                InitDataType();
                InitAllTypesSelectedForICloudBackup();
            }
            else
            {
                DataSelectTypeFilt();
            }
            FolderToAnalysis = backupPath;
            iTunesBackupUUID = backupUuid;
            DeviceName = wrapper.Info.Name;
            // Sets m_bOverIOS13 from the version in parentheses at the end of the backup's model
            // text.
            UpdateICloudBackupVersionState(wrapper.Info.Model);
        }

        /// <summary>
        /// The flag is cleared first, so every early return and every parse failure leaves it
        /// false.
        /// </summary>
        private void UpdateICloudBackupVersionState(string model)
        {
            m_bOverIOS13 = false;
            if (string.IsNullOrWhiteSpace(model))
            {
                return;
            }

            var openParen = model.LastIndexOf('(');
            // Rejects a model with no '(' or one that ends in '(' with nothing after it.
            if (openParen < 0 || openParen >= model.Length - 1)
            {
                return;
            }

            var versionText = model.Substring(openParen + 1).TrimEnd(')');
            if (Version.TryParse(versionText, out var version))
            {
                // "iPhone X (13.3.1)" gives 13.3.1, which is at least 13.0, so the flag becomes
                // true. "(12.5)" gives false, and "(abc)" fails to parse and stays false.
                m_bOverIOS13 = version >= new Version(13, 0);
            }
        }

        /// <summary>
        /// Starts downloading the selected iCloud backup once the disk check passes. It does
        /// nothing if no backup is selected. It reports an analytics event in both the blocked and
        /// the normal case.
        /// </summary>
        private void BeginICloudBackupDownload()
        {
            var backup = ICloudBackupSelectionState.SelectedBackup;
            if (backup == null)
            {
                return;
            }

            var selectedLabels = GetICloudBackupSelectedTypeLabels();
            // The account name comes from saved config, with the named-pipe session's UserName as
            // the fallback when that is blank. The name decides the download root directory.
            var accountName = ConfigSqliteHelper.Instance.ReadConfig(ConfigKey.iCloudUser);
            if (string.IsNullOrWhiteSpace(accountName))
            {
                accountName = NamedPipeiCloudBackup.Instance.UserName;
            }

            var downloadRoot = ICloudBackupHistoryHelper.GetAccountBackupRootDirectory(accountName);
            // If creating the directory fails, the exception is logged and the method goes on to
            // the free-space check.
            try
            {
                Directory.CreateDirectory(downloadRoot);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("Create iCloud backup download root failed", ex);
            }

            var availableSize = global::TS.Common.Helper.DiskHelper.GetSpecifyDirectoryFreeSpace(downloadRoot);
            var backupSize = backup.BackupSize;
            // Free space must be at least twice the backup size. A 5,000,000,000-byte backup needs
            // 10,000,000,000 bytes, so 8,000,000,000 free blocks the download. A negative
            // free-space value is clamped to 0 before the comparison.
            var requiredSize = backupSize * 2;
            if ((ulong)Math.Max(0L, availableSize) < requiredSize)
            {
                // Label1 holds the selected type labels joined with ";", for example "A;B". Label2
                // is "DiskInsuff" here and "Normal" in the event below.
                iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_DL", null, new Dictionary<string, string>
                {
                    ["Label1"] = string.Join(";", selectedLabels),
                    ["Label2"] = "DiskInsuff",
                    ["Label3"] = backup.DisplayBackupSize,
                    ["Label4"] = iCloudMethodAction.NormalizeOptionalLabel(backup.ModelName)
                });

                OkMessageDialogCustom.ShowMessage(
                    LanSer.GetString("ICR_not_enough_available_disk_space_on_your"),
                    LanSer.GetString("ICR_insufficient_disk_space"),
                    LanSer.GetString("ICR_btn_ok"),
                    System.Windows.MessageBoxImage.Warning,
                    App.Current.MainWindow);
                // After the warning dialog, the method returns with no download state changed and
                // no navigation.
                return;
            }

            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_DL", null, new Dictionary<string, string>
            {
                ["Label1"] = string.Join(";", selectedLabels),
                ["Label2"] = "Normal",
                ["Label3"] = backup.DisplayBackupSize,
                ["Label4"] = iCloudMethodAction.NormalizeOptionalLabel(backup.ModelName)
            });

            // The download root is recorded and any earlier downloaded path is cleared before the
            // download view is shown.
            ICloudBackupSelectionState.DownloadRootDirectory = downloadRoot;
            ICloudBackupSelectionState.DownloadedBackupPath = null;
            DataManageVM.Instance.ButtonsEnable = false;
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudBackupDownloadView);
        }

        public void OnProgressStarted(object obj)
        {
        }

        public void OnProgressCompleted(object obj)
        {
        }

        /// <summary>
        /// Sends an empty action to the UI dispatcher. Invoke blocks the calling thread until the
        /// dispatcher runs it.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
            });
        }

        public void OnProgressFailured(int iError, object obj)
        {
        }

        public void OnProgressSucceed(object obj)
        {
        }

        /// <summary>
        /// Always reports that the operation was not cancelled.
        /// </summary>
        public bool OnProgressCancelled()
        {
            return false;
        }

        /// <summary>
        /// The decrypt-begin message is received but has no effect in this handler.
        /// </summary>
        public void Handle(iTunesBackupDecryptBeginMessage message)
        {
        }
    }
}
