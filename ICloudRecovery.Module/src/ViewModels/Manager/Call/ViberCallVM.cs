/*
 * Drives the Viber call list as one shared instance. ViberCallFilterList holds every call model,
 * and Items holds the subset now shown. Both filter commands clear Items, capture the filter type
 * and SearchKey, and start a background task. That task picks the matching models and posts to the
 * UI thread both the new Items and the view DataManageVM should show. The selection commands keep
 * each model's IsSelected, this VM's SelectedType and the ViberCall entry of
 * DataManageVM.ThreePartDataTypeItems in step, then call Common.SelectAllSelecteCtlType.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Call;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Presentations;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.Manager.Call
{
    public class ViberCallVM : ViewModelBase
    {
        /// <summary>
        /// 对象
        /// </summary>
        private static ViberCallVM _instance;

        /// <summary>
        /// 锁对象
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// 单例
        /// </summary>
        public static ViberCallVM Instance
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check stops two racing threads from each creating one.
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViberCallVM();
                            // InitFilterList reads Instance, which works here because _instance is
                            // already assigned. The nested get passes the outer null check, and
                            // the Monitor lock is re-entrant for this thread anyway.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        public bool HasDeleteData => false;

        public bool CanPrintData => false;

        /// <summary>
        /// uuid is the backup UUID that _isRegistered was last computed for, so the limit check is
        /// redone only when the selected backup changes.
        /// </summary>
        private string uuid;
        private bool _isRegistered;
        public bool IsRegistered
        {
            get
            {
                // In IMBackupRestore mode the getter reports registered without consulting the
                // helper.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                else
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    var ret = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    // These lines flip the cached flag to equal ret, for example from cached false
                    // to true when ret is true. The getter raises no change notification.
                    if (_isRegistered != ret)
                    {
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }
            set
            {
                // Clearing uuid makes the next get recompute through isRegDeviceLimit, unless the
                // current backup UUID is itself null. So a value set here only lasts until that
                // read.
                uuid = null;
                // Setting the same value again raises no notification.
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        /// <summary>
        /// 是否解析完成
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// This holds the three options built by InitFilterList: FilterType "0" shows all, "1"
        /// shows deleted calls and "2" shows existing ones.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// 搜索框
        /// </summary>
        private string _searchKey = string.Empty;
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
        /// 当前在展开详情的项
        /// </summary>
        public ViberCallModel SelectedItem { get; set; }

        /// <summary>
        /// 所选的类型
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        /// <summary>
        /// 异步解析，数据缓存
        /// </summary>
        public List<ViberCallModel> ViberCallFilterList { get; set; } = new List<ViberCallModel>();

        /// <summary>
        /// 状态栏数据
        /// </summary>
        public ObservableCollection<ViberCallModel> Items { get; set; } = new ObservableCollection<ViberCallModel>();

        #region 命令

        /// <summary>
        /// 选择
        /// </summary>
        private RelayCommand _setDataCheckedCommand;
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    // SelectItem only records which model has its detail open and raises no change
                    // notification.
                    _setDataCheckedCommand = new RelayCommand(SelectItem);
                }
                return _setDataCheckedCommand;
            }
        }

        private void SelectItem(object para)
        {
            var model = para as ViberCallModel;
            SelectedItem = model;
        }

        /// <summary>
        /// 全选
        /// </summary>
        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // The command runs only with a non-null parameter, and SelectAll expects this
                    // VM itself as that parameter.
                    _selectAllCommand = new RelayCommand(SelectAll, (o) => (o != null));
                }
                return _selectAllCommand;
            }
        }

        private void SelectAll(object para)
        {
            var model = para as ViberCallVM;
            // The toggle works on the whole ViberCallFilterList, not on Items. Models hidden by
            // the current filter or search are selected or cleared too. AllSelect goes to
            // UnSelect, while PartSelect or UnSelect goes to AllSelect.
            if (model.SelectedType == DataSelectedType.AllSelect)
            {
                model.SelectedType = DataSelectedType.UnSelect;
                foreach (var thread in model.ViberCallFilterList)
                {
                    if (thread != null) thread.IsSelected = false;
                }
            }
            else if (model.SelectedType == DataSelectedType.PartSelect || model.SelectedType == DataSelectedType.UnSelect)
            {
                model.SelectedType = DataSelectedType.AllSelect;
                foreach (var thread in model.ViberCallFilterList)
                {
                    if (thread != null) thread.IsSelected = true;
                }
            }

            // This step needs ThreePartDataTypeItems to contain an entry whose SwitchType is
            // ViberCall, because the result of FirstOrDefault is dereferenced without a check.
            var ctrlData = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.ViberCall);

            ctrlData.SelectedType = model.SelectedType;
            // After both states are updated, the shared select-all control is refreshed from them.
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 选择
        /// </summary>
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
            var model = para as ViberCallModel;
            // The clicked model's selection is flipped before the tri-state is recounted.
            model.IsSelected = !model.IsSelected ? true : false;

            var step = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.ViberCall);
            // The counts cover all of ViberCallFilterList. With 5 models: 5 selected gives
            // AllSelect, 0 selected gives UnSelect, and 2 selected gives PartSelect. An empty list
            // gives 0 == 0 on the first test, so it becomes AllSelect.
            int isSelected = ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.ViberCallFilterList.Where(x => x.IsSelected == true).Count();
            int unSelected = ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.ViberCallFilterList.Where(x => x.IsSelected == false).Count();
            int count = ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.ViberCallFilterList.Count;
            if (isSelected == count)
            {
                step.SelectedType = DataSelectedType.AllSelect;
                ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelected == count)
            {
                step.SelectedType = DataSelectedType.UnSelect;
                ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                step.SelectedType = DataSelectedType.PartSelect;
                ICloudRecovery.Module.ViewModels.Manager.Call.ViberCallVM.Instance.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 过滤筛选
        /// </summary>
        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, (o) => (o != null));
                }
                return _selectionFilterCommand;
            }
        }

        private void SelectionFilter(object para)
        {
            var model = para as FilterModel;
            // Items is cleared at once on the calling thread. An early return therefore leaves the
            // list empty.
            Items?.Clear();

            if (model == null || ViberCallFilterList == null || ViberCallFilterList.Count == 0)
            {
                return;
            }

            // The filter type and search key are captured now, so the background task uses them as
            // they were when the command ran, not later edits.
            string filter = model.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }


        /// <summary>
        /// Synchronized locks on this instance, and OnTextChangeFilter takes the same lock.
        /// Overlapping filter runs of either kind therefore run one after another.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Exceptions while querying or counting are swallowed, leaving Items cleared and the
            // view unchanged. The dispatcher callbacks run later, outside this try.
            try
            {
                var count = 0;
                // With no search key, only the IsDeleted filter applies. A FilterType other than
                // "0", "1" or "2" leaves count at 0 and Items empty, which then shows the
                // no-result view.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ViberCallFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(ViberCallFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // tempItems is a deferred query. Count() runs it here, and the dispatcher
                        // lambda runs it again over ViberCallFilterList when building the
                        // collection.
                        var tempItems = ViberCallFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ViberCallFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // This is a case-insensitive substring match on name, number, call type and
                    // duration. For example, the key "Out" becomes "out" and matches a CallType of
                    // "Outgoing". The date text from TimeHelper.ToStr is compared without being
                    // lowercased.
                    var datas = ViberCallFilterList.Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                         x.Number.ToLower().Contains(searchKey.ToLower()) || TimeHelper.ToStr(x.DateTime).Contains(searchKey.ToLower())
                           || x.CallType.ToLower().Contains(searchKey.ToLower()) || x.Duration.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                }

                // This is posted after the Items update, so the view is chosen once Items is in
                // place. A count of 0 shows SearchWithNoResult bound to this VM; otherwise a new
                // ViberCallView is shown.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new ViberCallView();
                    }
                });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 输入文字过滤筛选
        /// </summary>
        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, (o) => (o != null));
                }
                return _textChangeFilterCommand;
            }
        }

        /// <summary>
        /// This follows the same flow as SelectionFilter but is reached from search text input.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var model = para as FilterModel;
            Items?.Clear();
            if (model == null || ViberCallFilterList == null || ViberCallFilterList.Count == 0)
            {
                return;
            }

            string filter = model.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// This runs the same selection as OnSelectionFilter under the same instance lock.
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
                        count = ViberCallFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(ViberCallFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = ViberCallFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ViberCallFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // This uses the same match rule as the selection filter: lowercased name,
                    // number, type and duration, plus the date string as formatted.
                    var datas = ViberCallFilterList.Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                          x.Number.ToLower().Contains(searchKey.ToLower()) || TimeHelper.ToStr(x.DateTime).Contains(searchKey.ToLower())
                            || x.CallType.ToLower().Contains(searchKey.ToLower()) || x.Duration.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ViberCallModel>(tempItems);
                        });
                    }
                }

                // The view is chosen from count exactly as in OnSelectionFilter.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new ViberCallView();
                    }
                });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 清空搜索关键字
        /// </summary>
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
            // Only the key is cleared here; no filter run is started.
            SearchKey = string.Empty;
        }
        #endregion

        #region 方法

        /// <summary>
        /// 状态栏数据初始化
        /// </summary>
        private void InitFilterList()
        {
            // The options are rebuilt in place, so calling this again does not add duplicate
            // entries.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Show-all is the default selection.
            SelectedFilterItem = FiltersItems.First();
        }

        #endregion
    }
}
