/*
 * Backs the list of app media groups (AppDataVM) in the attachments area. FilterList holds every
 * group, and AppTypes holds the copy shown after search filtering. SelectOrUnSelect copies a
 * group's checkbox onto each item in its ItemsFilter, then recomputes the all/part/none state of
 * the matching data-type entry in DataManageVM. SwitchToDataDisplay opens a group in a view chosen
 * by AppmediaType. TextChangeFilter rebuilds AppTypes from FilterList by SearchKey. State is
 * shared through the AttachmentsVM.Instance and DataManageVM.Instance singletons, and FilterList
 * has to be filled before filtering can show any group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.iClouds;
using TS.ControlLibV2.Extends;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class AppMediaFilesVM : ViewModelBaseOld
    {
        /// <summary>
        /// Chooses which attachment view SwitchToDataDisplay builds for a group. A value with no
        /// matching case leaves SelectedDataTypeView null.
        /// </summary>
        public FileMediaType AppmediaType
        {
            get; set;
        }

        /// <summary>
        /// 二级界面数据
        /// </summary>
        public BindableCollection<AppDataVM> AppTypes
        {
            get; set;
        }

        /// <summary>
        /// Starts empty, so TextChangeFilter shows every group until text is entered.
        /// </summary>
        private string _searchKey = string.Empty;

        private DataSelectedType _selectedType;
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        private RelayCommand _selectOrUnSelectCommand;
        public RelayCommand SelectOrUnSelectCommand => _selectOrUnSelectCommand ?? (_selectOrUnSelectCommand = new RelayCommand(SelectOrUnSelect));

        /// <summary>
        /// para must be an AppDataVM. Any other argument leaves appData null and the method fails
        /// at the first member access.
        /// </summary>
        private void SelectOrUnSelect(object para)
        {

            AppDataVM appData = para as AppDataVM;
            // Only an exact true takes the select branch; any other value clears selection on
            // every filtered item of the group.
            if (Equals(true ,appData.IsChecked))
            {
                bool CheckList = false;
                // IPreview items, such as the Attach*Model classes, raise IsSelected themselves.
                // Only iCloudFileModel items cause appData.Items to be refreshed so their new
                // state is redrawn.
                foreach (var item in appData.ItemsFilter)
                {
                    if (item is IPreview fileInfo)
                    {
                        fileInfo.IsSelected = true;
                    }
                    else if (item is iCloudFileModel fileModel)
                    {
                        fileModel.IsSelected = true;
                        CheckList = true;
                    }
                }
                if (CheckList)
                    appData.Items.Refresh();


            }
            else
            {
                bool CheckList = false;
                foreach (var item in appData.ItemsFilter)
                {
                    if (item is IPreview fileInfo)
                    {
                        fileInfo.IsSelected = false;
                    }
                    else if (item is iCloudFileModel fileModel)
                    {
                        fileModel.IsSelected = false;
                        CheckList = true;
                    }
                }
                if (CheckList)
                    appData.Items.Refresh();

            }

            // Once the items have changed, the data-type entry for the current attachment tab is
            // recomputed. A tab not listed here leaves every entry unchanged.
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
                case SelectedAttachType.iCloud:
                    Checked(DataManageType.iCloud, FileMediaType.iCloud);
                    break;
            }

            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// Looks up the entry for dataManageType in ThreePartDataTypeItems first, then in
        /// DataTypeItems, and returns if neither has it. The state comes from counting checked
        /// groups in the AppDataItems entry for fileMediaType: 5 of 5 checked gives AllSelect, 0 of
        /// 5 gives UnSelect, and 2 of 5 gives PartSelect.
        /// </summary>
        private void Checked(DataManageType dataManageType, FileMediaType fileMediaType)
        {
            var SelfDataTypes = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == dataManageType);
            if (SelfDataTypes == null)
            {
                SelfDataTypes = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x =>
                    x.SwitchType == dataManageType);
            }
            if (SelfDataTypes == null) return;

            var dataInDevice =
                AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == fileMediaType);

            var Count = dataInDevice?.FilterList?.Count ?? 0;
            var CheckedCount = dataInDevice?.FilterList?.Count(x => Equals(true, x.IsChecked)) ?? 0;
            var UnCheckCount = dataInDevice?.FilterList?.Count(x => Equals(false, x.IsChecked)) ?? 0;

            // AllSelect is tested first, so when there is no matching AppDataItems entry or its
            // list is empty, all three counts are 0 and the entry becomes AllSelect rather than
            // UnSelect.
            if (CheckedCount == Count)
                SelfDataTypes.SelectedType = DataSelectedType.AllSelect;
            else if (UnCheckCount == Count)
                SelfDataTypes.SelectedType = DataSelectedType.UnSelect;
            else
                SelfDataTypes.SelectedType = DataSelectedType.PartSelect;

        }


        private RelayCommand _switchToDataDisplayCommand;
        /// <summary>
        /// The command is disabled when its parameter is null.
        /// </summary>
        public RelayCommand SwitchToDataDisplayCommand =>
            _switchToDataDisplayCommand ??
            (_switchToDataDisplayCommand = new RelayCommand(SwitchToDataDisplay, o => o != null));

        /// <summary>
        /// Clears the group's search and restores Items to the full ItemsFilter, so the group
        /// always opens unfiltered. The search view is swapped in only when no scan is running.
        /// </summary>
        private void SwitchToDataDisplay(object para)
        {
            AppDataVM appData = para as AppDataVM;
            appData.SearchKey = string.Empty;
            appData.Items = new BindableCollection<object>(appData.ItemsFilter);
            if (!Equals(ScanResultType.Scanning, ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ScanResult))
            {
                ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.DataFileterView = new AttachmensSearchView()
                {
                    DataContext = appData
                };
            }

            // Cleared first, so an AppmediaType with no case below leaves no view from an earlier
            // group on screen.
            DataManageVM.Instance.SelectedDataTypeView = null;
            switch (AppmediaType)
            {
                case FileMediaType.AppPhoto:
                    DataManageVM.Instance.SelectedDataTypeView = new PhotoAttView() { DataContext = appData };
                    break;
                case FileMediaType.AppVideo:
                    DataManageVM.Instance.SelectedDataTypeView = new VideoAttView() { DataContext = appData };
                    break;
                case FileMediaType.AppAudio:
                    DataManageVM.Instance.SelectedDataTypeView = new AudioAttView() { DataContext = appData };
                    break;
                case FileMediaType.AppDocument:
                    DataManageVM.Instance.SelectedDataTypeView = new DocAttView() { DataContext = appData };
                    break;
                case FileMediaType.iCloud:
                    // For iCloud groups, only the photo type key gets ImageView; every other key
                    // gets FileView.
                    string typeKey = appData.TypeKey;

                    if (typeKey == "ICR_ListView_Document_Photos")
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new ImageView() { DataContext = appData };
                    }
                    else
                        DataManageVM.Instance.SelectedDataTypeView = new FileView() { DataContext = appData };
                    break;

            }
        }

        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand =>
            _textChangeFilterCommand ?? (_textChangeFilterCommand = new RelayCommand(TextChangeFilter));

        /// <summary>
        /// The match ignores case and looks at TypeName or at the group's item count written as
        /// text. For example, the key "12" matches a group with 120 items even if its name has no
        /// "12". An empty key restores every group from FilterList.
        /// </summary>
        private void TextChangeFilter(object para)
        {

            if (string.IsNullOrEmpty(SearchKey))
            {
                AppTypes = new BindableCollection<AppDataVM>( FilterList);
                
            }
            else
            {
                var appList = FilterList.Where(x => x.TypeName.ToLower().Contains(SearchKey.ToLower()) || x.Items.Count.ToString().Contains(SearchKey.ToLower()));
                AppTypes = new BindableCollection<AppDataVM>( appList);
            }

            // The main view is replaced either way: with SearchWithNoResult when nothing matches,
            // or with the group list bound to this instance.
            if (AppTypes.Count == 0)
            {
                ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult();
            }
            else
            {
                ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new AppDataTypeView()
                {
                    DataContext = this
                };
            }

        }

        /// <summary>
        /// The unfiltered source that TextChangeFilter rebuilds AppTypes from. Changing AppTypes
        /// never changes this list.
        /// </summary>
        public List<AppDataVM> FilterList
        {
            get; set;
        }

        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                this.RaisePropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// Both are fixed at false, so any binding to them always reads false.
        /// </summary>
        public bool HasDeleteData => false;
        public bool CanPrintData => false;

        /// <summary>
        /// Creates empty AppTypes and FilterList, so bindings and TextChangeFilter start with
        /// non-null collections.
        /// </summary>
        public AppMediaFilesVM()
        {
            if (AppTypes == null)
            {
                AppTypes = new BindableCollection<AppDataVM>();
                FilterList = new List<AppDataVM>();
            }
            else
            {
                AppTypes.Clear();
                FilterList.Clear();
            }
        }

        private RelayCommand _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand
        {
            get { return _clearSearchKeyCommand ?? (_clearSearchKeyCommand = new RelayCommand(ClearSearchKey)); }
        }

        /// <summary>
        /// Only resets the text; this method does not itself run TextChangeFilter.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
    }

}
