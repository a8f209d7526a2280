/*
 * Keeps the full list of recovered videos and the filtered subset the view shows, through one
 * shared instance. Filter and search commands bump a version counter, clear the shown list and
 * queue a background fill that copies matching items from VideoList into Videos, unless a newer
 * command has bumped the counter first. Selection changes, from the list or from the preview
 * window, are folded into an all, none or partial state on the Videos entry of DataManageVM. The
 * filter choices are built once, when the instance is created, and a language-change subscription
 * toggles a flag the view can watch.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Manager.Photo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Extends;
using CYSAREX.Preview.Interfaces;
using TS.UI.Presentations;
using RelayCommand = TS.UI.Presentations.RelayCommand;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.Manager.Videos
{
    public class VideoManagerVM : ViewModelBase
    {
        #region 单例对象
        private static VideoManagerVM _instance = null;

        private static readonly object _lockObj = new object();

        public static VideoManagerVM Instance
        {
            get
            {
                // Double-checked: the outer test skips the lock once the instance exists, and the
                // inner one stops two threads that both saw null from building two instances.
                // InitFilterList runs after _instance is assigned, still under the lock, so its
                // own read of Instance returns this object rather than recursing.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new VideoManagerVM();
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion 单例对象

        #region 视颇菜单相关

        /// <summary>
        /// Fixed values: deleted data is always reported as present, and printing is never offered
        /// for videos.
        /// </summary>
        public bool HasDeleteData => true;
        public bool CanPrintData => false;  //判断是否可以打印

        #endregion 视颇菜单相关

        #region 显示的触摸库内容
        /// <summary>
        /// What the view shows: refilled by the filter commands from VideoList, and the set the
        /// preview window pages through.
        /// </summary>
        public BindableCollection<VideoInfo> Videos { get; set; } = new BindableCollection<VideoInfo>();

        #endregion 显示的触摸库内容

        #region 视颇数据
        /// <summary>
        /// Full set of videos; the filters only read it, and UpdataCheckStatus counts selections
        /// over it rather than over the shown subset.
        /// </summary>
        public List<VideoInfo> VideoList { get; set; } = new List<VideoInfo>();

        #endregion 视颇数据

        #region 过滤内容
        /// <summary>
        /// Built by InitFilterList with three entries whose FilterType "0", "1" and "2" select all,
        /// deleted and existing videos.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        public bool IsAnalysisCompleted { get; set; } = false;

        private string _searchKey = string.Empty;

        /// <summary>
        /// Setting the key only raises a notification; the list is refiltered only when a filter
        /// command runs and reads the new key.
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

        //当切语言时做相应数据更新
        private AppService.Component.ILanguageService LanService;
        private bool _isChangedLanguge = false;

        /// <summary>
        /// Its value only alternates; what counts is the change notification raised on each
        /// language switch.
        /// </summary>
        public bool IsChangedLanguge
        {
            get { return _isChangedLanguge; }
            set
            {
                _isChangedLanguge = value;
                RaisePropertyChanged(nameof(IsChangedLanguge));
            }
        }
        #endregion 过滤内容

        #region 命令

        private RelayCommand _leftButtonSelectCommand;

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
        /// The command parameter is ignored; a click only recomputes the all, none or partial
        /// state.
        /// </summary>
        private void LeftButtonSelect(object para)
        {
            UpdataCheckStatus();
        }

        /// <summary>
        /// 更新全选状态
        /// </summary>
        private void UpdataCheckStatus()
        {
            // Counts run over VideoList, not the filtered Videos, so hidden items count too.
            // Example: 5 videos with 2 selected gives PartSelect; with 0 videos the selected count
            // equals the total of 0, so the first branch wins and gives AllSelect.
            var check = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Videos);

            int countSelect = VideoList.Count(x => x.IsSelected);

            int countNoSelect = VideoList.Count(x => !x.IsSelected);

            int count = VideoList.Count;

            if (countSelect == count)
            {
                // 全选
                check.SelectedType = DataSelectedType.AllSelect;
            }
            else if (countNoSelect == count)
            {
                // 一个都不选
                check.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                //部分选中
                check.SelectedType = DataSelectedType.PartSelect;
            }
            //更新全选状态
            Common.SelectAllSelecteCtlType();
        }

        private DoubleCommand<VideoInfo> _scanImageCommand;
        public DoubleCommand<VideoInfo> ScanImageCommand
        {
            get
            {
                if (_scanImageCommand == null)
                {
                    _scanImageCommand = new DoubleCommand<VideoInfo>(ScanImage);
                }
                return _scanImageCommand;
            }
        }

        /// <summary>
        /// The shown Videos are copied into an IPreview list, so the window pages through the
        /// filtered set starting at the clicked item. Each check change made in the window
        /// recomputes the all, none or partial state.
        /// </summary>
        private void ScanImage(VideoInfo item)
        {
            var list = new List<IPreview>();
            foreach (var image in Videos)
            {
                list.Add(image);
            }

            PreviewWindow.Show(list, item, false).CheckedChanged += (s, arg) =>
            {
                UpdataCheckStatus();
            };
        }

        // Raised by every filter command, so that a queued fill started by an earlier command is
        // dropped.
        private int _filterVersion;

        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                // The predicate keeps the command disabled until a parameter is supplied.
                return _selectionFilterCommand ?? (_selectionFilterCommand = new RelayCommand(SelectionFilter, o => o != null));
            }
        }

        /// <summary>
        /// Runs in two halves. On the calling thread it clears Videos, bumps _filterVersion and
        /// captures the filter type and SearchKey, so later edits don't change this fill. The
        /// refill runs later on a task.
        /// </summary>
        private void SelectionFilter(object para)
        {
            var item = para as FilterModel;
            Videos?.Clear();
            var version = System.Threading.Interlocked.Increment(ref _filterVersion);
            // The version is bumped before this return, so picking a filter while VideoList is
            // empty still cancels any fill that is still queued.
            if (item == null || VideoList == null || VideoList.Count == 0) return;

            var filter = item.FilterType;
            var searchKey = this.SearchKey;
            // Example: commands A and B get versions 1 and 2; when A's task takes the lock,
            // _filterVersion is already 2, so it returns and only B's task fills. A task already
            // past the check finishes first, and B's task then clears and refills under the same
            // lock.
            Task.Factory.StartNew(() =>
            {
                lock (this)
                {
                    if (version != _filterVersion) return;
                    Videos.Clear();
                    OnSelectionFilter(filter, searchKey);
                }
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized on an instance method locks on this, the same monitor the calling task
        /// already holds, so the lock is simply re-entered.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Any exception while filling is swallowed here; items added before it stay in Videos.
            try
            {
                // A null or empty key applies only the all, deleted or existing choice; a
                // FilterType other than "0", "1" or "2" adds nothing and leaves Videos empty.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        var count = VideoList.Count();
                        Videos.AddRange(VideoList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var list = VideoList.Where(x => x.IsDeleted);
                        var count = list.Count();
                        Videos.AddRange(list);
                    }
                    else if (filter.Equals("2"))
                    {
                        var list = VideoList.Where(x => !x.IsDeleted);
                        var count = list.Count();
                        Videos.AddRange(list);
                    }
                }
                else
                {
                    // Case-insensitive substring match made by lowering both sides: the key "Clip"
                    // matches "MyClip.MOV". The query is lazy, so it is evaluated inside AddRange
                    // below.
                    searchKey = searchKey.ToLower();
                    var videos = VideoList.Where(x => x.FileName.ToLower().Contains(searchKey));

                    if (filter.Equals("0"))
                    {
                        var count = videos.Count();

                        Videos.AddRange(videos);
                    }
                    else if (filter.Equals("1"))
                    {
                        var deleteVideos = videos.Where(x => x.IsDeleted);
                        var count = deleteVideos.Count();

                        Videos.AddRange(deleteVideos);
                    }
                    else if (filter.Equals("2"))
                    {
                        var existVideos = videos.Where(x => !x.IsDeleted);
                        var count = existVideos.Count();

                        Videos.AddRange(existVideos);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                return _textChangeFilterCommand ?? (_textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null));
            }
        }

        /// <summary>
        /// Same flow as SelectionFilter and the same _filterVersion counter, so a text change and a
        /// filter pick cancel each other's pending fills; only the newest one queued refills
        /// Videos.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var item = para as FilterModel;
            Videos?.Clear();
            var version = System.Threading.Interlocked.Increment(ref _filterVersion);
            if (item == null || VideoList == null || VideoList.Count == 0) return;

            var filter = item.FilterType;
            var searchKey = this.SearchKey;
            Task.Factory.StartNew(() =>
            {
                lock (this)
                {
                    if (version != _filterVersion) return;
                    Videos.Clear();
                    OnTextChangeFilter(filter, searchKey);
                }
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same matching rules as OnSelectionFilter: the filter type chooses all, deleted or
        /// existing videos, narrowed by the lowered search key when one is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        var count = VideoList.Count();
                        Videos.AddRange(VideoList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var list = VideoList.Where(x => x.IsDeleted);
                        var count = list.Count();
                        Videos.AddRange(list);
                    }
                    else if (filter.Equals("2"))
                    {
                        var list = VideoList.Where(x => !x.IsDeleted);
                        var count = list.Count();
                        Videos.AddRange(list);
                    }
                }
                else
                {
                    searchKey = searchKey.ToLower();
                    var videos = VideoList.Where(x => x.FileName.ToLower().Contains(searchKey));

                    if (filter.Equals("0"))
                    {
                        var count = videos.Count();

                        Videos.AddRange(videos);
                    }
                    else if (filter.Equals("1"))
                    {
                        var deleteVideos = videos.Where(x => x.IsDeleted);
                        var count = deleteVideos.Count();

                        Videos.AddRange(deleteVideos);
                    }
                    else if (filter.Equals("2"))
                    {
                        var existVideos = videos.Where(x => !x.IsDeleted);
                        var count = existVideos.Count();

                        Videos.AddRange(existVideos);
                    }
                }
            }
            catch (Exception)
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

        /// <summary>
        /// Only empties the key; Videos keeps its contents until a filter command runs again.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        private void InitFilterList()
        {
            // On the first call FiltersItems is still null, so a new list is made; on a later call
            // the list is cleared and refilled in place, keeping the same instance.
            if (Instance.FiltersItems == null)
            {
                FiltersItems = new List<FilterModel>();
            }
            else
            {
                FiltersItems.Clear();
            }

            // Filter names are read from the localized strings at this moment; the language
            // handler below doesn't rebuild them.
            FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName =  LanSer.GetString("ICR_ListView_filter_ShowAll")});
            FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = LanSer.GetString("ICR_ListView_filter_ShowDeleted")});
            FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = LanSer.GetString("ICR_ListView_filter_ShowExisted")});

            // The first entry, "0", is the default filter.
            SelectedFilterItem = FiltersItems.First();

            LanService = IoC.Get<ILanguageService>();
            // Removing the handler before adding it keeps a single subscription if this method
            // runs more than once.
            LanService.LanguageChangedEvent -= LanService_LanguageChangedEvent;
            LanService.LanguageChangedEvent += LanService_LanguageChangedEvent;
        }

        private void LanService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            IsChangedLanguge = !IsChangedLanguge;
        }
        #endregion
    }
}
