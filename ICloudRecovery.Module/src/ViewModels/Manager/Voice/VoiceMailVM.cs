/*
 * Holds the state of the voicemail list screen in a lazily created singleton. VoiceMailFilterList
 * is the full source, and Items is the subset on display, which the filter and search commands
 * rebuild. Those commands clear Items on the calling thread and do the filtering on a worker task.
 * They then post the new collection back through the WPF dispatcher and switch DataManageVM's
 * current view to a no-result view or to VoiceMailView, depending on the match count. The checkbox
 * and select-all commands keep each model's IsSelected, this view model's tri-state SelectedType
 * and the Voicemails entry in DataManageVM.DataTypeItems in step, then call
 * Common.SelectAllSelecteCtlType.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Call;
using ICloudRecovery.Module.Views.Manager.Voice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TS.UI.Presentations;
using System.Windows;
using System.Collections.ObjectModel;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.Manager.Voice
{
    public class VoiceMailVM : ViewModelBase
    {
        /// <summary>
        /// Serializes the first creation of _instance in the double-checked Instance getter; later
        /// reads skip the lock once _instance is set.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static VoiceMailVM _instance;
        public static VoiceMailVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new VoiceMailVM();
                            // _instance is assigned before InitFilterList runs because
                            // InitFilterList reads Instance; run earlier, that read would find
                            // _instance null and enter this creation path again, since the lock is
                            // reentrant for the same thread.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }
        #region Action
        /// <summary>
        /// Has DeleteData Action
        /// </summary>
        public bool HasDeleteData { get { return false; } }

        /// <summary>
        /// Can Print Data Action
        /// </summary>
        public bool CanPrintData { get { return false; } }

        /// <summary>
        /// 是否注册
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                // The cached _isRegistered is reused as long as the backup UUID read from
                // DataSelectVM is the one it was last computed for.
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                else
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    // On a new UUID, _isRegistered is flipped only when it differs from
                    // ICR_RegisterLimitHelper.isRegDeviceLimit, so it ends up equal to that
                    // result; the getter raises no change notification for this.
                    if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        _isRegistered = !_isRegistered;
                    }
                    return _isRegistered;
                }
            }
            set
            {
                // Clearing uuid makes the next get query the helper again, so a value set here is
                // read back only until then, unless the backup UUID is itself null, in which case
                // the cached value is returned.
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
        /// Backup UUID that _isRegistered was last computed for; the setter resets it to null.
        /// </summary>
        string uuid;
        bool _isRegistered;
        /// <summary>
        /// 是否分析完成
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }

        #endregion

        #region PhotoFilter
        /// <summary>
        /// InitFilterList fills this with three entries whose FilterType is "0", "1" or "2".
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// InitFilterList sets this to the first entry, FilterType "0"; it raises no change
        /// notification.
        /// </summary>
        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// Full voicemail source that every filter, search and selection count reads; Items is
        /// rebuilt from it.
        /// </summary>
        public List<VoiceMailModel> VoiceMailFilterList { get; set; } = new List<VoiceMailModel>();

        /// <summary>
        /// Displayed subset; filter runs replace this instance through the dispatcher instead of
        /// editing it, apart from the Clear before each run.
        /// </summary>
        public ObservableCollection<VoiceMailModel> Items { get; set; } = new ObservableCollection<VoiceMailModel>();

        private string _searchKey = string.Empty;
        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                // Setting the key only notifies the binding; nothing is refiltered until a filter
                // or search command executes.
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        private RelayCommand _setDataCheckedCommand;

        /// <summary>
        /// 选中一个item命令
        /// </summary>
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    _setDataCheckedCommand = new RelayCommand(SelectItem);
                }
                return _setDataCheckedCommand;
            }
        }

        /// <summary>
        /// 选中一个item 方法
        /// </summary>
        /// <param name="para"></param>
        void SelectItem(object para)
        {

            // A parameter that is not a VoiceMailModel sets SelectedItem to null.
            VoiceMailModel dv = para as VoiceMailModel;
            SelectedItem = dv;
        }

        #region call history properties


        public VoiceMailModel SelectedItem { get; set; }


        /// <summary>
        /// Tri-state of the select-all checkbox, recomputed from the item flags by SetDataChecked
        /// and toggled by SelectAll.
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        /// <summary>
        /// 全选按钮的选中状态
        /// </summary>
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }


        private RelayCommand _selectAllCommand;

        /// <summary>
        /// 全选按钮command
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // CanExecute is false for a null parameter, so SelectAll runs only when the
                    // view passes an argument, which it treats as the VoiceMailVM whose list is
                    // toggled.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }

                return _selectAllCommand;
            }
        }

        /// <summary>
        /// 全选按钮 方法
        /// </summary>
        /// <param name="para"></param>
        private void SelectAll(object para)
        {
            VoiceMailVM avm = para as VoiceMailVM;

            // AllSelect turns into UnSelect and clears every item, and UnSelect turns into
            // AllSelect and checks every item; from PartSelect neither branch runs, so the items
            // keep their flags.
            if (avm.SelectedType == DataSelectedType.AllSelect)
            {
                avm.SelectedType = DataSelectedType.UnSelect;
                foreach (VoiceMailModel fm in avm.VoiceMailFilterList)
                {
                    // Null entries in the source list are skipped rather than toggled.
                    if (fm != null)
                    {
                        fm.IsSelected = false;
                    }
                }


            }
            else if ((avm.SelectedType == DataSelectedType.UnSelect))
            {
                avm.SelectedType = DataSelectedType.AllSelect;
                foreach (VoiceMailModel fm in avm.VoiceMailFilterList)
                {
                    if (fm != null)
                    {
                        fm.IsSelected = true;
                    }
                }
            }
            // The resulting state is copied onto the Voicemails entry of
            // DataManageVM.DataTypeItems so that entry matches this checkbox.
            DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Voicemails).SelectedType = avm.SelectedType;

            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _checkedCommand;

        /// <summary>
        /// 一个复选框选中时的command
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

        /// <summary>
        /// 一个复选框选中时的 方法
        /// </summary>
        /// <param name="para"></param>
        private void SelectData(object para)
        {
            VoiceMailModel pm = para as VoiceMailModel;
            // The model's IsSelected is toggled here. SelectedItem follows it, pointing at the
            // model when checked and cleared when unchecked, and then the tri-state is recomputed.
            if (pm.IsSelected)
            {
                pm.IsSelected = false;
                SelectedItem = null;
            }
            else
            {
                pm.IsSelected = true;
                SelectedItem = pm;
            }
            SetDataChecked();
        }

        /// <summary>
        /// Recomputes the tri-state from VoiceMailFilterList through the singleton instead of this,
        /// and writes the same value to the Voicemails DataModel and to SelectedType.
        /// </summary>
        public void SetDataChecked()
        {

            //统计数据
            DataModel dm = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Voicemails);
            int selectedCount = Instance.VoiceMailFilterList.Count(x => x.IsSelected);
            int unSelectCount = Instance.VoiceMailFilterList.Count(x => !x.IsSelected);
            int totolCount = Instance.VoiceMailFilterList.Count;
            // Example: with 5 items and 2 selected, neither count equals 5, so the state is
            // PartSelect. An empty list gives 0 == 0 here, so it reports AllSelect.
            if (selectedCount == totolCount)
            {
                dm.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;

            }
            else if (unSelectCount == totolCount)
            {
                dm.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;

            }
            else
            {
                dm.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectionFilterCommand;

        /// <summary>
        /// 录音筛选按钮Command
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

        /// <summary>
        /// 录音筛选按钮方法
        /// </summary>
        /// <param name="para"></param>
        private void SelectionFilter(object para)
        {
            FilterModel filterModel = para as FilterModel;

            // Items is cleared before the checks, so an early return leaves the list empty and the
            // current view unchanged.
            Items?.Clear();

            if (filterModel == null || VoiceMailFilterList == null || VoiceMailFilterList.Count == 0)
            {
                return;
            }
            // Filter type and search key are copied into locals now, so the worker sees the values
            // present when the command fired.
            string filter = filterModel.FilterType;
            string searchKey = SearchKey;
            // Filtering runs on a thread-pool task; PreferFairness asks the scheduler to start
            // such tasks roughly in the order they were queued.
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);

        }

        /// <summary>
        /// Synchronized locks on this instance, so runs started by repeated clicks execute one
        /// after another and queue their dispatcher posts in that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Exceptions thrown on the worker while filtering are caught and dropped; code inside
            // the dispatcher callbacks runs later, outside this try.
            try
            {
                int count = 0;

                // Without a search key, filter "0" shows every item, "1" only items with IsDeleted
                // true and "2" only items with IsDeleted false.
                if (string.IsNullOrEmpty(searchKey))
                {

                    if (filter.Equals("0"))
                    {
                        count = VoiceMailFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(VoiceMailFilterList);

                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // tempItems is a deferred query: Count() evaluates it here on the worker,
                        // and it is evaluated again on the UI thread when the collection is built.
                        var tempItems = VoiceMailFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = VoiceMailFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // With a search key, an item matches when its Sender, its DateTime as text or
                    // its Duration contains the key, with both sides lowercased; for example, key
                    // "MOM" matches sender "Mom Cell". The three filter types then narrow datas as
                    // above.
                    var datas = VoiceMailFilterList.Where(
                    x => x.Sender.ToLower().Contains(searchKey.ToLower()) ||
                    x.DateTime.ToString().ToLower().Contains(searchKey.ToLower()) || x.Duration.ToLower().Contains(searchKey.ToLower())
                    );

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(datas);

                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                }

                // A filter type other than "0", "1" or "2" leaves count at 0 and Items unassigned,
                // so the no-result view is shown.
                Application.Current.Dispatcher.InvokeAsync(() =>
                 {
                     if (count == 0)
                     {
                         DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult()
                         {
                             DataContext = Instance
                         };
                     }
                     else
                     {
                         DataManageVM.Instance.SelectedDataTypeView = new VoiceMailView();
                     }
                 });

            }
            catch (Exception)
            {

            }

        }

        private RelayCommand _textChangeFilterCommand;

        /// <summary>
        /// 语音信箱搜索关键字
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
        /// 语音信箱搜索关键字方法
        /// </summary>
        /// <param name="para"></param>
        private void TextChangeFilter(object para)
        {
            // Same flow as SelectionFilter; only the worker method it starts differs.
            FilterModel filterModel = para as FilterModel;

            Items?.Clear();

            if (filterModel == null || VoiceMailFilterList == null || VoiceMailFilterList.Count == 0)
            {
                return;
            }
            string filter = filterModel.FilterType;
            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same branches as OnSelectionFilter, except that the search branch reads the SearchKey
        /// property whenever the deferred query is evaluated and formats DateTime with ToStr(null);
        /// the searchKey argument only decides which branch runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                int count = 0;

                if (string.IsNullOrEmpty(searchKey))
                {

                    if (filter.Equals("0"))
                    {
                        count = VoiceMailFilterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(VoiceMailFilterList);

                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = VoiceMailFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = VoiceMailFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                }
                else
                {
                    var datas = VoiceMailFilterList.Where(
                    x => x.Sender.ToLower().Contains(SearchKey.ToLower()) || x.DateTime.ToStr(null).ToLower().Contains(SearchKey.ToLower()) ||
                    x.Duration.ToLower().Contains(SearchKey.ToLower()));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(datas);

                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<VoiceMailModel>(tempItems);
                        });
                    }
                }

                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult()
                        {
                            DataContext = Instance
                        };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new VoiceMailView();
                    }
                });

            }
            catch (Exception)
            {

            }

        }


        private RelayCommand _clearSearchKeyCommand;

        /// <summary>
        /// 清除按钮 命令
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
        /// 清除按钮 方法
        /// </summary>
        /// <param name="para"></param>
        private void ClearSearchKey(object para)
        {
            // Only empties the key; Items keeps its current contents until a filter or search
            // command runs.
            SearchKey = string.Empty;
        }

        #endregion

        #region 其他方法
        /// <summary>
        /// 初始化 全部，已删除，为删除
        /// </summary>
        void InitFilterList()
        {
            // Runs during singleton creation; clearing an existing list keeps repeated calls at
            // exactly three entries.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            // FilterType is the code the filter methods compare: "0" for all items, "1" for
            // deleted items, "2" for existing items. The display names come from localized
            // strings.
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = LanSer.GetString("ICR_ListView_filter_ShowExisted") });

            SelectedFilterItem = FiltersItems.First();
        }


        #endregion
        #endregion
    }
}
