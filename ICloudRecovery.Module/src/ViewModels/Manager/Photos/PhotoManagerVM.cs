/*
 * Backs the photo page of a data manager: it holds the full photo list, a filtered copy for
 * display, per-date group headers and tri-state selection flags, and exposes commands that views
 * bind to. Filtering runs on a background task that rebuilds Photos from ListPhotoFileter using
 * the chosen filter code and search text, then switches DataManageVM's current view on the UI
 * thread. Selection changes made per photo, per date group or inside the preview window are
 * recounted over ListPhotoFileter. They are rolled up first to the date's PhotoModelGroup and then
 * to the Photos entry in DataManageVM.DataTypeItems. Every member reads shared state through the
 * static Instance, so all callers work on one set of lists.
 */
using AppService.VVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TS.ControlLibV2.Extends;

namespace ICloudRecovery.Module.ViewModels.Manager.Photos
{
    /// <summary>
    /// Shared view model for the photo list, filters, date groups and selection state; handlers
    /// reach state through Instance rather than this.
    /// </summary>
    public class PhotoManagerVM : ViewModelBase
    {
        /// <summary>
        /// Language service resolved from the IoC container in InitFilterList; kept so its change
        /// event can be detached and reattached.
        /// </summary>
        private AppService.Component.ILanguageService LanService;

        /// <summary>
        /// Lazily created singleton; the double-checked lock in Instance guards its creation.
        /// </summary>
        private static PhotoManagerVM _instance;
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Backing field for IsChangedLanguge, which is flipped on each language change.
        /// </summary>
        private bool _isChangedLanguge = false;

        public bool HasDeleteData => true;

        public bool CanPrintData => false;

        #region 左侧Filter
        /// <summary>
        /// Holds the three filter choices built by InitFilterList, with FilterType codes "0", "1"
        /// and "2".
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }
        public bool IsAnalysisCompleted { get; set; }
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
        #endregion

        #region 中部面板图片列表
        /// <summary>
        /// The complete photo set; filters and searches read from it, and selection counts are
        /// taken over it, so items hidden by a filter still count.
        /// </summary>
        public List<PhotoModel> ListPhotoFileter { get; set; } = new List<PhotoModel>();
        /// <summary>
        /// The subset currently shown; replaced with a new collection on each filter run, and the
        /// source for UpdateGroupInfo.
        /// </summary>
        public BindableCollection<PhotoModel> Photos { get; set; } = new BindableCollection<PhotoModel>();
        /// <summary>
        /// One header per distinct DateCreated; LeftButtonSelect and HideorShowGroup look entries
        /// up by date, so the date must be present here.
        /// </summary>
        public List<PhotoModelGroup> Groups { get; set; } = new List<PhotoModelGroup>();

        /// <summary>
        /// Its value carries no meaning by itself; each language change toggles it so a change
        /// notification is raised.
        /// </summary>
        public bool IsChangedLanguge
        {
            get { return _isChangedLanguge; }
            set
            {
                _isChangedLanguge = value;
                RaisePropertyChanged("IsChangedLanguge");
            }
        }
        #endregion

        #region LeftButtonSelect
        private TS.UI.Presentations.RelayCommand _leftButtonSelectCommand;
        public TS.UI.Presentations.RelayCommand LeftButtonSelectCommand
        {
            get
            {
                return _leftButtonSelectCommand ?? (_leftButtonSelectCommand = new TS.UI.Presentations.RelayCommand(LeftButtonSelect));
            }
        }

        /// <summary>
        /// para must be a PhotoModel whose date exists in Groups. The photos of that date are
        /// counted over the full list to set the header's tri-state. Example: 5 photos, 5 ticked
        /// gives AllSelect, 0 gives UnSelect, 2 gives PartSelect. The rollup to the data-type entry
        /// then follows.
        /// </summary>
        private void LeftButtonSelect(object para)
        {
            // Grouping the full list rather than Photos makes the header state reflect photos a
            // filter is hiding.
            var allData = Instance.ListPhotoFileter.GroupBy(x => x.DateCreated);
            var model = para as PhotoModel;
            var group = Instance.Groups.FirstOrDefault(x => x.DateCreated == model.DateCreated);
            var data = allData.FirstOrDefault(x => x.Key == model.DateCreated);
            var selecteCount = data.Count(x => x.IsSelected);
            var unSelecteCount = data.Count(x => !x.IsSelected);
            var allCount = data.Count();
            // Order matters for an empty group, where 0 == 0 matches here first and yields
            // AllSelect.
            if (selecteCount == allCount)
            {
                group.SelectedType = Enum.DataSelectedType.AllSelect;
            }
            else if (unSelecteCount == allCount)
            {
                group.SelectedType = Enum.DataSelectedType.UnSelect;
            }
            else
            {
                group.SelectedType = Enum.DataSelectedType.PartSelect;
            }
            UpdataCheckStatus();
        }

        /// <summary>
        /// Also runs from the preview window's CheckedChanged. It sets the Photos entry of
        /// DataManageVM.DataTypeItems from counts over every photo, using the same all, none or
        /// some rule as the date header.
        /// </summary>
        public void UpdataCheckStatus()
        {
            var selectedtype = RecoverFromDevice.DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == Enum.DataManageType.Photos);
            var selecteCount = Instance.ListPhotoFileter.Count(x => x.IsSelected);
            var unSelecteCount = Instance.ListPhotoFileter.Count(x => !x.IsSelected);
            var allCount = Instance.ListPhotoFileter.Count;
            // With an empty ListPhotoFileter all three counts are 0, so the first branch sets
            // AllSelect.
            if (selecteCount == allCount)
            {

                selectedtype.SelectedType = Enum.DataSelectedType.AllSelect;
            }
            else if (unSelecteCount == allCount)
            {
                selectedtype.SelectedType = Enum.DataSelectedType.UnSelect;
            }
            else
            {
                selectedtype.SelectedType = Enum.DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }
        #endregion

        #region RightClickMenu
        private TS.UI.Presentations.RelayCommand _rightClickMenuCommand;
        public TS.UI.Presentations.RelayCommand RightClickMenuCommand
        {
            get
            {
                return _rightClickMenuCommand ?? (_rightClickMenuCommand = new TS.UI.Presentations.RelayCommand(RightClickMenu));
            }
        }

        /// <summary>
        /// Forwards the clicked item to DataManageVM.JudgeAndShowMenu with an empty second
        /// argument.
        /// </summary>
        public void RightClickMenu(object para)
        {
            RecoverFromDevice.DataManageVM.Instance.JudgeAndShowMenu(para, string.Empty);
        }
        #endregion

        #region ScanImageCommand
        private TS.UI.Presentations.RelayCommand _scanImageCommand;
        public TS.UI.Presentations.RelayCommand ScanImageCommand
        {
            get
            {
                return _scanImageCommand ?? (_scanImageCommand = new TS.UI.Presentations.RelayCommand(ScanImage, o => o != null));
            }
        }

        /// <summary>
        /// para is a dictionary: "context1" holds the grouped ListCollectionView, "context2" the
        /// clicked photo and "context3" a type string. The command's can-execute test rejects only
        /// a null parameter.
        /// </summary>
        private void ScanImage(object para)
        {
            var data = para as Dictionary<string, object>;
            var types = (string)data["context3"];
            var photos = data["context1"] as ListCollectionView;
            var sele = data["context2"];
            var datas = new List<CYSAREX.Preview.Interfaces.IPreview>();
            // Only the "Photo" type opens a preview; any other string leaves the method with
            // nothing done.
            if (types.Equals("Photo"))
            {
                Logger.Info("开始获取集合里面的图片");
                // Flattens the view's groups in order, so the preview sequence follows the
                // on-screen grouping and filtering rather than ListPhotoFileter.
                foreach (var item in photos.Groups)
                {
                    foreach (PhotoModel photo in (item as CollectionViewGroup).Items)
                        datas.Add(photo);
                }

                var photo1 = data["context2"] as PhotoModel;
                // Ticking or unticking inside the preview reruns UpdataCheckStatus, so the page's
                // selection totals follow it.
                Module.Views.Manager.Photo.PreviewWindow.Show(datas, photo1, false).CheckedChanged += (s, arg) => { UpdataCheckStatus(); };
            }
        }
        #endregion

        #region GroupSelect
        private TS.UI.Presentations.RelayCommand _selectGroupCommand;
        public TS.UI.Presentations.RelayCommand SelectGroupCommand
        {
            get
            {
                return _selectGroupCommand ?? (_selectGroupCommand = new TS.UI.Presentations.RelayCommand(SelectGroup, o => o != null));
            }
        }

        /// <summary>
        /// Handles a date header checkbox; para carries the CollectionViewGroup under "context1"
        /// and the ExCheckBox under "context2". The date comes from the group's first item, and an
        /// empty group ends the method.
        /// </summary>
        private void SelectGroup(object para)
        {
            var groupdata = para as Dictionary<string, object>;
            var group = groupdata["context1"] as CollectionViewGroup;
            var checkbox = groupdata["context2"] as Controls.ExCheckBox;
            var data = group.Items.FirstOrDefault() as PhotoModel;
            if (data == null)
                return;
            // Finds all photos of that date in the full list, to compare with how many the view
            // shows.
            var mydata = Instance.ListPhotoFileter.GroupBy(x => x.DateCreated).FirstOrDefault(x => x != null && x.Key == data.DateCreated);
            if (mydata == null)
                return;
            var selecteCount = mydata.Count(x => x.IsSelected);
            var allCount = mydata.Count();
            // Fewer visible than total means a filter or search hides some. Example: 6 photos
            // dated that day, 4 shown; an unticked box becomes PartSelect and ticks only the 4,
            // and the other 2 keep their state.
            if (group.ItemCount < allCount)
            {
                // In the hidden-items case a PartSelect or AllSelect checkbox unticks the
                // visible items.
                if (checkbox.SelectType == Enum.DataSelectedType.UnSelect)
                {
                    checkbox.SelectType = Enum.DataSelectedType.PartSelect;
                    foreach (PhotoModel c in group.Items)
                    {
                        c.IsSelected = true;
                    }
                }
                else if (checkbox.SelectType == Enum.DataSelectedType.AllSelect || checkbox.SelectType == Enum.DataSelectedType.PartSelect)
                {
                    checkbox.SelectType = Enum.DataSelectedType.UnSelect;
                    foreach (PhotoModel c in group.Items)
                    {
                        c.IsSelected = false;
                    }
                }
            }
            else
            {
                // When every photo of the date is visible the box toggles between AllSelect and
                // UnSelect for all of them. If the view shows more items than the date holds,
                // neither branch changes anything.
                if (group.ItemCount == allCount)
                {
                    if (checkbox.SelectType == Enum.DataSelectedType.AllSelect)
                    {
                        checkbox.SelectType = Enum.DataSelectedType.UnSelect;
                        foreach (PhotoModel c in group.Items)
                        {
                            c.IsSelected = false;
                        }
                    }
                    else
                    {
                        checkbox.SelectType = Enum.DataSelectedType.AllSelect;
                        foreach (PhotoModel c in group.Items)
                        {
                            c.IsSelected = true;
                        }
                    }
                }

            }

            // Same rollup as UpdataCheckStatus, written inline: recount all photos and set the
            // Photos entry's tri-state.
            var selectedtype = RecoverFromDevice.DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == Enum.DataManageType.Photos);
            var selecteCount2 = Instance.ListPhotoFileter.Count(x => x.IsSelected);
            var unSelecteCount = Instance.ListPhotoFileter.Count(x => !x.IsSelected);
            var allCount2 = Instance.ListPhotoFileter.Count;
            if (selecteCount2 == allCount2)
            {

                selectedtype.SelectedType = Enum.DataSelectedType.AllSelect;
            }
            else if (unSelecteCount == allCount2)
            {
                selectedtype.SelectedType = Enum.DataSelectedType.UnSelect;
            }
            else
            {
                selectedtype.SelectedType = Enum.DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }
        #endregion

        #region HideorShowGroup
        private TS.UI.Presentations.RelayCommand _hideorShowGroupCommand;
        public TS.UI.Presentations.RelayCommand HideorShowGroupCommand
        {
            get
            {
                return _hideorShowGroupCommand ?? (_hideorShowGroupCommand = new TS.UI.Presentations.RelayCommand(HideorShowGroup));
            }
        }

        private void HideorShowGroup(object para)
        {
            // para must be a boxed DateTime; the unboxing cast throws for anything else, and a
            // date missing from Groups leaves group null.
            var data = (DateTime)para;
            var group = Instance.Groups.FirstOrDefault(x => x.DateCreated == data);
            // Flips the header's expanded flag; only that group's GroupItemsVisible changes.
            if (group.GroupItemsVisible)
            {
                group.GroupItemsVisible = false;
            }
            else
            {
                group.GroupItemsVisible = true;
            }
        }
        #endregion
        #region Command

        #region 左侧Filter
        private TS.UI.Presentations.RelayCommand _selectionFilterCommand;
        public TS.UI.Presentations.RelayCommand SelectionFilterCommand
        {
            get
            {
                return _selectionFilterCommand ?? (_selectionFilterCommand = new TS.UI.Presentations.RelayCommand(SelectionFilter,
                    o => o != null));
            }
        }

        /// <summary>
        /// Runs when a filter is picked. Photos is emptied at once on the calling thread, then the
        /// filtering runs on a background task.
        /// </summary>
        private void SelectionFilter(object para)
        {
            var filtermodel = para as FilterModel;

            // Clearing happens before the guard, so an empty source or null parameter still leaves
            // the list empty.
            Photos?.Clear();
            if (filtermodel == null || ListPhotoFileter == null || ListPhotoFileter.Count == 0)
                return;

            // Copied to locals so the task works on the values at click time even if SearchKey
            // changes before it runs.
            string filter = filtermodel.FilterType;
            string searchKey = SearchKey;

            System.Threading.Tasks.Task.Factory.StartNew(() => OnSelectionFilter(filter, searchKey), System.Threading.Tasks.TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance. It serializes this method with OnTextChangeFilter,
        /// which carries the same attribute, so overlapping filter runs do not interleave.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                int count = 0;
                // With no search text the filter code alone decides: "0" keeps all, "1" only
                // IsDeleted photos, "2" only the rest. Any other code leaves Photos as cleared and
                // count at 0.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ListPhotoFileter.Count;
                        Photos = new BindableCollection<PhotoModel>(ListPhotoFileter);
                    }
                    else if (filter.Equals("1"))
                    {
                        var show = ListPhotoFileter.Where(x => x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                    else if (filter.Equals("2"))
                    {
                        var show = ListPhotoFileter.Where(x => !x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                }
                else
                {
                    // The search matches Data.date by case-sensitive Contains and Data.name
                    // case-insensitively. Example: "img" matches a name "IMG_01.JPG", while a date
                    // string must contain the key exactly.
                    var contact = ListPhotoFileter.Where(x => x.Data.date.Contains(searchKey) || x.Data.name.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = contact.Count();
                        Photos = new BindableCollection<PhotoModel>(contact);
                    }
                    else if (filter.Equals("1"))
                    {
                        var show = contact.Where(x => x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                    else if (filter.Equals("2"))
                    {
                        var show = contact.Where(x => !x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                }

                // View objects must be created on the UI thread, so the switch is queued to the
                // dispatcher after Photos has been replaced. An exception before this point is
                // caught below and no view switch happens.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // No matches shows the no-result view bound to the shared instance; otherwise
                    // a new photo view is created.
                    if (count == 0)
                    {
                        RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new Module.Views.Manager.Photo.PhotoManagerView();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region 输入框类型Filter
        private TS.UI.Presentations.RelayCommand _textChangeFilterCommand;
        public TS.UI.Presentations.RelayCommand TextChangeFilterCommand
        {
            get
            {
                return _textChangeFilterCommand ?? (_textChangeFilterCommand = new TS.UI.Presentations.RelayCommand(TextChangeFilter,
                    o => o != null));
            }
        }

        /// <summary>
        /// Runs on search-text changes with the same steps as SelectionFilter: clear Photos, guard,
        /// capture filter code and text, filter in the background.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var filtermodel = para as FilterModel;

            Photos?.Clear();
            if (filtermodel == null || ListPhotoFileter == null || ListPhotoFileter.Count == 0)
                return;

            string filter = filtermodel.FilterType;
            string searchKey = SearchKey;

            System.Threading.Tasks.Task.Factory.StartNew(() => OnTextChangeFilter(filter, searchKey), System.Threading.Tasks.TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same logic as OnSelectionFilter and held under the same instance lock, so a text-driven
        /// run waits for any filter-driven run in progress.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                int count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ListPhotoFileter.Count;
                        Photos = new BindableCollection<PhotoModel>(ListPhotoFileter);
                    }
                    else if (filter.Equals("1"))
                    {
                        var show = ListPhotoFileter.Where(x => x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                    else if (filter.Equals("2"))
                    {
                        var show = ListPhotoFileter.Where(x => !x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                }
                else
                {
                    var contact = ListPhotoFileter.Where(x => x.Data.date.Contains(searchKey) || x.Data.name.ToLower().Contains(searchKey.ToLower()));
                    if (filter.Equals("0"))
                    {
                        count = contact.Count();
                        Photos = new BindableCollection<PhotoModel>(contact);
                    }
                    else if (filter.Equals("1"))
                    {
                        var show = contact.Where(x => x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                    else if (filter.Equals("2"))
                    {
                        var show = contact.Where(x => !x.IsDeleted);
                        count = show.Count();
                        Photos = new BindableCollection<PhotoModel>(show);
                    }
                }
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        RecoverFromDevice.DataManageVM.Instance.SelectedDataTypeView = new Module.Views.Manager.Photo.PhotoManagerView();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region 清除关键字
        private TS.UI.Presentations.RelayCommand _clearSearchKeyCommand;
        public TS.UI.Presentations.RelayCommand ClearSearchKeyCommand
        {
            get
            {
                return _clearSearchKeyCommand ?? (_clearSearchKeyCommand =
                    new TS.UI.Presentations.RelayCommand(ClearSearchKey));
            }
        }

        /// <summary>
        /// Only resets the text and raises the SearchKey notification; no filter run is started
        /// here.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Public, but the handlers read state through Instance, so a separately constructed object
        /// would still act on the singleton's lists.
        /// </summary>
        public PhotoManagerVM()
        {

        }
        #endregion

        #region Function

        /// <summary>
        /// Double-checked locking: the outer test avoids the lock once created, and the inner test
        /// stops two threads that both saw null from building two instances.
        /// </summary>
        public static PhotoManagerVM Instance
        {
            get
            {
                if (null == _instance)
                {
                    lock (_lockObj)
                    {
                        if (null == _instance)
                        {
                            _instance = new PhotoManagerVM();
                            // _instance is already set here, so InitFilterList's own Instance
                            // reads return it without re-entering creation.
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Builds or resets the three filter entries with localized names and selects the first,
        /// "show all". It then attaches the language handler.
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

            // FilterType codes are the strings the filter methods compare against: "0" all, "1"
            // deleted, "2" existing.
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });

            SelectedFilterItem = FiltersItems.First();

            //语言切换事件
            LanService = AppService.Core.IoC.Get<AppService.Component.ILanguageService>();
            // Detaching before attaching keeps exactly one subscription even if this method runs
            // more than once.
            LanService.LanguageChangedEvent -= LanService_LanguageChangedEvent;
            LanService.LanguageChangedEvent += LanService_LanguageChangedEvent;
        }

        /// <summary>
        /// Raised by the language service; Invoke runs the toggle on the UI thread and blocks the
        /// raising thread until it finishes.
        /// </summary>
        private void LanService_LanguageChangedEvent(object sender, AppService.Component.LanguageChangedEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                if (IsChangedLanguge)
                {
                    IsChangedLanguge = false;
                }
                else
                {
                    IsChangedLanguge = true;
                }

            });
        }

        /// <summary>
        /// Rebuilds Groups from the currently shown Photos, one header per distinct DateCreated
        /// with its count. Call it after Photos is replaced so date lookups find the shown dates.
        /// </summary>
        public void UpdateGroupInfo()
        {
            if (Instance.Groups != null)
            {
                Instance.Groups.Clear();
            }
            else
            {
                Instance.Groups = new List<PhotoModelGroup>();
            }
            // Groups always ends as a new list, whatever the branch above did.
            Instance.Groups = new List<PhotoModelGroup>();
            // Each new PhotoModelGroup starts UnSelect and expanded, so earlier header states are
            // not carried over.
            foreach (var g in Photos.GroupBy(p => p.DateCreated))
            {
                var item = new PhotoModelGroup(g.Key);
                item.Count = g.Count();
                Instance.Groups.Add(item);
            }
        }
        #endregion
    }
    #region Class

    /// <summary>
    /// One entry in the filter list: a fixed code plus a localized name that raises change
    /// notifications.
    /// </summary>
    public class FilterModel : ViewModelBaseOld
    {
        private string _filterName;
        private int _filterCount;
        /// <summary>
        /// Code compared by the filter methods; it is not shown to the user.
        /// </summary>
        public string FilterType { get; set; }

        public string FilterName
        {
            get { return _filterName; }
            set
            {
                _filterName = value;
                RaisePropertyChanged("FilterName");
            }
        }

        public int FilterCount
        {
            get { return _filterCount; }
            set
            {
                _filterCount = value;
                RaisePropertyChanged("FilterCount");
            }
        }
    }
    #endregion


    //日期分组
    public class PhotoModelGroup : ViewModelBase
    {
        /// <summary>
        /// A header for one creation date, which stays fixed after construction.
        /// </summary>
        public PhotoModelGroup(DateTime dt)
        {
            this.DateCreated = dt;
        }
        public DateTime DateCreated
        {
            get; private set;
        }

        /// <summary>
        /// Tri-state tick for the header, set by LeftButtonSelect from counts over the full list;
        /// starts unselected.
        /// </summary>
        private Enum.DataSelectedType _selectedType = Enum.DataSelectedType.UnSelect;
        public Enum.DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        private bool _groupItemsVisible = true;
        /// <summary>
        /// 是否展开Group栏目
        /// </summary>
        public bool GroupItemsVisible
        {
            get { return _groupItemsVisible; }
            set
            {
                _groupItemsVisible = value;
                RaisePropertyChanged("GroupItemsVisible");
            }
        }

        /// <summary>
        /// Number of shown photos with this date at the time UpdateGroupInfo ran; it is not updated
        /// later.
        /// </summary>
        public int Count { get; set; }
    }
}
