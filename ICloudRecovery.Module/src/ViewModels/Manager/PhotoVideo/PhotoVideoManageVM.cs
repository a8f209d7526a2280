/*
 * Holds the selection, filtering and grouping state behind the photo and video list, and exposes
 * the commands its view binds to. One shared instance is created on first access, and the handlers
 * reach state through Instance. ListPhotoVideoFileter is the full source list. The filter and
 * search commands clear VideosPhotos, rebuild it from that source on a background task, then swap
 * DataManageVM's displayed view on the dispatcher. The selection commands roll item IsSelected
 * values up into date-group and data-type tri-states, then notify Common.SelectAllSelecteCtlType.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Photo;
using ICloudRecovery.Module.Views.Manager.PhotoVideo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TS.ControlLibV2.Extends;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using TS.UI.Presentations;
using System.Windows.Data;
using System.Windows;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.ViewModels.Manager.PhotoVideo
{
    public class PhotoVideoManageVM : ViewModelBase
    {
        /// <summary>
        /// Resolved from the IoC container inside InitFilterList, so it stays null until Instance
        /// has been read for the first time.
        /// </summary>
        ILanguageService LanService;

        #region 属性

        /// <summary>
        /// Lock object guarding the one-time construction of the shared instance.
        /// </summary>
        private static readonly object _lockObj = new object();

        private static PhotoVideoManageVM _instance;
        public static PhotoVideoManageVM Instance
        {
            get
            {
                // Double-checked creation: the outer test skips locking once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // object.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new PhotoVideoManageVM();
                            // Runs once, right after construction and while the lock is held, so
                            // the filter list, the default filter and the language subscription
                            // exist before any caller receives the instance.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Backing flag flipped by the language-change handler; only its change matters, not
        /// whether it is true or false.
        /// </summary>
        private bool _isChangedLanguge;
        /// <summary>
        /// 当前语言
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

        /// <summary>
        /// Fixed capability flags: this list always reports that it has deletable data, and never
        /// reports that it can print.
        /// </summary>
        public bool HasDeleteData => true;

        public bool CanPrintData => false;

        /// <summary>
        /// Filled by InitFilterList with three entries whose FilterType codes "0", "1" and "2" are
        /// the values the filter methods branch on.
        /// </summary>
        public List<FilterModel> FiltersItems { set; get; }

        /// <summary>
        /// Set to the first entry, code "0", during initialization; setting it afterwards raises no
        /// change notification.
        /// </summary>
        public FilterModel SelectedFilterItem { set; get; }

        /// <summary>
        /// The items the view actually shows. Each filter run assigns a new collection rather than
        /// refilling this one, and the filter commands clear it first.
        /// </summary>
        public BindableCollection<PhotoModel> VideosPhotos { set; get; } = new BindableCollection<PhotoModel>();

        /// <summary>
        /// Full unfiltered source list; every filter result, group-selection count and whole-list
        /// selection state is computed against it.
        /// </summary>
        public List<PhotoModel> ListPhotoVideoFileter { set; get; } = new List<PhotoModel>();

        /// <summary>
        /// Per-date group headers, looked up by DateCreated in LeftButtonSelect and HideorShowGroup
        /// and rebuilt by UpdateGroupInfo.
        /// </summary>
        public List<PhotoModelGroup> Groups { set; get; } = new List<PhotoModelGroup>();

        /// <summary>
        /// 是否分析完成
        /// </summary>
        public bool IsAnalysisCompleted { set; get; } = false;

        /// <summary>
        /// Read by the filter commands when they start; matched against each item's date text as
        /// typed and, ignoring case, against its name.
        /// </summary>
        private string _searchKey = string.Empty;
        /// <summary>
        /// 搜索关键字
        /// </summary>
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

        #region 命令

        private RelayCommand _leftButtonSelectCommand;
        /// <summary>
        /// 点击选择框
        /// </summary>
        public RelayCommand LeftButtonSelectCommand
        {
            get
            {
                if (_leftButtonSelectCommand == null)
                {
                    _leftButtonSelectCommand = new RelayCommand(LeftButtonSelect);
                }
                return _leftButtonSelectCommand;
            }
        }
        /// <summary>
        /// 左击选择框
        /// </summary>
        /// <param name="para"></param>
        private void LeftButtonSelect(object para)
        {
            // After one item's checkbox changes, recomputes the tri-state of that item's date
            // group. Grouping is done over the full source list, so items of the same date that
            // the current filter hides still count.
            IEnumerable<IGrouping<DateTime, PhotoModel>> groups = Instance.ListPhotoVideoFileter.GroupBy(x => { return x.DateCreated; });
            PhotoModel flagModel = para as PhotoModel;
            PhotoModelGroup modelGroup = Instance.Groups.FirstOrDefault(x => x.DateCreated == flagModel.DateCreated);
            IGrouping<DateTime, PhotoModel> Group = groups.FirstOrDefault(x => x.Key == flagModel.DateCreated);
            // Example: a date group of 4 items with 4 selected gives AllSelect, 0 selected gives
            // UnSelect, and 2 selected gives PartSelect.
            int SelectAllCount = Group.Count(x => x.IsSelected);
            int SelectNoneCount = Group.Count(x => x.IsSelected == false);
            int allCount = Group.Count();
            if (SelectAllCount == allCount)
            {
                modelGroup.SelectedType = DataSelectedType.AllSelect;
            }
            else if (SelectNoneCount == allCount)
            {
                modelGroup.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                modelGroup.SelectedType = DataSelectedType.PartSelect;
            }
            // One item change can also move the whole-list state, so that is recomputed next.
            UpdataCheckStatus();
        }

        /// <summary>
        /// 更新所有的check状态
        /// </summary>
        private void UpdataCheckStatus()
        {
            // The PhotoVideo entry in DataManageVM's data-type list carries the checkbox state for
            // the entire source list.
            DataModel photo = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.PhotoVideo);
            int allChecked = Instance.ListPhotoVideoFileter.Where(x => x.IsSelected).Count();
            int noSelect = Instance.ListPhotoVideoFileter.Where(x => !x.IsSelected).Count();
            int count = Instance.ListPhotoVideoFileter.Count;

            // The branch order decides the empty case: with a count of 0, both counts also equal 0
            // and the first branch wins, giving AllSelect.
            if (allChecked == count)
            {
                photo.SelectedType = DataSelectedType.AllSelect;
            }
            else if (noSelect == count)
            {
                photo.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                photo.SelectedType = DataSelectedType.PartSelect;
            }
            // Passes the updated type state on to the global select-all control.
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _rightClickMenuCommand;
        /// <summary>
        /// 右键菜单
        /// </summary>
        public RelayCommand RightClickMenuCommand
        {
            get
            {
                if (_rightClickMenuCommand == null)
                {
                    _rightClickMenuCommand = new RelayCommand(RightClickMenu);
                }
                return _rightClickMenuCommand;
            }
        }
        /// <summary>
        /// 右击菜单
        /// </summary>
        /// <param name="para"></param>
        public void RightClickMenu(object para)
        {
            // Delegates menu handling to DataManageVM, passing the clicked item and an empty
            // string.
            DataManageVM.Instance.JudgeAndShowMenu(para, "");
        }


        private RelayCommand _scanImageCommand;
        /// <summary>
        /// 查看视频显示大图
        /// </summary>
        public RelayCommand ScanImageCommand
        {
            get
            {
                if (_scanImageCommand == null)
                {
                    // The can-execute check disables the command whenever no parameter is
                    // supplied.
                    _scanImageCommand = new RelayCommand(ScanImage, o => o != null);
                }
                return _scanImageCommand;
            }
        }

        private void ScanImage(object para)
        {
            // The view passes a dictionary: "context1" is the grouped collection view, "context2"
            // the clicked item, and "context3" a type tag. Only the "PhotoVideo" tag is handled.
            Dictionary<string, object> dv = para as Dictionary<string, object>;
            string types = (string)dv["context3"];
            ListCollectionView collections = dv["context1"] as ListCollectionView;
            var flagmodel = dv["context2"];
            List<IPreview> previews = new List<IPreview>();
            if (types.Equals("PhotoVideo"))
            {
                Logger.Info($"开始获取集合里面的图片");
                // Flattens the view's groups in display order, so the preview pages through
                // exactly what is shown. Each item is set to the Video file type before it is
                // added.
                foreach (var item in collections.Groups)
                {
                    foreach (PhotoModel model in (item as CollectionViewGroup).Items)
                    {
                        model.Type = FileType.Video;
                        previews.Add(model);
                    }
                }
                PhotoModel showPreviewData = dv["context2"] as PhotoModel;
                //修改图片状态
                var sct = PreviewWindow.Show(previews, showPreviewData, false);
                sct.CheckedChanged += (s, arg) =>
                {
                    UpdataCheckStatus();
                };
            } 
        }

        private RelayCommand _selectGroupCommand;
        /// <summary>
        /// 选择组
        /// </summary>
        public RelayCommand SelectGroupCommand
        {
            get
            {
                if (_selectGroupCommand == null)
                {
                    _selectGroupCommand = new RelayCommand(SelectGroup, o => o != null);
                }
                return _selectGroupCommand;
            }
        }

        /// <summary>
        /// 选择组
        /// </summary>
        /// <param name="para"></param>
        private void SelectGroup(object para)
        {
            // "context1" is the group as displayed, which the current filter or search may have
            // narrowed, and "context2" is that group's header checkbox.
            var dv = para as Dictionary<string, object>;
            var dp = dv["context1"] as CollectionViewGroup;
            var ExCheckBox = dv["context2"] as ExCheckBox;
            var first = dp.Items.FirstOrDefault() as PhotoModel;
            if (first == null)
            {
                return;
            }
            // Finds the same date in the full source list, so the displayed group's size can be
            // compared with the date's true size.
            var groups = Instance.ListPhotoVideoFileter.GroupBy(x => x.DateCreated).FirstOrDefault(x => x != null && x.Key == first.DateCreated);
            if (groups == null)
                return;
            int allCount = groups.Count();
            // When some items of this date are hidden, the header toggles only between UnSelect
            // and PartSelect, because selecting every visible item still leaves the hidden ones
            // unselected. Example: a date has 5 items and the filter shows 3; clicking an
            // unselected header selects those 3 and shows PartSelect.
            if (dp.ItemCount < allCount)
            {
                //设置部分状态
                if (ExCheckBox.SelectType == DataSelectedType.UnSelect)
                {
                    ExCheckBox.SelectType = DataSelectedType.PartSelect;
                    foreach (var item in dp.Items)
                    {
                        (item as PhotoModel).IsSelected = true;
                    }
                }
                else if (ExCheckBox.SelectType == DataSelectedType.PartSelect)
                {
                    ExCheckBox.SelectType = DataSelectedType.UnSelect;
                    foreach (var item in dp.Items)
                    {
                        (item as PhotoModel).IsSelected = false;
                    }
                }
            }
            //全选状态
            else if (dp.ItemCount == allCount)
            {
                // When every item of the date is visible, any state other than AllSelect,
                // PartSelect included, becomes AllSelect; a second click clears them all.
                if (ExCheckBox.SelectType != DataSelectedType.AllSelect)
                {
                    ExCheckBox.SelectType = DataSelectedType.AllSelect;
                    foreach (var item in dp.Items)
                    {
                        (item as PhotoModel).IsSelected = true;
                    }
                }
                else
                {
                    ExCheckBox.SelectType = DataSelectedType.UnSelect;
                    foreach (var item in dp.Items)
                    {
                        (item as PhotoModel).IsSelected = false;
                    }
                }
            }
            // Same whole-list roll-up as UpdataCheckStatus, including AllSelect for an empty
            // source list.
            DataModel photo = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.PhotoVideo);
            int allChecked = Instance.ListPhotoVideoFileter.Where(x => x.IsSelected).Count();
            int noSelect = Instance.ListPhotoVideoFileter.Where(x => !x.IsSelected).Count();
            int count = Instance.ListPhotoVideoFileter.Count;

            if (allChecked == count)
            {
                photo.SelectedType = DataSelectedType.AllSelect;
            }
            else if (noSelect == count)
            {
                photo.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                photo.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }


        private RelayCommand _hideorShowGroupCommand;
        /// <summary>
        /// 打开或者关闭管理
        /// </summary>
        public RelayCommand HideorShowGroupCommand
        {
            get
            {
                if (_hideorShowGroupCommand == null)
                {
                    _hideorShowGroupCommand = new RelayCommand(HideorShowGroup);
                }
                return _hideorShowGroupCommand;
            }
        }
        /// <summary>
        /// 显示或隐藏组
        /// </summary>
        /// <param name="para"></param>
        private void HideorShowGroup(object para)
        {
            // The parameter is the group's DateCreated key, and the matching header's visibility
            // flag is flipped.
            DateTime groupnames = (DateTime)para;
            PhotoModelGroup model = Instance.Groups.FirstOrDefault(x => x.DateCreated == groupnames);
            if (model.GroupItemsVisible)
            {
                model.GroupItemsVisible = false;
            }
            else
            {
                model.GroupItemsVisible = true;
            }
        }

        private RelayCommand _selectionFilterCommand;
        /// <summary>
        /// 筛选列表命令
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
        /// 筛选
        /// </summary>
        /// <param name="para"></param>
        private void SelectionFilter(object para)
        {
            // The visible list is cleared before the early return as well, so the shown items
            // never stay out of step with the newly chosen filter.
            FilterModel model = para as FilterModel;
            //这里需要清理VideosPhotos集合，不然会造成界面显示的数据和图标显示对不上！！
            VideosPhotos?.Clear();
            // With no filter or no source items, nothing else runs and the view is left with the
            // cleared list.
            if (model == null || ListPhotoVideoFileter == null || ListPhotoVideoFileter.Count == 0)
            {
                return;
            }
            // The filter code and search key are copied here, so the background task uses their
            // values at click time even if SearchKey changes meanwhile.
            var filter = model.FilterType;
            var searchKey = SearchKey;
            // Filtering runs off the UI thread; only the view swap at the end goes back to the
            // dispatcher.
            Task.Factory.StartNew(() => { OnSelectionFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized makes each call take the instance lock. This method and OnTextChangeFilter
        /// therefore run one at a time and do not assign VideosPhotos concurrently.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Any exception thrown while filtering or while posting the view swap is caught at the
            // end, and the task finishes quietly.
            try
            {
                // Match count, used at the end to choose between the results view and the
                // no-result view.
                var length = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    // Code "0" shows every item, "1" only deleted items and "2" only items that
                    // are not deleted; any other code leaves length at 0.
                    if (filter.Equals("0"))//显示所有图片
                    {
                        length = ListPhotoVideoFileter.Count;
                        VideosPhotos = new BindableCollection<PhotoModel>(ListPhotoVideoFileter);
                    }
                    else if (filter.Equals("1"))//显示已删除的图片
                    {
                        var data = from p in ListPhotoVideoFileter
                                   where p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                    else if (filter.Equals("2"))//显示未删除的图片
                    {
                        var data = from p in ListPhotoVideoFileter
                                   where !p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }

                }
                else
                {
                    // With a search key, an item matches when its date text contains the key
                    // exactly, or its name contains it ignoring case. For example, the key "ab"
                    // matches the name "AB12". The deleted filter then narrows these matches.
                    var data2 = from p in ListPhotoVideoFileter
                                where p.Data.date.Contains(searchKey) || p.Data.name.ToLower().Contains(searchKey.ToLower())
                                select p;
                    if (filter.Equals("0"))//显示所有图片
                    {
                        // The query is deferred, so Count and the collection constructor each
                        // evaluate it over the source list.
                        length = data2.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data2);
                    }
                    else if (filter.Equals("1"))//显示已删除的图片
                    {
                        var data = from p in data2
                                   where p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                    else if (filter.Equals("2"))//显示未删除的图片
                    {
                        var data = from p in data2
                                   where !p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                }
                // The view swap is posted to the UI thread, and a fresh view object is created
                // each time. When nothing matched, the no-result view gets this view model as its
                // data context so it can bind to it.
                App.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (length == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new PhotoVideoManageView();
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        private RelayCommand _textChangeFilterCommand;
        /// <summary>
        /// 检索命令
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
        /// 搜索筛选
        /// </summary>
        /// <param name="para"></param>
        private void TextChangeFilter(object para)
        {
            // Follows the same steps as SelectionFilter, but is reached from the search box and
            // hands off to OnTextChangeFilter.
            FilterModel model = para as FilterModel;
            //这里需要清理VideosPhotos集合，不然会造成界面显示的数据和图标显示对不上！！
            VideosPhotos?.Clear();
            // An empty source list ends the command here, leaving the view with the cleared list.
            if (model == null || ListPhotoVideoFileter == null || ListPhotoVideoFileter.Count == 0)
            {
                return;
            }
            // The values are captured now, so text typed after this point does not affect this
            // run.
            var filter = model.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() => { OnTextChangeFilter(filter, searchKey); }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Mirrors OnSelectionFilter branch for branch and shares the same instance lock through
        /// Synchronized.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                var length = 0;
                //没有进行检索
                if (string.IsNullOrEmpty(searchKey))
                {
                    // Without a search key only the deleted-state filter applies; code "0" shows
                    // the whole source list.
                    if (filter.Equals("0"))//显示所有图片
                    {
                        length = ListPhotoVideoFileter.Count;
                        VideosPhotos = new BindableCollection<PhotoModel>(ListPhotoVideoFileter);
                    }
                    else if (filter.Equals("1"))//显示已删除的图片
                    {
                        var data = from p in ListPhotoVideoFileter
                                   where p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                    else if (filter.Equals("2"))//显示未删除的图片
                    {
                        var data = from p in ListPhotoVideoFileter
                                   where !p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }

                }
                else
                {
                    // Date text is compared as typed, while name text is lowercased on both sides
                    // before comparing.
                    var data2 = from p in ListPhotoVideoFileter
                                where p.Data.date.Contains(searchKey) || p.Data.name.ToLower().Contains(searchKey.ToLower())
                                select p;
                    if (filter.Equals("0"))//显示所有图片
                    {
                        length = data2.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data2);
                    }
                    else if (filter.Equals("1"))//显示已删除的图片
                    {
                        var data = from p in data2
                                   where p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                    else if (filter.Equals("2"))//显示未删除的图片
                    {
                        var data = from p in data2
                                   where !p.IsDeleted
                                   select p;
                        length = data.Count();
                        VideosPhotos = new BindableCollection<PhotoModel>(data);
                    }
                }
                // Both filter paths end the same way: a new results view, or the no-result view
                // when the count is 0.
                App.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (length == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new PhotoVideoManageView();
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        private RelayCommand _clearSearchKeyCommand;
        /// <summary>
        /// 清除输入的关键字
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
        /// 清除输入的关键字
        /// </summary>
        /// <param name="para"></param>
        private void ClearSearchKey(object para)
        {
            // Only the property changes here; the list is refiltered when a filter or search
            // command next runs.
            SearchKey = string.Empty;
        }

        #endregion
        #region 方法
        /// <summary>
        /// 初始化筛选列表
        /// </summary>
        private void InitFilterList()
        {
            // Runs from the Instance getter after _instance has been assigned, so Instance here
            // returns the new object rather than recursing. Clearing an existing list keeps a
            // repeated call from adding the entries twice.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel> { };
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            // Display names are read from the language resources at the time this runs.
            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            SelectedFilterItem = FiltersItems.First();
            LanService = AppService.Core.IoC.Get<ILanguageService>();
            // Unsubscribing before subscribing leaves exactly one handler attached even if this
            // method runs more than once.
            LanService.LanguageChangedEvent -= LanService_LanguageChangedEvent;
            LanService.LanguageChangedEvent += LanService_LanguageChangedEvent;
        }

        /// <summary>
        /// 语言变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // The event may arrive on any thread. Invoke runs the toggle on the dispatcher and
            // waits for it to finish.
            App.Current.Dispatcher.Invoke(() =>
            {
                // Flipping the flag guarantees its value changes on every event, so bindings that
                // depend on it refresh after each language change.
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
        /// 更新分组信息
        /// </summary>
        public void UpdateGroupInfo()
        {
            // The current list is emptied and then replaced by a new list, so code still holding
            // the previous list sees it empty.
            if (Instance.Groups != null)
            {
                Instance.Groups.Clear();
            }
            else
            {
                Instance.Groups = new List<PhotoModelGroup> { };
            }
            Instance.Groups = new List<PhotoModelGroup> { };
            // Headers come from VideosPhotos, the filtered items, so call this after a filter run.
            // Example: three shown items on two dates give two groups with counts 2 and 1.
            var pgroup = VideosPhotos.GroupBy(p => p.DateCreated);
            foreach (var group in pgroup)
            {
                var modelGroup = new PhotoModelGroup(group.Key);
                modelGroup.Count = group.Count();
                // Each header starts from the PhotoModelGroup constructor state plus its count, so
                // any selection state or visibility set earlier on the old headers is not carried
                // over.
                Instance.Groups.Add(modelGroup);
            }
        }
        #endregion
    }
}
