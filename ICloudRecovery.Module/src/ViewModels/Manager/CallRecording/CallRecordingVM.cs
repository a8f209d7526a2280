/*
 * View model for the call-recording list, shared through a lazily created singleton.
 * NoteFilterList holds the full record set, and Items holds the subset currently shown. The two
 * filter commands copy the chosen filter code and the search key, then rebuild Items on a
 * background task and switch the displayed view on the UI dispatcher. The selection commands set
 * IsSelected on records, keep the tri-state IsAllSelected in step, and mirror that state onto the
 * CallRecording entry of DataManageVM.Instance.DataTypeItems. After that they call
 * Common.SelectAllSelecteCtlType.
 */
using AppService.VVM;
using TS.UI.Presentations;
using TS.ControlLibV2.Extends;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel.Composition;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Runtime.CompilerServices;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Photos;

namespace ICloudRecovery.Module.ViewModels.Manager.CallRecording
{
    public class CallRecordingVM : ViewModelBase
    {
        /// <summary>
        /// Constant flag: this data type always reports that it has deleted data.
        /// </summary>
        public bool HasDeleteData => true;

        /// <summary>
        /// Constant flag: printing is never offered for this data type.
        /// </summary>
        public bool CanPrintData => false;

        /// <summary>
        /// The constructor is public, so an instance made here skips InitFilterList and
        /// FiltersItems stays null; only Instance fills the filter list.
        /// </summary>
        public CallRecordingVM() { }
        private string _searchKey = string.Empty;
        /// <summary>
        /// Backing field for the singleton, guarded by _lockObj during creation.
        /// </summary>
        private static CallRecordingVM _instance;
        private static readonly object _lockObj = new object();
        public static CallRecordingVM Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock on every read, and
                // the inner test stops two threads that both saw null from creating two objects.
                if (null == _instance)
                {
                    lock (CallRecordingVM._lockObj)
                    {
                        if (null == _instance)
                        {
                            _instance = new CallRecordingVM();
                            // _instance must be assigned before this call, because InitFilterList
                            // reads Instance; with _instance still null that read would build a
                            // second object (the same thread may re-enter the lock).
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }
        #region 通话记录是否上机
        /// <summary>
        /// Backup UUID that _isRegistered was last computed for; null forces the next get to
        /// recompute.
        /// </summary>
        private string uuid;
        private bool _isRegistered;

        public bool IsRegistered
        {
            get
            {
                // While the selected backup UUID is unchanged, the cached answer is returned
                // without calling the helper again.
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                else
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    // Recomputes registration for the new UUID; the flip below just makes
                    // _isRegistered equal isbak. The getter raises no PropertyChanged, so bindings
                    // see the new value only when they read again.
                    bool isbak = Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    if (_isRegistered != isbak)
                    {
                        _isRegistered = !_isRegistered;
                    }
                    return _isRegistered;
                }
            }
            set
            {
                // Clearing uuid means the next get asks the helper again, so a value set here
                // lasts only until then: set true, helper returns false, next get returns false.
                uuid = null;
                if (_isRegistered == value) return;
                _isRegistered = value;
                this.RaisePropertyChanged("IsRegistered");
            }
        }
        #endregion
        /// <summary>
        /// Full, unfiltered record list. Filtering reads from it, and SelectData counts selection
        /// over it, including records hidden by the current filter.
        /// </summary>
        public List<NoteModel> NoteFilterList { get; set; } = new List<NoteModel>();

        /// <summary>
        /// Plain auto-property with no change notification, so bindings do not see later writes.
        /// </summary>
        public bool IsAnalysisCompleted { get; set;}

        /// <summary>
        /// 过滤条件列表
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// 过滤条件选中项
        /// </summary>
        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// 列表搜索框关键字
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged(nameof(SearchKey));
            }
        }
        #region 通话记录信息选中

        #region [公开变量(属性)]
        /// <summary>
        /// Records currently displayed; filtering clears and refills it, sometimes from a
        /// background thread.
        /// </summary>
        public BindableCollection<NoteModel> Items { get; set; } = new BindableCollection<NoteModel>();

        private NoteModel _selectedItem;

        public NoteModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                this.RaisePropertyChanged(nameof(SelectedItem));
            }
        }



        /// <summary>
        /// Tri-state: true means all selected, false means none, null means some.
        /// </summary>
        private bool? _isAllSelected = false;

        #endregion

        #region [公开方法]

        private RelayCommand _selectItemCommand;

        public RelayCommand SelectItemCommand
        {
            get
            {
                if (null == _selectItemCommand)
                {
                    _selectItemCommand = new RelayCommand(SelectItem);
                }
                return _selectItemCommand;
            }
        }

        /// <summary>
        /// Null is ignored; a non-null argument that is not a NoteModel sets SelectedItem to null
        /// through the as cast.
        /// </summary>
        private void SelectItem(object para)
        {
            if (null == para)
            {
                return;
            }
            NoteModel temp = para as NoteModel;
            SelectedItem = temp;
        }
        #endregion

        #region  选择所有项

        public bool? IsAllSelected
        {
            get { return _isAllSelected; }
            set
            {
                _isAllSelected = value;
                // Raises the change event on every set, even when the value is unchanged.
                RaisePropertyChanged(nameof(IsAllSelected));
            }
        }

        /// <summary>
        /// 单击选择所有的函数
        /// </summary>
        public global::TS.ControlLibV2.Commands.RelayCommand AllCheckedCmd
        {
            get
            {
                // A new command object is created on each read of the property.
                return new global::TS.ControlLibV2.Commands.RelayCommand(AllChecked);
            }
        }

        //单击选择所有项的函数
        private void AllChecked()
        {
            // Reads IsAllSelected as it stands, so a binding must already have written the new
            // check state; null counts as unchecked and clears every record.
            bool isChecked = object.Equals(true, this.IsAllSelected);
            foreach (NoteModel mm in this.Items)
            {
                mm.IsSelected = isChecked;
            }

            // Only true maps to AllSelect; the inner Equals returns a bool, so any other value,
            // null included, maps to UnSelect.
            DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecording)
                .SelectedType = object.Equals(true, this.IsAllSelected) ? DataSelectedType.AllSelect :
                object.Equals(false, object.Equals(true, this.IsAllSelected)) ? DataSelectedType.UnSelect : DataSelectedType.PartSelect;
            // Called last, after the CallRecording entry holds its new SelectedType.
            Common.SelectAllSelecteCtlType();
        }


        #endregion
        #region 单击选择所有

        private RelayCommand _selectAllCommand;

        public RelayCommand SelectAllCommand
        {
            get
            {
                if (null == _selectAllCommand)
                {
                    // The command can run only with a non-null parameter, which SelectAll expects
                    // to be a CallRecordingVM.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }
                return _selectAllCommand;
            }
        }

        private void SelectAll(object para)
        {

            // Works on the passed view model's Items and flag, not necessarily on this instance.
            CallRecordingVM callRecordingVM = para as CallRecordingVM;

            // Toggle: true becomes false and clears all records; false or null becomes true and
            // selects all. Null records are skipped.
            if (object.Equals(true, callRecordingVM.IsAllSelected))
            {
                callRecordingVM.IsAllSelected = false;
                foreach (NoteModel x in callRecordingVM.Items)
                {
                    if (null != x)
                    {
                        x.IsSelected = false;
                    }
                }
            }
            else
            {
                callRecordingVM.IsAllSelected = true;
                foreach (NoteModel x in callRecordingVM.Items)
                {
                    if (null != x)
                    {
                        x.IsSelected = true;
                    }
                }
            }

            // Same state mapping as in AllChecked, applied to the passed instance's flag.
            DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecording)
                .SelectedType = object.Equals(true, callRecordingVM.IsAllSelected) ? DataSelectedType.AllSelect :
                object.Equals(false, object.Equals(true, callRecordingVM.IsAllSelected)) ? DataSelectedType.UnSelect : DataSelectedType.PartSelect;
            Common.SelectAllSelecteCtlType();
        }
        #endregion

        #region 勾选单项记录
        private RelayCommand _checkedCommand;

        public RelayCommand CheckedCommand
        {
            get
            {
                if (null == _checkedCommand)
                {
                    _checkedCommand = new RelayCommand(SelectData);
                }
                return _checkedCommand;
            }
        }

        /// <summary>
        /// Rebuilds the tri-state from NoteFilterList after one record is ticked. Example: 5
        /// records with 2 ticked gives 2 ≠ 5 and 3 ≠ 5, so PartSelect and null.
        /// </summary>
        private void SelectData(object para)
        {
            DataModel notesmodel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecording);
            int selectedCount = NoteFilterList.Count(x => x.IsSelected);
            int unselectedCount = NoteFilterList.Count(x => !x.IsSelected);
            int totalCount = NoteFilterList.Count;
            // An empty list gives selectedCount == totalCount == 0, so it reports AllSelect and
            // true.
            if (selectedCount == totalCount)
            {
                notesmodel.SelectedType = DataSelectedType.AllSelect;
                IsAllSelected = true;
            }
            else if (unselectedCount == totalCount)
            {
                notesmodel.SelectedType = DataSelectedType.UnSelect;
                IsAllSelected = false;
            }
            else
            {
                notesmodel.SelectedType = DataSelectedType.PartSelect;
                IsAllSelected = null;
            }

            Common.SelectAllSelecteCtlType();
        }

        #endregion


        #endregion

        #region 通话记录过滤

        #region [私有方法]初始化过滤列表
        /// <summary>
        /// Builds the three filter entries. Their FilterType codes "0" (all), "1" (deleted) and "2"
        /// (existing) are the strings the filter methods compare against. Names come from the
        /// localisation service.
        /// </summary>
        private void InitFilterList()
        {
            if (Instance.FiltersItems == null)
            {
                FiltersItems = new List<FilterModel>();
            }
            else
            {
                // On a repeat call the list is emptied, so the three entries are not added twice.
                FiltersItems.Clear();
            }
            FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Defaults the selection to the show-all entry.
            SelectedFilterItem = FiltersItems.First();
        }
        #endregion
        #region 是否删除
        private RelayCommand _selectionFilterCommand;

        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (null == _selectionFilterCommand)
                {
                    // The command is disabled while no filter item is passed.
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, o => o != null);
                }
                return _selectionFilterCommand;
            }
        }
        /// <summary>
        /// Runs on the calling thread first: Items is cleared at once, and if there is no filter or
        /// no data it returns, leaving Items empty and the current view unchanged.
        /// </summary>
        private void SelectionFilter(object para)
        {
            FilterModel temp = para as FilterModel;

            Items?.Clear();

            if (null == temp || NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }
            // The filter code and key are copied into locals before the task starts, so later
            // SearchKey edits do not change this run.
            string filter = temp.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }
        #endregion
        /// <summary>
        /// Synchronized locks on this instance. This method and OnTextChangeFilter both lock on it,
        /// so two filter runs never rebuild Items at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            int count = 0;
            try
            {
                // With no key, records are chosen by the IsDeleted flag alone. A code other than
                // "0", "1" or "2" leaves count at 0 and Items empty.
                if (String.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = NoteFilterList.Count;
                        Items.Clear();
                        Items.AddRange(NoteFilterList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var items = NoteFilterList.Where(x => x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                    else if (filter.Equals("2"))
                    {
                        var items = NoteFilterList.Where(x => !x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                }
                else
                {
                    // Title and note content are matched case-insensitively by lowercasing both
                    // sides. The ToStr date text is not lowercased; only the key is, so "Mon" is
                    // looked for as "mon". This query is lazy and runs again for each Count and
                    // AddRange.
                    var filterItems = NoteFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.DateTime.ToStr().Contains(searchKey.ToLower()) || x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower())));
                    if (filter.Equals("0"))
                    {
                        count = filterItems.Count();
                        Items.Clear();
                        Items.AddRange(filterItems);
                    }
                    else if (filter.Equals("1"))
                    {
                        var items = filterItems.Where(x => x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                    else if (filter.Equals("2"))
                    {
                        var items = filterItems.Where(x => !x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                }
                // The view change is posted to the UI dispatcher because it creates WPF views. A
                // zero count shows the no-result view bound to the singleton; otherwise a new
                // CallRecordingView is shown.
                Application.Current.Dispatcher.InvokeAsync(() => {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult()
                        {
                            DataContext = Instance
                        };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.CallRecording.CallRecordingView();
                    }
                });

            }
            catch (Exception)
            {

            }
        }

        private RelayCommand _textChangeFilterCommand;

        /// <summary>
        /// Entry point for search-box edits; it is enabled only when a filter item is passed as the
        /// parameter.
        /// </summary>
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (null == _textChangeFilterCommand)
                {
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }
                return _textChangeFilterCommand;
            }
        }

        //文本框处理
        private void TextChangeFilter(object para)
        {
            // Same flow as SelectionFilter: clear at once, return on missing input, otherwise
            // filter on a background task with copied arguments.
            FilterModel temp = para as FilterModel;

            Items?.Clear();

            if (null == temp || NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }
            string filter = temp.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }
        /// <summary>
        /// Same body and same instance lock as OnSelectionFilter, so both entry points give
        /// identical results and are serialized with each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            int count = 0;
            try
            {
                if (String.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = NoteFilterList.Count;
                        Items.Clear();
                        Items.AddRange(NoteFilterList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var items = NoteFilterList.Where(x => x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                    else if (filter.Equals("2"))
                    {
                        var items = NoteFilterList.Where(x => !x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                }
                else
                {
                    // Same matching rules as in OnSelectionFilter: lowercased title and content,
                    // with the date text compared as produced.
                    var filterItems = NoteFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.DateTime.ToStr().Contains(searchKey.ToLower()) || x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower())));
                    if (filter.Equals("0"))
                    {
                        count = filterItems.Count();
                        Items.Clear();
                        Items.AddRange(filterItems);
                    }
                    else if (filter.Equals("1"))
                    {
                        var items = filterItems.Where(x => x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                    else if (filter.Equals("2"))
                    {
                        var items = filterItems.Where(x => !x.IsDeleted);
                        count = items.Count();
                        Items.Clear();
                        Items.AddRange(items);
                    }
                }
                // Posted to the UI thread; a zero count swaps in the no-result view, and any other
                // count shows the list view.
                Application.Current.Dispatcher.InvokeAsync(() => {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult()
                        {
                            DataContext = Instance
                        };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.CallRecording.CallRecordingView();
                    }
                });

            }
            catch (Exception)
            {
            }
        }


        #region 删除过滤条件
        private RelayCommand _clearSearchKeyCommand;

        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (null == _clearSearchKeyCommand)
                {
                    _clearSearchKeyCommand = new RelayCommand(ClearSearchKey);
                }
                return _clearSearchKeyCommand;
            }
        }

        //清除搜索关键字
        private void ClearSearchKey(object para)
        {
            // Only resets the key. Items and the current view stay as they are until a filter
            // command runs again.
            SearchKey = string.Empty;
        }
        #endregion

        #endregion


    }
}
