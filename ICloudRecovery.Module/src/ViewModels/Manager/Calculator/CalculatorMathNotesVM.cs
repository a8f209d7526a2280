/*
 * Singleton view model for the calculator math notes list. NoteFilterList holds every loaded note,
 * and Items holds the filtered subset the view binds to. The filter drop-down, built once on first
 * access, and SearchKey drive filtering on a background task, which sends results back through the
 * WPF dispatcher. It then swaps DataManageVM's current view between CalculatorMathNotesView and
 * SearchWithNoResult. The selection commands toggle IsSelected on notes and keep a three-state
 * SelectedType in step, both here and on the matching DataManageVM entry. IsRegistered caches a
 * registration check per iTunes backup UUID taken from DataSelectVM.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Calculator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Data.SQLite;
using System.Windows;
using TS.UI.Presentations;
using TS.ControlLibV2.Extends;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.Manager.Calculator
{
    public class CalculatorMathNotesVM : ViewModelBase
    {
        /// <summary>
        /// 单例
        /// </summary>
        private static CalculatorMathNotesVM _instance;
        /// <summary>
        /// Guards creation of the single instance so that only one thread builds and initialises
        /// it.
        /// </summary>
        private static readonly object _lockObj = new object();
        public static CalculatorMathNotesVM Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a second thread that also saw null from building
                // another instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new CalculatorMathNotesVM();
                            // This must come after the assignment, because InitFilterList reads
                            // Instance. With _instance already set, that read returns at once
                            // instead of building again.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 提供是否含有删除数据
        /// </summary>
        public bool HasDeleteData
        {
            // Always reports that this data type can contain deleted records.
            get { return true; }
        }

        /// <summary>
        /// 提供当前是否可打印项
        /// </summary>
        public bool CanPrintData
        {
            // Printing is never offered for this data type.
            get { return false; }
        }

        /// <summary>
        /// 用于判断操作设备是否被允许的属性
        /// </summary>
        private string uuid;
        /// <summary>
        /// Cached result of the registration check; uuid records which backup UUID the cached value
        /// belongs to.
        /// </summary>
        private bool _isRegistered;
        public bool IsRegistered
        {
            get
            {
                // While the current backup UUID matches the one last checked, the cached flag is
                // returned without calling the helper. If both values are null they compare equal,
                // so the cache is used then as well.
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                uuid = DataSelectVM.Instance.iTunesBackupUUID;
                // Flips the cached flag only when the helper disagrees, so _isRegistered ends up
                // equal to the helper's answer. No change notification is raised from the getter.
                if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid)) { _isRegistered = !_isRegistered; };
                return _isRegistered;
            }
            set
            {
                //清空登陆UUID
                uuid = null;

                // Because uuid was cleared just above, the next read re-queries the helper
                // whenever a backup UUID is set, so an assigned value holds only until that read.
                // Notification fires only when the value actually changes.
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged(nameof(IsRegistered));
            }
        }

        /// <summary>
        /// 判断是否已经解析完成
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// 保存所有的过滤项
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// 当前选择的过滤项
        /// </summary>
        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// 搜索关键字
        /// </summary>
        private string _searchKey = string.Empty;
        /// <summary>
        /// Setting the key only notifies the view. Filtering happens when TextChangeFilterCommand
        /// or SelectionFilterCommand runs, and each reads SearchKey at that moment.
        /// </summary>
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

        /// <summary>
        /// 用于保存所有的原始数据
        /// </summary>
        public List<NoteModel> NoteFilterList { get; set; } = new List<NoteModel>();

        /// <summary>
        /// 用于界面上显示的笔记集合
        /// </summary>
        public BindableCollection<NoteModel> Items { get; set; } = new BindableCollection<NoteModel>();

        /// <summary>
        /// 当前选择的数据
        /// </summary>
        public NoteModel SelectedItem { get; set; }

        /// <summary>
        /// 当前的选择属性
        /// </summary>
        private DataSelectedType _selectedType = DataSelectedType.UnSelect;
        /// <summary>
        /// Three-state selection summary (none, some, all) that drives the select-all check box
        /// state.
        /// </summary>
        public DataSelectedType SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        /// <summary>
        /// 选择数据项命令
        /// </summary>
        private RelayCommand _selectItemCommand;
        public RelayCommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                {
                    // A parameter that is not a NoteModel sets SelectedItem to null.
                    _selectItemCommand = new RelayCommand(SelectItem);
                }
                return _selectItemCommand;
            }

        }

        /// <summary>
        /// 绑定命令执行的方法
        /// </summary>
        /// <param name="para"></param>
        private void SelectItem(object para)
        {
            var model = para as NoteModel;
            this.SelectedItem = model;
        }

        /// <summary>
        /// 全选命令
        /// </summary>
        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // The command can run only with a non-null parameter, which SelectAll expects
                    // to be this view model.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }
                return _selectAllCommand;
            }
        }

        /// <summary>
        /// 绑定命令执行的方法
        /// <param name="para"></param>
        private void SelectAll(object para)
        {
            CalculatorMathNotesVM viewModel = para as CalculatorMathNotesVM;

            // Toggles between all and none: AllSelect clears every displayed note, and UnSelect or
            // PartSelect selects them all. Only notes in Items, the filtered view, are changed,
            // not every note in NoteFilterList.
            if (viewModel.SelectedType == DataSelectedType.AllSelect)
            {
                viewModel.SelectedType = DataSelectedType.UnSelect;
                //取消全选
                foreach (var item in viewModel.Items)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else if (viewModel.SelectedType == DataSelectedType.UnSelect || viewModel.SelectedType == DataSelectedType.PartSelect)
            {
                viewModel.SelectedType = DataSelectedType.AllSelect;
                //选中全部
                foreach (var item in viewModel.Items)
                {
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
            // Requires DataManageVM to contain an entry for CalculatorMathNotes; its SelectedType
            // is mirrored so the category list shows the same state.
            DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalculatorMathNotes).SelectedType = viewModel.SelectedType;
            //显示当前的选中项类型
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 列表项选择命令
        /// </summary>
        private RelayCommand _checkedCommand;
        public RelayCommand CheckedCommand
        {
            get
            {
                if (_checkedCommand == null)
                {
                    // Toggles one note and then recomputes the summary state from every note.
                    _checkedCommand = new RelayCommand(SelectData);
                }
                return _checkedCommand;
            }
        }

        /// <summary>
        /// 绑定命令执行的方法
        /// <param name="para"></param>
        private void SelectData(object para)
        {
            var model = para as NoteModel;
            if (model.IsSelected)
            {
                model.IsSelected = false;
            }
            else
            {
                model.IsSelected = true;
            }

            var dataTypeModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalculatorMathNotes);
            // The counts come from NoteFilterList, not the displayed Items. Example: with 4 notes,
            // 4 selected gives AllSelect, 0 gives UnSelect and 2 gives PartSelect. On an empty
            // list the first test (0 == 0) wins, giving AllSelect.
            var selectedCout = Instance.NoteFilterList.Count(x => x.IsSelected == true);
            var unSelectCout = Instance.NoteFilterList.Count(x => x.IsSelected == false);
            var allCount = Instance.NoteFilterList.Count;
            if (selectedCout == allCount)
            {
                dataTypeModel.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelectCout == allCount)
            {
                dataTypeModel.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                dataTypeModel.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }
            //显示当前的选中项类型
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 下拉框选择改变时执行的命令
        /// </summary>
        private RelayCommand _selectionFilterCommand;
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
        /// 过滤器选择命令
        /// </summary>
        /// <param name="para"></param>
        private void SelectionFilter(object para)
        {
            var viewModel = para as FilterModel;
            // Items is cleared at once on the calling thread, before the background work, so stale
            // results vanish while filtering runs.
            if (Items != null)
            {
                Items.Clear();
            }
            if (viewModel == null)
            {
                return;
            }
            if (NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }
            // FilterType and SearchKey are copied into locals so the task works on the values
            // current when the command fired, even if the user keeps typing.
            string filter = viewModel.FilterType;
            string searchKey = SearchKey;

            // Filtering runs off the UI thread; every change to Items or the view is marshalled
            // back through the dispatcher.
            Task.Factory.StartNew(
                () => { OnSelectionFilter(filter, searchKey); },
                TaskCreationOptions.PreferFairness
                );
        }

        /// <summary>
        /// 筛选笔记
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Synchronized locks on this instance, so this method and OnTextChangeFilter run one
            // at a time, never overlapping on NoteFilterList. Any exception ends the pass
            // silently, leaving Items as the caller cleared it.
            try
            {
                var count = 0;
                // With no search key, only the filter code applies. "0", "1" and "2" are the
                // FilterType values created in InitFilterList: all, deleted only and existing
                // only. Any other code leaves count at 0 and shows the no-result view.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = NoteFilterList.Count;
                        //显示所有的数据
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // Items is replaced with a new collection rather than filled in place,
                            // and the view is recreated by the final dispatch below.
                            Items = new BindableCollection<NoteModel>(NoteFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        //显示已经删除的数据
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted == true);
                        // tempItems is a deferred query: it is enumerated here for the count and
                        // again on the UI thread when the collection is built.
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        //显示现有的数据
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Matches the title and each note item's content case-insensitively. The date
                    // text from ToStr is not lower-cased, so only the key is lowered before that
                    // comparison. Example: key "Tax" becomes "tax" and matches the title "Tax
                    // return".
                    var datas = NoteFilterList.Where(x =>
                        x.Title.ToLower().Contains(searchKey.ToLower()) ||
                        x.DateTime.ToStr().Contains(searchKey.ToLower()) ||
                        x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower()))
                    );
                    // Inside a search, the same three filter codes then narrow the matches by
                    // deleted state.
                    if (filter.Equals("0"))
                    {
                        //显示所有的数据
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        //显示已经删除的数据
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        //显示现有的数据
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }
                // Queued after the Items update, so the dispatcher runs it second. A count of 0
                // shows SearchWithNoResult bound to this view model; otherwise a new
                // CalculatorMathNotesView replaces the current view.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                        return;
                    }
                    DataManageVM.Instance.SelectedDataTypeView = new CalculatorMathNotesView();
                });
            }
            catch (Exception) { };
        }

        /// <summary>
        /// 搜索框文本改变时触发的命令
        /// </summary>
        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    // Requires a non-null parameter, which is the currently selected FilterModel,
                    // not the typed text; the text is read from SearchKey.
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }
                return _textChangeFilterCommand;
            }
        }

        /// <summary>
        /// 文本框过滤器
        /// </summary>
        /// <param name="para"></param>
        private void TextChangeFilter(object para)
        {
            // Same preparation as SelectionFilter: clear, validate, capture values, then filter on
            // a background task.
            var viewModel = para as FilterModel;

            if (Items != null)
            {
                Items.Clear();
            }

            if (viewModel == null)
            {
                return;
            }
            if (NoteFilterList == null || NoteFilterList.Count == 0)
            {
                return;
            }
            string filter = viewModel.FilterType;
            string searchKey = SearchKey;

            Task.Factory.StartNew(
                () => { OnTextChangeFilter(filter, searchKey); },
                TaskCreationOptions.PreferFairness
                );
        }

        /// <summary>
        /// 文本框筛选笔记
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            // Same filtering logic as OnSelectionFilter, and it shares the same instance lock, so
            // the two never run at once.
            try
            {
                var count = 0;
                // An empty key means the filter code alone decides the result.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = NoteFilterList.Count;
                        //显示所有的数据
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(NoteFilterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        //显示已经删除的数据
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        //显示现有的数据
                        var tempItems = NoteFilterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Searches title, date text and item content the same way as the drop-down
                    // path.
                    var datas = NoteFilterList.Where(x =>
                        x.Title.ToLower().Contains(searchKey.ToLower()) ||
                        x.DateTime.ToStr().Contains(searchKey.ToLower()) ||
                        x.NoteItems.Any(y => y.Content.ToLower().Contains(searchKey.ToLower())));

                    if (filter.Equals("0"))
                    {
                        //显示所有的数据
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        //显示已经删除的数据
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        //显示现有的数据
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new BindableCollection<NoteModel>(tempItems);
                        });
                    }
                }
                // Chooses the view after the queued Items update, showing SearchWithNoResult when
                // nothing matched.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                        return;
                    }
                    DataManageVM.Instance.SelectedDataTypeView = new CalculatorMathNotesView();
                });
            }
            catch (Exception) { };
        }

        /// <summary>
        /// 清除搜索框中的值的命令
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

        /// <summary>
        /// 操作执行的方法
        /// </summary>
        private void ClearSearchKey(object para)
        {
            // Clears only the text; the list is refreshed when a filter command next runs.
            this.SearchKey = string.Empty;
        }

        /// <summary>
        /// 用于初始化用于显示在界面上的筛选列表数据
        /// </summary>
        private void InitFilterList()
        {
            // Works on Instance, which the singleton getter has already assigned before calling
            // here. An existing list is emptied first, so a repeat call does not duplicate
            // entries.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }

            // These FilterType strings are the codes the filtering methods compare against; the
            // display names come from localized resources.
            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = LanSer.GetString("ICR_ListView_filter_ShowExisted") });

            // Defaults to the first entry, code "0", which shows all notes.
            SelectedFilterItem = FiltersItems.First();
        }
    }
}
