/*
 * Runs the calendar page of the data manager as one shared instance. It holds the full list of
 * calendar rows and the filtered subset the view shows, plus the tri-state "select all" state.
 * Filter and search commands capture the chosen filter type and search key on the UI thread. They
 * then rebuild Items on a background task and marshal the results, along with the choice between
 * the calendar view and the empty-result view, back to the dispatcher. Check-box commands toggle
 * rows and mirror the aggregate state into the Calendars entry of DataManageVM before calling
 * Common.SelectAllSelecteCtlType. The filter list is built once when the instance is first
 * created, and language changes refresh the shown items.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Calendar;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Calendar
{
    public class CalendarVM : ViewModelBase
    {
        #region 
        /// <summary>
        /// Lock object used only for the one-time creation of the shared instance.
        /// </summary>
        private static readonly object _lockObj = new object();

        private static CalendarVM _instance;
        public static CalendarVM Instance
        {
            get
            {
                // Double-checked creation: the outer test skips locking once the instance exists,
                // and the inner test stops two racing threads from each building one.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new CalendarVM();
                            // Runs inside the lock after _instance is assigned, so the Instance
                            // references inside InitFilterList return this object and do not try
                            // to create another.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        public bool HasDeleteData
        {
            get
            {
                // Constant: calendar data always offers deleted records.
                return true;
            }
        }

        public bool CanPrintData
        {
            get
            {
                // Constant: printing is never offered for calendar data.
                return false;
            }
        }

        /// <summary>
        /// 当前设备是否注册+
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                // The registration check is cached per backup UUID, and the helper is asked again
                // only when the current UUID differs from the last one checked.
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    if (_isRegistered != Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        // The cached flag is flipped only when the helper's answer differs, which
                        // leaves it equal to that answer.
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }
            set
            {
                // Clearing the cached UUID makes the next read query the helper again, unless the
                // current UUID is itself null. A notification is raised only when the value really
                // changes.
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }

                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        /// <summary>
        /// 数据接决否解析完成
        /// </summary>
        public bool IsAnalysisCompleted
        {
            // Plain flag with no change notification; nothing in this class reads or writes it.
            get;
            set;
        }

        /// <summary>
        /// Last UUID that the registration state was computed for; null means it must be
        /// recomputed.
        /// </summary>
        string uuid = null;

        bool _isRegistered = false;


        /// <summary>
        /// 数据筛选器列表
        /// </summary>
        public List<FilterModel> FiltersItems
        {
            // Filled by InitFilterList with three entries whose FilterType values "0", "1" and "2"
            // match the branches of the filter methods.
            get; set;
        }

        /// <summary>
        /// 所选数据筛选项
        /// </summary>
        public FilterModel SelectedFilterItem
        {
            get; set;
        }

        /// <summary>
        /// Starts empty rather than null, so filtering treats an untouched search box as "no
        /// search".
        /// </summary>
        private string _searchKey = string.Empty;
        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string SearchKey
        {
            get => _searchKey;
            // Setting the key only notifies the binding; the list is refiltered only when a filter
            // command runs.
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        #region notes
        /// <summary>
        /// 表数据项列表
        /// </summary>
        public List<CalendarModel> CalendarFilterList { get; set; } = new List<CalendarModel>();

        /// <summary>
        /// Rows currently shown. The filter methods replace the whole collection on the dispatcher
        /// instead of editing it in place.
        /// </summary>
        public BindableCollection<CalendarModel> Items
        {
            get; set;
        } = new BindableCollection<CalendarModel>();

        /// <summary>
        /// 当前数据项
        /// </summary>
        public CalendarModel SelectedItem { get; set; }

        /// <summary>
        /// Tri-state check state of the page header, which SelectAll and SelectData keep in step
        /// with DataManageVM.
        /// </summary>
        DataSelectedType _selectedType = DataSelectedType.UnSelect;
        /// <summary>
        /// 数据勾选的类型
        /// </summary>
        public DataSelectedType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        private RelayCommand _selectItemCommand;
        /// <summary>
        /// 选择表数据项
        /// </summary>
        public RelayCommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                {
                    // The command is created lazily once and reused; SelectItem stores the
                    // parameter as the current row, or null when it is not a CalendarModel.
                    _selectItemCommand = new RelayCommand(SelectItem);
                }
                return _selectItemCommand;
            }
        }

        private void SelectItem(object para)
        {
            var item = para as CalendarModel;
            SelectedItem = item;
        }

        private RelayCommand _selectAllCommand;
        /// <summary>
        /// 全选表数据项
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // CanExecute requires a non-null parameter, which SelectAll expects to be this
                    // view model.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }
                return _selectAllCommand;
            }
        }

        private void SelectAll(object para)
        {
            var vm = para as CalendarVM;

            // Clicking select-all clears everything when all rows are selected and selects
            // everything when none are. In the partial state neither branch runs, so no row
            // changes.
            if (vm.SelectedType == DataSelectedType.AllSelect)
            {
                vm.SelectedType = DataSelectedType.UnSelect;
                // Only the rows in Items, the filtered view, are toggled here.
                foreach (var item in vm.Items)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else if (vm.SelectedType == DataSelectedType.UnSelect)
            {
                vm.SelectedType = DataSelectedType.AllSelect;
                foreach (var item in vm.Items)
                {
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
            // The resulting state is copied to the Calendars entry of the data-type list, and the
            // shared header check box is then updated.
            var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Calendars);
            dataModel.SelectedType = vm.SelectedType;
            Common.SelectAllSelecteCtlType();
        }


        private RelayCommand _checkedCommand;
        /// <summary>
        /// 勾选表数据项
        /// </summary>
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
            var item = para as CalendarModel;

            // Flips the clicked row's check state; the parameter is expected to be a
            // CalendarModel.
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }
            else
            {
                item.IsSelected = true;
            }


            var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Calendars);
            // The header state is recomputed from the full list. For example, with 5 rows and 2
            // selected, neither count equals 5, so the state becomes PartSelect.
            var selectCount = Instance.CalendarFilterList.Count(x => x.IsSelected);
            var unSelectCount = Instance.CalendarFilterList.Count(x => x.IsSelected == false);
            var itemCount = Instance.CalendarFilterList.Count;
            // All-selected is tested first, so it wins whenever the selected count equals the
            // total.
            if (selectCount == itemCount)
            {
                dataModel.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelectCount == itemCount)
            {
                dataModel.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                dataModel.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }

            Common.SelectAllSelecteCtlType();
        }


        private RelayCommand _selectionFilterCommand;
        /// <summary>
        /// 筛选类型按钮发生更改
        /// </summary>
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
            // The shown rows are cleared before the parameter is validated, so an empty source
            // still leaves an empty list.
            Items?.Clear();
            var item = para as FilterModel;
            if (item == null || CalendarFilterList == null || CalendarFilterList.Count == 0)
            {
                return;
            }

            // The filter type and search key are read on the UI thread and handed to the
            // background task as values, so later edits to SearchKey do not affect this run.
            string filter = item.FilterType;

            string searchKey = SearchKey;

            Task.Factory.StartNew(() => { OnSelectionFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on the instance, so overlapping filter runs, including
        /// OnTextChangeFilter runs, execute one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    // Filter "0" shows all rows, "1" only deleted rows and "2" only rows not
                    // marked deleted; any other value leaves count at 0.
                    if (filter.Equals("0"))
                    {
                        count = CalendarFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(CalendarFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // These queries are deferred: Count enumerates them here, and the
                        // dispatcher action enumerates them again later when it builds the
                        // collection.
                        var tempItems = CalendarFilterList.Where(x => x.IsDeleted == true);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = CalendarFilterList.Where(x => x.IsDeleted == false);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // A row matches when the lowercased key occurs in any lowercased text field.
                    // The formatted start or end time is compared without lowering, so only the
                    // key is lowercased there.
                    var datas =
                        CalendarFilterList?.Where(x => x.Title.ToLower().Contains(searchKey.ToLower())
                            || TimeHelper.ToStr(x.StartTime).Contains(searchKey.ToLower())
                            || TimeHelper.ToStr(x.EndTime).Contains(searchKey.ToLower())
                            || x.Location.ToLower().Contains(searchKey.ToLower())
                            || x.URL.ToLower().Contains(searchKey.ToLower())
                            || x.Calendar.ToLower().Contains(searchKey.ToLower())
                            || x.Invited.ToLower().Contains(searchKey.ToLower())
                            || x.Note.ToLower().Contains(searchKey.ToLower()));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                }

                // This is queued after the Items assignment on the same dispatcher, so it runs
                // after it, and SelectedItem takes the first row of the new collection.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        // A count of zero swaps in the empty-result view and leaves SelectedItem
                        // unchanged.
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        // A new view is created with this instance as its DataContext, so it binds
                        // to the freshly assigned Items.
                        DataManageVM.Instance.SelectedDataTypeView = new CalendarView() { DataContext = Instance };
                        SelectedItem = Items?.FirstOrDefault();
                    }
                });
            }
            catch (System.Exception ex)
            {
            }
        }


        private RelayCommand _textChangeFilterCommand;
        /// <summary>
        /// 搜索框的内容发生变化
        /// </summary>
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
        /// Same flow as SelectionFilter, but triggered by changes to the search text; the parameter
        /// is the current filter entry.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            Items?.Clear();
            var item = para as FilterModel;
            if (item == null || CalendarFilterList == null || CalendarFilterList.Count == 0)
            {
                return;
            }

            string filter = item.FilterType;

            string searchKey = SearchKey;

            Task.Factory.StartNew(() => { OnTextChangeFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Uses the same steps as OnSelectionFilter and shares its instance lock, so a search run
        /// and a filter-change run never overlap.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = CalendarFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(CalendarFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = CalendarFilterList.Where(x => x.IsDeleted == true);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = CalendarFilterList.Where(x => x.IsDeleted == false);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                }
                else
                {
                    var datas =
                        CalendarFilterList?.Where(x => x.Title.ToLower().Contains(searchKey.ToLower())
                            || TimeHelper.ToStr(x.StartTime).Contains(searchKey.ToLower())
                            || TimeHelper.ToStr(x.EndTime).Contains(searchKey.ToLower())
                            || x.Location.ToLower().Contains(searchKey.ToLower())
                            || x.URL.ToLower().Contains(searchKey.ToLower())
                            || x.Calendar.ToLower().Contains(searchKey.ToLower())
                            || x.Invited.ToLower().Contains(searchKey.ToLower())
                            || x.Note.ToLower().Contains(searchKey.ToLower()));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);

                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<CalendarModel>(tempItems);
                        });
                    }
                }

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new CalendarView() { DataContext = Instance };
                        SelectedItem = Items?.FirstOrDefault();
                    }
                });
            }
            catch (System.Exception ex)
            {
            }
        }


        private RelayCommand _clearSearchKeyCommand;
        /// <summary>
        /// 清空搜索框
        /// </summary>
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
        /// Only empties the key; the list shown is refiltered the next time a filter command runs.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        /// <summary>
        /// 初始化SelectedItemFilter
        /// </summary>
        private void InitFilterList()
        {
            // Rebuilds the list in place when it already exists, so the three entries are not
            // added twice.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }

            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "0",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll")
            });
            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "1",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted")
            });
            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "2",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted")
            });

            // The first entry, "show all", is the initial filter.
            SelectedFilterItem = FiltersItems.First();

            var lang = AppService.Core.IoC.Get<ILanguageService>();
            if (lang != null)
            {
                // Removing the handler before adding it keeps at most one subscription even if
                // this method runs again.
                lang.LanguageChangedEvent -= new System.EventHandler<LanguageChangedEventArgs>(LanguageChangedEventHandler);
                lang.LanguageChangedEvent += new System.EventHandler<LanguageChangedEventArgs>(LanguageChangedEventHandler);
            }
        }

        private void LanguageChangedEventHandler(object sender, AppService.Component.LanguageChangedEventArgs e)
        {
            // Refreshes the shown rows so their bound text is read again after the UI language
            // changes.
            Items.Refresh();//避免删除tips重复刷新
        }
        #endregion
    }
}
