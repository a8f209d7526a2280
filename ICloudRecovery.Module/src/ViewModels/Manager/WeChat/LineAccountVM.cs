/*
 * Singleton view model behind the Line chat list in the data manager: it holds the accounts, the
 * filter options, the search key, the busy flag and the selection state of chats and messages. The
 * filter and search commands pick an account by the number filter's SearchCode, then filter its
 * chats on a thread-pool task that holds a lock on this instance. The filtered chats are pushed to
 * the UI thread as the account's Items, and the data-type view is switched between a LineView and
 * a no-result view depending on the count. The selection commands toggle chats or single messages,
 * write the result into Common.IMMessageCheckedStateDic under message ids read through
 * SqliteDBHelper, and roll chat states up into the Line entry of DataManageVM's third-party type
 * list. The filter commands need NumberSelectedFilter to be set first, and SelectedFilter is set
 * up when Instance is first read.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Line;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;
namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    public class LineAccountVM : ViewModelBase
    {
        #region 公共属性
        /// <summary>
        /// Created lazily by Instance, with double-checked locking on _lockObj, so concurrent first
        /// reads build only one instance.
        /// </summary>
        private static LineAccountVM _instance = null;
        private static readonly object _lockObj = new object();
        public static LineAccountVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new LineAccountVM();
                            // Runs after _instance is assigned, so the Instance reads inside
                            // InitFilterList return this object instead of entering the lock
                            // again.
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        public bool HasDeleteData {
            get { return false; }
        }

        public bool CanPrintData
        {
            get
            {
                return true;
            }
        }
        string uuid;
        bool _isRegistered = false;
        /// <summary>
        /// In IMBackupRestore mode the getter returns true without consulting the register helper.
        /// Otherwise it re-queries ICR_RegisterLimitHelper only when the current backup UUID
        /// differs from the cached one.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                    return true;
                // Example: the cached uuid is "A", and the backup changes to "B"; the helper is
                // asked about "B", and _isRegistered is flipped only if its answer differs.
                // Reading again with "B" still selected returns the cached flag without a new
                // query.
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    // Flipping when the cache differs leaves _isRegistered equal to the helper's
                    // answer. No change notification is raised from the getter.
                    if (this._isRegistered != Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                        this._isRegistered = !this._isRegistered;
                }
                return this._isRegistered;
            }
            set
            {
                // Clearing the cached uuid makes the next get re-query the helper for the current
                // backup, unless the current UUID is also null.
                uuid = null;
                if (this._isRegistered == value)
                    return;
                this._isRegistered = value;
                this.RaisePropertyChanged("IsRegistered");
            }
        }
        public bool IsAnalysisCompleted { get; set; }
        

        public ChatListVM SelectedChatListVM { get; set; } = null;
        public ChatVM SelectedChat { get; set; }
        /// <summary>
        /// Account list searched by UniqueIdentifyCode whenever a filter or search picks the
        /// account to show.
        /// </summary>
        BindableCollection<ChatListVM> accountItems = new BindableCollection<ChatListVM>();
        public BindableCollection<ChatListVM> AccountItems
        {
            get
            {
                return accountItems;
            }
            protected set
            {
                accountItems = value;
            }
        }

        /// <summary>
        /// Accounts whose chats are counted when selection states are rolled up into the Line type
        /// entry.
        /// </summary>
        public List<ChatListVM> AccountFileterList { get; set; } = new List<ChatListVM>();
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }
        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        string _searchKey = string.Empty;
        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }
        public FilterModel SelectedFilter { get; set; }
        public NumberFilterModel NumberSelectedFilter { get; set; }

        bool _isShowBusyAnimation;
        public bool IsShowBusyAnimation
        {
            get
            {
                return _isShowBusyAnimation;
            }
            set
            {
                _isShowBusyAnimation = value;
                RaisePropertyChanged("IsShowBusyAnimation");
            }
        }


        #region 命令SelectionFilterCommand
        RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    // The command can execute only with a non-null parameter, so SelectionFilter
                    // receives a value, although one that is not a FilterModel still reaches the
                    // null check after the cast.
                    _selectionFilterCommand = new RelayCommand((o) =>
                    {
                        SelectionFilter(o);
                    }, (o) =>
                    {
                        return o != null;
                    });
                }

                return _selectionFilterCommand;
            }
        }

        private void SelectionFilter(object para)
        {
            // While a scan is running, filter changes are ignored.
            if (object.Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
                return;
            var filterModel = para as FilterModel;
            // SelectedFilter is assigned before the null check, so a parameter that is not a
            // FilterModel clears it and then returns.
            LineAccountVM.Instance.SelectedFilter = filterModel;

            if (filterModel == null) return;
            var filter = filterModel.FilterType;
            // Requires NumberSelectedFilter to be set; its SearchCode identifies the account.
            var filterNumber = NumberSelectedFilter.SearchCode;
            // The account is found by matching the number filter's SearchCode against
            // UniqueIdentifyCode. If nothing matches, the worker shows the no-result view.
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            // Clears the old chat list at once, so the view empties while the background filter
            // runs.
            SelectedChatListVM?.Items?.Clear();

            // The search key is copied now, so the background run uses the text as it was when the
            // command fired.
            string key = SearchKey;
            Task.Factory.StartNew(() => {
                OnTextChangeFilter(filter, filterNumber, key);
            }, TaskCreationOptions.PreferFairness);
        }
        #endregion

        #region SelectNumberFilterCommand
        RelayCommand _selectNumberFilterCommand;
        public RelayCommand SelectNumberFilterCommand
        {
            get
            {
                if (_selectNumberFilterCommand == null)
                {
                    _selectNumberFilterCommand = new RelayCommand((o) =>
                    {
                        SelectNumberFilter(o);
                    }, null);
                }

                return _selectNumberFilterCommand;
            }
        }

        /// <summary>
        /// Switches accounts while keeping the current deleted or existing filter, and filters in
        /// memory through OnSelectionFilter.
        /// </summary>
        private void SelectNumberFilter(object para)
        {
            if (object.Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
                return;
            var filterModel = para as NumberFilterModel;
            // Clears the previously selected account's list before SelectedChatListVM is replaced.
            SelectedChatListVM?.Items?.Clear();
            if (filterModel == null) return;
            // Relies on SelectedFilter being set, which InitFilterList does with the "Show all"
            // option.
            var filter = SelectedFilter.FilterType;
            var filterNumber = filterModel.SearchCode;
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            string key = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, key);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so this method and OnTextChangeFilter never run at
        /// the same time; overlapping filter requests run one after another.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                // Returns without changing the view when Common.IsNeedExecuteSearch is false or no
                // account matched the number filter.
                if (!Common.IsNeedExecuteSearch || SelectedChatListVM == null) return;
                var item = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Line);
                // The Line type entry is given the account's full unfiltered chat count, whatever
                // the filter or search key.
                if (item != null)
                    item.TypeDataCount = SelectedChatListVM.FilterItems.Count;
                int count = 0;
                // Filter "0" shows all chats, "1" only deleted ones and "2" only existing ones;
                // any other value leaves count at 0, so the no-result view is shown.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = SelectedChatListVM.FilterItems.Count;
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // Where is lazy, so this query runs once here for the count and again on
                        // the UI thread when the collection is built.
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
                else
                {
                    // Matches a chat if its display name or any message field contains the key
                    // ignoring case. Each clause short-circuits, so later clauses run only when
                    // earlier ones fail.
                    var datas = SelectedChatListVM.FilterItems.Where(x =>
                     x.DisplayName.ToLower().Contains(searchKey.ToLower()) ||
                     x.Data.messages.Any(y => y.data_time.Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.contact_name.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.data_time.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.media_backup.ToLower().Contains(searchKey.ToLower()))||
                     x.Data.messages.Any(y => y.sub_title.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.text.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.title.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => Helper.TimeHelper.ToStr(Convert.ToDateTime(y.data_time, System.Globalization.CultureInfo.InvariantCulture)).Contains(searchKey))
                     );
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
                // Queued with InvokeAsync at the same priority as the Items updates above, so the
                // view switch runs after the new list is assigned.
                Application.Current.Dispatcher.InvokeAsync(() => {
                    if (count == 0)
                    {
                        // The no-result view binds to the singleton so it can still show and edit
                        // the filter state.
                        SearchWithNoResult ResultView = new SearchWithNoResult()
                        {
                            DataContext = LineAccountVM.Instance,

                        };

                        DataManageVM.Instance.SelectedDataTypeView = ResultView;
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new LineView();
                    }

                });


            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region TextChangeFilterCommand

        RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand((o) =>
                    {

                        TextChangeFilter(o);


                    }, (o) =>
                    {
                        return o != null;
                    });
                }

                return _textChangeFilterCommand;
            }
        }


        /// <summary>
        /// Same as SelectionFilter, but it neither checks for a running scan nor assigns
        /// SelectedFilter.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var filterModel = para as FilterModel;
            if (filterModel == null) return;
            string filter = filterModel.FilterType;
            string filterNumber = NumberSelectedFilter.SearchCode;
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            SelectedChatListVM?.Items?.Clear();

            string key = SearchKey;
            Task.Factory.StartNew(() => {
                OnTextChangeFilter(filter, filterNumber, key);
            }, TaskCreationOptions.PreferFairness);
        }


        /// <summary>
        /// Shares the instance lock with OnSelectionFilter. Unlike that method, a missing account
        /// still ends in the no-result view instead of returning early.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string filterNumber,string searchKey)
        {
            int count = 0;
            if (SelectedChatListVM == null)
            {
                // No account list: count stays 0 and the no-result view is shown.
            }
            else if (string.IsNullOrEmpty(searchKey))
            {
                if (filter.Equals("0"))
                {
                    count = SelectedChatListVM.FilterItems.Count;
                    SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
                }
                else if (filter.Equals("1"))
                {
                    var tempItems = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted);
                    count = tempItems.Count();
                    Application.Current.Dispatcher.InvokeAsync(() => { SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems); });
                }
                else if (filter.Equals("2"))
                {
                    var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                    count = tempItems.Count();
                    Application.Current.Dispatcher.InvokeAsync(() => { SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems); });
                }
            }
            else
            {
                // Chat ids whose Line messages match the key are looked up in the database, so
                // messages not loaded in memory are searched too.
                var chatids= SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(LineMessageModel));
                // Chats whose display name contains the key, ignoring case, are added to the id
                // list.
                var chatid2 = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower())).Select(x=>x.ChatId).ToList();
                if (chatid2?.Count > 0)
                {
                    chatids.AddRange(chatid2);
                }
                // A chat whose last message time matches is shown even with no matching chat id.
                // With no match at all, count stays 0 and the no-result view appears.
                if(chatids != null)
                {
                    // Example: with key "abc", a chat is kept if its id came from the database or
                    // name match above, or if TimeHelper's text for its last message time contains
                    // "abc" with matching case.
                    var datas = SelectedChatListVM.FilterItems.Where(x =>
                       chatids.Contains(x.ChatId) ||
                       TimeHelper.ToStr(x.LastMsgTime).Contains(searchKey)
                    );
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() => {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
            }
            // Invoke blocks this worker while it still holds the method's lock, so a queued filter
            // run cannot start until this view switch is done.
            Application.Current.Dispatcher.Invoke(() => 
            {
                if (count == 0)
                {
                    SearchWithNoResult ResultView = new SearchWithNoResult()
                    {
                        DataContext = LineAccountVM.Instance,

                    };

                    DataManageVM.Instance.SelectedDataTypeView = ResultView;
                }
                else
                {
                    DataManageVM.Instance.SelectedDataTypeView = new LineView();
                }

            });
        }

        #endregion

        #region 清空搜索
        RelayCommand _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (_clearSearchKeyCommand == null)
                {
                    _clearSearchKeyCommand = new RelayCommand((o) =>
                    {
                        ClearSearchKey(o);
                    }, null);
                }

                return _clearSearchKeyCommand;
            }
        }

        /// <summary>
        /// Setting SearchKey raises its change notification but does not rerun a filter by itself.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
        #endregion

        #region 列表选中
        /// <summary>
        /// Built lazily; the command has no CanExecute check, so SelectData also runs for a null
        /// parameter.
        /// </summary>
        public RelayCommand _leftDownSelectCommand = null;
        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                if (_leftDownSelectCommand == null)
                {
                    _leftDownSelectCommand = new RelayCommand(param => this.SelectData(param), null);
                }

                return _leftDownSelectCommand;
            }
        }

        /// <summary>
        /// Toggles a whole chat: AllSelect becomes UnSelect, and UnSelect or PartSelect becomes
        /// AllSelect. Notify messages are never marked.
        /// </summary>
        private void SelectData(object para)
        {
            var chat = para as ChatVM;
            if (chat.SelectedType == DataSelectedType.AllSelect)
            {
                chat.SelectedType = DataSelectedType.UnSelect;
                // Only the messages already loaded into chat.Messages change here; the background
                // task below covers every stored message.
                chat.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x => { x.IsSelected = false; });
            }
            else
            {
                chat.SelectedType = DataSelectedType.AllSelect;
                chat.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x => { x.IsSelected = true; });
            }
            // Writes the check state of every non-notify message id of this chat into the shared
            // Line dictionary. It reads chat.SelectedType, which is already set above.
            Task.Factory.StartNew(() =>
            {
                var list = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(LineMessageModel));
                foreach (var m in list)
                {
                    if (chat.SelectedType == DataSelectedType.AllSelect)
                    {
                        Common.IMMessageCheckedStateDic[IMType.Line][m] = true;
                    }
                    else
                    {
                        Common.IMMessageCheckedStateDic[IMType.Line][m] = false;
                    }
                }
            });


            // An account counts as all-selected or unselected only when every chat in its
            // FilterItems has that state. An account with no chats counts toward both.
            int allSelectCount = LineAccountVM.Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.AllSelect));
            int unSelectCount = LineAccountVM.Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.UnSelect));
            var totalCount = LineAccountVM.Instance.AccountFileterList.Count;
            var parentDataModel = ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == ICloudRecovery.Module.Enum.DataManageType.Line);
            // Example: 2 accounts, one fully selected and one with a partly selected chat:
            // allSelectCount 1, unSelectCount 0, totalCount 2, so the Line entry becomes
            // PartSelect. With no accounts, 0 equals 0 and it becomes UnSelect.
            if (totalCount == unSelectCount)
            {
                parentDataModel.SelectedType = ICloudRecovery.Module.Enum.DataSelectedType.UnSelect;
            }
            else if (totalCount == allSelectCount)
            {
                parentDataModel.SelectedType = ICloudRecovery.Module.Enum.DataSelectedType.AllSelect;
            }
            else
                parentDataModel.SelectedType = ICloudRecovery.Module.Enum.DataSelectedType.PartSelect;
            // Lets the shared select-all control update from the new type states.
            ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
        }

        #endregion

        #region 单选
        public RelayCommand _selectMsgCommand = null;
        public RelayCommand SelectMsgCommand
        {
            get
            {
                if (_selectMsgCommand == null)
                {
                    // The command can execute only with a non-null parameter, which SelectMsg
                    // reads as a dictionary holding the message under "context1" and its chat
                    // under "context2".
                    _selectMsgCommand = new RelayCommand(param => this.SelectMsg(param), o => o != null);
                }

                return _selectMsgCommand;
            }
        }

        private void SelectMsg(object para)
        {
            var tempList=para as Dictionary<string, object>;
            var model = tempList["context1"] as MsgModel;
            var chat= tempList["context2"] as ChatVM;
            // Toggles the message in memory and in the shared dictionary, keyed by its UniqId.
            if (model.IsSelected)
            {
                model.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.Line][model.UniqId] = false;
            }
            else
            {
                model.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.Line][model.UniqId] = true;
            }
            // The Line type entry is looked up on the calling thread, before the background task
            // starts.
            var datamodel = ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == ICloudRecovery.Module.Enum.DataManageType.Line);
            // Recomputes the chat state from the database: the shared dictionary is checked for
            // each non-notify message id, and the result is compared with the stored non-notify
            // count.
            Task.Factory.StartNew(() =>
            {
                var list = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(LineMessageModel));
                var total = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(LineMessageModel));
                int selected = 0;
                foreach (var m in list)
                {

                    if (Common.IMMessageCheckedStateDic[IMType.Line][m])
                    {
                        selected++;

                    }
                }
                // Example: total 5 and 2 checked gives PartSelect; 0 checked gives UnSelect; 5
                // checked gives AllSelect.
                if (selected == 0)
                    chat.SelectedType = DataSelectedType.UnSelect;
                else if (selected == total)
                    chat.SelectedType = DataSelectedType.AllSelect;
                else
                    chat.SelectedType = DataSelectedType.PartSelect;

                // Same roll-up as in SelectData, run after the chat state changes so the Line type
                // entry matches it.
                int allSelectCount = LineAccountVM.Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.AllSelect));
                int unSelectCount = LineAccountVM.Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.UnSelect));
                var totalCount = LineAccountVM.Instance.AccountFileterList.Count;
                if (totalCount == unSelectCount)
                {
                    datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else if (totalCount == allSelectCount)
                {
                    datamodel.SelectedType = DataSelectedType.AllSelect;
                }
                else
                    datamodel.SelectedType = DataSelectedType.PartSelect;
                Common.SelectAllSelecteCtlType();
            });
        }
        #endregion
        #endregion

        #region 初始化筛选列表
        /// <summary>
        /// Builds the three filter options, "0" show all, "1" show deleted and "2" show existing,
        /// with localized names, in that order.
        /// </summary>
        private void InitFilterList()
        {
            // Clearing instead of replacing keeps an existing list instance if one is already set.
            if (Instance.FiltersItems == null)
                Instance.FiltersItems = new List<FilterModel>();
            else Instance.FiltersItems.Clear();
            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Both selected-filter properties start at "Show all", so SelectNumberFilter has a
            // filter type to read before the user picks one.
            Instance.SelectedFilter = Instance.FiltersItems.First();
            SelectedFilterItem = Instance.FiltersItems.First();
            // NumberFiltersItems is only created or emptied here; no account entries are added.
            if (Instance.NumberFiltersItems == null)
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            else
                Instance.NumberFiltersItems.Clear();
        }
        #endregion
    }
}
