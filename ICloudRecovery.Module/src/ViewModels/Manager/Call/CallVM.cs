/*
 * Holds the call-history list as a singleton view model. CallFilterList is the full record set,
 * and Items is the subset shown after the deleted/existing filter, the phone-number filter and the
 * search key are applied. Filter commands clear Items, copy the current filter values and run the
 * filtering on a thread-pool task. That task posts the new Items, and a choice between the call
 * list view and an empty-search page, back to the WPF dispatcher. Check commands toggle IsSelected
 * on the CallModel records and derive a tri-state select-all value, which is mirrored onto the
 * call-history entry of DataManageVM; the filter lists are built once, when Instance first creates
 * the object.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Views.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using System.Windows;
using AppService.Component;
using System.ComponentModel.Composition;

namespace ICloudRecovery.Module.ViewModels.Manager.Call
{
	public class CallVM : ViewModelBase
	{
        #region 项目属性
        /// <summary>
        /// Full set of call records the filters read from. The selection state lives on these
        /// CallModel objects, and Items is built from the same objects, so a checked record stays
        /// checked when Items is rebuilt.
        /// </summary>
        public List<CallModel> CallFilterList { get; set; } = new List<CallModel>();
        /// <summary>
        /// Displayed subset. The filter methods replace this object on the UI thread instead of
        /// adding to it, and its setter raises no change notification.
        /// </summary>
        public BindableCollection<CallModel> Items { get; set; } = new BindableCollection<CallModel>();
        private static CallVM _instance;
        /// <summary>
        /// Tri-state select-all value for the whole call list, kept in step with the checked
        /// records by SelectAll and SelectData.
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        private string _searchKey = string.Empty;
        /// <summary>
        /// Backup UUID for which _isRegistered was last looked up; null makes the next IsRegistered
        /// read query again.
        /// </summary>
        private string uuid;
        private bool _isRegistered;
        #endregion 项目属性

        #region 单例实现
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the object exists, and the
        /// inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static CallVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new CallVM();
                            // InitFilterList runs after _instance is assigned, so its reads of
                            // Instance return this same object without re-entering creation.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Lock object used only for the one-time creation in Instance.
        /// </summary>
        private static readonly object _lockObj = new object();
        #endregion 单例实现

        #region 方法
        /// <summary>
        /// 是否允许添加到删除列表.
        /// </summary>
        public bool HasDeleteData
        {
            get { return true; }
        }

        /// <summary>
        /// 是否允许打印.
        /// </summary>
        public bool CanPrintData { get { return false; } }
        #endregion 方法

        #region 属性

        /// <summary>
        /// 备份是否已注册
        /// </summary>
        public bool IsRegistered
        {
            // Cached per backup: when the UUID from DataSelectVM matches the one last checked, the
            // stored flag is returned without calling the helper.
            get
            {
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                // A different or first backup UUID is remembered and then looked up through
                // ICR_RegisterLimitHelper.isRegDeviceLimit.
                uuid = DataSelectVM.Instance.iTunesBackupUUID;
                var t = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                // Flipping only when the two differ leaves _isRegistered equal to t; for example,
                // a stored false and a result of true gives true. The getter raises no
                // PropertyChanged for this change.
                if (_isRegistered != t)
                {
                    _isRegistered = !_isRegistered;
                }
                return _isRegistered;
            }

            set
            {
                // Clearing the cached UUID makes the next read query the helper again, and that
                // result replaces the value set here, unless the current backup UUID is null as
                // well.
                uuid = null;
                // Equal values return early, so PropertyChanged is raised only on a real change.
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        /// <summary>
        /// 数据是否已经分析完毕.
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// 右上角列表过滤数据源
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// 当逃过滤条件.
        /// </summary>
        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// 工具选栏， 搜索关键字.
        /// </summary>
        public string SearchKey
        {
            get
            {
                return _searchKey;
            }

            set
            {
                // Setting the key does not refilter anything; the list changes only when one of
                // the filter commands runs.
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// 左方电话过滤
        /// </summary>
        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        /// <summary>
        /// 当前选择.
        /// </summary>
        public CallModel SelectedItem { get; set; }

        /// <summary>
        /// 筛选选项.
        /// </summary>
        public DataSelectedType SelectedType
        {
            get
            {
                return _selectedType;
            }

            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        /// <summary>
        /// Current phone-number filter. FiterType "0" means all numbers, and any other type keeps
        /// only records whose Data.belong contains FiterStr. SelectionFilter and TextChangeFilter
        /// read it without a null check, so InitFilterList must have set it first.
        /// </summary>
        public NumberFilterModel NumberSelectedFilter { get; set; }
        #endregion 属性


        #region 命令

        private RelayCommand _setDataCheckedCommand;
        /// <summary>
        /// 设置data数据选中状态命令
        /// </summary>
        public RelayCommand SetDataCheckedCommand
        {
            // Created on first read and then reused, like the other commands here.
            get { return _setDataCheckedCommand ?? (_setDataCheckedCommand = new RelayCommand(p => SelectItem(p))); }
        }

        private void SelectItem(object para)
        {
            CallModel item = para as CallModel;
            // Only records the item as the current one and leaves its checked state alone; a
            // parameter that is not a CallModel sets SelectedItem to null.
            SelectedItem = item;
        }

        private RelayCommand _selectAllCommand;
        /// <summary>
        /// 全选命令.
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                // Can execute only with a non-null parameter, which SelectAll expects to be a
                // CallVM.
                return _selectAllCommand ?? (_selectAllCommand = new RelayCommand(p => SelectAll(p), o => o != null));
            }
        }

        private void SelectAll(Object para)
        {
            CallVM vmodel = para as CallVM;
            // Cycles the tri-state: AllSelect unchecks every record, while UnSelect or PartSelect
            // checks every record. Null entries in the list are skipped.
            if (vmodel.SelectedType == DataSelectedType.AllSelect)
            {
                vmodel.SelectedType = DataSelectedType.UnSelect;
                foreach (var item in vmodel.CallFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else if (vmodel.SelectedType == DataSelectedType.UnSelect || vmodel.SelectedType == DataSelectedType.PartSelect)
            {
                vmodel.SelectedType = DataSelectedType.AllSelect;
                foreach (var item in vmodel.CallFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
            // Mirrors the new state onto the call-history entry of DataManageVM's type list, which
            // has to contain such an entry, then asks Common to refresh the overall select-all
            // state.
            DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.CallHistory).FirstOrDefault().SelectedType = vmodel.SelectedType;
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _checkedCommand;
        /// <summary>
        /// Check-box command for one record; it has no CanExecute, and SelectData expects a
        /// CallModel parameter.
        /// </summary>
        public RelayCommand CheckedCommand
        {
            get
            {
                return _checkedCommand ?? (_checkedCommand = new RelayCommand(p => SelectData(p)));} }

        private void SelectData(object para)
        {
            CallModel item = para as CallModel;
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }
            else
            {
                item.IsSelected = true;
            }
            var allType = DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.CallHistory).FirstOrDefault();
            // Counts run over CallFilterList, not Items, so records hidden by a filter still
            // count. Example: 5 records with 3 checked gives acount 3, ucount 2 and all 5, so the
            // state becomes PartSelect.
            int acount = Instance.CallFilterList.Where(x => x.IsSelected == true).Count();
            int ucount = Instance.CallFilterList.Where(x => x.IsSelected == false).Count();
            int all = Instance.CallFilterList.Count;
            // With an empty list, acount and all are both 0, so this first branch wins and the
            // state becomes AllSelect.
            if (acount == all)
            {
                allType.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (ucount == all)
            {
                allType.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                allType.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectionFilterCommand;
        /// <summary>
        /// 筛选命令.
        /// </summary>
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                return _selectionFilterCommand ?? (_selectionFilterCommand = new RelayCommand(p => this.SelectionFilter(p), o => o != null));
            }
        }

        private void SelectionFilter(Object para)
        {
            FilterModel item = para as FilterModel;
            // The chosen deleted/existing filter is stored here, and SelectNumberFilter reads it
            // back later.
            SelectedFilterItem = item;
            if (Items != null)
            {
                // Items is emptied at once on the calling thread, so the old rows disappear even
                // when the early return below runs.
                Items.Clear();
            }

            if (item == null || CallFilterList == null || CallFilterList.Count == 0)
            {
                return;
            }

            // Filter values are copied into locals before the task starts, so later edits to
            // SearchKey or the selected filters do not change this run.
            var filter = item.FilterType;
            var filterNumber = NumberSelectedFilter.FiterStr;
            var simFilterType = NumberSelectedFilter.FiterType;
            var searchKey = SearchKey;
            // Filtering runs on a thread-pool task; PreferFairness only hints that tasks queued
            // earlier should run first.
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }


        /// <summary>
        /// Synchronized locks on this instance for the whole call. Overlapping filter tasks
        /// therefore run one after another, and their dispatcher posts are queued in that same
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string filterNumber, string simFilterType, string searchKey)
        {
            try
            {
                int count = 0;
                // Without a search key, simFilterType "0" means no number filter. The filter code
                // then picks all ("0"), deleted ("1") or existing ("2") records, matching the
                // FilterType values built in InitFilterList.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            // The count is taken here on the worker thread, while Items itself is
                            // replaced later on the UI thread.
                            count = CallFilterList.Count;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(CallFilterList);
                            });
                            
                        }
                        else if (filter.Equals("1"))
                        {
                            // tempItems is a lazy LINQ query. It is enumerated once for the count
                            // and again when the dispatcher builds the new collection, and each
                            // run reads CallFilterList as it is at that moment.
                            var tempItems = CallFilterList.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                            
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = CallFilterList.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                    else
                    {
                        // Any number-filter type other than "0" first keeps records whose
                        // Data.belong contains FiterStr, then the deleted/existing filter is
                        // applied on top.
                        var datas = CallFilterList.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = datas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                    }

                }
                else
                {
                    // The key is lowercased and matched as a substring against the lowercased
                    // name, number, call type, location and duration. The date is matched on its
                    // ToStr() text without lowercasing that side. Example: the key "Home" becomes
                    // "home" and matches a Location of "HOME".
                    var datas = CallFilterList.Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                        x.Number.ToLower().Contains(searchKey.ToLower()) ||
                        x.DateTime.ToStr().Contains(searchKey.ToLower()) ||
                        x.CallType.ToLower().Contains(searchKey.ToLower()) ||
                        x.Location.ToLower().Contains(searchKey.ToLower()) ||
                        x.Duration.ToLower().Contains(searchKey.ToLower()));
                    // The number filter and the deleted/existing filter then narrow the search
                    // matches, as in the branch without a key.
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = datas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                    else
                    {
                        var extentDatas = datas.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                }
                // Posted after the Items update, so at equal dispatcher priority the new Items are
                // set before the view is swapped. A count of 0, which also results from a filter
                // code other than "0", "1" or "2", shows the empty-search page bound to Instance;
                // otherwise a new CallView is created.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult { DataContext = Instance };
                        return;
                    }
                    DataManageVM.Instance.SelectedDataTypeView = new CallView();
                });
            }
            catch (Exception ex)
            {
            }
        }

        private RelayCommand _selectNumberFilterCommand;
        /// <summary>
        /// 筛选数量命令.
        /// </summary>
        public RelayCommand SelectNumberFilterCommand
        {
            get
            {
                return _selectNumberFilterCommand ?? (_selectNumberFilterCommand = new RelayCommand(p => this.SelectNumberFilter(p)));
            }
        }

        private void SelectNumberFilter(Object para)
        {
            NumberFilterModel item = para as NumberFilterModel;
            if (Items != null)
            {
                Items.Clear();
            }

            if (item == null || CallFilterList == null || CallFilterList.Count == 0)
            {
                return;
            }

            // The deleted/existing filter comes from the stored SelectedFilterItem, and the number
            // filter comes from the clicked item. NumberSelectedFilter is not updated here, so the
            // other two commands keep using the stored one.
            var filter = SelectedFilterItem.FilterType;
            var filterNumber = item.FiterStr;
            var simFilterType = item.FiterType;
            var searchKey = SearchKey;
            // Runs the same OnSelectionFilter path as SelectionFilter.
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        private RelayCommand _textChangeFilterCommand;
        /// <summary>
        /// 筛选命令.
        /// </summary>
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                // Can execute only with a non-null parameter, which TextChangeFilter treats as a
                // FilterModel.
                return _textChangeFilterCommand ?? (_textChangeFilterCommand = new RelayCommand(p => this.TextChangeFilter(p), o => o != null));
            }
        }

        /// <summary>
        /// Same steps as SelectionFilter, except that SelectedFilterItem is left as it is and
        /// OnTextChangeFilter does the work.
        /// </summary>
        private void TextChangeFilter(Object para)
        {
            FilterModel item = para as FilterModel;
            if (Items != null)
            {
                Items.Clear();
            }

            if (item == null || CallFilterList == null || CallFilterList.Count == 0)
            {
                return;
            }

            var filter = item.FilterType;
            var filterNumber = NumberSelectedFilter.FiterStr;
            var simFilterType = NumberSelectedFilter.FiterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same filtering as OnSelectionFilter, branch for branch. It is also synchronized on this
        /// instance, so a text-change run and a selection run never overlap.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string filterNumber, string simFilterType, string searchKey)
        {
            try
            {
                int count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = CallFilterList.Count;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(CallFilterList);
                            });

                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = CallFilterList.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = CallFilterList.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                    else
                    {
                        var datas = CallFilterList.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = datas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                    }

                }
                else
                {
                    // Same case-insensitive search across the six fields as in OnSelectionFilter.
                    var datas = CallFilterList.Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                        x.Number.ToLower().Contains(searchKey.ToLower()) || 
                        x.DateTime.ToStr().Contains(searchKey.ToLower())||
                        x.CallType.ToLower().Contains(searchKey.ToLower()) ||
                        x.Location.ToLower().Contains(searchKey.ToLower()) ||
                        x.Duration.ToLower().Contains(searchKey.ToLower()));
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = datas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                    else
                    {
                        var extentDatas = datas.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems?.Count() ?? 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new BindableCollection<CallModel>(tempItems);
                            });

                        }
                    }
                }
                // Same view choice as in OnSelectionFilter: the empty-search page when nothing
                // matched, otherwise a new CallView.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult { DataContext = Instance };
                        return;
                    }
                    DataManageVM.Instance.SelectedDataTypeView = new CallView();
                });
            }
            catch (Exception ex)
            {
            }
        }

        private RelayCommand _clearSearchKeyCommand;
        /// <summary>
        /// 清空搜索关键字命令.
        /// </summary>
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                return _clearSearchKeyCommand ?? (_clearSearchKeyCommand = new RelayCommand(p => this.ClearSearchKey(p)));
            }
        }

        private void ClearSearchKey(Object para)
        {
            // Only raises SearchKey's change notification; the list is refiltered when a filter
            // command runs next.
            SearchKey = "";
        }
        #endregion 命令


        #region 初始化
        /// <summary>
        /// Public, but the filter lists are filled only when the object is created through
        /// Instance.
        /// </summary>
        public CallVM()
        {
        }

        /// <summary>
        /// 实例化过滤器.
        /// </summary>
        private void InitFilterList()
        {
            // Existing lists are cleared and reused, so a second call rebuilds the same entries
            // without duplicates.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }

            // FilterType codes "0", "1" and "2" are the values the two filter methods test for
            // all, deleted and existing records; the display names come from localized strings.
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
            // The first entry, "0", is the default, so the first filter run shows every record.
            Instance.SelectedFilterItem = FiltersItems.First();



            if (Instance.NumberFiltersItems == null)
            {
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            }
            else
            {
                Instance.NumberFiltersItems.Clear();
            }

            // Only one number entry is built here, with type "0" for no number filtering. Its
            // FiterStr holds display text, which the filters ignore while the type is "0".
            Instance.NumberFiltersItems.Add(new NumberFilterModel
            {
                FiterType = "0",
                FiterStr = Components.LanSer.GetString("ICR_ListView_filter_AllPhone")
            });
            // Set before any filter command can run, because SelectionFilter and TextChangeFilter
            // read NumberSelectedFilter's fields directly.
            Instance.NumberSelectedFilter = NumberFiltersItems.First();

            SelectedFilterItem = FiltersItems.First();
        }
        #endregion 初始化
    }
}
