/*
 * Backs the Safari bookmark page of the recovery manager. A single shared view model holds the
 * full bookmark list, the row the user picked, the search text and a three-state select-all flag.
 * The selection commands keep that flag in step with the Bookmarks entry of DataManageVM and then
 * call Common.SelectAllSelecteCtlType. The filter commands clear the visible Items, then filter
 * the full list on a worker task by the chosen filter code and search text. The results and the
 * choice between the list view and the no-result view are posted back to the UI dispatcher.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Safari;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;
using System.Runtime.Versioning;
using System.Windows;


namespace ICloudRecovery.Module.ViewModels.Manager.Safari
{
    /// <summary>
    /// Shared view model for the bookmark page; code in this class reaches the one shared object
    /// through Instance as well as through this.
    /// </summary>
    public class SafariBookmarkVM : ViewModelBase
    {
        static SafariBookmarkVM? _instance;

        static readonly object _lockObj = new object();

        /// <summary>
        /// Lazily creates the one shared instance with double-checked locking on _lockObj, and
        /// fills the filter list once at creation time.
        /// </summary>
        public static SafariBookmarkVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new SafariBookmarkVM();
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }


        /// <summary>
        /// Backup id that _isRegistered was last computed for; null forces the getter to recompute
        /// on its next read.
        /// </summary>
        string? uuid;
        /// <summary>
        /// Fixed flags: this data type always offers deleted data and never printing.
        /// </summary>
        public bool HasDeleteData => true;
        public bool CanPrintData => false;
        
         bool _isRegistered;
        /// <summary>
        /// The getter caches the result per backup id. When DataSelectVM's iTunesBackupUUID differs
        /// from the cached uuid, it asks ICR_RegisterLimitHelper.isRegDeviceLimit and flips
        /// _isRegistered so the two match. The getter never raises PropertyChanged. The setter
        /// clears uuid, so a value set here holds only until the next read under a different or
        /// non-null backup id re-queries the helper.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID) {
                    return _isRegistered;
                }
                uuid = DataSelectVM.Instance.iTunesBackupUUID;
                // Toggling only on a mismatch has the same effect as assigning the helper's
                // result.
                if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid)) {
                    _isRegistered = !_isRegistered;
                }
                return _isRegistered;
            }
            set
            {
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                
                RaisePropertyChanged("IsRegistered");
            }
        }

        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// Full bookmark list for the current analysis; filtering and select-all work on it, while
        /// Items holds only the rows currently shown.
        /// </summary>
        public List<SafariBookmarkModel> SafariBookmarkFilterList { get; set; } = new List<SafariBookmarkModel>();

        public List<FilterModel>? FiltersItems { get; set; }
        public FilterModel? SelectedFilterItem { get; set; }
        /// <summary>
        /// Setting SearchKey does not run a filter by itself; the filter commands read it when they
        /// are executed.
        /// </summary>
        string _searchKey = string.Empty;
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        public SafariBookmarkModel? SelectedItem { get; set; }

        /// <summary>
        /// Tri-state select-all flag, mirrored onto the Bookmarks entry in
        /// DataManageVM.DataTypeItems.
        /// </summary>
        DataSelectedType _selectedType = DataSelectedType.UnSelect;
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
        /// Rows shown by the view. The filter methods replace this collection with a new one
        /// instead of changing its contents.
        /// </summary>
        public ObservableCollection<SafariBookmarkModel> Items { get; set; } = new ObservableCollection<SafariBookmarkModel>();

        private RelayCommand? _setDataCheckedCommand;
        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    _setDataCheckedCommand = new RelayCommand((para) => SelectItem(para));
                }
                return _setDataCheckedCommand;
            }
        }

        /// <summary>
        /// Records the clicked row; a parameter that is not a SafariBookmarkModel sets SelectedItem
        /// to null.
        /// </summary>
        private void SelectItem(object para)
        {
            SafariBookmarkModel? model = para as SafariBookmarkModel;
            SelectedItem = model;
        }

        private RelayCommand? _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // The command can run only when a parameter is passed; SelectAll expects that
                    // parameter to be this view model.
                    _selectAllCommand = new RelayCommand((para) =>
                    {

                        SelectAll(para);
                    }, o => o != null);
                }
                return _selectAllCommand;
            }
        }

        /// <summary>
        /// Flips between all and none: AllSelect becomes UnSelect and clears every item. PartSelect
        /// or UnSelect becomes AllSelect and sets every item. It works on SafariBookmarkFilterList,
        /// so rows hidden by the current filter change as well.
        /// </summary>
        private void SelectAll(object para)
        {
            SafariBookmarkVM? instance = para as SafariBookmarkVM;
            if (instance!.SelectedType == DataSelectedType.AllSelect)
            {
                instance.SelectedType = DataSelectedType.UnSelect;
                foreach (var item in instance.SafariBookmarkFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else if(instance.SelectedType== DataSelectedType.PartSelect || instance.SelectedType == DataSelectedType.UnSelect)
            {
                instance.SelectedType = DataSelectedType.AllSelect;
                foreach (var item in instance.SafariBookmarkFilterList)
                {
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }

            // Copies the new state onto the Bookmarks entry of the data-type list, then lets
            // Common recompute the overall select-all control.
            DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Bookmarks).SelectedType= instance.SelectedType;
            Common.SelectAllSelecteCtlType();
        }


        private RelayCommand? _checkedCommand;
        public RelayCommand CheckedCommand
        {
            get
            {
                if (_checkedCommand == null)
                {
                    _checkedCommand = new RelayCommand((para) => SelectData(para));
                }
                return _checkedCommand;
            }
        }

        /// <summary>
        /// Toggles one row's IsSelected, then derives the tri-state flag from the whole list and
        /// writes it to both the Bookmarks data-type entry and this view model.
        /// </summary>
        private void SelectData(object para)
        {
            SafariBookmarkModel? model = para as SafariBookmarkModel;

            if (model!.IsSelected)
            {
                model.IsSelected = false;
            }
            else
            {
                model.IsSelected = true;
            }

            var all = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Bookmarks);

            // Counts come from the full list, not the filtered Items. For example, 5 bookmarks
            // with 2 selected gives PartSelect. With 5 of 5 it is AllSelect, and with 0 of 5 it is
            // UnSelect.
            var totalCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count;
            var selectedCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count(x => x.IsSelected == true);
            var unSelectedCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count(x => x.IsSelected == false);

            // An empty list has 0 selected out of 0, so this first branch wins and the state
            // becomes AllSelect.
            if (selectedCount == totalCount)
            {
                all!.SelectedType = DataSelectedType.AllSelect;
                SafariBookmarkVM.Instance.SelectedType = all!.SelectedType;
            }
            else if (unSelectedCount == totalCount)
            {
                all!.SelectedType = DataSelectedType.UnSelect;
                SafariBookmarkVM.Instance.SelectedType = all!.SelectedType;
            }
            else
            {
                all!.SelectedType = DataSelectedType.PartSelect;
                SafariBookmarkVM.Instance.SelectedType = all!.SelectedType;
            }

            Common.SelectAllSelecteCtlType();

        }

        private RelayCommand? _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    _selectionFilterCommand = new RelayCommand((para) =>
                    {

                        SelectionFilter(para);


                    }, o => o != null);
                }
                return _selectionFilterCommand;
            }
        }

        /// <summary>
        /// Runs when the filter choice changes. It clears the shown rows at once on the calling
        /// thread, stops if the parameter is not a FilterModel or there is nothing to filter, and
        /// otherwise filters on a worker task.
        /// </summary>
        private void SelectionFilter(object para)
        {
            var filterModel = para as FilterModel;
            Items?.Clear();
            if (filterModel == null
                || SafariBookmarkFilterList == null
                || SafariBookmarkFilterList.Count() == 0)
            {
                return;
            }

            // The filter code and the search text are captured now, so later edits to SearchKey do
            // not affect the task that is already queued.
            var filter = filterModel.FilterType!;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {

                OnSelectionFilter(filter, searchKey);

            }, TaskCreationOptions.PreferFairness);

        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call. Overlapping filter tasks,
        /// including those started by OnTextChangeFilter, therefore run one after another, and each
        /// one's dispatcher posts are queued in that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                // Filter codes match InitFilterList: "0" shows all, "1" shows deleted (IsDeleted
                // true), "2" shows existing. Any other code leaves count at 0 and leads to the
                // no-result view.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = SafariBookmarkFilterList.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(SafariBookmarkFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // tempItems is a deferred query. Count() runs it here on the worker
                        // thread, and the ObservableCollection constructor runs it again later on
                        // the UI thread.
                        var tempItems = SafariBookmarkFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SafariBookmarkFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }

                }
                else
                {
                    // Case-insensitive substring match against Title, Folder or URL. For example,
                    // the search text "news" matches a bookmark titled "Daily News". The deleted
                    // or existing filter is then applied on top of this match.
                    var datas = SafariBookmarkFilterList.Where(
                        x => x.Title!.ToLower().Contains(searchKey.ToLower())
                        || x.Folder!.ToLower().Contains(searchKey.ToLower())
                        || x.URL!.ToLower().Contains(searchKey.ToLower())
                        );

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems!.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems!.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                }

                // Queued after the Items update, so the view switch runs after the new rows are
                // assigned. A count of 0 shows SearchWithNoResult bound to the shared instance,
                // and any other count shows a fresh SafariBookmarkView.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SafariBookmarkView();
                    }
                });
            }
            catch (Exception)
            {
                
            }
        }

        private RelayCommand? _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand((para) =>
                    {

                        TextChangeFilter(para);


                    }, o => o != null);
                }
                return _textChangeFilterCommand;
            }
        }

        /// <summary>
        /// Runs on search-text changes. It follows the same clear, check and capture steps as
        /// SelectionFilter, using the filter passed in with the command.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var filterModel = para as FilterModel;
            Items?.Clear();
            if (filterModel == null
                || SafariBookmarkFilterList == null
                || SafariBookmarkFilterList.Count() == 0)
            {
                return;
            }

            var filter = filterModel.FilterType!;
            var searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {

                OnTextChangeFilter(filter, searchKey);

            }, TaskCreationOptions.PreferFairness);

        }

        /// <summary>
        /// Same filtering as OnSelectionFilter and guarded by the same instance lock, so a text
        /// change and a filter change never run at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = SafariBookmarkFilterList.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(SafariBookmarkFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = SafariBookmarkFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SafariBookmarkFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }

                }
                else
                {
                    // Each of Title, Folder and URL is lower-cased and tested for the lower-cased
                    // search text; one match on any field is enough.
                    var datas = SafariBookmarkFilterList.Where(
                        x => x.Title!.ToLower().Contains(searchKey.ToLower())
                        || x.Folder!.ToLower().Contains(searchKey.ToLower())
                        || x.URL!.ToLower().Contains(searchKey.ToLower())
                        );

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems!.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems!.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<SafariBookmarkModel>(tempItems!);
                        });
                    }
                }

                // Chooses the list view or the no-result view from the count computed on the
                // worker thread.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SafariBookmarkView();
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        private RelayCommand? _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (_clearSearchKeyCommand == null)
                {
                    _clearSearchKeyCommand = new RelayCommand((para) => ClearSearchKey(para));
                }
                return _clearSearchKeyCommand;
            }
        }


        /// <summary>
        /// Only empties the search text; the shown rows stay as they are until a filter command
        /// runs again.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        /// <summary>
        /// Rebuilds the three filter entries with localized names and selects "show all". It is
        /// called once, when the shared instance is created.
        /// </summary>
        void InitFilterList()
        {
            if (FiltersItems == null)
            {
                FiltersItems = new List<FilterModel>();
            }
            else
            {
                FiltersItems.Clear();
            }
            FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            var firstModel = FiltersItems.First();
            this.SelectedFilterItem = firstModel;
        }
    }


    /// <summary>
    /// One bookmark row wrapping the analysed record, with display fields, a sort key, a deleted
    /// flag and a selection flag.
    /// </summary>
    public class SafariBookmarkModel : ViewModelBase
    {
        bool _isSelected;
        public SafariBookmarkModel(StructSafariBookmarkData data)
        {
            this.Data = data;
            // Title, Folder and URL are filled through a queued dispatcher action, so they stay
            // null until the UI thread processes it. A search that runs before then sees nulls in
            // those fields.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                this.Title = data.utf_Title;
                // The two system folder names are shown as localized "favorites" and "reading
                // list" labels; any other folder name is shown as it is.
                if (data.folder == "BookmarksBar")
                {
                    this.Folder = Components.LanSer.GetString("ICR_Text_SuppleMent_Favorites");
                }
                else if (data.folder == "com.apple.ReadingList")
                {
                    this.Folder = Components.LanSer.GetString("ICR_Text_SuppleMent_ReadingList");
                }
                else
                {
                    this.Folder = data.folder;
                }
                URL = data.Url;

            }));
            // Set at once, unlike the display fields. A tag of "deleted" gives sort key "a" and
            // anything else gives "b", so an ascending sort puts deleted bookmarks first.
            SortStr = data.tag == "deleted" ? "a" : "b";
            IsDeleted = data.tag == "deleted" ? true : false;


        }




        /// <summary>
        /// Raw analysed record kept alongside the display fields built from it.
        /// </summary>
        public StructSafariBookmarkData Data { get; set; }
        public string? SortStr { get; set; }
        public bool IsDeleted { get; set; }
       


        /// <summary>
        /// Raises PropertyChanged so the row's check box follows changes made by SelectAll and
        /// SelectData.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string? Title { get; set; }
        public string? Folder { get; set; }
        public string? URL { get; set; }
    }
}
