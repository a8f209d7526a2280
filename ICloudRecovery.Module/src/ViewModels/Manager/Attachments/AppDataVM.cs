/*
 * Backs one attachment list of app media (photos, videos, audio, documents or iCloud files) in the
 * data manager. ItemsFilter holds the full list and Items holds what is shown; the search command
 * filters one into the other and swaps the matching view into DataManageVM. The check and
 * select-all commands keep the tri-state IsChecked header in step with each item's IsSelected,
 * then push a category-level state into DataManageVM's type items. Preview and export commands
 * first pass a payment and device-limit check that shows its own dialogs. Language changes reach
 * the instance through a weakly held relay that refreshes Items.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using IoC = AppService.Core.IoC;
using AppService.VVM;
using DeviceProcessor;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.iClouds;
using ICloudRecovery.Themes.Controls;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TS.Common.Helper;
using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Extends;
using CYSAREX.Preview.Interfaces;
using TS.UI;
using TS.UI.Controls;
using TS.UI.Presentations;
using RelayCommand = TS.UI.Presentations.RelayCommand;
using System.ComponentModel.Composition;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class AppDataVM : ViewModelBase
    {
        private ILanguageService LanService;
        /// <summary>
        /// Backup UUID last checked by the IsRegistered getter; null forces a new check on the next
        /// read, and the setter resets it to null.
        /// </summary>
        private string uuid = null;

        #region 附件App数据版块类型
        /// <summary>
        /// 类型,设备中actionUrl
        /// </summary>
        public string TypeKey { get; set; }


        /// <summary>
        /// RightClickMenu passes this text to the context menu, but only when the clicked item is
        /// an iCloudFileModel.
        /// </summary>
        [BindableProperty(DefaultValue = "")]
        /// <summary>
        /// 类型,显示方式
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                RaisePropertyChanged("TypeName");
            }
        }
        private string _typeName = string.Empty;

        /// <summary>
        /// 附件App数据版块类型
        /// </summary>
        public AttachmentsType AttType { get; set; }

        /// <summary>
        /// 原始数据
        /// </summary>
        public List<object> ItemsFilter { get; set; } = new List<object>();

        /// <summary>
        /// 当前筛选显示的数据
        /// </summary>
        public BindableCollection<object> Items { get; set; }

        /// <summary>
        /// Fixed at false, with no setter and no change notification, so bindings to it always read
        /// false.
        /// </summary>
        public bool HasDeleteData
        {
            get { return false; }
        }

        /// <summary>
        /// Fixed at false like HasDeleteData.
        /// </summary>
        public bool CanPrintData
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the registration limit again only when the selected backup UUID differs from the
        /// cached one, so repeated reads for the same backup cost one helper call.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    // Flipping only on mismatch leaves _isRegistered equal to the helper's result
                    // for the new UUID. The getter raises no PropertyChanged, so bound views see
                    // the new value only when they read it again.
                    if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }
            set
            {
                // Clearing the cache means the next get asks the helper again and may override
                // what was just set. Example: set true, and the helper returns false for the
                // current UUID, so the next read gives false.
                uuid = null;
                if (_isRegistered == value) return;
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }
        private bool _isRegistered;

        /// <summary>
        /// CheckBox是否被选中
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");

            }
        }
        /// <summary>
        /// Tri-state header value: true when every item is selected, null when only some are, false
        /// when none are. SetDataChecked computes it and SelectAll toggles it.
        /// </summary>
        public bool? _isChecked = false;
        /// <summary>
        /// 是否显示空界面
        /// </summary>
        public bool IsShowEmptyView
        {
            get { return _isShowEmptyView; }
            set
            {
                _isShowEmptyView = value;
                RaisePropertyChanged("IsShowEmptyView");
            }
        }
        private bool _isShowEmptyView = false;

        /// <summary>
        /// 搜索框内容
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }
        /// <summary>
        /// The setter only raises a notification; filtering runs only when TextChangeFilterCommand
        /// executes.
        /// </summary>
        private string _searchKey = string.Empty;
        /// <summary>
        /// 选中的元素
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        private object _selectedItem = null;

        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public AppDataVM()
        {
            // Items has no initializer, so at construction this creates an empty display
            // collection.
            if (Items == null)
            {
                Items = new BindableCollection<object>();
            }
            else
            {
                Items.Clear();
            }
            // Subscribing through the relay means the language service's event holds only the
            // relay, not this view model, so the view model can still be collected and its
            // finalizer can run.
            _languageRelay = new LanguageChangedRelay(this);
            IoC.Get<ILanguageService>().LanguageChangedEvent += _languageRelay.OnLanguageChanged;
        }

        /// <summary>
        /// Runs only after the instance has been collected, which the weak relay allows, and
        /// removes the relay's handler from the service.
        /// </summary>
        ~AppDataVM()
        {
            IoC.Get<ILanguageService>().LanguageChangedEvent -= _languageRelay.OnLanguageChanged;
        }
        /// <summary>
        /// Asks Items to refresh so bound item views are re-evaluated after the language changes;
        /// the relay is what calls it.
        /// </summary>
        void languageService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            Items?.Refresh();
        }

        private readonly LanguageChangedRelay _languageRelay;

        /// <summary>
        /// Forwards language events to an AppDataVM through a WeakReference, so the subscription
        /// does not keep that view model alive.
        /// </summary>
        private sealed class LanguageChangedRelay
        {
            private readonly WeakReference<AppDataVM> _target;

            public LanguageChangedRelay(AppDataVM target)
            {
                _target = new WeakReference<AppDataVM>(target);
            }

            public void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
            {
                AppDataVM target;
                // Once the target is gone, the relay removes its own handler, so dead relays do
                // not pile up on the service event.
                if (_target.TryGetTarget(out target))
                    target.languageService_LanguageChangedEvent(sender, e);
                else
                    IoC.Get<ILanguageService>().LanguageChangedEvent -= OnLanguageChanged;
            }
        }


        #region RightClickMenuCommand 右键菜单
        private RelayCommand _rightClickMenuCommand;
        /// <summary>
        /// Created on first read and then reused. It has no can-execute check, so it runs with any
        /// parameter, null included.
        /// </summary>
        public RelayCommand RightClickMenuCommand
        {
            get
            {
                if (_rightClickMenuCommand == null)
                    _rightClickMenuCommand = new RelayCommand(RightClickMenu);
                return _rightClickMenuCommand;
            }
        }
        public void RightClickMenu(object para)
        {
            // Non-iCloud items get an empty type name; DataManageVM.JudgeAndShowMenu decides from
            // the parameter and this name which menu to show.
            string curDataTypeName = (para as iCloudFileModel) != null ? this.TypeName : "";
            DataManageVM.Instance.JudgeAndShowMenu(para, curDataTypeName);
        }
        #endregion

        #region SetDataChecked 设置数据选中状态
        private RelayCommand _setDataCheckedCommand;
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                    _setDataCheckedCommand = new RelayCommand(SetDataChecked, o => o != null);
                return _setDataCheckedCommand;
            }
        }
        /// <summary>
        /// Runs after an item's check state changes. It first recomputes the header IsChecked from
        /// ItemsFilter, then the category state for the selected attachment type, then the overall
        /// selection controls.
        /// </summary>
        public void SetDataChecked(object para)
        {
            // Only the first item's type is checked; the Cast then assumes every item implements
            // IPreview. With an empty list IsChecked is left unchanged.
            if(ItemsFilter?.Count > 0 && ItemsFilter.First() is IPreview)
            {
                IEnumerable<IPreview> models = ItemsFilter.Cast<IPreview>();
                int totalCount = models.Count();
                int selectedCount = models.Count(x => x.IsSelected);
                int unSelectedCount = models.Count(x => !x.IsSelected);
                // Example: 5 items with 2 selected gives selectedCount 2, so IsChecked becomes
                // null; 0 selected gives unSelectedCount 5, so it becomes false.
                if (selectedCount == totalCount)
                {
                    IsChecked = true;
                }
                else if (selectedCount > 0 && selectedCount < totalCount)
                {
                    IsChecked = null;
                }
                else if (unSelectedCount == totalCount)
                {
                    IsChecked = false;
                }
            }
            // Only the four app media types update a category; iCloud and any other value skip
            // straight to the global update.
            switch (AttachmentsVM.Instance.SelectedAttType)
            {
                case SelectedAttachType.AppPhoto:
                    Checked(DataManageType.AppPhotos, FileMediaType.AppPhoto);
                    break;
                case SelectedAttachType.AppVideo:
                    Checked(DataManageType.AppVideos, FileMediaType.AppVideo);
                    break;
                case SelectedAttachType.AppAudio:
                    Checked(DataManageType.AppAudios, FileMediaType.AppAudio);
                    break;
                case SelectedAttachType.AppDocument:
                    Checked(DataManageType.AppDocuments, FileMediaType.AppDocument);
                    break;
            }
            // Done last, so it sees the category states just set by Checked.
            Common.SelectAllSelecteCtlType();
        }  
        #endregion

        /// <summary>
        /// Sets the selection state of one data-manage category from its media entry's FilterList.
        /// All items true gives AllSelect, all false gives UnSelect, anything else gives
        /// PartSelect. Items whose nullable IsChecked is null count toward neither. Example: 4
        /// items with 1 true, 1 false and 2 null gives PartSelect. An empty FilterList gives
        /// AllSelect because 0 equals 0.
        /// </summary>
        private static void Checked(DataManageType dataManageType, FileMediaType fileMediaType)
        {
            var appmedia = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == fileMediaType);
            int totalCount = appmedia.FilterList.Count;
            int selectedCount = appmedia.FilterList.Count(x => x.IsChecked == true);
            int unSelectedCount = appmedia.FilterList.Count(x => x.IsChecked == false);
            // The category item is matched by its SwitchType, which is the DataManageType passed
            // in.
            var m_type = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == dataManageType);
            if (selectedCount == totalCount)
            {
                m_type.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelectedCount == totalCount)
            {
                m_type.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                m_type.SelectedType = DataSelectedType.PartSelect;
            }
        }

        #region ScanImageCommand 查看图片
        private RelayCommand _scanImageCommand;
        public RelayCommand ScanImageCommand
        {
            get
            {
                if (_scanImageCommand == null)
                    _scanImageCommand = new RelayCommand(ScanImage, o => o != null);
                return _scanImageCommand;
            }
        }
        /// <summary>
        /// para is a dictionary whose "context1" entry is the owning AppDataVM and whose "context2"
        /// entry is the clicked item. Nothing opens unless IsRegisted passes.
        /// </summary>
        private void ScanImage(object para)
        {
            ViewBase window = this.View;
            if (!IsRegisted())
            {
                return;
            }
            Dictionary<string, object> paraObj = para as Dictionary<string, object>;
            // The "as" cast gives null for non-photo items, which sends them to the else branch.
            AttachPhotoModel photoModel = paraObj["context2"] as AttachPhotoModel;
            if (photoModel != null)
            {
                AppDataVM appData = paraObj["context1"] as AppDataVM;
                if (appData!=null)
                {
                    // The preview receives the current Items (the search result), not ItemsFilter,
                    // so browsing covers only the visible items and starts at the clicked photo.
                    Views.Manager.Photo.PreviewWindow.Show(appData.Items.Cast<IPreview>().ToList(), photoModel);
                }                
            }
            else
            {
                // Video items are not previewed here; they show only a localized tip with an OK
                // button.
                if(paraObj["context2"] is AttachVideoModel && paraObj["context1"] is AppDataVM)
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_ListView_filter_Tips"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
            }            
        }
		
		#endregion

        #region ScanImageCmd 查看图片Cmd
        /// <summary>
        /// Command for iCloud file items that opens the image browser; it is built without a
        /// can-execute check.
        /// </summary>
        private DoubleCommand<iCloudFileModel> _scanImageCmd;
        public DoubleCommand<iCloudFileModel> ScanImageCmd
        {
            get
            {
                if (_scanImageCmd == null)
                    _scanImageCmd = new DoubleCommand<iCloudFileModel>(ScanImage);
                return _scanImageCmd;
            }
        }
        private ImageBrowserV2 _imageBrowser = null;
        /// <summary>
        /// Builds a DownloadID-to-Path map from the displayed iCloud items and opens the image
        /// browser at the clicked item. Items without a local path are watched so their images can
        /// be added to the open browser later.
        /// </summary>
        private void ScanImage(iCloudFileModel item)
        {
            if (!IsRegisted())
            {
                return;
            }
            Dictionary<string, string> imageUrlPath = new Dictionary<string, string>();
            List<iCloudFileModel> iCloudFiles = new List<iCloudFileModel>();
            foreach (var obj in Items)
            {
                iCloudFileModel itemSingle = obj as iCloudFileModel;
                if (itemSingle != null)
                {                    
                    // Items with a null or empty DownloadID are skipped, and repeated IDs keep
                    // only the first entry. Example: IDs A, A and empty give one entry, A.
                    if (!string.IsNullOrEmpty(itemSingle.Node?.DownloadID) && !imageUrlPath.ContainsKey(itemSingle.Node.DownloadID))
                    {                        
                        imageUrlPath.Add(itemSingle.Node.DownloadID, itemSingle.Path);
                        // A missing Path means the image is not local yet; only such items get
                        // watched for the "Image" change.
                        if(string.IsNullOrEmpty(itemSingle.Path))
                        {
                            iCloudFiles.Add(itemSingle);
                        }
                    }
                }
            }
            // The field keeps the open browser so iCloudFile_PropertyChanged can push updates to
            // it. A null DownloadID on the clicked item is passed through as is.
            _imageBrowser = ImageBrowserV2.Show(Application.Current.MainWindow, imageUrlPath, item.Node?.DownloadID);
            foreach(var icloudFile in iCloudFiles)
            {
                // Handlers are attached after Show so that any update they push goes to the
                // browser just opened.
                icloudFile.PropertyChanged += this.iCloudFile_PropertyChanged;
            }

            // On close the handlers are detached and the field cleared, so later downloads do not
            // update a closed browser and the browser does not keep the items subscribed.
            _imageBrowser.Closed += (sender, e) =>
            {
                foreach (var icloudFile in iCloudFiles)
                {
                    icloudFile.PropertyChanged -= this.iCloudFile_PropertyChanged;
                }

                this._imageBrowser = null;
            };

        }

        /// <summary>
        /// Reacts only to the "Image" property and sends the item's current Path to the open
        /// browser under its DownloadID.
        /// </summary>
        private void iCloudFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(object.Equals("Image", e.PropertyName))
            {
                iCloudFileModel item = sender as iCloudFileModel;
                if(item != null)
                {
                    _imageBrowser.UpdateImage(item.Node.DownloadID, item.Path);
                }                
            }
        }
        #endregion

        #region IsRegisted 是否已注册
        /// <summary>
        /// Returns true only for a paying user whose device-limit check passes for the selected
        /// backup. Every other case shows a dialog or sends a report, then returns false.
        /// </summary>
        private bool IsRegisted()
        {
            // The limit key depends on the mode: "SocialAppResBack" in IMBackupRestore mode,
            // "PreviewData" otherwise, with the upgrade source recorded as a double-click.
            if (!iCloudMethodAction.IsPayUser)
            {
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    LimitValue = MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore ? "SocialAppResBack" : "PreviewData",
                    GetShowUpgradeSource = ShowUpgradeSource.DoubleClick,
                    Owner = Application.Current.MainWindow,
                    StartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                });
                return false;
            }
            else
            {
                // A paying user still fails when the registration limit check for the current
                // backup UUID fails.
                if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
                {
                    // In FromiCloud mode the user can buy or contact support; either choice still
                    // returns false.
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                    {
                        MessageBoxResult mb = YesNoMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_iCloud_AppleIdOverLimit"), Components.AppConfig.Name), "", Components.LanSer.GetString("ICR_menu_buy"), Components.LanSer.GetString("ICR_btn_contact_us"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        if (mb == MessageBoxResult.Yes)
                        {
                            Common.BuyProduct(ClickFunctionType.Public);
                        }
                        else if (mb == MessageBoxResult.No)
                        {
                            TSCommon.AgentSupportImpl AS = new TSCommon.AgentSupportImpl();
                            AS.JumpLink(TSCommon.ProductLinkType.iCloud, "");
                        }
                        return false;
                    }
                    else
                    {
                        // In other modes a network error gets its own message. Otherwise only an
                        // analytics event for the over-limit device is sent, with no dialog.
                        if (ICR_RegisterLimitHelper.GetIsNetworkError())
                        {
                            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloud_NetWorkError"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                            return false;
                        }
                        else
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice);
                        }
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion

        #region BackPreViewCommand返回预览界面
        private RelayCommand _backPreViewCommand;
        public RelayCommand BackPreViewCommand
        {
            get
            {
                if (_backPreViewCommand == null)
                    _backPreViewCommand = new RelayCommand(BackPreView);
                return _backPreViewCommand;
            }
        }
        /// <summary>
        /// Leaves a single-item view and restores the category list for the current attachment
        /// type. It also rebuilds the search and filter view unless a scan is still running.
        /// </summary>
        private void BackPreView(object para)
        {            
            // While scanning, the filter view is left as it is; only the data type view below is
            // rebuilt.
            if (!object.Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
            {
                // Starts at AppPhoto, so a SelectedAttType that matches no case falls back to the
                // photo entry.
                FileMediaType fileMediaType = FileMediaType.AppPhoto;
                switch (AttachmentsVM.Instance.SelectedAttType)
                {
                    case SelectedAttachType.AppPhoto:
                        fileMediaType = FileMediaType.AppPhoto;
                        break;
                    case SelectedAttachType.AppVideo:
                        fileMediaType = FileMediaType.AppVideo;
                        break;
                    case SelectedAttachType.AppAudio:
                        fileMediaType = FileMediaType.AppAudio;
                        break;
                    case SelectedAttachType.AppDocument:
                        fileMediaType = FileMediaType.AppDocument;
                        break;
                    case SelectedAttachType.iCloud:
                        fileMediaType = FileMediaType.iCloud;
                        break;
                }
                AppMediaFilesVM appMediaFilesVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == fileMediaType);
                // With no entry for that media type, the filter view is not replaced.
                if (appMediaFilesVM != null)
                {
                    AttachmensSearchView attachmensSearchView = new AttachmensSearchView();
                    attachmensSearchView.DataContext = appMediaFilesVM;
                    DataManageVM.Instance.DataFileterView = attachmensSearchView;
                }
            }
            // Cleared first, so the view stays empty when SelectedAttType matches none of the
            // cases below.
            DataManageVM.Instance.SelectedDataTypeView = null;
            switch (AttachmentsVM.Instance.SelectedAttType)
            {
                case SelectedAttachType.AppPhoto:
                    // Each case builds a new AppDataTypeView bound to the media entry of that
                    // type. FirstOrDefault can return null, which leaves the view without a
                    // DataContext.
                    AppMediaFilesVM appMediaFilesVMP = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);
                    AppDataTypeView appDataTypeViewP = new AppDataTypeView();
                    appDataTypeViewP.DataContext = appMediaFilesVMP;
                    DataManageVM.Instance.SelectedDataTypeView = appDataTypeViewP;
                    break;
                case SelectedAttachType.AppVideo:
                    AppMediaFilesVM appMediaFilesVMV = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);
                    AppDataTypeView appDataTypeViewV = new AppDataTypeView();
                    appDataTypeViewV.DataContext = appMediaFilesVMV;
                    DataManageVM.Instance.SelectedDataTypeView = appDataTypeViewV;
                    break;
                case SelectedAttachType.AppAudio:
                    AppMediaFilesVM appMediaFilesVMA = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);
                    AppDataTypeView appDataTypeViewA = new AppDataTypeView();
                    appDataTypeViewA.DataContext = appMediaFilesVMA;
                    DataManageVM.Instance.SelectedDataTypeView = appDataTypeViewA;
                    break;
                case SelectedAttachType.AppDocument:
                    AppMediaFilesVM appMediaFilesDoc = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);
                    AppDataTypeView appDataTypeView = new AppDataTypeView();
                    appDataTypeView.DataContext = appMediaFilesDoc;
                    DataManageVM.Instance.SelectedDataTypeView = appDataTypeView;
                    break;
                case SelectedAttachType.iCloud:
                    AppMediaFilesVM appMediaFilesiCloud = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                    AppDataTypeView appDataTypeViewiCloud = new AppDataTypeView();
                    appDataTypeViewiCloud.DataContext = appMediaFilesiCloud;
                    DataManageVM.Instance.SelectedDataTypeView = appDataTypeViewiCloud;
                    break;
            }
        }
        #endregion

        #region SelectAllCommand 全选
        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                return _selectAllCommand;
            }
        }
        /// <summary>
        /// Toggles the whole list. A fully checked header clears every item, and a partial or empty
        /// header selects every item. Example: 2 of 5 selected gives IsChecked null, so all 5
        /// become selected and IsChecked becomes true.
        /// </summary>
        private void SelectAll(object para)
        {
            // The parameter is expected to be the AppDataVM whose list is toggled, which may
            // differ from this instance. Each item is cast to IPreview.
            AppDataVM model = para as AppDataVM;
            if (model.IsChecked == true)
            {
                model.IsChecked = false;
                foreach (var item in model.ItemsFilter)
                {
                    ((IPreview)item).IsSelected = false;
                }
            }
            else if (model.IsChecked == null || model.IsChecked == false)
            {
                model.IsChecked = true;
                foreach (var item in model.ItemsFilter)
                {
                    ((IPreview)item).IsSelected = true;
                }
            }
            // After the items change, the app data type selection is recalculated first, then the
            // global select-all controls.
            Common.SetAppDataTypesSelect();
            Common.SelectAllSelecteCtlType();
        }
        #endregion

        #region 文字改变后透视数据
        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }
                return _textChangeFilterCommand;
            }
        }
        /// <summary>
        /// Filters ItemsFilter into a new Items collection. The item type is chosen from the first
        /// element, and the search is a case-insensitive substring match done by lowering both
        /// sides. Then the matching list view, or a no-result view, goes into DataManageVM.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            AppDataVM appData = para as AppDataVM;
            // The emptiness test reads this instance's SearchKey and ItemsFilter, while the branch
            // below assigns the parameter's Items.
            if (string.IsNullOrEmpty(this.SearchKey))
            {
                appData.Items = new BindableCollection<object>(this.ItemsFilter);
            }
            else if (appData.ItemsFilter.Count > 0 && appData.ItemsFilter.First() is AttachPhotoModel)
            {
                // "from AttachPhotoModel x" casts every element, so the list must hold only that
                // type. Photos match on file name or extension only.
                var list = from AttachPhotoModel x in ItemsFilter
                           where x.FileName.ToLower().Contains(this.SearchKey.ToLower()) || x.FileExtention.ToLower().Contains(this.SearchKey.ToLower())
                           select x;
                Items = new BindableCollection<object>(list);
            }
            else if (appData.ItemsFilter.Count > 0 && appData.ItemsFilter.First() is AttachVideoModel)
            {
                // Videos, audio and documents also match on the FileSize text. Example: the key
                // "mb" matches a size shown as "2.5 MB".
                var list = from AttachVideoModel x in ItemsFilter
                           where x.FileName.ToLower().Contains(this.SearchKey.ToLower()) || x.FileExtention.ToLower().Contains(this.SearchKey.ToLower()) || x.FileSize.ToLower().Contains(this.SearchKey.ToLower())
                           select x;
                Items = new BindableCollection<object>(list);
            }
            else if (appData.ItemsFilter.Count > 0 && appData.ItemsFilter.First() is AttachAudioModel)
            {
                var list = from AttachAudioModel x in ItemsFilter
                           where x.FileName.ToLower().Contains(this.SearchKey.ToLower()) || x.FileExtention.ToLower().Contains(this.SearchKey.ToLower()) || x.FileSize.ToLower().Contains(this.SearchKey.ToLower())
                           select x;
                Items = new BindableCollection<object>(list);
            }
            else if (appData.ItemsFilter.Count > 0 && appData.ItemsFilter.First() is AttachDocumentModel)
            {
                var list = from AttachDocumentModel x in ItemsFilter
                           where x.FileName.ToLower().Contains(this.SearchKey.ToLower()) || x.FileExtention.ToLower().Contains(this.SearchKey.ToLower()) || x.FileSize.ToLower().Contains(this.SearchKey.ToLower())
                           select x;
                Items = new BindableCollection<object>(list);
            }
            else if (appData.ItemsFilter.FirstOrDefault() is iCloudFileModel)
            {
                var list = from iCloudFileModel x in ItemsFilter
                           where x.Node.Name.ToLower().Contains(this.SearchKey.ToLower()) || x.Node.Extension.ToLower().Contains(this.SearchKey.ToLower()) || x.Size.ToLower().Contains(this.SearchKey.ToLower())
                           select x;
                Items = new BindableCollection<object>(list);
            }
            // An empty result replaces the list with the no-result view bound to the same
            // AppDataVM.
            if (Items.Count == 0)
            {
                DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult()
                {
                    DataContext = appData
                };
            }
            else
            {
                // Cleared before the switch, so an unmatched attachment type leaves no view.
                DataManageVM.Instance.SelectedDataTypeView = null;
                switch (AttachmentsVM.Instance.SelectedAttType)
                {
                    case SelectedAttachType.AppPhoto:
                        DataManageVM.Instance.SelectedDataTypeView = new PhotoAttView() { DataContext = appData };
                        break;
                    case SelectedAttachType.AppVideo:
                        DataManageVM.Instance.SelectedDataTypeView = new VideoAttView() { DataContext = appData };
                        break;
                    case SelectedAttachType.AppAudio:
                        DataManageVM.Instance.SelectedDataTypeView = new AudioAttView() { DataContext = appData };
                        break;
                    case SelectedAttachType.AppDocument:
                        DataManageVM.Instance.SelectedDataTypeView = new DocAttView() { DataContext = appData };
                        break;
                    case SelectedAttachType.iCloud:
                        {
                            // Among iCloud lists, only the TypeKey "ICR_ListView_Document_Photos"
                            // gets the image view; every other key gets the generic file view.
                            switch (appData.TypeKey )
                            {
                                case "ICR_ListView_Document_Photos":
                                    DataManageVM.Instance.SelectedDataTypeView = new ImageView() { DataContext = appData };
                                    break;
                                default:
                                    DataManageVM.Instance.SelectedDataTypeView = new FileView() { DataContext = appData };
                                    break;

                            }
                        }
                        break;
                }
            }
        }
        #endregion

        #region ClearSearchKeyCommand 清空搜索框内容
        private RelayCommand _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (_clearSearchKeyCommand == null)
                {
                    _clearSearchKeyCommand = new RelayCommand(ClearSearchKey);
                }
                return _clearSearchKeyCommand;
            }
        }

        private void ClearSearchKey(object para)
        {
            // Clearing the text does not refilter by itself; Items changes only when
            // TextChangeFilterCommand runs again.
            this.SearchKey = string.Empty;
        }
        #endregion

        #region [iCloud] Export Command
        /// <summary>
        /// Command that exports one iCloud file to the computer through the recovery dialog.
        /// </summary>
        private DoubleCommand<iCloudFileModel> _exportCommand;
        public DoubleCommand<iCloudFileModel> ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                    _exportCommand = new DoubleCommand<iCloudFileModel>(Export);
                return _exportCommand;
            }
        }

        /// <summary>
        /// 导出文件到电脑
        /// </summary>
        /// <param name="item"></param>
        private void Export(iCloudFileModel item)
        {
            // Export runs only when every check passes: a paying user, the device limit, the
            // target path length and the free disk space. Each failing check shows its message and
            // the method ends without changing the recovery state.
            string endValue;//导出路径存储的文件夹名字
            #region 接受限制
            // A non-paying user gets the limit dialog with IsClickRecover set, and the method then
            // ends because the export steps sit in the else branch.
            if (!iCloudMethodAction.IsPayUser)
            {
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    Owner = Application.Current.MainWindow,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    IsClickRecover = true,
                    LimitValue = MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore ? "SocialAppResBack" : "RecoverToPC",
                    GetShowUpgradeSource = ShowUpgradeSource.DoubleClick              });
            }
            else
            {
                if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
                {
                    // The buy-or-support choice also appears for the iCloud Backup function type,
                    // not only in FromiCloud mode.
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud || ICloudFunctionState.CurrentType == ICloudFunctionType.Backup)
                    {
                        MessageBoxResult mb = YesNoMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_iCloud_AppleIdOverLimit"), Components.AppConfig.Name), "", Components.LanSer.GetString("ICR_menu_buy"), Components.LanSer.GetString("ICR_btn_contact_us"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        if (mb == MessageBoxResult.Yes)
                        {
                            iCloudMethodAction.OnBuy();
                        }
                        else if (mb == MessageBoxResult.No)
                        {
                            iCloudMethodAction.OnSupport();
                        }
                    }
                    else
                    {
                        // In other modes only a network error is reported; otherwise the export
                        // stops silently.
                        if (ICR_RegisterLimitHelper.GetIsNetworkError())
                            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloud_NetWorkError"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    }
                    return;
                }
                #endregion
                // Clears earlier recovery types so this export carries only the iCloud type added
                // below.
                DataRecoverVM.Instance.ResetTypes();
                // A folder name in date-time format, used here only to measure how long the final
                // export path can get.
                endValue = "0000-00-00 00.00.00";
                // Builds the deepest expected export path under the recovery path, an "UltData"
                // folder and the device name, and stops when it exceeds 200 characters.
                if (System.IO.Path.Combine(DataRecoverVM.Instance.RecoverPath, "UltData", DataRecoverVM.Instance.strDeviceName, endValue).Length > 200)
                {
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_RecoverToPC_PathTooLong"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return;
                }
                // Compares free space at the recovery path against this one file's size. The
                // message shows the drive letter taken from the path's first character.
                if (DiskHelper.GetSpecifyDirectoryFreeSpace(DataRecoverVM.Instance.RecoverPath) < item.Node.Size)
                {
                    OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_RecoverToPC_ChangePath"), DataRecoverVM.Instance.RecoverPath.Substring(0, 1), FileSizeHelper.GetFileSize(DataManageVM.Instance.RecoverToPC_Size)), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow); return;
                }
                // Sets up the shared recovery singleton for a single-file export to the computer;
                // these fields must be set before the dialog opens because the dialog reads the
                // singleton.
                DataRecoverVM.Instance.StopRecovery = false;
                DataRecoverVM.Instance.RecoverType = DataRecoverType.RecoverToPC;
                DataRecoverVM.Instance.iCloudFileModel = item;
                DataRecoverVM.Instance.AddType(DataManageType.iCloud);
                DataRecoverVM.Instance.isRightMenuMode = false;
                //点击确定开始恢复
                RecoverDataToPCDialog.GetInstance().ShowDialog();
                // Cleared after ShowDialog returns, so a later recovery does not pick up this
                // file.
                DataRecoverVM.Instance.iCloudFileModel = null;
            }
        }
        #endregion
    }
}
