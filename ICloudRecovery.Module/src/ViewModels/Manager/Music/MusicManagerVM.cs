/*
 * Holds the music list of a recovery manager screen as one shared instance: the full scanned set
 * sits in MusicList and the bound, filtered set in Musics. Filter-combo and search-text commands
 * copy the chosen filter code and SearchKey, then rebuild Musics on a thread-pool task, where a
 * shared version counter lets only the most recent request run. Selection changes, from the list
 * or from a preview window, become a three-state value on the Music entry of DataManageVM. Filter
 * entries are built when Instance is first created, and a language change only flips a
 * notification flag.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;

using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Manager.Photo;

using log4net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Extends;
using CYSAREX.Preview.Enums;
using TS.UI.Presentations;
using RelayCommand = TS.UI.Presentations.RelayCommand;

namespace ICloudRecovery.Module.ViewModels.Manager.Music
{
    public class MusicManagerVM : ViewModelBase
    {

        #region 成员变量
        /// <summary>
        /// Resolved from IoC in InitFilterList and kept so the language-change handler can be
        /// detached before it is attached again.
        /// </summary>
        ILanguageService LanService;

        private static MusicManagerVM _instance = null;
        private static readonly object _lockObj = new object();
        private bool _isChangedLanguge = false;
        /// <summary>
        /// Bumped by every filter request; a queued run compares the number it captured with the
        /// current value and does nothing if a later request has since incremented it.
        /// </summary>
        private int _filterVersion = 0;
        #endregion

        #region 属性
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner one stops two threads that both saw null from building two instances.
        /// </summary>
        public static MusicManagerVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new MusicManagerVM();
                            // _instance is already assigned here, so InitFilterList's own reads of
                            // Instance return this object instead of creating another.
                            Instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        private string _searchKey = string.Empty;
        /// <summary>
        /// Fixed values: HasDeleteData always returns true and CanPrintData always returns false.
        /// </summary>
        public bool HasDeleteData
        {
            get
            {
                return true;
            }
        }
        public bool CanPrintData
        {
            get { return false; }
        }
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }
        public bool IsAnalysisCompleted { get; set; }
        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                base.RaisePropertyChanged(nameof(SearchKey));
            }
        }
        /// <summary>
        /// 语种改变
        /// </summary>
        public bool IsChangedLanguge
        {
            get
            {
                return _isChangedLanguge;
            }
            set
            {
                _isChangedLanguge = value;
                RaisePropertyChanged(nameof(IsChangedLanguge));
            }
        }
        /// <summary>
        /// 保存扫描出来的数据，用于切换过滤
        /// </summary>
        public BindableCollection<MusicInfo> Musics { get; set; } = new BindableCollection<MusicInfo>();
        /// <summary>
        /// The full source list; both filter paths read from it and write their results into
        /// Musics.
        /// </summary>
        public List<MusicInfo> MusicList { get; set; } = new List<MusicInfo>();
        #endregion

        #region 事件
        private RelayCommand _leftButtonSelectCommand;
        public RelayCommand LeftButtonSelectCommand
        {
            get
            {
                _leftButtonSelectCommand = _leftButtonSelectCommand ?? new RelayCommand((para) => LeftButtonSelect(para));
                return _leftButtonSelectCommand;
            }
        }
        //事件实现
        private void LeftButtonSelect(object para)
        {
            // The command parameter is ignored; the command only recomputes the aggregate
            // selection state.
            UpdataCheckStatus();
        }

        //刷新全选状态
        private void UpdataCheckStatus()
        {
            DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Music);

            // Counts cover the whole MusicList rather than the filtered Musics, so items hidden by
            // a filter still count toward the state.
            int selectCount = MusicList.Count(x => x.IsSelected);
            int unSlectCount = MusicList.Count(x => !x.IsSelected);
            int allCount = MusicList.Count;

            // An empty MusicList gives 0 == 0 here and is reported as AllSelect. Example: 5 items
            // with 2 selected fail both tests and end as PartSelect; with 0 selected, unSlectCount
            // is 5 and the state is UnSelect.
            if (selectCount == allCount)
            {
                //已全选
                dataModel.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSlectCount == allCount)
            {
                //全未选
                dataModel.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                //半选
                dataModel.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 显示大图事件
        /// </summary>
        private RelayCommand<MusicInfo> _scanImageCommand;
        public RelayCommand<MusicInfo> ScanImageCommand
        {
            get
            {
                _scanImageCommand = _scanImageCommand ?? new RelayCommand<MusicInfo>(ScanImage);
                return _scanImageCommand;
            }
        }
        private void ScanImage(MusicInfo item)
        {
            // The preview receives the currently displayed Musics, not MusicList, so the window
            // offers only items that pass the active filter and search; item is the one shown
            // first.
            List<CYSAREX.Preview.Interfaces.IPreview> files = new List<CYSAREX.Preview.Interfaces.IPreview>();
            foreach (MusicInfo file in Musics)
            {
                files.Add(file);
            }

            var pw = PreviewWindow.Show(files, item, false);
            // Each call opens a new window and attaches a handler to that window, so checking
            // items inside the preview recomputes the three-state selection the same way the list
            // command does.
            pw.CheckedChanged += (s, arg) =>
            {
                UpdataCheckStatus();
            };
        }

        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                _selectionFilterCommand = _selectionFilterCommand ?? new RelayCommand((para) => SelectionFilter(para), (o) => o != null);
                return _selectionFilterCommand;
            }
        }

        private void SelectionFilter(object para)
        {
            FilterModel cbxItem = para as FilterModel;

            // Musics is emptied synchronously before the guard, so a null filter item or an empty
            // source leaves the view blank instead of showing earlier rows.
            Musics?.Clear();
            if (cbxItem == null || MusicList == null || MusicList.Count == 0)
                return;

            //过滤转换
            string filter = cbxItem.FilterType;
            string searchKey = SearchKey;
            // The filter runs on a thread-pool task; the filter type and search text are copied
            // first so later edits to SearchKey do not change this run. The task clears Musics
            // again before appending, and is skipped if a newer filter run has been requested.
            int version = System.Threading.Interlocked.Increment(ref _filterVersion);
            // lock(this) takes the same monitor that the Synchronized attribute takes for this
            // instance method; Monitor is re-entrant, so the nested acquisition does not block.
            // Example: requests numbered 1 and 2 arrive before task 1 gets the lock; task 1 sees
            // the counter at 2 and exits, and task 2 runs.
            Task.Factory.StartNew(() => { lock (this) { if (version == System.Threading.Volatile.Read(ref _filterVersion)) OnSelectionFilter(filter, searchKey); } }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so filter runs started in quick succession append
        /// one after another instead of interleaving. Each run clears Musics before appending.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                // Cleared again inside the lock because another run may have appended after the
                // caller's first Clear.
                Musics.Clear();
                if (string.IsNullOrEmpty(searchKey))
                {
                    // Codes match the FilterType values set in InitFilterList: 0 keeps everything,
                    // 1 keeps IsDeleted items, and 2 keeps the rest. Any other code leaves Musics
                    // empty.
                    if (filter.Equals("0"))
                    {
                        var count = MusicList.Count();
                        Musics.AddRange(MusicList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var res = MusicList.Where(x => x.IsDeleted == true);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                    else if (filter.Equals("2"))
                    {
                        var res = MusicList.Where(x => x.IsDeleted == false);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                }
                else
                {
                    searchKey = searchKey.ToLower();
                    // Case-insensitive substring match made by lowering both sides. The query is
                    // lazy, so it is evaluated while AddRange enumerates. Example: key "Love" with
                    // filter 1 keeps deleted items whose names contain "love", such as
                    // "Lovesong.mp3".
                    var tempSource = MusicList.Where(x => x.FileName.ToLower().Contains(searchKey));
                    if (filter.Equals("0"))
                    {
                        var count = tempSource.Count();
                        Musics.AddRange(tempSource);
                    }
                    else if (filter.Equals("1"))
                    {
                        var res = tempSource.Where(x => x.IsDeleted == true);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                    else if (filter.Equals("2"))
                    {
                        var res = tempSource.Where(x => x.IsDeleted == false);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                }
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
                _textChangeFilterCommand = _textChangeFilterCommand ?? new RelayCommand((para) => TextChangeFilter(para), (o) => o != null);
                return _textChangeFilterCommand;
            }
        }

        private void TextChangeFilter(object para)
        {
            FilterModel cbxItem = para as FilterModel;

            // Same flow as SelectionFilter, and it shares _filterVersion, so a text change
            // supersedes a still-queued combo-box run and the reverse.
            Musics?.Clear();
            if (cbxItem == null || MusicList == null || MusicList.Count == 0)
                return;

            //过滤转换
            string filter = cbxItem.FilterType;
            string searchKey = SearchKey;
            int version = System.Threading.Interlocked.Increment(ref _filterVersion);
            Task.Factory.StartNew(() => { lock (this) { if (version == System.Threading.Volatile.Read(ref _filterVersion)) OnTextChangeFilter(filter, searchKey); } }, TaskCreationOptions.PreferFairness);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                // Same steps as OnSelectionFilter: clear, narrow by a lowercased FileName
                // substring when searchKey is non-empty, then add by filter code.
                Musics.Clear();
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        var count = MusicList.Count();
                        Musics.AddRange(MusicList);
                    }
                    else if (filter.Equals("1"))
                    {
                        var res = MusicList.Where(x => x.IsDeleted == true);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                    else if (filter.Equals("2"))
                    {
                        var res = MusicList.Where(x => x.IsDeleted == false);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                }
                else
                {
                    searchKey = searchKey.ToLower();
                    var tempSource = MusicList.Where(x => x.FileName.ToLower().Contains(searchKey));
                    if (filter.Equals("0"))
                    {
                        var count = tempSource.Count();
                        Musics.AddRange(tempSource);
                    }
                    else if (filter.Equals("1"))
                    {
                        var res = tempSource.Where(x => x.IsDeleted == true);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                    else if (filter.Equals("2"))
                    {
                        var res = tempSource.Where(x => x.IsDeleted == false);
                        var count = res.Count();
                        Musics.AddRange(res);
                    }
                }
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
                _clearSearchKeyCommand = _clearSearchKeyCommand ?? new RelayCommand(ClearSearchKey);
                return _clearSearchKeyCommand;
            }
        }

        private void ClearSearchKey(object para)
        {
            // Goes through the property setter so bindings are notified; it does not start a
            // filter run by itself.
            SearchKey = string.Empty;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 初始化过滤项
        /// </summary>
        private void InitFilterList()
        {
            // Reads through Instance, which is already this object when called from the getter.
            if (Instance.FiltersItems == null)
            {
                FiltersItems = new List<FilterModel>(); ;
            }
            else
            {
                // Reuses an existing list, so a repeated call rebuilds the three entries instead
                // of appending a second set.
                FiltersItems.Clear();
            }
            // Display names are looked up once here; a later language change does not rewrite them
            // and only flips IsChangedLanguge.
            FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Defaults to code 0, the unfiltered view.
            SelectedFilterItem = FiltersItems.First();
            LanService = IoC.Get<ILanguageService>();
            // Removing before adding keeps exactly one subscription even if this runs more than
            // once; removing a handler that is not attached has no effect.
            LanService.LanguageChangedEvent -= LanService_LanguageChangedEvent;
            LanService.LanguageChangedEvent += LanService_LanguageChangedEvent;
        }
        private void LanService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // The value has no meaning of its own. Toggling guarantees a change, so every language
            // switch raises PropertyChanged for bindings that watch this flag.
            IsChangedLanguge = !IsChangedLanguge;
        }
        #endregion

        #region 构造函数
        public MusicManagerVM()
        {
        }
        #endregion
    }
    /// <summary>
    /// One scanned track. It implements the preview interface so instances can be passed straight
    /// to PreviewWindow, and its IsDeleted flag drives filter codes 1 and 2.
    /// </summary>
    public class MusicInfo : TS.ControlLibV2.Bases.NotifyPropertyChangedBase, CYSAREX.Preview.Interfaces.IPreview
    {
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                // Returns early on an unchanged value, so assigning the same state again raises no
                // notification.
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string Path { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string PreviewImage { get; set; }

        public FileType Type { get; set; }

        public string Album { get; set; }

        public string Artist { get; set; }

        public string Ext { get; set; }

        public float Duration { get; set; }

        public bool IsDeleted { get; set; }
    }
}
