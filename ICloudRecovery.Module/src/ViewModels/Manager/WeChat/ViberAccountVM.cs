/*
 * Holds the view-model state for browsing, searching and selecting recovered Viber chats, shared
 * through one lazily created instance. A search clears the visible chat list. A background task
 * then merges chat ids found in the SQLite store with chats whose display name or last message
 * time contains the key, and swaps the content view on the UI thread. Selecting a chat or a
 * message writes checked flags into Common.IMMessageCheckedStateDic[IMType.Viber], keyed by
 * message id. It then recomputes the all/part/none state of the chat and of the Viber data type
 * entry, and calls Common.SelectAllSelecteCtlType. ChatListVM builds the list from parsed session
 * data; filtering reads FilterItems and writes the result into Items.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    public class ViberAccountVM : ViewModelBase
    {
        private static readonly object _lockObj = new object();
        private string _searchKey = string.Empty;
        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads that both
        /// passed the first test from each building an instance.
        /// </summary>
        private static ViberAccountVM _instance = null;
        public static ViberAccountVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViberAccountVM();
                            // InitFilterList runs before the getter returns, so callers see filled
                            // filter lists. Its own reads of Instance find _instance already set
                            // and do not enter the lock again.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        public bool HasDeleteData
        {
            get { return false; }
        }

        public bool CanPrintData => true;

        /// <summary>
        /// Backup UUID for which _isRegistered was last computed; null forces the next read of
        /// IsRegistered to query the registration helper again.
        /// </summary>
        private string uuid = null;
        #region 属性
        private bool _isRegistered;
        public bool IsRegistered
        {

            get
            {
                // In IM backup restore mode the answer is true no matter what is cached or set.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    //直接恢复备份，非手机直接恢复备份，非IM备份也有WeChat模块，需要区分处理
                    return true;
                }

                // The helper is queried only when the selected backup UUID differs from the cached
                // one; otherwise the cached flag is returned as is.
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    bool isReg = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    if (_isRegistered != isReg)
                    {
                        // Flipping when the values differ leaves _isRegistered equal to isReg; no
                        // property-changed notification is raised on this path.
                        _isRegistered = !_isRegistered;
                    }

                    return _isRegistered;
                }

                return _isRegistered;

            }
            set
            {
                // Clearing the cache means the next read re-queries the helper and its result
                // replaces the value set here, unless the backup UUID is itself null.
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }

                _isRegistered = value;
                RaisePropertyChanged(() => IsRegistered);
            }
        }
        public bool IsAnalysisCompleted { get; set; }
        public ChatVM SelectedChat { get; set; }
        public ChatListVM SelectedChatListVM { get; set; } = new ChatListVM();
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }
        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged(() => SearchKey);
            }
        }

        public FilterModel SelectedFilter { get; set; }
        public NumberFilterModel NumberSelectedFilter { get; set; }

        private bool _isShowBusyAnimation;
        public bool IsShowBusyAnimation
        {
            get { return _isShowBusyAnimation; }
            set
            {
                _isShowBusyAnimation = value;
                RaisePropertyChanged(() => IsShowBusyAnimation);
            }
        }
        #endregion
        #region 命令
        
        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                // The command can run only with a non-null parameter.
                return _textChangeFilterCommand ?? (_textChangeFilterCommand = new RelayCommand(TextChangeFilter, (o) => o != null));
            }
        }
        private void TextChangeFilter(object para)
        {
            FilterModel filterModel = para as FilterModel;
            // The visible list is emptied before the parameter is checked, so a null filter or an
            // empty FilterItems leaves no chats shown.
            SelectedChatListVM.Items?.Clear();

            if (filterModel == null || SelectedChatListVM.FilterItems == null || SelectedChatListVM.FilterItems.Count == 0)
            {
                return;
            }

            // The key is copied so the background search uses the text as it was when the command
            // ran, even if SearchKey changes meanwhile.
            var searchKeyTmp = SearchKey;
            Task.Factory.StartNew(() => OnTextChangeFilter(searchKeyTmp), TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping searches started by fast typing run
        /// one after another, not at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string searchKey)
        {
            int resultCount = 0;
            List<string> chatids = SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(ViberMessageModel));

            //处理chat displayName
            List<string> chatidsCHatName = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower())).Select(x => x.ChatId).ToList();
            // Name matches are appended to the store matches; a chat id that appears twice does no
            // harm because the list is used only for Contains.
            if (chatidsCHatName?.Count > 0)
            {
                chatids.AddRange(chatidsCHatName);
            }


            if (chatids != null)
            {
                // A chat is kept if its id matched or its formatted last message time contains the
                // key. For example, the key "12" keeps any chat whose time text contains "12",
                // even with no matching message.
                var localItemsFilter = SelectedChatListVM.FilterItems.Where(x => chatids.Contains(x.ChatId) || x.LastMsgTime.ToStr().Contains(searchKey));
                // The query is enumerated once for the count and again to fill the new collection.
                resultCount = localItemsFilter.Count();
                SelectedChatListVM.Items = new ObservableCollection<ChatVM>(localItemsFilter);
            }

            // View objects are created through the dispatcher because this method runs on a pool
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (resultCount == 0)
                {
                    // With no hits, the no-result view is shown, bound to the shared instance so
                    // it can still reach the search state.
                    DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult { DataContext = Instance };
                }
                else
                {
                    DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Viber.ViberView();
                }
            });
        }

        private RelayCommand _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                return _clearSearchKeyCommand ?? (_clearSearchKeyCommand = new RelayCommand(ClearSearchKey));
            }
        }
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }

        private RelayCommand _leftDownSelectCommand;
        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                return _leftDownSelectCommand ?? (_leftDownSelectCommand = new RelayCommand(SelectData));
            }
        }
        /// <summary>
        /// Toggles a whole chat: AllSelect becomes UnSelect, and both UnSelect and PartSelect
        /// become AllSelect. Notify messages are never checked.
        /// </summary>
        private void SelectData(object para)
        {
            var model = para as ChatVM;

            //设置好自己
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



            // The stored flags are set for every non-notify message id of the chat in the
            // database, including messages not loaded into model.Messages. The task reads
            // model.SelectedType when it runs.
            Task.Factory.StartNew(() =>
            {
                var msgIDList = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(model.ChatId, typeof(ViberMessageModel));
                foreach (var msgid in msgIDList)
                {
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        Common.IMMessageCheckedStateDic[IMType.Viber][msgid] = true;
                    }
                    else
                    {
                        Common.IMMessageCheckedStateDic[IMType.Viber][msgid] = false; ;
                    }
                }
            });

            //设置总类型
            var selectedItemCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.AllSelect);
            // Rolls the chat states up into the Viber data type entry over all chats in
            // FilterItems, not only the visible ones. For example, 3 chats with 2 AllSelect and 1
            // UnSelect give PartSelect.
            var unselectedItemCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.UnSelect);
            var allCount = SelectedChatListVM.FilterItems.Count;
            var datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Viber);
            if (selectedItemCount == allCount)
            {
                datamodel.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unselectedItemCount == allCount)
            {
                datamodel.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                datamodel.SelectedType = DataSelectedType.PartSelect;
            }

            // Lets the global select-all control refresh from the updated data type states.
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectMsgCommand;
        public RelayCommand SelectMsgCommand
        {
            get
            {
                return _selectMsgCommand ?? (_selectMsgCommand = new RelayCommand(SelectMsg, (o) => o != null));
            }
        }
        /// <summary>
        /// The parameter is a dictionary carrying the message under "context1" and its chat under
        /// "context2".
        /// </summary>
        private void SelectMsg(object para)
        {
            Dictionary<string, Object> dic = para as Dictionary<string, Object>;
            MsgModel msgModel = dic["context1"] as MsgModel;
            ChatVM chat = dic["context2"] as ChatVM;

            //设置好自己
            if (msgModel.IsSelected)
            {
                msgModel.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.Viber][msgModel.UniqId] = false;
            }
            else
            {
                msgModel.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.Viber][msgModel.UniqId] = true;
            }

            var datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Viber);

            // Counts how many of the chat's non-notify message ids are checked and compares that
            // with the stored count. For example, 4 checked of 10 gives PartSelect, 0 gives
            // UnSelect, and 10 gives AllSelect.
            Task.Factory.StartNew(() =>
            {
                //设置ChatItem状态
                var datas = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(ViberMessageModel));
                var msgCount = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(ViberMessageModel));
                int count = 0;
                foreach (var result in datas)
                {
                    if (Common.IMMessageCheckedStateDic[IMType.Viber][result])
                    {
                        count++;
                    }
                }

                if (count == 0)
                {
                    chat.SelectedType = DataSelectedType.UnSelect;
                }
                else if (count == msgCount)
                {
                    chat.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    chat.SelectedType = DataSelectedType.PartSelect;
                }

                //设置左侧类型
                var selectedItemCount = SelectedChatListVM.Items.Count(x => x.SelectedType == DataSelectedType.AllSelect);
                // Unlike SelectData, this roll-up counts only the chats currently in Items, which
                // after a search is the filtered subset.
                var unselectedItemCount = SelectedChatListVM.Items.Count(x => x.SelectedType == DataSelectedType.UnSelect);
                var allCount = SelectedChatListVM.Items.Count;
                if (selectedItemCount == allCount)
                {
                    datamodel.SelectedType = DataSelectedType.AllSelect;
                }
                else if (unselectedItemCount == allCount)
                {
                    datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else
                {
                    datamodel.SelectedType = DataSelectedType.PartSelect;
                }

                Common.SelectAllSelecteCtlType();
            });
        }
        #endregion
        #region 方法

        /// <summary>
        /// Fills the three fixed filters, with type codes "0", "1" and "2" and localized names, and
        /// selects the first, show all, in both SelectedFilter and SelectedFilterItem. Reusing and
        /// clearing existing lists means a repeated call resets them instead of appending.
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

            Instance.SelectedFilter = FiltersItems.First();
            SelectedFilterItem = FiltersItems.First();

            if (Instance.NumberFiltersItems == null)
            {
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            }
            else
            {
                // The number filter list is left empty here.
                Instance.NumberFiltersItems.Clear();
            }
        }
        #endregion

    }

    /// <summary>
    /// Holds one account's chats. Items is what the view shows; FilterItems keeps the full set that
    /// searches and selection roll-ups read from.
    /// </summary>
    public class ChatListVM : AppService.VVM.ViewModelBase
    {
        public ObservableCollection<ChatVM> Items { get; set; }
        public List<ChatVM> FilterItems { get; set; } = new List<ChatVM>();
        public string WeChatName { get; set; }

        public string WeChatAccount { get; set; }

        public string UniqueIdentifyCode { get; set; }

        public bool IsDeleted { get; set; }

        #region 构造函数

        public ChatListVM()
        {
            if (Items == null)
            {
                Items = new ObservableCollection<ChatVM>();
            }
            else
            {
                Items.Clear();
            }

            // Identity fields start as empty strings rather than null.
            UniqueIdentifyCode = "";
            WeChatAccount = "";
            WeChatName = "";
        }



        /// <summary>
        /// Builds the list from parsed account data, keeping only sessions with at least one
        /// message.
        /// </summary>
        public ChatListVM(StructWechatData data, IMType type)
        {
            if (Items == null)
            {
                Items = new ObservableCollection<ChatVM>();
            }
            else
            {
                Items.Clear();
            }

            WeChatAccount = data.wx_id;
            WeChatName = data.wx_name;
            foreach (var session in data.sessions)
            {
                if (session.messages.Any())
                {
                    var chatvm = new ChatVM(session, type);
                    // The same ChatVM object goes into both lists, so a selection state change on
                    // a chat shows in Items and FilterItems alike.
                    Items.Add(chatvm);
                    this.FilterItems.Add(chatvm);
                }
            }

            // Subscribe sessions are optional; when present, they are appended after the regular
            // sessions under the same non-empty rule.
            if (data.SubscribeSessions?.Count > 0)
            {
                foreach (var session in data.SubscribeSessions)
                {
                    if (session.messages.Any())
                    {
                        var chatvm = new ChatVM(session, type);
                        Items.Add(chatvm);
                        this.FilterItems.Add(chatvm);
                    }
                }
            }
        }

        #endregion
    }
}
