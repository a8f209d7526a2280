/*
 * Singleton view model for the reminders page. It holds the full ReminderFilterList, which is
 * filled outside this code, along with the visible Items, the filter choices, the search text and
 * a three-state selection. The filter commands copy the filter type and search key, then do the
 * matching on a background task. After that they replace Items and switch DataManageVM's current
 * view to either RemindersView or a no-result view on the dispatcher. The selection commands
 * toggle IsSelected on the models. They copy the resulting All, Part or UnSelect state into both
 * this view model and the Reminders entry of DataManageVM.DataTypeItems, then call
 * Common.SelectAllSelecteCtlType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using UltDataLibs.DataAnalysis;
using TS.UI.Presentations;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Reminders;
using AppService.VVM;
using System.Runtime.CompilerServices;
using System.Windows;
using AppService.Component;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.ViewModels.Manager.Reminders
{
    public class RemindersVM : ViewModelBase
    {
        #region singleton
        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads from each
        /// creating an instance.
        /// </summary>
        private static RemindersVM _instance;
        private static readonly object _lockObj = new object();
        // 单例类
        public static RemindersVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new RemindersVM();
                            // InitFilterList reads Instance again, which returns at once because
                            // _instance is already assigned.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion
        private string _searchKey = string.Empty;
        /// <summary>
        /// ReminderFilterList is the full data set used for matching and selection counts; Items is
        /// only the subset currently shown.
        /// </summary>
        public List<RemindersModel> ReminderFilterList { get; set; } = new List<RemindersModel>();
        public ObservableCollection<RemindersModel> Items { get; set; } = new ObservableCollection<RemindersModel>();

        public bool HasDeleteData//是否可以删除
        {
            get { return true; }
        }
        public bool CanPrintData//是否可以打印
        {
            get { return false; }
        }

        /// <summary>
        /// Holds the backup UUID from the last registration check, so the check is repeated only
        /// when DataSelectVM's UUID changes.
        /// </summary>
        private string uuid = null;
        private bool _isRegistered = false;
        public bool IsRegistered
        {
            get
            {
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    var isReg = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    // Flipping when the two values differ leaves _isRegistered equal to isReg. The
                    // getter raises no change notification.
                    if (_isRegistered != isReg)
                        _isRegistered = !_isRegistered;
                }
                return _isRegistered;
            }
            set
            {
                // Clearing uuid forces the next get to query the helper again, which can override
                // the value just set.
                uuid = null;
                if (_isRegistered == value)
                    return;
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        public bool IsAnalysisCompleted { get; set; }

        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                this.RaisePropertyChanged("SearchKey");
            }
        }

        public RemindersModel SelectedItem { get; set; }

        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                this.RaisePropertyChanged("SelectedType");
            }
        }

        #region 命令
        private RelayCommand _selectItemCommand;
        public RelayCommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                {
                    _selectItemCommand = new RelayCommand(SelectItem);
                }
                return _selectItemCommand;
            }
        }

        private void SelectItem(object para)
        {
            // A parameter that is not a RemindersModel sets SelectedItem to null.
            RemindersModel item = para as RemindersModel;
            SelectedItem = item;
        }

        // 批量选中
        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // The command can execute only with a non-null parameter, and SelectAll
                    // expects that parameter to be the RemindersVM itself.
                    _selectAllCommand = new RelayCommand(SelectAll,
                                                        o => o != null);
                }
                return _selectAllCommand;
            }
        }
        // 勾选
        private RelayCommand _checkedCommand;
        public RelayCommand CheckedCommand
        {
            get
            {
                if (_checkedCommand == null)
                {
                    _checkedCommand = new RelayCommand(SelectData);
                }
                return _checkedCommand;
            }
        }
        private void SelectAll(object para)
        {
            RemindersVM reminders = para as RemindersVM;
            // AllSelect clears every model, while PartSelect or UnSelect selects every model. For
            // example, 3 of 5 selected (PartSelect) becomes all 5 selected. Any other state
            // changes nothing and is only mirrored below.
            if (reminders.SelectedType == DataSelectedType.AllSelect)
            {
                reminders.SelectedType = DataSelectedType.UnSelect;
                foreach (var model in reminders.ReminderFilterList)
                {
                    if (model != null)
                        model.IsSelected = false;
                }
            }
            else if (reminders.SelectedType == DataSelectedType.PartSelect || reminders.SelectedType == DataSelectedType.UnSelect)
            {
                reminders.SelectedType = DataSelectedType.AllSelect;
                foreach (var model in reminders.ReminderFilterList)
                {
                    if (model != null)
                        model.IsSelected = true;
                }
            }
            // The page's state is copied onto the Reminders entry in the shared data-type list so
            // that entry shows the same check state.
            var dataType = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Reminders);
            dataType.SelectedType = reminders.SelectedType;
            ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
        }

        private void SelectData(object para)
        {
            RemindersModel item = para as RemindersModel;
            // Toggles the clicked model, then recounts over the whole ReminderFilterList, not just
            // the visible Items.
            if (item.IsSelected)
                item.IsSelected = false;
            else
                item.IsSelected = true;
            var dataType = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Reminders);
            int AllCount = Instance.ReminderFilterList.Count(x => x.IsSelected);
            int noCount = Instance.ReminderFilterList.Count(x => !x.IsSelected);
            int all = Instance.ReminderFilterList.Count;
            // Example: with 5 models and 2 selected, neither count equals 5, so the state is
            // PartSelect. With an empty list, 0 equals 0 on the first test, so the state is
            // AllSelect.
            if (AllCount == all)
            {
                dataType.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (noCount == all)
            {
                dataType.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                dataType.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }
            ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
        }

        // 显示筛选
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

        private void SelectionFilter(object para)
        {
            FilterModel item = para as FilterModel;
            // Items is cleared at once on the calling thread. SearchKey is copied so later typing
            // does not change the running search. With no filter item or an empty full list, the
            // method returns here and leaves the current view as it is.
            Items?.Clear();
            if (item == null || ReminderFilterList == null || ReminderFilterList.Count == 0)
                return;
            string filter = item.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() => { OnSelectionFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on the instance, so this method and OnTextChangeFilter never run
        /// their matching at the same time. The dispatcher callbacks they queue run later, outside
        /// that lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Any exception ends the run silently, leaving Items as the caller cleared it and the
            // view unchanged.
            try
            {
                int count = 0;
                // 不按搜索值查（按筛选结果）
                if (string.IsNullOrEmpty(searchKey))
                {
                    // Filter "0" shows all items, "1" only deleted ones and "2" only existing
                    // ones; any other value matches nothing and leaves count 0.
                    if (filter.Equals("0"))
                    {
                        count = ReminderFilterList.Count;
                        // This is queued before the view switch at the end, so with the same
                        // dispatcher priority it runs first and the new view binds to the new
                        // Items.
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(ReminderFilterList); });
                    }
                    else if (filter.Equals("1"))
                    {
                        // The query is deferred, so Count() enumerates it here and the collection
                        // constructor enumerates it again on the UI thread.
                        var tempItems = ReminderFilterList.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ReminderFilterList.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                }
                else// 按搜索值查
                {
                    // Case-insensitive substring match over nine fields. For dates it matches the
                    // raw start_date text, not the parsed ReminderTime. Example: the key "Work"
                    // matches a List of "work".
                    var datas = ReminderFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.List.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Status.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Data.start_date.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Flag.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Priority.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Location.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.URL.ToLower().Contains(searchKey.ToLower()) ||
                                                                x.Note.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(datas); });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                }
                // A count of 0 shows the no-result view; otherwise a new RemindersView is created
                // with this singleton as its DataContext.
                Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (count == 0)
                        {
                            DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = RemindersVM.Instance };
                            return;
                        }
                        DataManageVM.Instance.SelectedDataTypeView = new RemindersView { DataContext = RemindersVM.Instance };
                    });
            }
            catch (Exception)
            {
            }
        }


        // 文本框改变筛选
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

        private void TextChangeFilter(object para)
        {
            // Same flow as SelectionFilter, but the matching is done by OnTextChangeFilter.
            FilterModel item = para as FilterModel;
            Items?.Clear();
            if (item == null || ReminderFilterList == null || ReminderFilterList.Count == 0)
                return;
            string filter = item.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() => { OnTextChangeFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                int count = 0;
                // 不按搜索值查（按筛选结果）
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ReminderFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(ReminderFilterList); });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = ReminderFilterList.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ReminderFilterList.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                }
                else// 按搜索值查
                {
                    // Unlike OnSelectionFilter, this matches on ReminderTime.ToStr() rather than
                    // start_date and does not look at Flag or URL. Only the key is lowercased for
                    // the date field, not the ToStr() text.
                    var datas = ReminderFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) ||
                                                                    x.List.ToLower().Contains(searchKey.ToLower()) ||
                                                                    x.Status.ToLower().Contains(searchKey.ToLower()) ||
                                                                    x.ReminderTime.ToStr().Contains(searchKey.ToLower()) ||
                                                                    x.Priority.ToLower().Contains(searchKey.ToLower()) ||
                                                                    x.Location.ToLower().Contains(searchKey.ToLower()) ||
                                                                    x.Note.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(datas); });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => { Items = new ObservableCollection<RemindersModel>(tempItems); });
                    }
                }
                // The view switch is decided by the count found above, exactly as in
                // OnSelectionFilter.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = RemindersVM.Instance };
                        return;
                    }
                    DataManageVM.Instance.SelectedDataTypeView = new RemindersView { DataContext = RemindersVM.Instance };
                });
            }
            catch (Exception)
            {
            }
        }

        // 清空搜索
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
        /// Only resets the text; the list is not filtered again until a filter command runs.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Builds the three filter choices "0" all, "1" deleted and "2" existing, with localized
        /// names. "0" is the default selection.
        /// </summary>
        private void InitFilterList()
        {
            if (Instance.FiltersItems == null)
                Instance.FiltersItems = new List<FilterModel>();
            else
                Instance.FiltersItems.Clear();
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            Instance.SelectedFilterItem = Instance.FiltersItems.First();
        }
        #endregion
    }
}
