/*
 * Holds the singleton view model for the recovered Safari history list: the full loaded record
 * list, the subset on screen, the tri-state select-all state and the filter and search options.
 * Selection commands toggle records and recount the whole list, then copy the resulting
 * all/part/none state to this data type's entry in DataManageVM. The filter and search commands
 * snapshot the filter code and search key and hand them to a background task. That task works out
 * the matching records and their count, then replaces Items on the UI dispatcher and picks either
 * the history view or the no-result view. Each record wraps the raw history struct, and its
 * display text is filled in later on the dispatcher.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Safari;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;


namespace ICloudRecovery.Module.ViewModels.Manager.Safari
{
    public class SafariHistoryVM : ViewModelBase
    {
        /// <summary>
        /// Shared lock for the double-checked creation in Instance; it is static because no
        /// instance exists yet at that point.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static SafariHistoryVM _instance;
        public static SafariHistoryVM Instance
        {

            get
            {
                // First check without the lock, so reads after creation skip locking; the second
                // check inside the lock stops two threads that both saw null from each building an
                // instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new SafariHistoryVM();
                            // InitFilterList reads Instance itself, which works only because
                            // _instance is assigned on the line above, so the inner call returns
                            // this object rather than building another.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The full set of loaded records. Filtering, searching and the selection counts all read
        /// this list, never Items.
        /// </summary>
        public List<SafariHistoryModel> SafariHistoryFilterList { get; set; } = new List<SafariHistoryModel>();
        /// <summary>
        /// The records on screen. Each filter run builds a new collection and assigns it here
        /// rather than editing the old one.
        /// </summary>
        public ObservableCollection<SafariHistoryModel> Items { get; set; } = new ObservableCollection<SafariHistoryModel>();

        /// <summary>
        /// 是否有删除项
        /// </summary>
        public bool HasDeleteData
        {
            get
            {
                // Fixed at true; the value does not depend on the records.
                return true;
            }
        }

        /// <summary>
        /// 是否可以打印
        /// </summary>
        public bool CanPrintData
        {
            get
            {
                return false;

            }
        }

        /// <summary>
        /// The backup UUID for which _isRegistered was last worked out. The getter checks the
        /// registration again only when the current UUID differs from this.
        /// </summary>
        private string uuid;
        private bool _isRegistered;
        /// <summary>
        /// 用户是否授权
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    // Flipping the flag when it differs from the helper's answer leaves
                    // _isRegistered equal to that answer for the new UUID.
                    if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid)) _isRegistered = !_isRegistered;//当授权状态发生变化的时候，直接变更_isRegistered状态
                }
                return _isRegistered;
            }
            set
            {
                // Clearing the cached UUID means the next get compares null with the current
                // backup UUID. If that UUID is non-null, the helper is asked again and its answer
                // replaces the value set here.
                uuid = null;
                if (_isRegistered == value) return;
                _isRegistered = value;
                RaisePropertyChanged(nameof(IsRegistered));
            }

        }

        public bool IsAnalysisCompleted { get; set; }

        #region 过滤 | 搜索


        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// The filter chosen in the list's filter control; InitFilterList sets it to the first
        /// entry, show all.
        /// </summary>
        public FilterModel SelectedFilterItem { get; set; }

        private string _searchKey = string.Empty;
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged(nameof(SearchKey));
            }
        }

        #endregion

        public SafariHistoryModel SelectedItem { get; set; }

        /// <summary>
        /// Tri-state select-all state of this list. SelectAll and SelectData keep it in step with
        /// the matching entry in DataManageVM.
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        #region 全选 | 选择

        private RelayCommand _setDataCheckedCommand;
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    // Only records the clicked row; the row's checked state is not changed here.
                    _setDataCheckedCommand = new RelayCommand(SelectItem);
                }

                return _setDataCheckedCommand;
            }
        }

        private void SelectItem(object para)
        {
            var model = para as SafariHistoryModel;
            SelectedItem = model;

        }

        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // The parameter must be non-null because SelectAll casts it to this view model
                    // and reads its state.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }

                return _selectAllCommand;

            }
        }

        /// <summary>
        /// 全选操作
        /// </summary>
        /// <param name="para"></param>
        private void SelectAll(object para)
        {
            // The command parameter is expected to be this view model, passed from the view.
            var instance = para as SafariHistoryVM;
            // If everything is selected, the click clears every record. From partial or no
            // selection, the same click selects every record. Either way it covers the whole
            // loaded list, not just the filtered Items.
            if (instance.SelectedType == DataSelectedType.AllSelect)
            {
                instance.SelectedType = DataSelectedType.UnSelect;
                foreach (var item in instance.SafariHistoryFilterList)
                {
                    if (item != null) item.IsSelected = false;
                }
            }
            else if (instance.SelectedType == DataSelectedType.PartSelect || instance.SelectedType == DataSelectedType.UnSelect)
            {
                instance.SelectedType = DataSelectedType.AllSelect;
                foreach (var item in instance.SafariHistoryFilterList)
                {
                    if (item != null) item.IsSelected = true;
                }
            }
            //是否全选通知到Manage        
            var model = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.SafariHistory);
            if (instance.SelectedType == DataSelectedType.AllSelect)
            {
                model.SelectedType = DataSelectedType.AllSelect;
            }
            else
            {
                model.SelectedType = DataSelectedType.UnSelect;
            }

            Common.SelectAllSelecteCtlType();
        }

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

        private void SelectData(object para)
        {

            var model = para as SafariHistoryModel;
            // Toggles the clicked record, then works out the list state from scratch rather than
            // tracking it step by step.
            if (model.IsSelected)
            {
                model.IsSelected = false;
            }
            else
            {
                model.IsSelected = true;
            }

            var manageModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.SafariHistory);

            // Counts run over the full loaded list. With 10 records and 3 selected, neither count
            // equals 10, so both states become PartSelect. With an empty list, 0 equals 0 in the
            // first test, so the state becomes AllSelect.
            int selectCount = Instance.SafariHistoryFilterList.Count(x => x.IsSelected);
            int uselectCount = Instance.SafariHistoryFilterList.Count(x => x.IsSelected == false);
            int itemsCount = Instance.SafariHistoryFilterList.Count;

            if (selectCount == itemsCount)
            {
                manageModel.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (uselectCount == itemsCount)
            {
                manageModel.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                manageModel.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }

            Common.SelectAllSelecteCtlType();
        }
        #endregion

        #region 搜索/过滤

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
            var args = para as FilterModel;
            // Items is cleared before the guard, so an empty source list still empties the
            // displayed list.
            Items?.Clear();
            if (args == null || SafariHistoryFilterList == null || SafariHistoryFilterList.Count == 0) return;
            // The filter code and search key are copied here, so the background run uses the
            // values from the moment of the click even if the text box changes meanwhile.
            var filter = args.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping filter runs execute one after
        /// another. The text-change run uses the same lock, so it also waits on these.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                //无搜索关键字

                if (string.IsNullOrEmpty(searchKey))
                {
                    //所有项
                    if (filter.Equals("0"))
                    {
                        // Filter codes match those built in InitFilterList: "0" shows all records,
                        // "1" only deleted ones, "2" only records not marked deleted. Any other
                        // code leaves count at 0 and falls through to the no-result view.
                        count = SafariHistoryFilterList.Count;
                        // Items is bound to the UI, so it is replaced on the dispatcher thread.
                        // The count is taken here on the background thread.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(SafariHistoryFilterList);
                        });
                    }
                    //已删除项
                    else if (filter.Equals("1"))
                    {
                        // The Where query is deferred. It is enumerated once for the count and
                        // again when the dispatcher builds the collection.
                        var tempItems = SafariHistoryFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                    // 未覆盖项
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SafariHistoryFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Case-insensitive substring match on either the title or the URL. For
                    // example, key "News" matches a URL containing "news.example". The
                    // deleted/existing filter is then applied to these matches.
                    var datas = SafariHistoryFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.URL.ToLower().Contains(searchKey.ToLower()) );
                    //所有项
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(datas);
                        });
                    }
                    //已删除项
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                    //未覆盖项
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }

                }
                // Queued after the Items update, so the view switch runs after the new list is
                // assigned. A zero count shows the no-result view bound to this view model;
                // otherwise a fresh history view is created.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Safari.SafariHistoryView();
                    }
                });


            }
            catch (Exception ex)
            {

            }
        }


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
            var args = para as FilterModel;
            // Unlike SelectionFilter, this returns before clearing Items, so with no loaded
            // records the displayed list is left as it was.
            if (args == null || SafariHistoryFilterList == null || SafariHistoryFilterList.Count == 0) return;
            Items?.Clear();
            var filter = args.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same filtering and view choice as OnSelectionFilter, and it waits on the same instance
        /// lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                //无搜索关键字
                if (string.IsNullOrEmpty(searchKey))
                {
                    //所有项
                    if (filter.Equals("0"))
                    {
                        count = SafariHistoryFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(SafariHistoryFilterList);
                        });
                    }
                    //已删除项
                    else if (filter.Equals("1"))
                    {
                        var tempItems = SafariHistoryFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                    // 未覆盖项
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SafariHistoryFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Same case-insensitive title-or-URL match as the selection filter.
                    var datas = SafariHistoryFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.URL.ToLower().Contains(searchKey.ToLower()));
                    //所有项
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(datas);
                        });
                    }
                    //已删除项
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }
                    //未覆盖项
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariHistoryModel>(tempItems);
                        });
                    }

                }
                // As in OnSelectionFilter, a zero count shows the no-result view and any other
                // count shows a new history view.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Safari.SafariHistoryView();
                    }
                });
            }
            catch (Exception ex)
            {

            }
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

        private void ClearSearchKey(object para)
        {
            // Only resets the key and raises its change notice. The list is refilled only when a
            // filter command runs afterwards.
            SearchKey = string.Empty;
        }
        #endregion

        /// <summary>
		/// 初始化浏览模式的filter列表
		/// </summary>
		private void InitFilterList()
        {
            //浏览模式的filter列表
            if (Instance.FiltersItems == null)
            {
                // On a repeat call the existing list is cleared rather than replaced, so anything
                // holding the list sees the three fresh entries.
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            // Each entry's FilterType code is the string the filter methods compare against. The
            // display names come from localized resources.
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Defaults the selection to the show-all entry.
            SelectedFilterItem = FiltersItems.First();
        }
    }

    /// <summary>
    /// Wraps one raw history record for display. It derives its deleted flag and sort key from the
    /// record's tag and its display text from the title and URL.
    /// </summary>
    public class SafariHistoryModel : ViewModelBase
    {
        public SafariHistoryModel(StructSafariHistoryData data)
        {
            Data = data;
            // Title and URL are assigned on the UI dispatcher, so they stay null until the queued
            // action runs. IsDeleted and SortStr below are set at once on the calling thread.
            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // An empty title is replaced with a localized unknown label, so the row always
                // shows some text.
                if (data.title.Length > 0)
                {
                    this.Title = data.title;
                }
                else
                {
                    this.Title = Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
                }
                // Vertical tab, carriage return, line feed and form feed each become a space, so a
                // URL always displays on one line.
                this.URL = data.Url.Replace("\v", " ").Replace("\r", " ").Replace("\n", " ").Replace("\f", " ");

            }));
            // Deleted records get "a" and others "b", so an ascending sort on this key lists
            // deleted records first.
            SortStr = data.tag == "deleted" ? "a" : "b";
            // Only the exact tag "deleted" marks a record as deleted; any other tag counts as
            // existing.
            this.IsDeleted = data.tag == "deleted" ? true : false;
        }

        /// <summary>
        /// 存放源数据
        /// </summary>
        public StructSafariHistoryData Data { get; set; }

        public bool IsDeleted { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Raises the change notice on every set, even when the value is unchanged.
                this._isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public string SortStr { get; set; }

        public string Title { get; set; }
        public string URL { get; set; }
    }
}
