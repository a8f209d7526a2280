/*
 * Holds the one shared view model for the FaceTime call list. All records live in
 * FaceTimeFilterList, and the shown subset lives in Items. Checkbox commands flip IsSelected on
 * records, work out AllSelect, PartSelect or UnSelect from counts over the whole list, and copy
 * that state to the FaceTime entry in DataManageVM. Filter commands clear Items, copy the status
 * code, number filter and search key, then run a locked filter on a background task. That task
 * posts the new Items, and after them FaceTimeView or SearchWithNoResult, through the dispatcher.
 * Instance builds the filter lists right after construction, so a status filter and a number
 * filter are already selected before any filter command reads them.
 */
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Call;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Call
{
    /// <summary>
    /// Used through Instance. The selection and filter code reads Instance instead of this, which
    /// is the same object once Instance has returned.
    /// </summary>
    public class FaceTimeVM : AppService.VVM.ViewModelBase
    {
        /// <summary>
        /// Guards the first creation of _instance inside Instance.
        /// </summary>
        private static readonly object _lockObj = new object();

        private static FaceTimeVM _instance;

        /// <summary>
        /// All FaceTime records. Selection counts and every filter run start from this list, and
        /// filtering never replaces it.
        /// </summary>
        public List<CallModel> FaceTimeFilterList { get; set; } = new List<CallModel>();

        /// <summary>
        /// Records now shown. Filter runs swap in a whole new collection on the UI thread instead
        /// of adding to this one, and the filter commands clear it first.
        /// </summary>
        public ObservableCollection<CallModel> Items { get; set; } = new ObservableCollection<CallModel>();

        /// <summary>
        /// Fixed flags: deleted data is reported as present, and printing is not offered.
        /// </summary>
        public bool HasDeleteData => true;

        public bool CanPrintData => false;

        /// <summary>
        /// Backup UUID for which _isRegistered was last worked out. Null makes the next
        /// IsRegistered read work it out again.
        /// </summary>
        private string uuid;
        private bool _isRegistered;
        private string _searchKey = string.Empty;

        /// <summary>
        /// Three-way header check state, kept in step with the FaceTime entry in DataManageVM.
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;

        private RelayCommand _setDataCheckedCommand;
        private RelayCommand _selectAllCommand;
        private RelayCommand _checkedCommand;

        private RelayCommand _selectionFilterCommand;
        private RelayCommand _selectNumberFilterCommand;
        private RelayCommand _textChangeFilterCommand;

        private RelayCommand _clearSearchKeyCommand;

        public static FaceTimeVM Instance
        {
            get
            {
                // Double-checked creation. The unlocked test skips the lock once the object
                // exists, and the locked test stops two threads from both building one.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new FaceTimeVM();
                            // Runs after _instance is assigned, so the Instance reads inside
                            // InitFilterList return this same object.
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        public bool IsRegistered
        {
            get
            {
                // Returns the cached flag while the current backup UUID is the one it was worked
                // out for.
                if (ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataSelectVM.Instance.iTunesBackupUUID == uuid) return _isRegistered;
                uuid = ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataSelectVM.Instance.iTunesBackupUUID;
                // On a new UUID the flag is flipped only when it differs from the helper, so it
                // ends equal to isRegDeviceLimit for that UUID. For example, cached false with
                // helper true flips to true.
                if (_isRegistered != ICloudRecovery.Module.Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                {
                    _isRegistered = !_isRegistered;
                }   
                return _isRegistered;
            }
            set
            {
                // Clearing uuid makes the next read ask the helper again whenever the current
                // backup UUID is not null, so an assigned value lasts only until that read. A
                // change is raised only when the value differs.
                this.uuid = null;
                if (_isRegistered == value) return;
                _isRegistered = value;
                this.RaisePropertyChanged("IsRegistered");
            }
        }

        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// Status filters built in InitFilterList. Their FilterType codes "0", "1" and "2" choose
        /// the branches in the filter runs.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// Raises a change on every assignment, even with the same text. It does not filter by
        /// itself; TextChangeFilterCommand reads it when it runs.
        /// </summary>
        public string SearchKey
        {
            get => _searchKey;
            set
            {
                _searchKey = value;
                this.RaisePropertyChanged(nameof(SearchKey));
            }
        }

        /// <summary>
        /// Number filters. InitFilterList adds one entry with FiterType "0", which means no
        /// filtering on the record's belong field.
        /// </summary>
        public List<NumberFilterModel> NumberFiltersItems { get; set; }


        public CallModel SelectedItem { get; set; }

        public DataSelectedType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                this.RaisePropertyChanged(nameof(SelectedType));
            }
        }

        /// <summary>
        /// Source of FiterStr and FiterType for SelectionFilter and TextChangeFilter.
        /// InitFilterList sets it, and those commands read it with no null check.
        /// </summary>
        public NumberFilterModel NumberSelectedFilter { get; set; }

        /// <summary>
        /// Each command is made on first read and reused after that.
        /// </summary>
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    _setDataCheckedCommand =
                        new RelayCommand(
                            new Action<object>(SelectItem));
                }

                return _setDataCheckedCommand;
            }
        }

        /// <summary>
        /// A parameter that is not a CallModel leaves SelectedItem null.
        /// </summary>
        private void SelectItem(object para)
        {
            CallModel callModel = para as CallModel;
            SelectedItem = callModel;
        }

        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // CanExecute rejects null. The parameter is this view model itself.
                    _selectAllCommand =
                        new RelayCommand(
                            new Action<object>(SelectAll), o => o != null);
                }

                return _selectAllCommand;
            }
        }


        /// <summary>
        /// Toggles every record in the full list, not only the shown Items. From AllSelect all
        /// records are cleared; from UnSelect or PartSelect all are set. Any other state changes no
        /// record, but that state is still copied out below.
        /// </summary>
        private void SelectAll(object para)
        {
            FaceTimeVM callVM = para as FaceTimeVM;
            if (callVM.SelectedType == DataSelectedType.AllSelect)
            {
                callVM.SelectedType = DataSelectedType.UnSelect;
                foreach (var item in callVM.FaceTimeFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else if (callVM.SelectedType == DataSelectedType.UnSelect ||
                     callVM.SelectedType == DataSelectedType.PartSelect)
            {
                callVM.SelectedType = DataSelectedType.AllSelect;

                foreach (var item in callVM.FaceTimeFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }

            // Expects DataManageVM to hold an entry whose SwitchType is FaceTime, and copies the
            // new state onto it so the data type list shows the same check.
            DataManageVM.Instance.DataTypeItems
                .FirstOrDefault(x => x.SwitchType == DataManageType.FaceTime)
                .SelectedType = callVM.SelectedType;
            Common.SelectAllSelecteCtlType();
        }

        
        public RelayCommand CheckedCommand
        {
            get
            {
                if (_checkedCommand == null)
                {
                    _checkedCommand =
                        new RelayCommand(
                            new Action<object>(SelectData));
                }

                return _checkedCommand;
            }
        }

        /// <summary>
        /// Flips one record's IsSelected, then works out the three-way state by counting over the
        /// whole FaceTimeFilterList, not only the shown Items.
        /// </summary>
        private void SelectData(object para)
        {
            CallModel msgModel = para as CallModel;
            if (msgModel.IsSelected)
            {
                msgModel.IsSelected = false;
            }
            else
            {
                msgModel.IsSelected = true;
            }

            // The counts run after the toggle, so the clicked record is counted in its new state.
            var dataModel = DataManageVM.Instance.DataTypeItems
              .FirstOrDefault(x => x.SwitchType == DataManageType.FaceTime);
            var selectedCount = Instance.FaceTimeFilterList.Count(x => x.IsSelected);
            var unSelCount = Instance.FaceTimeFilterList.Count(x => !x.IsSelected);
            var allCount = Instance.FaceTimeFilterList.Count;

            // Example: with 5 records, 5 selected gives AllSelect, 0 gives UnSelect and 2 gives
            // PartSelect. An empty list passes this first test (0 == 0) and gives AllSelect.
            if (selectedCount == allCount)
            {
                dataModel.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelCount == allCount)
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
        

        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    _selectionFilterCommand =
                        new RelayCommand(
                            new Action<object>(SelectionFilter),
                            o => o != null
                        );
                }

                return _selectionFilterCommand;
            }
        }

        /// <summary>
        /// Stores the chosen status filter and clears the shown records at once, so the old list is
        /// gone before the background run ends.
        /// </summary>
        private void SelectionFilter(object para)
        {
            FilterModel filterModel = para as FilterModel;
            this.SelectedFilterItem = filterModel;
            this.Items?.Clear();
            // With no filter or no records the method stops here. Items stays empty and the
            // current view is unchanged.
            if (filterModel == null || FaceTimeFilterList == null ||
                FaceTimeFilterList.Count == 0)
            {
                return;
            }

            // Values are copied on the calling thread, so the background run uses fixed inputs
            // even if the user types or picks another filter meanwhile.
            string filter = filterModel.FilterType;
            string filterNumber = NumberSelectedFilter.FiterStr;
            string simFilterType = NumberSelectedFilter.FiterType;
            string searchKey = this.SearchKey;

            // Filtering runs off the UI thread, and results come back through the dispatcher.
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, and OnTextChangeFilter takes the same lock, so two
        /// runs never overlap. A later run waits and posts its results after the earlier one.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(
            string filter, string filterNumber, string simFilterType, string searchKey)
        {
            // Any exception in the run is caught and dropped. The view then stays as it was, and
            // Items keeps whatever update was already posted.
            try
            {
                // Number of records the run yields, used at the end to choose between the list
                // view and the no-result view. A status code other than "0", "1" or "2" leaves it
                // at 0 and leaves Items as cleared.
                int count = 0;
                //特殊情况显示:搜索无结果
                if (string.IsNullOrEmpty(searchKey))
                {
                    // FiterType "0" skips the number filter and works on the full list.
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = FaceTimeFilterList.Count;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(FaceTimeFilterList);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            // The query is lazy. It is counted here on the background thread and
                            // then enumerated again when the dispatcher builds the collection.
                            var tempItems = FaceTimeFilterList.Where(x => x.IsDeleted);
                            count = tempItems.Count();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = FaceTimeFilterList.Where(x => !x.IsDeleted);
                            count = tempItems.Count();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                    else
                    {
                        // Keeps records whose Data.belong contains the number filter's FiterStr,
                        // then applies the status code on top.
                        var extentDatas = FaceTimeFilterList.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas.Count();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems.Count();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();

                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                }
                else
                {
                    // Search lowercases the key and looks for it as a substring of the lowercased
                    // name, number, call type, location or duration; for example, key "Mob"
                    // matches location "mobile". The formatted date is not lowercased, so any
                    // letters in it must match the lowercased key as they are.
                    var datas = FaceTimeFilterList
                        .Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Number.ToLower().Contains(searchKey.ToLower()) ||
                                    TimeHelper.ToStr(x.DateTime).Contains(searchKey.ToLower()) ||
                                    x.CallType.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Location.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Duration.ToLower().Contains(searchKey.ToLower())
                        );
                    // The number filter and status code then narrow the search hits the same way
                    // as in the branches above.
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = datas.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                    else
                    {
                        var extentDatas = datas.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                }

                // Posted after the Items update at the same dispatcher priority, so it runs after
                // Items is replaced. By this point count is fixed.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        // With no results, a SearchWithNoResult bound to this view model takes the
                        // place of the list view.
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult()
                        {
                            DataContext = Instance
                        };
                        return;
                    }

                    // Each run that has results puts a new FaceTimeView in place.
                    DataManageVM.Instance.SelectedDataTypeView = new FaceTimeView();
                });
            }
            catch (Exception ex)
            {
            }
        }

        public RelayCommand SelectNumberFilterCommand
        {
            get
            {
                if (_selectNumberFilterCommand == null)
                {
                    _selectNumberFilterCommand =
                        new RelayCommand(
                            new Action<object>(SelectNumberFilter));
                }

                return _selectNumberFilterCommand;
            }
        }

        /// <summary>
        /// Reruns filtering with a new number filter, taking the status code from
        /// SelectedFilterItem and the search key as it stands. It does not clear Items first and
        /// does not store the filter in NumberSelectedFilter.
        /// </summary>
        private void SelectNumberFilter(object para)
        {
            NumberFilterModel numberFilterModel = para as NumberFilterModel;
            if (numberFilterModel == null || FaceTimeFilterList == null ||
                FaceTimeFilterList.Count == 0)
            {
                return;
            }

            // InitFilterList sets SelectedFilterItem, so it is non-null once Instance has run.
            string filter = SelectedFilterItem.FilterType;
            string filterNumber = numberFilterModel.FiterStr;
            string simFilterType = numberFilterModel.FiterType;
            string searchKey = this.SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    // CanExecute needs a non-null parameter, which is the status filter to keep.
                    _textChangeFilterCommand =
                        new RelayCommand(
                            new Action<object>(TextChangeFilter), o => o != null);
                }

                return _textChangeFilterCommand;
            }
        }


        /// <summary>
        /// Reruns filtering for the current search key with the status filter passed in. That
        /// filter is not stored in SelectedFilterItem.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            FilterModel filterModel = para as FilterModel;

            // Clearing before the early return means an empty source still blanks the shown list.
            this.Items?.Clear();


            if (filterModel == null || FaceTimeFilterList == null ||
                FaceTimeFilterList.Count == 0)
            {
                return;
            }

            string filter = filterModel.FilterType;
            string filterNumber = NumberSelectedFilter.FiterStr;
            string simFilterType = NumberSelectedFilter.FiterType;
            string searchKey = this.SearchKey;

            // The search key is read here, so text typed after this point waits for the next
            // command.
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, filterNumber, simFilterType, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }


        /// <summary>
        /// Same steps and same lock as OnSelectionFilter: search match, then number filter, then
        /// status code, then the view swap.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(
            string filter, string filterNumber, string simFilterType, string searchKey)
        {
            try
            {
                int count = 0;
                //特殊情况显示:搜索无结果
                if (string.IsNullOrEmpty(searchKey))
                {
                    // With no search key, only the number filter and status code apply.
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = FaceTimeFilterList.Count;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(FaceTimeFilterList);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = FaceTimeFilterList.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = FaceTimeFilterList.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                    else
                    {
                        var extentDatas = FaceTimeFilterList.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                }
                else
                {
                    // Search branch, matching fields exactly as OnSelectionFilter does.
                    var datas = FaceTimeFilterList
                        .Where(x => x.Name.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Number.ToLower().Contains(searchKey.ToLower()) ||
                                    TimeHelper.ToStr(x.DateTime).Contains(searchKey.ToLower()) ||
                                    x.CallType.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Location.ToLower().Contains(searchKey.ToLower()) ||
                                    x.Duration.ToLower().Contains(searchKey.ToLower())
                        );
                    if (simFilterType == "0")
                    {
                        if (filter.Equals("0"))
                        {
                            count = datas.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {                              
                                Items = new ObservableCollection<CallModel>(datas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = datas.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = datas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                    else
                    {
                        var extentDatas = datas.Where(x => x.Data.belong.Contains(filterNumber));
                        if (filter.Equals("0"))
                        {
                            count = extentDatas.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(extentDatas);
                            });
                        }
                        else if (filter.Equals("1"))
                        {
                            var tempItems = extentDatas.Where(x => x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                        else if (filter.Equals("2"))
                        {
                            var tempItems = extentDatas.Where(x => !x.IsDeleted);
                            count = tempItems.Count();
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                Items = new ObservableCollection<CallModel>(tempItems);
                            });
                        }
                    }
                }

                // As in OnSelectionFilter, this runs after the posted Items update because both
                // calls share one priority.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult()
                        {
                            DataContext = Instance
                        };
                        return;
                    }

                    DataManageVM.Instance.SelectedDataTypeView = new FaceTimeView();
                });
            }
            catch (Exception ex)
            {
            }
        }

        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (_clearSearchKeyCommand == null)
                {
                    _clearSearchKeyCommand =
                        new RelayCommand(
                            new Action<object>(ClearSearchKey));
                }

                return _clearSearchKeyCommand;
            }
        }

        /// <summary>
        /// Only resets the key and raises its change; no filter run starts from here.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            this.SearchKey = string.Empty;
        }

        /// <summary>
        /// Builds the status and number filter lists and selects the first entry of each. Clearing
        /// instead of appending stops a second call from adding duplicate entries.
        /// </summary>
        private void InitFilterList()
        {
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }

            // Codes "0", "1" and "2" match the filter-run branches: all records, records with
            // IsDeleted, and records without it. Display names come from the language service.
            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "0",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll")
            });
            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "1",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted")
            });
            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "2",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted")
            });
            // The first entry has code "0", so by default every record is shown.
            Instance.SelectedFilterItem = this.FiltersItems.First();

            if (Instance.NumberFiltersItems == null)
            {
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            }
            else
            {
                Instance.NumberFiltersItems.Clear();
            }

            // The single number filter has FiterType "0", so by default no belong filtering is
            // applied.
            Instance.NumberFiltersItems.Add(new NumberFilterModel()
            {
                FiterType = "0",
                FiterStr = Components.LanSer.GetString("ICR_ListView_filter_AllPhone")
            });

            Instance.NumberSelectedFilter = NumberFiltersItems.First();

            // this is the same object as Instance here, so this line sets again the value chosen
            // above.
            SelectedFilterItem = FiltersItems.First();
        }
    }
}
