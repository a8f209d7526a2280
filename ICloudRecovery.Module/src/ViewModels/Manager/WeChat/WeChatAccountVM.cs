/*
 * Holds the WeChat account screen's state as a lazily created singleton: the accounts, the
 * all/deleted/existing filter list, the account-number filter, the search key and the selection
 * commands. The filter commands find the ChatListVM whose UniqueIdentifyCode equals the chosen
 * number filter's SearchCode and clear its Items. A synchronized routine then rebuilds Items on a
 * background task, assigns the collections through the UI dispatcher, and switches DataManageVM's
 * view to WeChatView or SearchWithNoResult depending on the result count. The selection commands
 * toggle messages and record each message id's checked state in Common.IMMessageCheckedStateDic.
 * They then roll the result up to the chat and to the WeChat data-type entry as UnSelect,
 * AllSelect or PartSelect. The object should be reached through Instance, so that InitFilterList
 * has filled FiltersItems and SelectedFilterItem before any command reads them.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using System.Data.SQLite;
using AppService.VVM;
using TS.UI.Presentations;
using ICloudRecovery.Module.Views.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using System.Windows;
using System.Windows.Documents;
using System.ComponentModel;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.Views.Content;
using UltDataLibs.DataAnalysis;
using TS.ControlLibV2.Extends;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    public class WeChatAccountVM : ViewModelBase
    {
        /// <summary>
        /// Guards the double-checked creation of _instance in the Instance getter.
        /// </summary>
        private readonly static object _lockObj = new object();

        #region 字段
        private static WeChatAccountVM _instance;
        /// <summary>
        /// iTunes backup UUID for which _isRegistered was last computed. Null forces the next
        /// IsRegistered read to compare again, which the setter relies on.
        /// </summary>
        string uuid = null;
        private bool _isRegistered = false;
        private FilterModel _selectedFilterItem;
        private NumberFilterModel _numberSelectedFilter;
        private bool _isShowBusyAnimation;
        private RelayCommand _selectionFilterCommand;
        private RelayCommand _selectNumberFilterCommand;
        private RelayCommand _textChangeFilterCommand;
        private RelayCommand _clearSearchKeyCommand;
        private RelayCommand _leftDownSelectCommand;
        private RelayCommand _selectMsgCommand;

        #endregion

        #region 属性
        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two racing threads from both constructing one.
        /// </summary>
        public static WeChatAccountVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new WeChatAccountVM();
                            // InitFilterList reads Instance itself. _instance is already assigned
                            // here, so those reads return this same object instead of recursing
                            // into construction.
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        public ChatListVM SelectedChatListVM { get; set; }
        public ChatVM SelectedChat { get; set; }

        /// <summary>
        /// In IMBackupRestore mode this is always true. Otherwise the registration check runs only
        /// when the current backup UUID differs from the cached uuid, and the result is cached
        /// until the UUID changes. No change notification is raised on this path.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                else
                {
                    if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                    {
                        return _isRegistered;
                    }
                    else
                    {
                        uuid = DataSelectVM.Instance.iTunesBackupUUID;
                        bool isregdevice = Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                        // Flipping the flag when it differs from isregdevice leaves _isRegistered
                        // equal to isregdevice, the same as a direct assignment.
                        if (_isRegistered != isregdevice)
                            _isRegistered = !_isRegistered;

                        return _isRegistered;
                    }
                }
            }
            set
            {
                // Dropping the cached UUID means the next read outside IMBackupRestore mode
                // queries ICR_RegisterLimitHelper again and may replace the value set here, unless
                // the backup UUID is itself null.
                uuid = null;
                if (_isRegistered != value)
                {
                    _isRegistered = value;
                    this.RaisePropertyChanged("IsRegistered");
                }
            }
        }

        /// <summary>
        /// 微信分析完成
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }

        /// <summary>
        /// 过滤列表（已删除、未删除、全部）
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }

        /// <summary>
        /// 用户选择的过滤项
        /// </summary>
        public FilterModel SelectedFilterItem
        {
            get
            {
                return _selectedFilterItem;
            }
            set
            {
                _selectedFilterItem = value;
            }
        }

        /// <summary>
        /// Account-number filters. Their SearchCode is matched against
        /// ChatListVM.UniqueIdentifyCode. InitFilterList only creates or empties this list.
        /// </summary>
        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        /// <summary>
        /// Source searched by the filter commands to find the account named by a number filter.
        /// </summary>
        public BindableCollection<ChatListVM> AccountItems { get;protected set; } = new BindableCollection<ChatListVM>();
        /// <summary>
        /// Accounts whose chats' SelectedType values feed the WeChat-wide selection rollup in
        /// SelectData and SelectMsg.
        /// </summary>
        public List<ChatListVM> AccountFileterList { get; set; } = new List<ChatListVM>();

        private string _searchKey = String.Empty;
        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            set
            {
                _searchKey = value;
                this.RaisePropertyChanged("SearchKey");
            }
        }

        public NumberFilterModel NumberSelectedFilter
        {
            get
            {
                return _numberSelectedFilter;
            }
            set
            {
                _numberSelectedFilter = value;
                this.RaisePropertyChanged("NumberSelectedFilter");
            }
        }

        public bool IsShowBusyAnimation
        {
            get
            {
                return _isShowBusyAnimation;
            }
            set
            {
                _isShowBusyAnimation = value;
                this.RaisePropertyChanged("IsShowBusyAnimation");
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// CanExecute is false for a null parameter, so the handler only runs with a filter item
        /// supplied.
        /// </summary>
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    _selectionFilterCommand = new RelayCommand(this.SelectionFilter, o => o != null);
                }
                return _selectionFilterCommand;
            }
        }

        /// <summary>
        /// Does nothing while DataManageVM reports a scan in progress. The filter type comes from
        /// the parameter and the account comes from NumberSelectedFilter, which must be set before
        /// this runs.
        /// </summary>
        private void SelectionFilter(object para)
        {
            if (ICloudRecovery.Module.Enum.ScanResultType.Scanning.Equals(ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ScanResult))
                return;

            FilterModel filterModel = para as FilterModel;
            if (filterModel == null)
                return;

            string filter = filterModel.FilterType;
            string filterNumber = NumberSelectedFilter.SearchCode; 

            // When no account matches, SelectedChatListVM becomes null and OnSelectionFilter
            // returns early, leaving the current view as it is.
            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            if (SelectedChatListVM != null)
            {
                // Clearing Items first empties the visible list at once while the background task
                // builds the new one.
                SelectedChatListVM?.Items?.Clear();
            }

            // The search key is captured on the calling thread, so text typed after this point
            // does not affect the running filter.
            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                this.OnSelectionFilter(filter, searchKey);

            }, TaskCreationOptions.PreferFairness);
        }

        public RelayCommand SelectNumberFilterCommand
        {
            get
            {
                if (_selectNumberFilterCommand == null)
                {
                    _selectNumberFilterCommand = new RelayCommand(this.SelectNumberFilter);
                }
                return _selectNumberFilterCommand;
            }
        }

        /// <summary>
        /// Mirror of SelectionFilter: here the account comes from the parameter and the
        /// deleted/existing filter from SelectedFilterItem, which InitFilterList sets to show-all.
        /// </summary>
        private void SelectNumberFilter(object para)
        {
            if (ICloudRecovery.Module.Enum.ScanResultType.Scanning.Equals(ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataManageVM.Instance.ScanResult))
                return;

            var numberFilter = para as NumberFilterModel;
            if (numberFilter == null)
                return;

            string filter = SelectedFilterItem.FilterType;
            string filterNumber = numberFilter.SearchCode;

            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            if (SelectedChatListVM != null)
            {
                SelectedChatListVM?.Items?.Clear();
            }

            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                this.OnSelectionFilter(filter, searchKey);

            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 选择过滤类型
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            // Runs on a task thread. The Synchronized attribute locks on this instance, so
            // overlapping requests run one after another. Any exception ends the method, leaving
            // counts or views only partly updated.
            try
            {
                // When Common.IsNeedExecuteSearch is false, neither counts nor views are touched.
                if (Common.IsNeedExecuteSearch == false)
                    return;

                if (SelectedChatListVM == null)
                    return;
                
                // Badge counts always come from the account's full FilterItems, not the search
                // result. For example, 10 chats with 3 deleted give show-all 10, deleted 3 and
                // existing 7. These lookups depend on the "0", "1" and "2" entries that
                // InitFilterList adds.
                WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = SelectedChatListVM.FilterItems.Count;
                WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted).Count();
                WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted).Count();

                // The WeChat entry in DataManageVM's third-party type list shows the account's
                // total chat count.
                var model = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChat);
                if (model != null)
                {
                    model.TypeDataCount = SelectedChatListVM.FilterItems.Count;
                }

                int count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = SelectedChatListVM.FilterItems.Count;
                        // Items is replaced through the dispatcher because the collection is bound
                        // to the UI. The count is taken on the task thread beforehand.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // tempItems is a deferred query. Count() enumerates it here, and the
                        // ObservableCollection constructor enumerates it again later on the UI
                        // thread.
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
                else
                {
                    // A chat matches when its DisplayName contains the key case-insensitively, or
                    // when any message's date, contact name, media path, subtitle, text or title
                    // contains the lower-cased key. The last clause parses data_time with the
                    // invariant culture, formats it with ToStr and compares it with the key in its
                    // original case.
                    var datas = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower()) ||
                                                                          x.Data.messages.Any(y=>y.data_time.Contains(searchKey.ToLower())) || 
                                                                          x.Data.messages.Any(y => y.contact_name.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => y.data_time.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => y.media_backup.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => y.sub_title.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => y.text.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => y.title.ToLower().Contains(searchKey.ToLower())) ||
                                                                          x.Data.messages.Any(y => Convert.ToDateTime(y.data_time, System.Globalization.DateTimeFormatInfo.InvariantInfo).ToStr().Contains(searchKey)));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }

                // Zero matches shows SearchWithNoResult bound to this singleton. Otherwise a new
                // WeChatView replaces the current data-type view.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = WeChatAccountVM.Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new WeChatView();
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand(this.TextChangeFilter, o => o != null);
                }
                return _textChangeFilterCommand;
            }
        }

        /// <summary>
        /// Like SelectionFilter but without the scanning check. It also passes the number filter's
        /// SearchCode on to the background routine.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            FilterModel filterModel = para as FilterModel;
            if (filterModel == null)
                return;

            string filter = filterModel.FilterType;
            string filterNumber = NumberSelectedFilter.SearchCode;

            SelectedChatListVM = AccountItems.FirstOrDefault(x => x.UniqueIdentifyCode.Equals(filterNumber));
            if (SelectedChatListVM != null)
            {
                SelectedChatListVM?.Items?.Clear();
            }
            string searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                this.OnTextChangeFilter(filter, filterNumber, searchKey);

            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Text-search variant, also serialized by the Synchronized attribute. A non-empty key
        /// looks up matching chat ids in the SQLite message store through SqliteDBHelper instead of
        /// scanning loaded messages. This variant does not update the filter badge counts. With the
        /// show-all filter and an empty key, Items is assigned directly instead of through the
        /// dispatcher.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string filterNumber, string searchKey)
        {
            // Stays 0 when no account is selected or nothing matches, which leads to the no-result
            // view.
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
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                    });
                }
                else if (filter.Equals("2"))
                {
                    var tempItems = SelectedChatListVM.FilterItems.Where(x => !x.IsDeleted);
                    count = tempItems.Count();
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                    });
                }
            }
            else
            {

                //处理联系人和聊天记录表 高级搜索
                var chatids = Helper.SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(WeChatMessageModel));
                // Chats whose display name contains the key, ignoring case, are added to the chat
                // ids returned by the SQLite search. A duplicated id changes nothing because
                // matching below uses Contains.
                var tempChatIdsCN = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower())).Select(x => x.ChatId).ToList();

                if (tempChatIdsCN?.Count > 0)//匹配中文
                {
                    chatids.AddRange(tempChatIdsCN);
                }

                // LastMsgTime is compared even when no chat id matched. With no match at all,
                // count stays 0 and the no-result view is shown.
                if (chatids != null)
                {
                    // A chat is kept when its id is in the combined list or when the ToStr text of
                    // its LastMsgTime contains the key; that date comparison is case-sensitive.
                    var datas = SelectedChatListVM.FilterItems.Where(x => chatids.Contains(x.ChatId) || x.LastMsgTime.ToStr().Contains(searchKey));

                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(tempItems);
                        });
                    }
                }
            }

            // Invoke blocks the task until the view has been switched. Unlike OnSelectionFilter,
            // the no-result view gets no DataContext here.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (count == 0)
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult();
                }
                else
                {
                    DataManageVM.Instance.SelectedDataTypeView = new WeChatView();
                }
            });
        }

        /// <summary>
        /// 清楚搜索框内容
        /// </summary>
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                if (_clearSearchKeyCommand == null)
                {
                    _clearSearchKeyCommand = new RelayCommand(this.ClearSearchKey);
                }

                return _clearSearchKeyCommand;
            }
        }

        /// <summary>
        /// Only resets the bound text. No filter routine is started from here.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = String.Empty;
        }


        #region 左下角选择功能

        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                if (_leftDownSelectCommand == null)
                {
                    _leftDownSelectCommand = new RelayCommand(this.SelectData);
                }
                return _leftDownSelectCommand;
            }
        }

        /// <summary>
        /// Toggles a whole chat: AllSelect becomes UnSelect, and UnSelect or PartSelect becomes
        /// AllSelect. Notify messages keep their own IsSelected value.
        /// </summary>
        private void SelectData(object para)
        {
            var chat = para as ChatVM;
            if (chat.SelectedType == DataSelectedType.AllSelect)
            {
                chat.SelectedType = DataSelectedType.UnSelect;
                chat.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x =>
                {
                    x.IsSelected = false;
                });
            }
            else
            {
                chat.SelectedType = DataSelectedType.AllSelect;
                chat.Messages.Where(x => x.MessageType != MsgType.Notify).ToList().ForEach(x =>
                {
                    x.IsSelected = true;
                });
            }

            // The checked-state dictionary is updated for every non-notify message id stored for
            // the chat, including messages not loaded into chat.Messages. The task reads
            // chat.SelectedType, which was already set above.
            Task.Factory.StartNew(() =>
            {
                var uniqidlist = Helper.SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(WeChatMessageModel));
                foreach (var item in uniqidlist)
                {
                    if (chat.SelectedType == DataSelectedType.AllSelect)
                    {
                        Common.IMMessageCheckedStateDic[IMType.WeChat][item] = true;
                    }
                    else
                    {
                        Common.IMMessageCheckedStateDic[IMType.WeChat][item] = false;
                    }
                }
            });

            // An account counts as all-selected when each of its chats is AllSelect; an account
            // with no chats counts as both all- and un-selected. For example, 2 accounts, one
            // fully selected and one mixed, give allSelected 1, unSelected 0 and total 2, which is
            // PartSelect. This runs without waiting for the dictionary task.
            int allSelectedCount = Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.AllSelect));
            int unSelectedCount = Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.UnSelect));
            int total = Instance.AccountFileterList.Count;

            var datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChat);
            // The unselected test comes first, so when both counts equal total, as with an empty
            // account list where total is 0, the result is UnSelect.
            if (total == unSelectedCount)
            {
                datamodel.SelectedType = DataSelectedType.UnSelect;
            }
            else if (total == allSelectedCount)
            {
                datamodel.SelectedType = DataSelectedType.AllSelect;
            }
            else
            {
                datamodel.SelectedType = DataSelectedType.PartSelect;
            }
            // Called after the WeChat entry's SelectedType has been settled.
            Common.SelectAllSelecteCtlType();
        }

        #endregion


        #region 具体项的选择功能
        public RelayCommand SelectMsgCommand
        {
            get
            {
                if (_selectMsgCommand == null)
                {
                    _selectMsgCommand = new RelayCommand(this.SelectMsg, o => o != null);
                }
                return _selectMsgCommand;
            }
        }

        /// <summary>
        /// The parameter is a dictionary whose "context1" entry is the message and whose "context2"
        /// entry is the owning chat. The message flag and its dictionary entry are flipped
        /// synchronously, and the chat and WeChat-wide states are recomputed on a task.
        /// </summary>
        private void SelectMsg(object para)
        {
            var models = para as Dictionary<string, object>;
            var msg = models["context1"] as MsgModel;
            var chat = models["context2"] as ChatVM;
            if (msg.IsSelected)
            {
                msg.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.WeChat][msg.UniqId] = false;
            }
            else
            {
                msg.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.WeChat][msg.UniqId] = true;
            }

            // The WeChat entry is looked up before the task starts, so the task only writes to it.
            var datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChat);
            Task.Factory.StartNew(() =>
            {
                // Counts the checked non-notify messages stored for the chat. For example, with 5
                // such messages in the database, 2 checked gives PartSelect, 5 gives AllSelect and
                // 0 gives UnSelect.
                var uniqidlist = Helper.SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(WeChatMessageModel));
                var AllChatCount = Helper.SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(WeChatMessageModel));
                int counter = 0;
                foreach (var item in uniqidlist)
                {
                    if (Common.IMMessageCheckedStateDic[IMType.WeChat][item])
                    {
                        counter++;
                    }
                }
                if (counter == 0)
                {
                    chat.SelectedType = DataSelectedType.UnSelect;
                }
                else if (counter == AllChatCount)
                {
                    chat.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    chat.SelectedType = DataSelectedType.PartSelect;
                }

                // Same account rollup as in SelectData, run here after the chat's own state has
                // been recomputed.
                int allSelectedCount = Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.AllSelect));
                int unSelectedCount = Instance.AccountFileterList.Count(x => x.FilterItems.Count == x.FilterItems.Count(y => y.SelectedType == DataSelectedType.UnSelect));
                int total = Instance.AccountFileterList.Count;
                if (unSelectedCount == total)
                {
                    datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else if (allSelectedCount == total)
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
        #endregion

        #endregion

        #region 方法

        /// <summary>
        /// 初始化过滤列表（已删除、未删除、全部）
        /// </summary>
        private void InitFilterList()
        {
            // Called once from the Instance getter, where Instance already refers to this object.
            // It rebuilds the three fixed filters: "0" show all, "1" deleted only and "2" existing
            // only, with names taken from the language service. The number filter list is created
            // or emptied but not filled.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Show-all is the default, so SelectNumberFilter has a filter type before the user
            // picks one.
            SelectedFilterItem = FiltersItems.First();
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
