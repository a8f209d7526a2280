/*
 * Backs the calculator history view. A shared CalculatorVM keeps the full record list in
 * FilterList and rebuilds the bound Items collection from it, using the search text and the chosen
 * show-all, deleted or existed filter. After each rebuild it asks the attached view's group
 * control to recompute its check states. It also reports whether the current backup's device is
 * registered, caching that answer per backup UUID. CalculatorInfo is one record, grouped by the
 * calendar date of CreateTime.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Manager.Calculator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using TS.ControlLibV2.Enums;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Calculator
{
    public class CalculatorVM : ViewModelBase
    {
        

        private static CalculatorVM _instance;
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Double-checked lazy singleton; the filter choices are built once, when the instance is
        /// created.
        /// </summary>
        public static CalculatorVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new CalculatorVM();
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Fixed capability flags: this data type reports deleted data and does not offer printing.
        /// </summary>
        public bool HasDeleteData => true;

        public bool CanPrintData => false;

        /// <summary>
        /// View reference assigned from outside. While it is null, filtering skips the group
        /// check-state refresh.
        /// </summary>
        public ICloudRecovery.Module.Views.Manager.Calculator.Calculator _view;
        private string uuid;
        private bool _isRegistered = false;
        /// <summary>
        /// Cached per backup UUID: a read re-queries ICR_RegisterLimitHelper only when
        /// DataSelectVM's iTunesBackupUUID differs from the last one seen. It flips the cached flag
        /// when the answer differs, and that path raises no change notification.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    if (_isRegistered != ICloudRecovery.Module.Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }
            set
            {
                // Dropping the cached UUID makes the next read query the helper again. A value set
                // here is therefore replaced on that read, unless the backup UUID is null.
                this.uuid = null;
                if (_isRegistered != value)
                {
                    _isRegistered = value;
                    RaisePropertyChanged("IsRegistered");
                }
            }
        }
        public bool IsAnalysisCompleted { get; set; }
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }

        private string _searchKey = string.Empty;
        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        private bool? _isAllChecked = false;
        public bool? IsAllChecked
        {
            get
            {
                return _isAllChecked;
            }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (_isAllChecked == value) { return; }
                _isAllChecked = value;
                RaisePropertyChanged("IsAllChecked");
            }
        }

        private BindableCollection<CalculatorInfo> _items = new BindableCollection<CalculatorInfo>();
        public BindableCollection<CalculatorInfo> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }
        public List<CalculatorInfo> FilterList { get; set; } = new List<CalculatorInfo>();

        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter);
                }
                return _textChangeFilterCommand;
            }
        }
        /// <summary>
        /// Rebuilds Items from FilterList. An empty SearchKey restores every record. Otherwise a
        /// record stays if GroupName, ResultValue, InputValue, InputUnit or ResultUnit contains the
        /// key, compared case-sensitively; for example, key km keeps a record with InputUnit km but
        /// drops one with KM.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            this.Items.Clear();
            if (string.IsNullOrEmpty(SearchKey))
            {
                Items.AddRange(FilterList);
            }
            else
            {
                var selectedItem = FilterList.Where(x => x.GroupName.Contains(SearchKey) || x.ResultValue.Contains(SearchKey)
                                                     || x.InputValue.Contains(SearchKey) || x.InputUnit.Contains(SearchKey)
                                                   || x.ResultUnit.Contains(SearchKey))
                                              .ToList();
                Items.AddRange(selectedItem);
            }
            // The refresh runs after Items holds the new contents, and is skipped when no view is
            // attached.
            if (_view == null) { return; }
            _view.group.UpdateAllChecked();
            _view.group.UpdateAllGroupChecked();
        }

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
        /// <summary>
        /// Only clears the text; Items is not rebuilt until TextChangeFilterCommand runs.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, o => o != null);
                }
                return _selectionFilterCommand;
            }
        }
        /// <summary>
        /// Filter 1 leaves Items empty. Filters 0 and 2 both rebuild Items from FilterList through
        /// the current SearchKey.
        /// </summary>
        private void SelectionFilter(object para)
        {
            FilterModel filter = para as FilterModel;
            Items?.Clear();
            if (filter.FilterType != "1")
            {
                TextChangeFilter(null);
            }
        }
        /// <summary>
        /// Three choices with type codes 0, 1 and 2 and localized names; the first, show all,
        /// starts selected.
        /// </summary>
        private void InitFilterList()
        {
            if (FiltersItems == null)
            {
                FiltersItems = new List<FilterModel>();
            }
            else
            {
                FiltersItems.Clear();
            }
            FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            SelectedFilterItem = FiltersItems.First();
        }
    }

    public class CalculatorInfo : ViewModelBase, TS.ControlLibV2.Interfaces.IGroupSubItem
    {
        private bool? _isSelected = false;
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Raises a change notification on every set, even when the value is unchanged.
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        public string ResultValue { get; set; }
        public string Mode { get; set; }
        public string InputValue { get; set; }
        public DateTime CreateTime { get; set; }
        public string InputUnit { get; set; }
        public string ResultUnit { get; set; }

        /// <summary>
        /// Derived from the date part of CreateTime in yyyy-MM-dd form, so records from the same
        /// day share a group. Assigned values are ignored.
        /// </summary>
        public string GroupName
        {
            get
            {
                return TimeHelper.ToStr(CreateTime.Date,"yyyy-MM-dd");
            }
            set
            {
                
            }
        }

        public GroupSubItemType Type { get; set; }
    }
}
