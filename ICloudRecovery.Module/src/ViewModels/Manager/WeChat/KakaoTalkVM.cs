/*
 * A single shared view model backs the messenger's chat screen: it holds the chat search, the
 * status filter options and the check state of chats and messages. A search runs on a background
 * task, which rebuilds the visible chat list from the full FilterItems and then, on the UI thread,
 * shows either the chat view or the no-result view. Checking a chat or message writes into the
 * messenger's entry in Common.IMMessageCheckedStateDic. It then rolls the state up from message to
 * chat to the messenger's data-type item, and then calls Common.SelectAllSelecteCtlType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using AppService.Component;
using AppService.VVM;
using TS.UI.Presentations;
using ICloudRecovery.Module;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.KakaoTalk;
using System.Text;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    /// <summary>
    /// KakaoTalkVM
    /// KakaoTalk主VM，包括搜索、选择等方法
    /// </summary>
    public class KakaoTalkVM : ViewModelBase
    {
        #region InitData
      

        //KakaoTalk VM
        public static KakaoTalkVM Instance
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the outer test from each building
            // one.
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)//加锁
                    {
                        if (_instance == null)//双重if)
                        {
                            _instance = new KakaoTalkVM();
                            // InitFilterList reads Instance itself, which works because _instance
                            // is assigned on the line above, so that read returns this object
                            // instead of building another.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }
        static readonly object _lockObj = new object();
        private static KakaoTalkVM _instance;

        /// <summary>
        /// 当前备份是否已经激活？
        /// </summary>
        private string uuid;
        /// <summary>
        /// Cached result of the registration lookup, valid for the backup id held in uuid.
        /// </summary>
        private bool _isRegistered;
        public bool HasDeleteData { get { return false; } }

        //是否可以打印  
        public bool CanPrintData { get { return true; } }
        //当前设备是否已经授权
        public bool IsRegistered
        {
            get
            {
                // In IM backup restore mode the device counts as registered without any lookup.
                if (MainViewModel.Instance.DataRecoveryMode == ICloudRecovery.Module.Enum.DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                // Same backup as last time, so the cached answer is reused and the helper is not
                // called again.
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                uuid = DataSelectVM.Instance.iTunesBackupUUID;
                // Flipping when the cached value differs is the same as assigning the helper's
                // result, but it leaves the field untouched when they already agree.
                if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                {
                    _isRegistered = !_isRegistered;
                }
                return _isRegistered;
            }
            set
            {
                // Clearing uuid makes the next read query the helper again for the current backup.
                // That lookup can replace the value set here, except in restore mode or when the
                // current backup id is also null.
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        //分析数据是否已经完成？
        public bool IsAnalysisCompleted { get; set; }

        //当前选中聊天对象
        public ChatVM SelectedChat { get; set; }
        //过滤条件选项
        public List<FilterModel> FiltersItems { get; set; }
        //当前选中的过滤条件
        public FilterModel SelectedFilterItem { get; set; }

        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        #endregion


        #region 附件数据
        public ChatListVM SelectedChatListVM
        {
            get; set;
        } = new ChatListVM();
        /// <summary>
        /// 当前搜索关键字
        /// </summary>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged(nameof(SearchKey));
            }
        }
        private string _searchKey = string.Empty;
        /// <summary>
        /// 当前筛选
        /// </summary>
        public FilterModel SelectedFilter { get; set; }
        /// <summary>
        /// 当前筛选
        /// </summary>
        public NumberFilterModel NumberSelectedFilter { get; set; }

        public bool IsShowBusyAnimation
        {
            get { return _isShowBusyAnimation; }
            set
            {
                _isShowBusyAnimation = value;
                RaisePropertyChanged(nameof(IsShowBusyAnimation));
            }
        }
        private bool _isShowBusyAnimation;

        RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if(_textChangeFilterCommand == null)
                {
                    // The command can only run with a non-null argument, so TextChangeFilter
                    // always receives something.
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }

                return _textChangeFilterCommand;
            }
        }
        private void TextChangeFilter(object para)
        {
            FilterModel filter = para as FilterModel;
            // The visible list is emptied at once, even when the method returns early below and no
            // search runs.
            SelectedChatListVM.Items?.Clear();
            if (filter == null || SelectedChatListVM.FilterItems == null || SelectedChatListVM.FilterItems.Count == 0)
            {
                return;
            }

            // The key is read now so the background search uses the text as it was when the
            // command fired.
            string searchKey = SearchKey;
            Task.Factory.StartNew(() => {        
                OnTextChangeFilter(searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so searches started back to back run one after
        /// another instead of writing Items at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string searchKey)
        {
            int filterCount = 0;
            // Chat ids whose stored message text matches the key come from the database.
            List<string> chatids = SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(KakaoTalkMessageModel));
            // Chats whose display name contains the key, ignoring case, are added. For example,
            // key "ab" matches a chat named "Abby", and its id joins the list.
            List<string> chatId = SelectedChatListVM.FilterItems.Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower())).Select(x => x.ChatId).ToList();
            if (chatId?.Count > 0)
                chatids.AddRange(chatId);
            // The time match is tried even when no id matched; with no match at all, the
            // no-result view is shown.
            if (chatids != null)
            {
                // A chat is kept if its id matched or if its formatted last-message time contains
                // the key. An empty key is contained in every string, so every chat in FilterItems
                // is kept.
                var res = SelectedChatListVM.FilterItems.Where(x => chatids.Contains(x.ChatId) || ICloudRecovery.Module.Helper.TimeHelper.ToStr(x.LastMsgTime).Contains(searchKey));
                filterCount = res.Count();
                SelectedChatListVM.Items = new ObservableCollection<ChatVM>(res);
            }
            // View objects must be created on the UI thread, so the view swap goes through the
            // dispatcher while Items was set on the worker thread.
            Application.Current.Dispatcher.Invoke(() => {
                if (filterCount == 0)
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance};
                }
                else
                {
                    DataManageVM.Instance.SelectedDataTypeView = new KakaoTalkView();
                }
            });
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
        /// Only resets the text; no search is started from here.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }


        /// <summary>
        /// 聊天界面数据选择
        /// </summary>
        private RelayCommand _leftDownSelectCommand;
        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                if (_leftDownSelectCommand == null)
                {
                    _leftDownSelectCommand = new RelayCommand(SelectData);
                }
                return _leftDownSelectCommand;
            }
        }
        private void SelectData(object para)
        {
            var model = para as ChatVM;
            // The chat box toggles: a fully checked chat becomes unchecked, while a partly checked
            // or unchecked chat becomes fully checked. Notify messages are never checked or
            // unchecked.
            if (model.SelectedType == DataSelectedType.AllSelect)
            {
                model.SelectedType = DataSelectedType.UnSelect;
                model.Messages.Where(x => !(x.MessageType == MsgType.Notify)).ToList().ForEach(x => { x.IsSelected = false; });
            }
            else
            {
                model.SelectedType = DataSelectedType.AllSelect;
                model.Messages.Where(x => !(x.MessageType == MsgType.Notify)).ToList().ForEach(x => { x.IsSelected = true; });
            }
            // The shared check-state list is updated by message id on a background task. Ids not
            // below its Count are skipped, and any exception is swallowed so it cannot reach the
            // UI.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    foreach (var msgid in SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(model.ChatId, typeof(KakaoTalkMessageModel)))
                    {
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            if(Common.IMMessageCheckedStateDic[IMType.KakaoTalk].Count > msgid)
                                Common.IMMessageCheckedStateDic[IMType.KakaoTalk][msgid] = true;
                        }
                        else
                        {
                            if (Common.IMMessageCheckedStateDic[IMType.KakaoTalk].Count > msgid)
                                Common.IMMessageCheckedStateDic[IMType.KakaoTalk][msgid] = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            //改变聊天所有复选框的状态
            int selectAllCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.AllSelect);
            int unSelectCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.UnSelect);
            int total = SelectedChatListVM.FilterItems.Count;
            DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalk);
            // Roll-up over all chats: every chat fully checked gives AllSelect, every chat
            // unchecked gives UnSelect, and any mix gives PartSelect. For example, 2 full and 1
            // unchecked of 3 gives PartSelect. With no chats, both counts equal 0, and the
            // AllSelect branch is taken first.
            if (selectAllCount == total)
            {
                datamodel.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unSelectCount == total)
            {
                datamodel.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                datamodel.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }


        /// <summary>
        /// 消息选择命令
        /// </summary>
        private RelayCommand _selectMsgCommand;
        public RelayCommand SelectMsgCommand
        {
            get
            {
                if (_selectMsgCommand == null)
                {
                    _selectMsgCommand = new RelayCommand(SelectMsg, o => o != null);
                }
                return _selectMsgCommand;
            }
        }
        private void SelectMsg(object para)
        {
            // The argument must be a dictionary carrying the message under "context1" and its chat
            // under "context2".
            var dict = para as Dictionary<string, object>;
            MsgModel msg = dict["context1"] as MsgModel;
            ChatVM chat = dict["context2"] as ChatVM;
            // Toggles one message and writes its new state under its UniqId, the same index the
            // chat-wide loop in SelectData uses for message ids.
            if (msg.IsSelected)
            {
                msg.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.KakaoTalk][msg.UniqId] = false;
            }
            else
            {
                msg.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.KakaoTalk][msg.UniqId] = true;
            }
            //改变设备数据类型选中态
            DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalk);
            // The data-type item is looked up before the task starts, and the task then recounts
            // this chat's checked messages from the shared state.
            Task.Factory.StartNew(() =>
            {
                //改变聊天界面中的会话列表选中态
                var msgids = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(KakaoTalkMessageModel));
                int msgCount = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(KakaoTalkMessageModel));
                int selectCount = 0;
                foreach (var item in msgids)
                {
                    if (Common.IMMessageCheckedStateDic[IMType.KakaoTalk][item])
                    {
                        selectCount++;
                    }

                }
                // The chat state comes from the checked count against the non-notify message
                // count. For example, 2 of 5 gives PartSelect, 5 of 5 gives AllSelect and 0 gives
                // UnSelect.
                if (selectCount == 0)
                {
                    chat.SelectedType = DataSelectedType.UnSelect;
                }
                else if (selectCount == msgCount)
                {
                    chat.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    chat.SelectedType = DataSelectedType.PartSelect;
                }
                //改变聊天所有复选框的状态
                int selectAllCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.AllSelect);
                int unSelectCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.UnSelect);
                int total = SelectedChatListVM.FilterItems.Count;
                // Here the unchecked test comes first, so with no chats the data-type item becomes
                // UnSelect, unlike in SelectData.
                if (unSelectCount == total)
                {
                    datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else if (selectAllCount == total)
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
        /// <summary>
        /// Called once from Instance when the view model is built. It rebuilds the lists in place,
        /// so anything already holding a reference to them sees the new contents.
        /// </summary>
        private void InitFilterList()
        {
            //状态筛选
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            // Filter types "0", "1" and "2" mean show all, show deleted and show existing. Their
            // labels come from the language service by key.
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "0", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "1", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel() { FilterType = "2", FilterName = AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            // Both selected-filter properties start on the first entry, the show-all filter.
            Instance.SelectedFilter = FiltersItems.First();
            SelectedFilterItem = FiltersItems.First();

            //会话数量筛选
            if (Instance.NumberFiltersItems == null)
            {
                // The count filter list is only created or emptied here, and no entries are added
                // to it.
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
