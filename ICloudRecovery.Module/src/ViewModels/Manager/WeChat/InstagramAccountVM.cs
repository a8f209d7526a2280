/*
 * Singleton view model for the Instagram part of the recovered-data manager. It holds the
 * per-account chat lists, the all/deleted/existing filter, the account filter, the text search and
 * the tick-box state of chats and messages. Filter and search commands copy the current filter,
 * account code and search key on the UI thread. They then hand these to one of two synchronized
 * worker methods, which rebuild the selected account's Items and switch the content view between
 * the Instagram view and a no-result view. Selection commands update message flags and a shared
 * checked-state dictionary keyed by message id, then roll the state up to the chat and the
 * toolbar's Instagram entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Instagram;
using TS.UI.Presentations;
using System.Collections.ObjectModel;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    /// <summary>
    /// Instagram账号信息
    /// </summary>
    public class InstagramAccountVM : ViewModelBase
    {

        #region Properties

        /// <summary>
        /// Backing field for the lazily created shared instance; it is written only inside the lock
        /// in Instance.
        /// </summary>
        private static InstagramAccountVM _instance;
        private bool _isShowTip;
        private DownloadFileStatus _oneClickDownloadStatus;

        /// <summary>
        /// Lock object used only by the double-checked creation in Instance.
        /// </summary>
        private static readonly object _lockObj = new object();

        public bool _isFirst = true;
        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from creating two instances.
        /// InitFilterList runs after _instance is assigned, so its own reads of Instance return
        /// this same object instead of creating another.
        /// </summary>
        public static InstagramAccountVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new InstagramAccountVM();
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsShowTip
        {
            get
            {
                return _isShowTip;
            }
            set
            {
                if (_isShowTip != value)
                {
                    _isShowTip = value;
                    RaisePropertyChanged("IsShowTip");
                }
            }
        }

        /// <summary>
        /// Returns a constant true whatever data is loaded; CanPrintData below does the same.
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
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Raises a change notification only when the status actually changes.
        /// </summary>
        public DownloadFileStatus OneClickDownloadStatus
        {
            get
            {
                return _oneClickDownloadStatus;
            }
            set
            {
                if (_oneClickDownloadStatus != value)
                {
                    _oneClickDownloadStatus = value;
                    RaisePropertyChanged("OneClickDownloadStatus");
                }
            }
        }

        /// <summary>
        /// Backup identifier that the cached _isRegistered was last computed for; null forces the
        /// next read to recompute.
        /// </summary>
        private string uuid;
        private bool _isRegistered = false;
        /// <summary>
        /// In IM backup restore mode this is always true. Otherwise the result is cached per
        /// backup: when DataSelectVM's current backup UUID differs from uuid, the helper is queried
        /// again. _isRegistered is flipped only if it disagrees with the helper, so it ends up
        /// equal to the helper's answer. Example: cached false for backup A; the user switches to B
        /// and the helper returns true, so it becomes true until the UUID changes again. The getter
        /// itself never raises a change notification.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        _isRegistered = !_isRegistered;
                    }

                    return _isRegistered;
                }
                else
                {
                    return _isRegistered;
                }
            }
            // Clearing uuid makes the next read query the helper again for the current backup.
            // Outside IM backup restore mode, a value set here therefore holds only until that
            // read.
            set
            {
                uuid = null;
                if (_isRegistered != value)
                {
                    _isRegistered = value;
                    RaisePropertyChanged("IsRegistered");
                }
            }
        }

        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// All account chat lists. The filter commands pick SelectedChatListVM from here by
        /// matching UniqueIdentifyCode against an account filter's SearchCode.
        /// </summary>
        private ObservableCollection<ChatListVM> _accountItems = new ObservableCollection<ChatListVM>();
        public ObservableCollection<ChatListVM> AccountItems
        {
            get { return _accountItems; }
            protected set { _accountItems = value; }
        }

        /// <summary>
        /// The account whose chats are shown. Each filter command reassigns it, and it becomes null
        /// when no account has the requested code.
        /// </summary>
        public ChatListVM SelectedChatListVM { get; set; } = new ChatListVM();

        public ChatVM SelectedChat { get; set; }

        /// <summary>
        /// InitFilterList fills this with three entries whose FilterType "0", "1" and "2" mean show
        /// all, show deleted only and show existing only.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        /// <summary>
        /// 制作号码筛选
        /// </summary>
        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        private string _searchKey = String.Empty;
        /// <summary>
        /// The setter raises a notification on every assignment, even when the text is unchanged.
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
                RaisePropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// Account lists that SelectData and SelectMsg scan to roll tick-box state up to the
        /// toolbar entry.
        /// </summary>
        public List<ChatListVM> AccountFileterList { get; set; } = new List<ChatListVM>();



        /// <summary>
        /// The deleted-state filter currently applied. SelectNumberFilter reads its FilterType, so
        /// it must be set; InitFilterList sets it to the first entry.
        /// </summary>
        public FilterModel SelectedFilter { get; set; }

        /// <summary>
        /// The account filter currently applied. SelectionFilter and TextChangeFilter read its
        /// SearchCode, so it must be set before either runs.
        /// </summary>
        public NumberFilterModel NumberSelectedFilter { get; set; }



        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public InstagramAccountVM()
        {
        }
        #endregion

        private bool _isShowBusyAnimation;
        /// <summary>
        /// 显示等待动画
        /// </summary>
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

        private RelayCommand _selectionFilterCommand;
        /// <summary>
        /// 聊天删除状态筛选
        /// </summary>
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                // Built once on first read; the command can execute only with a non-null
                // parameter.
                return _selectionFilterCommand ?? (_selectionFilterCommand = new RelayCommand(
                   new Action<object>(SelectionFilter),
                   (o) =>
                   {
                       return o != null;
                   }));
            }
        }

        /// <summary>
        /// Applies a new deleted-state filter to the account named by NumberSelectedFilter; it is
        /// ignored while a scan is still running. The old items are cleared at once. The filter
        /// code, account code and search key are copied into locals, so the background task uses
        /// this moment's values even if the user keeps typing. The rebuild goes through
        /// OnTextChangeFilter, the same path as the text search.
        /// </summary>
        private void SelectionFilter(object para)
        {
            if (ScanResultType.Scanning.Equals(Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ScanResult))
                return;
            var obj = para as FilterModel;
            Instance.SelectedFilter = obj;
            if (obj == null) return;
            string filter = obj.FilterType;
            string filterNumber = NumberSelectedFilter.SearchCode;
            // FirstOrDefault yields null when no account has this code. Later steps cope through
            // null-conditional access or the null branch in OnTextChangeFilter.
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            SelectedChatListVM?.Items?.Clear();

            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, filterNumber, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        private RelayCommand _selectNumberFilterCommand;
        /// <summary>
        /// 账号筛选
        /// </summary>
        public RelayCommand SelectNumberFilterCommand
        {
            get
            {
                return _selectNumberFilterCommand ?? (_selectNumberFilterCommand = new RelayCommand(
                   new Action<object>(SelectNumberFilter)));
            }
        }

        /// <summary>
        /// Switches the account being shown; like SelectionFilter, it is ignored during a scan. The
        /// previously shown account's items are cleared before the new account is looked up.
        /// OnSelectionFilter then rebuilds the list with the current deleted-state filter and
        /// search key.
        /// </summary>
        private void SelectNumberFilter(object para)
        {
            if (ScanResultType.Scanning.Equals(Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ScanResult))
                return;

            var obj = para as NumberFilterModel;
            SelectedChatListVM?.Items?.Clear();
            if (obj == null) return;
            string filter = SelectedFilter.FilterType;
            string filterNumber = obj.SearchCode;
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));

            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 按条件筛选聊天记录
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Synchronized locks on this instance, so this method and OnTextChangeFilter never run
            // at the same time and queued tasks run one after another. The pass stops when
            // Common.IsNeedExecuteSearch is false or no account is selected. Because the catch is
            // empty, an exception anywhere ends the pass without changing the view.
            try
            {
                if (!Common.IsNeedExecuteSearch || SelectedChatListVM == null) return;

                //修改工具条中Instagram人数
                DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Instagram);
                // The toolbar's Instagram entry gets the account's total chat count from
                // FilterItems, taken before filtering or searching.
                if (datamodel != null)
                {
                    datamodel.TypeDataCount = SelectedChatListVM.FilterItems.Count;
                }

                // Number of chats that pass the filter; it decides which view is shown at the end.
                // A filter code other than "0", "1" or "2" leaves it at 0.
                int count = 0;
                //清空查询字段
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0")) //筛选已删除和未删除的
                    {
                        count = SelectedChatListVM.FilterItems.Count;
                        // Items is replaced through the dispatcher because this method runs on a
                        // worker thread while the view binds to Items.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
                        });
                    }//筛选已删除的
                    else if (filter.Equals("1"))
                    {
                        // The Where query is deferred: Count() runs it here, and the dispatcher
                        // action runs it again when it builds the collection. Example: 5 chats
                        // with 2 deleted gives count 2, and those 2 are shown.
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items =
                                new ObservableCollection<ChatVM>(tempItems);
                        });
                    }//筛选未删除的
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items =
                                new ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }//不为空按名称及消息内容模糊查询
                else
                {
                    // A chat matches when its display name, or any message's contact name, time
                    // text, media path, subtitle, text or title, contains the key, mostly compared
                    // in lower case. A chat also matches when a message time, parsed with the
                    // invariant culture and formatted by TimeHelper.ToStr, contains the key as
                    // typed. Example: key "hello" matches a message text "Hello there".
                    var datas = SelectedChatListVM.FilterItems.Where(x =>
                     x.DisplayName.ToLower().Contains(searchKey.ToLower()) ||
                     x.Data.messages.Any(y => y.data_time.Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.contact_name.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.data_time.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.media_backup.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.sub_title.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.text.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => y.title.ToLower().Contains(searchKey.ToLower())) ||
                     x.Data.messages.Any(y => TimeHelper.ToStr(Convert.ToDateTime(y.data_time, DateTimeFormatInfo.InvariantInfo)).Contains(searchKey)));


                    // The deleted-state filter is applied on top of the search, so code "1" shows
                    // only deleted chats that also matched the key.
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>

                        {
                            SelectedChatListVM.Items =
                                new ObservableCollection<ChatVM>(tempItems);
                        });
                    }//筛选未删除的
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items =
                                new ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
                // Picks the content view from count. No match shows SearchWithNoResult bound to
                // the shared instance; otherwise a new InstagramView is shown.
                Application.Current.Dispatcher.InvokeAsync(() =>
                 {
                     if (count == 0)
                     {
                         DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult
                         {
                             DataContext = Instance
                         };
                     }
                     else
                     {
                         DataManageVM.Instance.SelectedDataTypeView = new InstagramView();
                     }
                 });

            }
            catch (Exception)
            {
            }
        }

        private RelayCommand _textChangeFilterCommand;
        /// <summary>
        /// 聊天搜索记录
        /// </summary>
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                // Built once on first read; the command can execute only with a non-null
                // parameter.
                return _textChangeFilterCommand ?? (_textChangeFilterCommand = new RelayCommand(
                   new Action<object>(TextChangeFilter),
                   (o) =>
                   {
                       return o != null;
                   }));
            }
        }

        /// <summary>
        /// Runs the text search for the filter given as the parameter and the current account. It
        /// uses the same copy-then-background pattern as SelectionFilter but is not blocked while a
        /// scan runs.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var obj = para as FilterModel;
            if (obj == null) return;
            string filter = obj.FilterType;
            string filterNumber = NumberSelectedFilter.SearchCode;
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            SelectedChatListVM?.Items?.Clear();
            string searchKey = SearchKey;

            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, filterNumber, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 筛选变化后筛选查询
        /// </summary>
        /// <param name="filterNumber"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string filterNumber, string searchKey)
        {
            // Unlike OnSelectionFilter, this pass does not check Common.IsNeedExecuteSearch and
            // does not update the toolbar count.
            int count = 0;
            if (SelectedChatListVM == null)
            {
                // No account list: count stays 0 and the no-result view is shown.
            }
            else if (string.IsNullOrEmpty(searchKey))
            {
                if (filter.Equals("0")) //筛选已删除和未删除的
                {
                    // Show-all case: every chat of the account is shown and counted.
                    count = SelectedChatListVM.FilterItems.Count;
                    SelectedChatListVM.Items = new ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
                }//筛选已删除的
                else if (filter.Equals("1"))
                {
                    var tempItems = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted);
                    count = tempItems.Count();
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SelectedChatListVM.Items =
                            new ObservableCollection<ChatVM>(tempItems);
                    });
                }//筛选未删除的
                else if (filter.Equals("2"))
                {
                    var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                    count = tempItems.Count();
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SelectedChatListVM.Items =
                            new ObservableCollection<ChatVM>(tempItems);
                    });
                }
            }//不为空按名称及消息内容模糊查询
            else
            {
                // SqliteDBHelper matches the key against stored Instagram messages and returns
                // chat ids. Chats whose display name contains the key case-insensitively are then
                // added to that list.
                List<string> chatids = SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(InstagramMessageModel));
                // Example: key "cat" adds the id of a chat named "Catalog" even if none of its
                // messages contain the word.
                List<string> titleIds = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower())).Select(x => x.ChatId).ToList();
                if (titleIds?.Count > 0)
                {
                    chatids.AddRange(titleIds);
                }
                // If neither the store, the names nor the time match, count stays 0 and the
                // no-results page is shown.
                if (chatids != null)
                {
                    // A chat is kept if its id is in the list or its formatted last-message time
                    // contains the key. Ids can appear twice in the list without effect, since the
                    // list is only used with Contains.
                    var datas = SelectedChatListVM.FilterItems.Where(x => chatids.Contains(x.ChatId) || TimeHelper.ToStr(x.LastMsgTime).Contains(searchKey));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items =
                                new ObservableCollection<ChatVM>(tempItems);
                        });
                    }//筛选未删除的
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items =
                            new ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
            }
            // Invoke, unlike the InvokeAsync calls above, blocks this worker, and with it the
            // method's lock, until the content view has been switched.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (count == 0)
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult
                    {
                        DataContext = Instance
                    };
                }
                else
                {
                    DataManageVM.Instance.SelectedDataTypeView = new InstagramView();
                }
            }));
        }


        private RelayCommand _clearSearchKeyCommand;
        /// <summary>
        /// 清空搜索关键字
        /// </summary>
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                // Built once on first read; it runs with any parameter, including null.
                return _clearSearchKeyCommand ?? (_clearSearchKeyCommand = new RelayCommand(
                   new Action<object>(ClearSearchKey)));
            }
        }

        /// <summary>
        /// Only clears the key; this method starts no search itself.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }


        private RelayCommand _leftDownSelectCommand;
        /// <summary>
        /// 左下角全选按钮
        /// </summary>
        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                return _leftDownSelectCommand ?? (_leftDownSelectCommand = new RelayCommand(
                   new Action<object>(SelectData)));
            }
        }

        /// <summary>
        /// Toggles a whole chat, whose parameter must be a ChatVM. From AllSelect it goes to
        /// UnSelect; from UnSelect or PartSelect it goes to AllSelect. Every loaded message that is
        /// not a notification follows the new state.
        /// </summary>
        private void SelectData(object para)
        {
            var model = para as ChatVM;
            if (model.SelectedType == DataSelectedType.AllSelect)
            {
                model.SelectedType = DataSelectedType.UnSelect;
                model.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x => x.IsSelected = false);
            }
            else
            {
                model.SelectedType = DataSelectedType.AllSelect;
                model.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x => x.IsSelected = true);
            }
            // A background task writes the shared checked-state dictionary for every stored
            // non-notification message id of the chat, including messages not loaded into
            // Messages. It reads SelectedType for each id, so it follows the state set just above.
            Task.Factory.StartNew(() =>
            {
                var msgids = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(model.ChatId, typeof(InstagramMessageModel));
                foreach (var msgId in msgids)
                {
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        Common.IMMessageCheckedStateDic[IMType.Instagram][msgId] = true;
                    }
                    else
                    {
                        Common.IMMessageCheckedStateDic[IMType.Instagram][msgId] = false;
                    }
                }
            });

            //修改父级状态
            int allSelectCount = Instance.AccountFileterList.Where(x => x.FilterItems.Count == x.FilterItems.Where(y => y.SelectedType == DataSelectedType.AllSelect).Count()).Count();
            // Roll-up to the toolbar entry. An account counts as all-selected when every chat in
            // it is AllSelect, and as unselected when every chat is UnSelect; an account with no
            // chats counts as both. If every account is unselected the entry is UnSelect, else if
            // every one is all-selected it is AllSelect, else PartSelect. Example: three accounts,
            // one fully ticked and two untouched, gives PartSelect.
            int unSelectCount = Instance.AccountFileterList.Where(x => x.FilterItems.Count == x.FilterItems.Where(y => y.SelectedType == DataSelectedType.UnSelect).Count()).Count();
            int totalCount = Instance.AccountFileterList.Count;
            // datamodel is used without a null check, so the Instagram entry must exist in
            // ThreePartDataTypeItems.
            DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Instagram);
            if (totalCount == unSelectCount)
            {
                datamodel.SelectedType = DataSelectedType.UnSelect;
            }
            else if (totalCount == allSelectCount)
            {
                datamodel.SelectedType = DataSelectedType.AllSelect;
            }
            else
            {
                datamodel.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }



        /// <summary>
        /// 选中Instagram联系人中的消息
        /// </summary>
        private RelayCommand _selectMsgCommand;
        public RelayCommand SelectMsgCommand
        {
            get
            {
                // Built once on first read; the command can execute only with a non-null
                // parameter.
                return _selectMsgCommand ?? (_selectMsgCommand = new RelayCommand(
                   new Action<object>(SelectMsg),
                   (o) =>
                   {
                       return o != null;
                   }));
            }
        }

        /// <summary>
        /// Toggles one message. The parameter is a dictionary whose "context1" entry is the
        /// MsgModel and whose "context2" entry is the ChatVM it belongs to. The message flag and
        /// its entry in the shared dictionary are flipped on the calling thread before the task
        /// starts, so the recount below sees the new state.
        /// </summary>
        private void SelectMsg(object para)
        {
            //更改联系人CheckBox
            var objdic = para as Dictionary<string, Object>;
            var msgmodel = objdic["context1"] as MsgModel;
            var chat = objdic["context2"] as ChatVM;
            if (msgmodel.IsSelected)
            {
                msgmodel.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.Instagram][msgmodel .UniqId] = false;
            }
            else
            {
                msgmodel.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.Instagram][msgmodel.UniqId] = true;
            }
            DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Instagram);
            Task.Factory.StartNew(() =>
            {
                //修改子类状态

                var msgsId = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(InstagramMessageModel));
                // The chat state compares the number of ticked ids with the stored count of
                // non-notification messages. Example: 10 messages with 4 ticked gives PartSelect,
                // all 10 gives AllSelect, none gives UnSelect. Every id returned must already be
                // in the dictionary, as reading a missing key throws.
                int totalnum = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(InstagramMessageModel));
                int selectAllCount = 0;
                foreach (var mgsid in msgsId)
                {
                    if (Common.IMMessageCheckedStateDic[IMType.Instagram][mgsid])
                    {
                        selectAllCount++;
                    }
                }
                if (selectAllCount == 0)
                {
                    chat.SelectedType = DataSelectedType.UnSelect;
                }
                else if (selectAllCount == totalnum)
                {
                    chat.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    chat.SelectedType = DataSelectedType.PartSelect;
                }


                //修改父级状态

                int allSelectCount = Instance.AccountFileterList.Where(x => x.FilterItems.Count == x.FilterItems.Where(y => y.SelectedType == DataSelectedType.AllSelect).Count()).Count();
                // Same account roll-up as in SelectData, run here on the background task after the
                // chat state has been updated.
                int unSelectCount = Instance.AccountFileterList.Where(x => x.FilterItems.Count == x.FilterItems.Where(y => y.SelectedType == DataSelectedType.UnSelect).Count()).Count();
                int totalCount = Instance.AccountFileterList.Count;
                if (totalCount == unSelectCount)
                {
                    datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else if (totalCount == allSelectCount)
                {
                    datamodel.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    datamodel.SelectedType = DataSelectedType.PartSelect;
                }

                Common.SelectAllSelecteCtlType();
            });
        }

        #region 初始化筛选项以及事件
        /// <summary>
        /// 初始化筛选项
        /// </summary>
        private void InitFilterList()
        {
            // Called from Instance right after creation, when Instance already returns the new
            // object. It rebuilds the three deleted-state filters with names from
            // Components.LanSer, clearing the lists rather than replacing them if they already
            // exist. It then selects the first filter ("0", show all) as both SelectedFilter and
            // SelectedFilterItem and leaves NumberFiltersItems as an empty list.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "0",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll")
            });
            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "1",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted")
            });
            Instance.FiltersItems.Add(new FilterModel
            {
                FilterType = "2",
                FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted")
            });
            Instance.SelectedFilter = Instance.FiltersItems.First();
            Instance.SelectedFilterItem = Instance.FiltersItems.First();

            if (Instance.NumberFiltersItems == null)
            {
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            }
            else
            {
                Instance.NumberFiltersItems.Clear();
            }
        }

        #endregion
    }
}
