/*
 * Backs a notes list screen. A lazily created shared NoteVM holds the full note set in
 * NoteFilterList, the visible subset in Items, and the filter choices, search key, selection state
 * and commands. The filter commands rebuild Items on a background task and then, on the UI
 * dispatcher, swap in a new collection and pick either the note view or the no-result view. The
 * selection commands keep each note's IsSelected, NoteVM.SelectedType and the Notes entry of
 * DataManageVM.DataTypeItems aligned, then call Common.SelectAllSelecteCtlType. NoteModel turns
 * one parsed note into display rows (NoteItemModel), caching video first frames in
 * CommonVar.VideoImages so that NoteItemModel.VideoImage can read them back.
 */
using AppService;
using AppService.Component;
using DeviceProcessor.Extends;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Note;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;
using UltDataLibs;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Note
{
    /// <summary>
    /// Meant to be reached through Instance. The commands below are created on first access and
    /// then reused for the life of the object.
    /// </summary>
    public class NoteVM : AppService.VVM.ViewModelBase
    {
        /// <summary>
        /// Guarded by _lockObj in the Instance getter.
        /// </summary>
        private static NoteVM _instance;
        private static readonly object _lockObj = new object();

        /// <summary>
        /// 所有过滤的备忘录数据
        /// </summary>
        public List<NoteModel> NoteFilterList { get; set; } = new List<NoteModel>();

        /// <summary>
        /// 备忘录数据
        /// </summary>
        public BindableCollection<NoteModel> Items { get; set; } = new BindableCollection<NoteModel>();

        /// <summary>
        /// Backup UUID for which _isRegistered was last computed. Setting it to null forces the
        /// next IsRegistered read to query the limit helper again.
        /// </summary>
        private string uuid;
        /// <summary>
        /// Fixed values: HasDeleteData always reports true and CanPrintData always reports false.
        /// </summary>
        public bool HasDeleteData => true;

        public bool CanPrintData => false;

        /// <summary>
        /// 是否已注册
        /// </summary>
        private bool _isRegistered;

        /// <summary>
        /// The getter calls ICR_RegisterLimitHelper only when DataSelectVM's backup UUID differs
        /// from the cached uuid. Repeated reads for the same backup therefore reuse the stored
        /// flag. The getter never raises PropertyChanged itself.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    var resIsReg = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    if (_isRegistered != resIsReg)
                    {
                        // Flipping only when the values differ has the same effect as assigning
                        // resIsReg.
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }

            set
            {
                // Cleared even when the value is unchanged, so the next get re-queries the helper.
                // For example, after setting true, a read with the same backup still calls
                // isRegDeviceLimit and returns false if the helper says so.
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged(nameof(IsRegistered));
            }
        }

        /// <summary>
        /// 是否解析完成
        /// </summary>
        public bool IsAnalysisCompleted { get; set; } = false;

        /// <summary>
        /// Double-checked locking: the outer null test avoids taking the lock once the instance
        /// exists, and the inner test stops two racing threads from both constructing one.
        /// </summary>
        public static NoteVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new NoteVM();

                            // InitFilterList reads Instance itself. Because _instance is already
                            // assigned here, that nested read returns at the first null check and
                            // does not recurse.
                            Instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Filled by InitFilterList with the three FilterType codes "0", "1" and "2", which the
        /// filter methods compare against.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }


        /// <summary>
        /// Changing the key does not filter by itself. The filter commands copy SearchKey when they
        /// run.
        /// </summary>
        private string _searchKey = string.Empty;

        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                RaisePropertyChanged(nameof(SearchKey));
            }
        }

        private RelayCommand _selectItemCommand = null;

        public NoteModel SelectedItem { get; set; }

        private int _appType;

        public int AppType
        {
            get
            {
                return _appType;
            }
            set
            {
                _appType = value;
                RaisePropertyChanged(nameof(AppType));
            }
        }

        private DataSelectedType _selectedType = DataSelectedType.UnSelect;

        public DataSelectedType SelectedType
        {
            get
            {
                return _selectedType;
            }
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        public RelayCommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                {
                    _selectItemCommand = new RelayCommand(SelectItem);
                }

                return _selectItemCommand;
            }
        }

        /// <summary>
        /// The parameter is cast to NoteModel, and AppType is taken from the raw data's app_type so
        /// bindings can react to the note's source app.
        /// </summary>
        private void SelectItem(object para)
        {
            var item = para as NoteModel;
            SelectedItem = item;
            AppType = SelectedItem.Data.app_type;
        }

        private RelayCommand _selectAllCommand = null;

        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // CanExecute requires a non-null parameter; SelectAll expects that parameter
                    // to be this view model.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }

                return _selectAllCommand;
            }
        }

        /// <summary>
        /// Toggles between AllSelect and UnSelect. From PartSelect neither branch runs, so item
        /// flags stay as they are, but the current state is still pushed to the Notes entry. Only
        /// the visible Items are touched, not the whole NoteFilterList.
        /// </summary>
        private void SelectAll(object para)
        {
            var vm = para as NoteVM;

            if (vm.SelectedType == DataSelectedType.AllSelect)
            {
                vm.SelectedType = DataSelectedType.UnSelect;
                foreach (var it in vm.Items)
                {
                    if (it != null)
                        it.IsSelected = false;
                }
            }
            else if (vm.SelectedType == DataSelectedType.UnSelect)
            {
                vm.SelectedType = DataSelectedType.AllSelect;
                foreach (var it in vm.Items)
                {
                    if (it != null)
                        it.IsSelected = true;
                }
            }

            // The Notes entry in DataManageVM mirrors this list's selection state;
            // Common.SelectAllSelecteCtlType then recomputes the overall selection from those
            // entries.
            var ss = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Notes);
            ss.SelectedType = vm.SelectedType;

            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _checkedCommand = null;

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
        /// Toggles one note, then derives the tri-state from the full NoteFilterList rather than
        /// the visible Items. With 5 notes: 5 selected gives AllSelect, 0 gives UnSelect, and 2
        /// gives PartSelect.
        /// </summary>
        private void SelectData(object para)
        {
            var item = para as NoteModel;
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }
            else
            {
                item.IsSelected = true;
            }
            
            var ss = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Notes);

            var selectCount = Instance.NoteFilterList.Count(x => x.IsSelected == true);
            var noSelectCount = Instance.NoteFilterList.Count(x => x.IsSelected == false);
            var total = Instance.NoteFilterList.Count;

            // The all-selected test comes first, so an empty NoteFilterList (0 == 0) yields
            // AllSelect.
            if (selectCount == total)
            {
                ss.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (noSelectCount == total)
            {
                ss.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                ss.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }

            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectionFilterCommand = null;

        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    // CanExecute requires a non-null FilterModel.
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, o => o != null);
                }

                return _selectionFilterCommand;
            }
        }

        /// <summary>
        /// 过滤
        /// </summary>
        /// <param name="para"></param>
        private void SelectionFilter(object para)
        {
            // Items is cleared on the calling thread before any early exit, so an empty source or
            // a null model leaves the list blank with no view switch.
            var model = para as FilterModel;
            Items?.Clear();
            if (model == null || NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }

            // Filter code and search key are copied into locals so that edits to SearchKey after
            // the task starts do not change this run.
            var filter = model.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping runs of this method and
        /// OnTextChangeFilter execute one at a time. Their dispatcher posts are asynchronous,
        /// however, so the UI updates are only queued within that lock, not completed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                // Counted on the worker thread and captured by the final dispatcher call to choose
                // the view. A filter code other than "0", "1" or "2" leaves it at 0 and leads to
                // the no-result view.
                int count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = NoteFilterList.Count;

                        // Items is replaced with a new collection on the UI thread instead of
                        // being refilled.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(NoteFilterList);
                        });

                    }
                    else if (filter.Equals("1"))
                    {
                        // Deferred query: Count() enumerates it here, and the collection
                        // constructor enumerates it again later on the UI thread.
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });

                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = NoteFilterList.Where(x => !x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });

                    }
                }
                else
                {
                    // Case-insensitive match on the title or any item's content. The date string
                    // from ToStr is not lowered, so only the lowered key is compared against it.
                    // For example, the key "Shop" matches the title "Shopping list" because both
                    // become "shop".
                    var datas = NoteFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.DateTime.ToStr().Contains(searchKey.ToLower()) || x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower())));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }

                // Queued after the Items swap, so the dispatcher runs it afterwards. A fresh view
                // is created each time.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        // The no-result view binds to this view model, which keeps the search box
                        // and filter available there.
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new NoteView();
                    }
                });

            }
            catch (Exception ex)
            {
            }
        }

        private RelayCommand _textChangeFilterCommand = null;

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
        /// Mirrors SelectionFilter step for step: it clears Items, exits on empty input, and
        /// otherwise filters on a background task.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var model = para as FilterModel;

            Items?.Clear();
            if (model == null || NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }

            var filter = model.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Same logic as OnSelectionFilter, and it shares the same instance lock, so a text-change
        /// run and a selection run never compute at the same time.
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
                        count = NoteFilterList.Count;

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(NoteFilterList);
                        });

                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });

                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = NoteFilterList.Where(x => !x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });

                    }
                }
                else
                {
                    // Same matching rule as in OnSelectionFilter: lowered title or item content,
                    // or the unlowered date string, containing the lowered key.
                    var datas = NoteFilterList.Where(x => x.Title.ToLower().Contains(searchKey.ToLower()) || x.DateTime.ToStr().Contains(searchKey.ToLower()) || x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower())));
                  
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);

                        count = tempItems.Count();

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }

                // A zero count selects SearchWithNoResult bound to Instance; otherwise a new
                // NoteView is shown.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new NoteView();
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        private RelayCommand _clearSearchKeyCommand = null;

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
        /// Only resets the key; the list is rebuilt when a filter command next runs.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        /// <summary>
        /// Reusable: on a repeat call it clears the existing list instead of appending a second
        /// set. Order matters, because the first entry ("0", show all) becomes the default
        /// SelectedFilterItem.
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

            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });

            SelectedFilterItem = FiltersItems.First();
        }


    }

    /// <summary>
    /// One note row built from a StructNoteData. The parameterless constructor leaves NoteItems
    /// null and Title unset.
    /// </summary>
    public class NoteModel : AppService.VVM.ViewModelBase
    {
        public NoteModel() { }

        public NoteModel(UltDataLibs.DataAnalysis.StructNoteData data)
        {
            Data = data;
            // An empty or null title falls back to a localized placeholder string.
            Title = string.IsNullOrEmpty(data.title) ? Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown") : data.title;
            try
            {
                // Parsed with the invariant culture. On failure the exception is swallowed and
                // DateTime keeps its default value, DateTime.MinValue.
                DateTime = DateTime.Parse(data.datetime, System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            catch(Exception ex)
            { }           
            // Deleted notes get "a" and others "b", so an ascending sort on SortStr lists deleted
            // notes first.
            SortStr = data.tag == "deleted" ? "a" : "b";
            IsDeleted = data.tag == "deleted" ? true : false;
            AnalyzeDataToModel(data);
        }

        public StructNoteData Data { get; set; }

        public BindableCollection<NoteItemModel> NoteItems { get; set; }
        public bool IsDeleted { get; set; }

        private bool _isSelected;
        /// <summary>
        /// 选择状态
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public string Title { get; set; }
        public string SortStr { get; set; }
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Turns the raw items into display rows. The resulting NoteType values are 1 (text,
        /// including tables and type 6), 2 and 4 (media), or 5 (audio). Item types outside 1 to 6
        /// produce no row.
        /// </summary>
        private void AnalyzeDataToModel(StructNoteData data)
        {
            if (NoteItems == null)
            {
                NoteItems = new BindableCollection<NoteItemModel>();
            }
            // A locked note gets a single localized placeholder row and returns early, skipping
            // both the items and the empty-items fallback at the end.
            if (data.is_lock == 1)
            {
                NoteItemModel itemLock = new NoteItemModel(null);
                itemLock.NoteType = 1;
                itemLock.Content = Components.LanSer.GetString("ICR_Text_SuppleMent_Memo_Locked");
                itemLock.AttachName = string.Empty;
                NoteItems.Add(itemLock);
                return;
            }
            else
            {
                var isFirst = true;
                // IsFirst marks the first raw item even if that item is later dropped for empty
                // content, so in that case no added row carries IsFirst.
                foreach (var item in data.items)
                {
                    NoteItemModel itemModel = new NoteItemModel(item);
                    itemModel.IsFirst = isFirst;
                    isFirst = false;
                    // Defaults to text when item.type is not a valid integer.
                    int noteType = 1;
                    try
                    {
                        noteType = int.Parse(item.type);
                    }
                    catch (Exception ex)
                    {
                    }
                    itemModel.NoteType = noteType;
                    // Types 1 and 6 are both shown as text. A single trailing newline is trimmed,
                    // so "Buy milk\n" becomes "Buy milk". Items that end up empty are skipped.
                    if (itemModel.NoteType == 1 || itemModel.NoteType == 6)
                    {
                        itemModel.NoteType = 1;
                        string itemContent = item.content_data;
                        itemModel.Content = itemContent.EndsWith("\n") ? item.content_data.Substring(0, item.content_data.Length - 1) : item.content_data;
                        itemModel.AttachName = string.Empty;
                        if (!string.IsNullOrEmpty(itemModel.Content)) NoteItems.Add(itemModel);
                    }
                    else if (itemModel.NoteType == 2 || itemModel.NoteType == 4)
                    {
                        long tempSize = 0;
                        string noteFullName = string.Empty;
                        string noteName = string.Empty;
                        foreach (var media in item.medias)
                        {
                            if (File.Exists(media.backup_add_media_jpg))
                            {
                                var curSize = FileSizeHelper.GetSortSize(media.backup_add_media_jpg);
                                if (curSize > tempSize)
                                {
                                    tempSize = curSize;
                                    noteFullName = media.backup_add_media_jpg;
                                    var backup_add_media_jpg = media.media_add_path_jpg;
                                    noteName = backup_add_media_jpg.Substring(backup_add_media_jpg.LastIndexOf("/") + 1);
                                }
                            }
                            if (File.Exists(media.backup_add_media_png))
                            {
                                var curSize = FileSizeHelper.GetSortSize(media.backup_add_media_png);
                                if (curSize > tempSize)
                                {
                                    tempSize = curSize;
                                    noteFullName = media.backup_add_media_png;
                                    var backup_add_media_png = media.media_add_path_png;
                                    noteName = backup_add_media_png.Substring(backup_add_media_png.LastIndexOf("/") + 1);
                                }
                            }
                            if (File.Exists(media.backup_draw_media))
                            {
                                var curSize = FileSizeHelper.GetSortSize(media.backup_draw_media);
                                if (curSize > tempSize)
                                {
                                    tempSize = curSize;
                                    noteFullName = media.backup_draw_media;
                                    var media_draw_path = media.media_draw_path;
                                    noteName = media_draw_path.Substring(media_draw_path.LastIndexOf("/") + 1);
                                }
                            }
                            if (File.Exists(media.backup_video_media))
                            {
                                var curSize = FileSizeHelper.GetSortSize(media.backup_video_media);
                                if (curSize > tempSize)
                                {
                                    tempSize = curSize;
                                    noteFullName = media.backup_video_media;
                                    var media_video_path = media.media_video_path;
                                    noteName = media_video_path.Substring(media_video_path.LastIndexOf("/") + 1);
                                }
                            }
                        }
                        // When no candidate file exists, nothing is chosen and the item is
                        // dropped.
                        if (noteFullName.Length > 0)
                        {
                            //视频
                            if (Equals(4, itemModel.NoteType))
                            {
                                // One thumbnail per video file: a unique temp .jpg path is
                                // registered before the first frame is extracted into it, so the
                                // same video in another note reuses that entry.
                                if(!CommonVar.VideoImages.ContainsKey(noteFullName))
                                {
                                    var image = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".jpg");
                                    CommonVar.VideoImages.TryAdd(noteFullName, image);
                                    DeviceProcessor.Utils.VideoUtil.GetVideoFirstFrame(noteFullName, image);
                                }                               
                            }

                            // Content holds the full backup path, which is also the key that
                            // VideoImage uses to look up the thumbnail.
                            itemModel.Content = noteFullName;
                            itemModel.AttachName = noteName;
                            if (!string.IsNullOrEmpty(itemModel.Content)) NoteItems.Add(itemModel);
                        }
                    }
                    else if (itemModel.NoteType == 3)
                    {
                        // Tables are shown as text using the pre-rendered tableStr, and the type
                        // is normalized to 1.
                        itemModel.NoteType = 1;
                        string itemContent = item.tableStr;
                        itemModel.Content = itemContent;
                        itemModel.AttachName = string.Empty;
                        if (!string.IsNullOrEmpty(itemModel.Content)) NoteItems.Add(itemModel);
                    }
                    else if (itemModel.NoteType == 5)
                    {
                        // Audio row: Content is the media file name, and FileSize is copied as
                        // given.
                        itemModel.Content = item.media_filename;
                        itemModel.FileSize = item.file_size;
                        if (item.duration > 0)
                        {
                            // item.duration is converted to an int and passed to the
                            // TimeSpan(long) constructor, which takes ticks, then formatted as
                            // minutes:seconds.
                            itemModel.Duration = new TimeSpan(Convert.ToInt32(item.duration)).ToString("mm\\:ss");
                        }
                        else if (File.Exists(item.backup_audio_path))
                        {
                            // Without a stored duration, FFmpegHelper measures the backup audio
                            // file; if that file is missing as well, "00:00" is used.
                            itemModel.Duration = FFmpegHelper.GetVideoDuration(item.backup_audio_path);
                        }
                        else
                        {
                            itemModel.Duration = "00:00";
                        }

                        if (!string.IsNullOrEmpty(item.timestamp))
                        {
                            // Only the integer part before any '.' is converted. For example,
                            // "700000000.5" gives 700000000, which is passed through the
                            // ToDateTime extension and then shifted forward 31 years.
                            itemModel.CreateTime = Convert.ToInt64(item.timestamp.Split('.').First()).ToDateTime().AddYears(31);
                        }
                        
                        if (!string.IsNullOrEmpty(itemModel.Content)) NoteItems.Add(itemModel);
                    }
                }
            }

            // A note with no items shows its raw title as the body, if that title is non-empty.
            // This uses data.title, not the localized fallback held in Title.
            if(data.items.Count == 0)
            {
                NoteItemModel itemContent = new NoteItemModel(null);
                itemContent.NoteType = 1;
                itemContent.Content = data.title;
                itemContent.AttachName = string.Empty;
                if (!string.IsNullOrEmpty(itemContent.Content))
                {
                    NoteItems.Add(itemContent);
                }
            }
        }
    }

    /// <summary>
    /// Display row for one note element. Data is null for the locked and title-only placeholder
    /// rows.
    /// </summary>
    public class NoteItemModel : AppService.VVM.ViewModelBase
    {
        public NoteItemModel(UltDataLibs.DataAnalysis.StructNoteItem data)
        {
            Data = data;
        }

        public bool IsFirst { get; set; }

        public StructNoteItem Data { get; set; }

        public string Content { get; set; }

        public string AttachName { get; set; }

        public string Duration { get; set; }

        public double FileSize { get; set; }

        /// <summary>
        /// Returns the cached thumbnail path for a video row, keyed by Content. It returns null for
        /// empty content or for any path not in CommonVar.VideoImages.
        /// </summary>
        public string VideoImage
        {
            get
            {
                if(string.IsNullOrEmpty(Content) || !CommonVar.VideoImages.TryGetValue(Content, out string image))
                {
                    return null;
                }
                return image;
            }
        }

        /// <summary>
        /// After AnalyzeDataToModel this is 1, 2, 4 or 5, because types 3 and 6 are folded into 1.
        /// </summary>
        public int NoteType { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
