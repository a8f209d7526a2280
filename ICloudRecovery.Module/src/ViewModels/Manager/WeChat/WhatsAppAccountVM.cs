/*
 * Keeps the search, selection and filter state for a WhatsApp chat list inside the data-management
 * view, shared through one lazily created instance. A search looks up matching chat ids in SQLite
 * and matches display names on a background task. It then replaces the visible Items of
 * SelectedChatListVM and swaps the data-type view on the UI dispatcher. Selecting a chat or a
 * message writes per-message flags into Common.IMMessageCheckedStateDic, keyed by message id. It
 * then rolls the chat states up into the WhatsApp entry of DataManageVM.ThreePartDataTypeItems as
 * all, none or partial.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Manager.Whatsapp;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.Views.Content;
using TS.UI.Presentations;
using System.Data;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
    public class WhatsAppAccountVM : ViewModelBase
    {
        /// <summary>
        /// Guards the one-time creation of the shared instance in Instance.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static WhatsAppAccountVM _instance;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a second thread that also passed the outer test from building
        /// another one. InitFilterList runs after _instance is assigned, so its own reads of
        /// Instance return this object instead of re-entering creation.
        /// </summary>
        public static WhatsAppAccountVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new WhatsAppAccountVM();
                            _instance.InitFilterList();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Backup UUID last used for the registration lookup, so the lookup reruns only when
        /// DataSelectVM's iTunesBackupUUID changes.
        /// </summary>
        private string uuid;

        private bool _isRegistered = false;

        bool _isShowBusyAnimation;

        public bool HasDeleteData => false;

        public bool CanPrintData => true;

        /// <summary>
        /// Returns true outright in IMBackupRestore mode; otherwise it reuses the cached flag until
        /// the backup UUID changes, and then asks ICR_RegisterLimitHelper again. The getter raises
        /// no change notification even when the flag changes.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    var _bl = ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    if (_isRegistered != _bl)
                    {
                        // Flipping only when the two values differ leaves _isRegistered equal to
                        // _bl; for example, cached false with lookup true becomes true.
                        _isRegistered = !_isRegistered;
                    }
                    return _isRegistered;
                }
                return _isRegistered;
            }
            set
            {
                // Clearing uuid makes the next read repeat the lookup, so a value set here lasts
                // only until then, unless the backup UUID is itself null.
                uuid = null;
                if (_isRegistered == value)
                {
                    return;
                }
                _isRegistered = value;
                RaisePropertyChanged("IsRegistered");
            }
        }

        public bool IsAnalysisCompleted { get; set; }

        public ChatListVM SelectedChatListVM { get; set; } = new ChatListVM();

        public ChatVM SelectedChat { get; set; }

        public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }

        public List<NumberFilterModel> NumberFiltersItems { get; set; }

        private string _searchKey = string.Empty;

        public string SearchKey
        {
            get => _searchKey;
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        public FilterModel SelectedFilter { get; set; }

        public NumberFilterModel NumberSelectedFilter { get; set; }

        public bool IsShowBusyAnimation
        {
            get => _isShowBusyAnimation;
            set
            {
                _isShowBusyAnimation = value;
                RaisePropertyChanged("IsShowBusyAnimation");
            }
        }

        private RelayCommand _textChangeFilterCommand;

        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                // Created on first access; it can execute only with a non-null parameter.
                return (_textChangeFilterCommand) ?? (_textChangeFilterCommand = new RelayCommand(
                    TextChangeFilter,
                    (o) => { return o != null; }));
            }
        }

        /// <summary>
        /// Empties the visible list first, so it stays empty when there is no filter or no chats.
        /// SearchKey is copied to a local so the background search uses the key as it was when the
        /// command ran.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            FilterModel filter = para as FilterModel;
            SelectedChatListVM.Items?.Clear();
            if (filter == null || SelectedChatListVM.FilterItems == null || SelectedChatListVM.FilterItems.Count==0 )
            {
                return;
            }
            string _searchKey = SearchKey;
            // The search runs off the UI thread; PreferFairness is only a scheduling hint.
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(_searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized locks on this instance, so searches started by quick typing run one after
        /// another, and the one that finishes last sets Items.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string searchKey)
        {
            int _searchCount = 0;

            // Ids of chats whose stored messages match the key.
            var _chatsids = SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(WhatsAppMessageModel));

            // Both sides are lower-cased, so a key of "an" matches a display name "Ann".
            var _displayNamechatsids = SelectedChatListVM.FilterItems
                .Where(x => x.DisplayName.ToLower().Contains(searchKey.ToLower()))
                .Select(x => x.ChatId).ToList();

            // Name matches are appended to the message matches; any duplicate ids do no harm
            // because the list is only used with Contains.
            if ( _displayNamechatsids?.Count > 0)
            {
                _chatsids.AddRange(_displayNamechatsids);
            }


            //查询、过滤消息
            if (_chatsids != null)
            {
                // A chat is kept if its id matched or its last message time text contains the key.
                var _search = SelectedChatListVM.FilterItems.Where(
                    x => 
                        _chatsids.Contains(x.ChatId) 
                        || x.LastMsgTime.ToStr().Contains(searchKey)
                );

                //添加记录
                _searchCount = _search.Count();
                // A new collection replaces Items instead of being filled in place; the match
                // count was taken just before for the view choice below.
                SelectedChatListVM.Items = new System.Collections.ObjectModel.ObservableCollection<ChatVM>(_search);
            }

            // The views are WPF elements, so they are created on the dispatcher thread. Zero
            // matches, including when no id list came back, shows the no-result page bound to the
            // shared instance; otherwise a fresh WhatsAppView is shown.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_searchCount == 0)
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult { DataContext = WhatsAppAccountVM.Instance };
                    return;
                }
                DataManageVM.Instance.SelectedDataTypeView = new WhatsAppView();
            });
        }

        private RelayCommand _clearSearchKeyCommand;

        public RelayCommand ClearSearchKeyCommand
        {
            get
            {
                return (_clearSearchKeyCommand) ?? (_clearSearchKeyCommand = new RelayCommand(
                    ClearSearchKey));
            }
        }

        private void ClearSearchKey(object para)
        {
            // Only resets the key and raises its change; it does not rerun the filter itself.
            SearchKey = string.Empty;
        }

        private RelayCommand _leftDownSelectCommand;

        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                return (_leftDownSelectCommand) ?? (_leftDownSelectCommand = new RelayCommand(SelectData));
            }
        }

        /// <summary>
        /// Toggles a whole chat: AllSelect becomes UnSelect, and anything else, including
        /// PartSelect, becomes AllSelect. Notify messages are never selected or counted.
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
            // Mirrors the chat's new state into the shared dictionary for every non-notify message
            // id in the database, including messages not loaded into Messages. The task reads
            // model.SelectedType when it runs, and ids at or beyond the dictionary's Count are
            // skipped.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var _msgids = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(model.ChatId, typeof(WhatsAppMessageModel));
                    foreach (var item in _msgids)
                    {
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            if (Common.IMMessageCheckedStateDic[IMType.WhatsApp].Count > item)
                            {
                                Common.IMMessageCheckedStateDic[IMType.WhatsApp][item] = true;
                            }
                        }
                        else
                        {
                            if (Common.IMMessageCheckedStateDic[IMType.WhatsApp].Count > item)
                            {
                                Common.IMMessageCheckedStateDic[IMType.WhatsApp][item] = false;
                            }
                        }
                    }
                }
                catch (Exception)
                { 
                }
            });

            //查看是否全选
            int _isAllSelectCtlCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.AllSelect);
            // Roll-up for the WhatsApp entry: all chats selected gives AllSelect, all unselected
            // gives UnSelect, a mix gives PartSelect. All-selected is tested first here, so an
            // empty chat list counts as AllSelect (0 == 0).
            int _isUnSelectCtlCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.UnSelect);
            int _itemsCount = SelectedChatListVM.FilterItems.Count;
            // The WhatsApp entry is expected to exist in ThreePartDataTypeItems.
            var _dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsApp);
            if (_isAllSelectCtlCount == _itemsCount)
            {
                _dataModel.SelectedType = DataSelectedType.AllSelect;
            }
            else if (_isUnSelectCtlCount == _itemsCount)
            {
                _dataModel.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                _dataModel.SelectedType = DataSelectedType.PartSelect;
            }
            // Runs after the WhatsApp entry has its new state.
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectMsgCommand;

        public RelayCommand SelectMsgCommand
        {
            get
            {
                return (_selectMsgCommand) ?? (_selectMsgCommand = new RelayCommand(
                    SelectMsg,
                    (o) => { return o != null; }));
            }
        }

        /// <summary>
        /// 选中/取消选择 消息
        /// </summary>
        /// <param name="para"></param>
        private void SelectMsg(object para)
        {
            // The view passes the message under "context1" and its chat under "context2".
            var _parameters = para as Dictionary<string, object>;
            var _msg = _parameters["context1"] as MsgModel;
            var _chat = _parameters["context2"] as ChatVM;
            // Flips the message flag and stores the same value in the shared dictionary at the
            // message's UniqId.
            if (_msg.IsSelected)
            {
                _msg.IsSelected = false;
                Common.IMMessageCheckedStateDic[IMType.WhatsApp][_msg.UniqId] = false;
            }
            else
            {
                _msg.IsSelected = true;
                Common.IMMessageCheckedStateDic[IMType.WhatsApp][_msg.UniqId] = true;
            }
            var _datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsApp);
            // Recounts the chat on a background task: checked flags among the chat's non-notify
            // ids are compared with the stored non-notify count. With 5 messages, 0 checked gives
            // UnSelect, 3 gives PartSelect and 5 gives AllSelect.
            Task.Factory.StartNew(() => {
                var _msgIds = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(_chat.ChatId, typeof(WhatsAppMessageModel));
                var _messageCount = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(_chat.ChatId, typeof(WhatsAppMessageModel));
                var _selectondata = 0;
                foreach (var item in _msgIds)
                {
                    if (Common.IMMessageCheckedStateDic[IMType.WhatsApp][item])
                    {
                        _selectondata += 1;
                    }
                }
                if (_selectondata == 0)
                {
                    _chat.SelectedType = DataSelectedType.UnSelect;
                }
                else if (_selectondata == _messageCount)
                {
                    //选中
                    _chat.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    _chat.SelectedType = DataSelectedType.PartSelect;
                }

                int _isAllSelectCtlCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.AllSelect);
                int _isUnSelectCtlCount = SelectedChatListVM.FilterItems.Count(x => x.SelectedType == DataSelectedType.UnSelect);
                int _itemsCount = SelectedChatListVM.FilterItems.Count;
                // Same roll-up as in SelectData, but UnSelect is tested first, so an empty chat
                // list counts as UnSelect here.
                if ((_isUnSelectCtlCount) == _itemsCount)
                {
                    _datamodel.SelectedType = DataSelectedType.UnSelect;
                }
                else if (_isAllSelectCtlCount == _itemsCount)
                {
                    _datamodel.SelectedType = DataSelectedType.AllSelect;
                }
                else
                {
                    _datamodel.SelectedType = DataSelectedType.PartSelect;
                }
                Common.SelectAllSelecteCtlType();
            });
        }

        /// <summary>
        /// 筛选项
        /// </summary>
        private void InitFilterList()
        {
            // Calling this again clears and rebuilds the lists instead of adding duplicates.
            if (Instance.FiltersItems == null)
            {
                Instance.FiltersItems = new List<FilterModel>();
            }
            else
            {
                Instance.FiltersItems.Clear();
            }
            // Filter type codes "0", "1" and "2" are paired with localized names from the language
            // resources.
            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });

            // Both selected-filter properties start on the first entry, type "0".
            Instance.SelectedFilter = Instance.FiltersItems.First();
            Instance.SelectedFilterItem = FiltersItems.First();

            // The number filter list is created or emptied here and left with no entries.
            if (Instance.NumberFiltersItems == null)
            {
                Instance.NumberFiltersItems = new List<NumberFilterModel>();
            }
            else
            {
                Instance.NumberFiltersItems.Clear();
            }
        }
    }
}
