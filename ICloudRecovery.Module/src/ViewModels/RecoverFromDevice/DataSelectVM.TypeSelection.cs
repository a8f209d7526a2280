/*
 * Keeps the recovery screen's data-type selection consistent: each item's IsSelected flag, in the
 * system and third-party item lists, is matched to four tri-state aggregates (all, part, none).
 * Select-all commands push an aggregate down to every item in a category. Per-item commands pull
 * the aggregate back up by counting the selected items. ReadCurTypes seeds the items for the
 * current recovery mode from stored bitmasks, which Init sets to all bits, and then recomputes
 * every aggregate. Init also lazily connects the application context, the backup decrypter and the
 * event aggregator, and EnsureBackupDecryptCapability blocks encrypted-backup work unless the
 * context and decrypter are both present.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Service;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using TS.UI.Presentations;
using TS.Foundation.Data.Device;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    ///数据类型选择VM
    /// </summary>
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Toggles the one system category named by the command parameter, comparing it against
        /// DataCategory names; a null or unmatched parameter changes nothing. An aggregate of
        /// UnSelect or the default 0 selects every item in that category, while AllSelect or
        /// PartSelect clears them all, so clicking a partly selected category clears it rather than
        /// filling it.
        /// </summary>
        private void SelectAllSysDataType(object para)
        {
            string sysDataStr = para?.ToString();

            if (sysDataStr == DataCategory.VideoPhoto.ToString())
            {
                if (VideoPhotoSelectType == DataSelectedType.UnSelect || VideoPhotoSelectType == 0)
                {
                    VideoPhotoSelectType = DataSelectedType.AllSelect;
                    // ToList takes a snapshot of the matching items before ForEach sets each flag.
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.VideoPhoto).ToList().ForEach(x => {
                        x.IsSelected = true;
                    });

                }
                else
                {
                    VideoPhotoSelectType = DataSelectedType.UnSelect;
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.VideoPhoto).ToList().ForEach(x => {
                        x.IsSelected = false;
                    });
                }

            }
            else if (sysDataStr == DataCategory.SmsCallHistory.ToString())
            {
                if (SmsCallHistorySelectType == DataSelectedType.UnSelect || SmsCallHistorySelectType == 0)
                {
                    SmsCallHistorySelectType = DataSelectedType.AllSelect;
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.SmsCallHistory).ToList().ForEach(x => {
                        x.IsSelected = true;
                    });

                }
                else
                {
                    SmsCallHistorySelectType = DataSelectedType.UnSelect;
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.SmsCallHistory).ToList().ForEach(x => {
                        x.IsSelected = false;
                    });
                }
            }
            else if (sysDataStr == DataCategory.MemOther.ToString())
            {
                if (MemOtherSelectType == DataSelectedType.UnSelect || MemOtherSelectType == 0)
                {
                    MemOtherSelectType = DataSelectedType.AllSelect;
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.MemOther).ToList().ForEach(x => {
                        x.IsSelected = true;
                    });

                }
                else
                {
                    MemOtherSelectType = DataSelectedType.UnSelect;
                    Instance.DataTypeItems.Where(x => x.DataCategoryType == DataCategory.MemOther).ToList().ForEach(x => {
                        x.IsSelected = false;
                    });
                }
            }
        }

        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public RelayCommand SelectAllThirdDataTypeCommand
        {
            get
            {
                if (_selectAllThirdDataTypeCommand == null)
                {
                    _selectAllThirdDataTypeCommand = new RelayCommand(SelectAllThirdDataType);
                }

                return _selectAllThirdDataTypeCommand ;
            }
        }
        /// <summary>
        /// Uses the same toggle rule as the system categories: none or the default selects every
        /// third-party item, and anything else clears them all.
        /// </summary>
        private void SelectAllThirdDataType(object para)
        {
            if (ThirdPartAppSelectType == DataSelectedType.UnSelect||ThirdPartAppSelectType==0)
            {
                ThirdPartAppSelectType = DataSelectedType.AllSelect;
                foreach (var item in ThreePartDataTypeItems)
                {
                    item.IsSelected = true;
                }
            }
            else
            {
                ThirdPartAppSelectType = DataSelectedType.UnSelect;
                foreach (var item in ThreePartDataTypeItems)
                {
                    item.IsSelected = false;
                }
            }
        }
        public RelayCommand SelectSysAppCommand
        {
            get
            {
                if (_selectSysAppCommand == null)
                {
                    _selectSysAppCommand = new RelayCommand(SelectSysApp);
                }

                return _selectSysAppCommand;
            }
        }
        /// <summary>
        /// Runs after a single system item is toggled and only recomputes the three category
        /// aggregates from the items' current flags.
        /// </summary>
        private void SelectSysApp(object para)
        {
            DataSelectTypeFilt();
        }
        /// <summary>
        /// For each category it compares the selected count with the category total: equal gives
        /// AllSelect, between zero and the total gives PartSelect, and zero gives UnSelect. The
        /// equality test runs first, so a category with no items counts as AllSelect (0 == 0).
        /// Example: 3 of 5 photo items selected gives PartSelect.
        /// </summary>
        private void DataSelectTypeFilt()
        {
            #region 判断视频照片的全选
            int vedioCount = Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.VideoPhoto && x.IsSelected);
            if (vedioCount == Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.VideoPhoto))
            {
                VideoPhotoSelectType = DataSelectedType.AllSelect;
            }
            else
            {
                if (vedioCount > 0 && vedioCount < Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.VideoPhoto))
                {
                    VideoPhotoSelectType = DataSelectedType.PartSelect;
                }
                else if (vedioCount == 0)
                {
                    VideoPhotoSelectType = DataSelectedType.UnSelect;
                }
            }
            #endregion
            #region 判断短信、通讯录的全选
            int smsCount = Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.SmsCallHistory && x.IsSelected);
            if (smsCount == Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.SmsCallHistory))
            {
                SmsCallHistorySelectType = DataSelectedType.AllSelect;
            }
            else
            {
                if (smsCount > 0 && smsCount < Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.SmsCallHistory))
                {
                    SmsCallHistorySelectType = DataSelectedType.PartSelect;
                }
                else if (smsCount == 0)
                {
                    SmsCallHistorySelectType = DataSelectedType.UnSelect;
                }
            }
            #endregion
            #region 判断备忘录、其他的全选
            int memCount = Instance.DataTypeItems.Count(x => x.DataCategoryType == DataCategory.MemOther && x.IsSelected);
            if(memCount == Instance.DataTypeItems.Count(x=>x.DataCategoryType==DataCategory.MemOther))
            {
                MemOtherSelectType = DataSelectedType.AllSelect; 
            }
            else
            {
                if(memCount>0&&memCount<Instance.DataTypeItems.Count(x=>x.DataCategoryType==DataCategory.MemOther))
                {
                    MemOtherSelectType = DataSelectedType.PartSelect;
                }
                else if(memCount==0)
                {
                    MemOtherSelectType = DataSelectedType.UnSelect;
                }
            }
                #endregion
        }
        public RelayCommand SelectThirdAppCommand
        {
            get
            {
                if (_selectThirdAppCommand == null)
                {
                    _selectThirdAppCommand = new RelayCommand(SelectThirdApp);
                }

                return _selectThirdAppCommand;
            }
        }
        /// <summary>
        /// Counts the selected third-party items and maps the count with the same rule as
        /// DataSelectTypeFilt, so an empty list yields AllSelect.
        /// </summary>
        private void SelectThirdApp(object para)
        {
            int thirdSelectCount = Instance.ThreePartDataTypeItems.Where(x=>x.IsSelected).Count();
            if (thirdSelectCount==this.ThreePartDataTypeItems.Count)
            {
                ThirdPartAppSelectType = DataSelectedType.AllSelect;
            }
            else
            {
                if(thirdSelectCount>0&&thirdSelectCount<this.ThreePartDataTypeItems.Count)
                {
                    ThirdPartAppSelectType = DataSelectedType.PartSelect;
                }
                else  if (thirdSelectCount==0)
                {
                    ThirdPartAppSelectType = DataSelectedType.UnSelect;
                }
            }
        }
        /// <summary>
        /// All three category select-all commands wrap SelectAllSysDataType; the category they
        /// affect depends only on the parameter the view passes.
        /// </summary>
        public RelayCommand VideoPhotoSelectAllCommand
        {
            get
            {
                if (_videoPhotoSelectAllCommand == null)
                {
                    _videoPhotoSelectAllCommand = new RelayCommand(SelectAllSysDataType);
                }

                return _videoPhotoSelectAllCommand;
            }
        }
        public RelayCommand SmsCallHistorySelectAllCommand
        {
            get
            {
                if (_smsCallHistorySelectAllCommand == null)
                {
                    _smsCallHistorySelectAllCommand = new RelayCommand(SelectAllSysDataType);
                }

                return _smsCallHistorySelectAllCommand;
            }
        }
        public RelayCommand MemOtherSelectAllCommand
        {
            get
            {
                if (_memOtherSelectAllCommand == null)
                {
                    _memOtherSelectAllCommand = new RelayCommand(SelectAllSysDataType);
                }

                return _memOtherSelectAllCommand;
            }
        }
        /// <summary>
        /// 读取指定恢复模式下已选的数据类型
        /// </summary>
        private void ReadCurTypes()
        {
            // In device mode the items are rebuilt by InitDataType and then seeded from the device
            // bitmask.
            if (Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode))
            {
                #region 从设备恢复
                //设备数据类型
                InitDataType();
                SetTypeCheck(m_uiDeviceTypes);
                // Version-based defaults are trimmed only while the device mask still holds the
                // value Init gave it, with every bit set.
                if (m_uiDeviceTypes == uint.MaxValue)
                {
                    try {
                        IDeviceContext device = Singleton<DeviceManager>.GetInstance().GetCurDeviceObj();
                        if (device != null) {
                            string version_str = device?.Property?.ProductVersion;
                            // A blank ProductVersion becomes 99.0.0, which passes the 13.0 test,
                            // so the three items below are deselected; "12.4" would keep them
                            // selected. A string that Version cannot parse throws, and the empty
                            // catch swallows it, leaving the mask-based selection as it was.
                            Version version_object = new Version(string.IsNullOrWhiteSpace(version_str) ? "99.0.0" : version_str );
                            if( version_object >= new Version(13,0)){
                                // If any of these lookups finds no item, dereferencing null
                                // throws, and the catch then skips the remaining deselections.
                                DataModel voice = Instance.DataTypeItems.FirstOrDefault(y => y.DataType == TS.Foundation.Data.Backup.BackupOptionType.VoiceMemos);
                                voice.IsSelected = false;
                                Instance.DataTypeItems.FirstOrDefault(y => y.DataType == BackupOptionType.RemindersBin).IsSelected = false;
                                Instance.DataTypeItems.FirstOrDefault(y => y.DataType == BackupOptionType.HealthBin).IsSelected = false;
                            }
                        }
                    } catch (Exception) {}
                }
                // FavIcon and Reminder are cleared in device mode whatever the mask or the device
                // version.
                foreach (DataModel item in DataTypeItems)
                {
                    switch (item.DataType)
                    {
                        case TS.Foundation.Data.Backup.BackupOptionType.FavIcon: 
                            item.IsSelected = false;
                            break;
                        case BackupOptionType.Reminder: 
                            item.IsSelected = false;
                            break;
                    }
                }
                #endregion
            }
            else if (Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode))
            {
                #region 从备份恢复
                //指定的备份类型
                InitDataType();
                // Backup mode ignores the stored masks: in both lists, only items whose SwitchType
                // appears in this six-entry list start selected.
                List<DataManageType> types = new List<DataManageType>
                {
                    DataManageType.Photos,
                    DataManageType.PhotoVideo,
                    DataManageType.WhatsApp,
                    DataManageType.Notes,
                    DataManageType.Messages,
                    DataManageType.Contacts
                };
                foreach (DataModel item in DataTypeItems)
                {
                    item.IsSelected = types.Contains(item.SwitchType);
                }
                foreach (DataModel item in ThreePartDataTypeItems)
                {
                    item.IsSelected = types.Contains(item.SwitchType);
                }

                #endregion
            }
            else if (Equals(DataRecoveryMode.FromiTunes, MainViewModel.Instance.DataRecoveryMode) || Equals(DataRecoveryMode.History,MainViewModel.Instance.DataRecoveryMode))
            {
                #region 从iTunes备份恢复
                // iTunes and History modes share one mask and do not call InitDataType, so the
                // existing items are reused.
                SetTypeCheck(m_uiiTunesTypes);
                #endregion
            }
            // Runs for every mode, including a mode that matches no branch, so the category
            // aggregates always reflect the items' flags on return.
            DataSelectTypeFilt();

            //根据各项数据设置第三方应用程序数据总体选中状态
            int curThirdSelectCount = ThreePartDataTypeItems.Where(z => z.IsSelected).Count();
            int curThirdAllSelectCount = ThreePartDataTypeItems.Count;
            if (curThirdSelectCount == 0)
            {
                ThirdPartAppSelectType = DataSelectedType.UnSelect;
            }
            else if (curThirdSelectCount == curThirdAllSelectCount)
            {
                ThirdPartAppSelectType = DataSelectedType.AllSelect;
            }
            else
            {
                ThirdPartAppSelectType = DataSelectedType.PartSelect;
            }
        }
        /// <summary>
        /// 设置数据类型的选择状态
        /// </summary>
        private void SetTypeCheck(uint uiValue)
        {
            // Each item's DataType value is treated as a bit flag, and the item is selected when
            // it shares any set bit with uiValue. Example: DataType 0x4 with mask 0x6 gives 0x4,
            // so it is selected; with mask 0x3 it gives 0, so it is cleared. An item whose
            // DataType is 0 is never selected, and uint.MaxValue selects every other item.
            foreach (DataModel item in DataTypeItems)
            {
                if (((uint)item.DataType & uiValue) != 0u)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
            // Third-party items follow the same bit test against the same mask.
            foreach (DataModel item in ThreePartDataTypeItems)
            {
                if (((uint)item.DataType & uiValue) != 0u)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }
        private void SaveCurTypes()
        {
        }
        private void Init()
        {
            // With every bit set, SetTypeCheck selects all nonzero types, and the device mask at
            // this value is what ReadCurTypes checks before applying version defaults.
            m_uiDeviceTypes = uint.MaxValue;
            m_uiiTunesTypes = uint.MaxValue;
           _iCloudBackupSelectedTypes = uint.MaxValue;


            // The result is ignored, since failures are already logged inside, and Init continues
            // to the language service regardless.
            TryEnsureApplicationContext(true);

            _languageSer = IoC.Get<AppService.Component.ILanguageService>();
            if (_languageSer != null)
            {
                // Removing the handler before adding it keeps a single subscription if Init runs
                // more than once on the same instance.
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }

        }

        /// <summary>
        /// Caches the application context and the decrypter lazily, and subscribes this instance to
        /// the event aggregator, which delivers the decrypt begin, progress, end and error messages
        /// it handles. It returns false only when no context exists. A missing decrypter or
        /// aggregator is logged but still returns true, so callers that need decryption must check
        /// the decrypter themselves.
        /// </summary>
        private bool TryEnsureApplicationContext(bool subscribeDecryptEvents)
        {
            if (_AppContext == null)
            {
                _AppContext = ApplicationContext.SignAppContext;
                if (_AppContext == null)
                {
                    ICR_LogHelper.WriteLog("DataSelectVM: ApplicationContext is null, device/decrypt integration disabled.");
                    return false;
                }
            }

            if (_iTunesBackupDecrypter == null)
            {
                _iTunesBackupDecrypter = _AppContext.GetBackupDecrypter();
                if (_iTunesBackupDecrypter == null)
                {
                    ICR_LogHelper.WriteLog("DataSelectVM: BackupDecrypter is null.");
                }
            }

            // The flag stops repeated calls from subscribing twice; it stays false when no
            // aggregator is found, so a later call tries again.
            if (subscribeDecryptEvents && !_decryptEventSubscribed)
            {
                var eventAgg = _AppContext.GetEventAggregator();
                if (eventAgg != null)
                {
                    eventAgg.Subscribe(this);
                    _decryptEventSubscribed = true;
                }
                else
                {
                    ICR_LogHelper.WriteLog("DataSelectVM: EventAggregator is null, decrypt callbacks disabled.");
                }
            }

            return true;
        }

        /// <summary>
        /// Requires both a context and a decrypter. Otherwise it logs the scenario, shows an
        /// exclamation dialog over the main window with a localized OK button, and returns false so
        /// the caller can stop processing the encrypted backup.
        /// </summary>
        private bool EnsureBackupDecryptCapability(string scenario)
        {
            if (TryEnsureApplicationContext(true) && _iTunesBackupDecrypter != null)
            {
                return true;
            }

            ICR_LogHelper.WriteLog("DataSelectVM: backup decrypt capability unavailable, scenario=" + scenario + ".");
            OkMessageDialogCustom.ShowMessage(
                "当前运行环境未提供备份解密能力，无法继续处理加密码备份。",
                "",
                Components.LanSer.GetString("ICR_btn_ok"),
                MessageBoxImage.Exclamation,
                Application.Current.MainWindow);
            return false;
        }
    }
}
