/*
 * Manages the messages screen: the full chat list, the subset shown, the filter choices, and the
 * selection marks that roll up into the Messages data-type item. Filter commands read the current
 * view filter, number filter and search key on the UI thread, clear the shown list, and hand the
 * work to a background task. That task builds the matching subset, then posts the new Items list
 * and the view swap to the WPF dispatcher, showing a no-result view when nothing matches.
 * Selection commands toggle a chat or a single message, then recount ChatsFileterList to set the
 * chat's and the Messages item's all, part or none state. The single instance is created lazily
 * and given its filter lists before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AppService.Component;
using static AppService.Component.Components;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Message;
using ICloudRecovery.Module.Views.Manager.Photo;
using log4net;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Message
{
    public class MessageVM : ViewModelBase
    {

		#region Singleton

		static MessageVM _instance;

		private static readonly object _lockObj = new object();

		/// <summary>
		/// Backup UUID for which _isRegistered was last computed; null forces a fresh lookup on the
		/// next read of IsRegistered.
		/// </summary>
		private string uuid;

		private bool _isRegistered;

		public static MessageVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new MessageVM();
                            // Runs after _instance is assigned, so the Instance reads inside
                            // InitFilterList get this object back instead of starting a second
                            // creation.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

		#endregion

		public bool HasDeleteData { get { return true; } }

		public bool CanPrintData { get { return true; } }

		public bool IsRegistered
		{
			get
			{
				// The registration limit is queried again only when the selected backup UUID
				// differs from the cached one. Example: cached "A", current "B" sets uuid to "B"
				// and flips the flag if the helper disagrees; a second read with "B" skips the
				// helper. No change notification is raised here.
				if (uuid != DataSelectVM.Instance.iTunesBackupUUID)
				{
					uuid = DataSelectVM.Instance.iTunesBackupUUID;
					if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
					{
						_isRegistered = !_isRegistered;
					}
				}
				return _isRegistered;
			}
			set
			{
				// Clearing uuid makes the next read ask the helper for the current backup, so a
				// set value lasts only until that read unless the helper agrees or the current
				// UUID is also null.
				uuid = null;
				if (_isRegistered == value) return;

				_isRegistered = value;
				RaisePropertyChanged("IsRegistered");
			}
		}

		public bool IsAnalysisCompleted { get; set; }

		public NumberFilterModel NumberSelectedFilter { get; set; }

		public List<FilterModel> FiltersItems { get; set; }

        public FilterModel SelectedFilterItem { get; set; }
		
		public List<NumberFilterModel> NumberFiltersItems { get; set; }

		/// <summary>
		/// Chats shown in the list; each filter run replaces this reference on the dispatcher
		/// rather than editing it, and the setter raises no change notification.
		/// </summary>
		public ObservableCollection<ChatModel> Items { get; set; } = new ObservableCollection<ChatModel>();

		/// <summary>
		/// Full set of chats that every filter and search reads from and that the selection
		/// roll-ups count over.
		/// </summary>
		public List<ChatModel> ChatsFileterList { get; set; } = new List<ChatModel>();

		string _searchKey = string.Empty;
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

		ChatModel _selectedChat;
		public ChatModel SelectedChat
		{
			get { return _selectedChat; }
			set
			{
				// Stores the chat without a change notification, then asks Common to scroll the
				// view to its end.
				_selectedChat = value;
				Common.ScrollToViewEnd();
			}
		}
		
		#region FilterCommand

		RelayCommand _selectionFilterCommand;
        /// <summary>
        /// CanExecute rejects a null argument; the command is built on first use and cached.
        /// </summary>
        public RelayCommand SelectionFilterCommand => _selectionFilterCommand ?? (_selectionFilterCommand 
			= new RelayCommand(SelectionFilter, o => o != null)); 

        private void SelectionFilter(object para)
        {
            var item = para as FilterModel;
            SelectedFilterItem = item;
            // Items is cleared before the guard, so the list empties even when the argument is
            // unusable or there are no chats.
            Items?.Clear();
            if (item == null || ChatsFileterList == null || ChatsFileterList.Count == 0) return;
            var filter = item.FilterType;
			// Filter values are read here, before the task starts, so the background run works on
			// a fixed snapshot even if the bound properties change meanwhile; NumberSelectedFilter
			// must already be set.
			var filterNumber = NumberSelectedFilter.FiterStr;
            var simFilterType = NumberSelectedFilter.FiterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() => 
			{
				OnSelectionFilter(filter, simFilterType, filterNumber, searchKey);
			}, 
			TaskCreationOptions.PreferFairness);

        }

		/// <summary>
		/// Synchronized locks on the instance, so this method and OnTextChangeFilter never run at
		/// the same time; a later request waits for the earlier one to finish.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void OnSelectionFilter(string filter, string simFilterType, string filterNumber, string searchKey)
		{
			// Exceptions thrown while building the queries are caught and ignored; code already
			// queued on the dispatcher, including deferred query enumeration, runs outside this
			// try.
			try
			{
				// Decides between the result view and the no-result view. If filter is not "0",
				// "1" or "2", no branch runs and count stays 0.
				var count = 0;
				if (string.IsNullOrEmpty(searchKey))
				{
					// simFilterType "0" applies no number test; filter "0" keeps all chats, "1"
					// only IsDeleted chats, "2" only the others.
					if (simFilterType == "0")
					{
						if (filter.Equals("0"))
						{
							count = ChatsFileterList.Count;
							// Items has to be replaced on the UI thread, so the assignment is
							// queued on the dispatcher.
							Application.Current.Dispatcher.InvokeAsync(() => 
							{
								Items = new ObservableCollection<ChatModel>(ChatsFileterList);
							});
						}
						else if (filter.Equals("1"))
						{
							// Where is deferred, so the query runs once here for the count and
							// again inside the dispatcher lambda when the collection is built.
							var tempItems = ChatsFileterList.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() => 
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = ChatsFileterList.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
					else
					{
						// A chat passes the number filter when any of its messages has a
						// belong_number containing filterNumber as a substring; for example "12"
						// matches "0123".
						var datas = ChatsFileterList.Where(x => x.Data.messages.Any(y => y.belong_number.Contains(filterNumber)));
						if (filter.Equals("0"))
						{
							count = datas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(datas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = datas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = datas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() => 
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
				}
				else 
				{
					// A chat matches if any one field contains the key. Room name, message number,
					// send_date and text, and member first, last, phone and service are compared
					// lower-cased. The date's ToString is checked against the lower-cased key and
					// SendTime against the key as typed, so those two do not ignore case.
					var datas = ChatsFileterList.Where(x => x.Data.room_name.ToLower().Contains(searchKey.ToLower() ) ||
															x.Data.messages.Any(y => y.belong_number.ToLower().Contains(searchKey.ToLower()) || y.date.ToString().Contains(searchKey.ToLower()) || y.send_date.ToLower().Contains(searchKey.ToLower()) || y.text.ToLower().Contains(searchKey.ToLower()))
															|| x.Data.members.Any(y => y.first.ToLower().Contains(searchKey.ToLower()) || y.last.ToLower().Contains(searchKey.ToLower()) || y.phone_number.ToLower().Contains(searchKey.ToLower()) || y.service.ToLower().Contains(searchKey.ToLower()))
															|| x.Messages.Any(y => y.SendTime.Contains(searchKey)));
					if (simFilterType == "0")
					{
						if (filter.Equals("0"))
						{
							count = datas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(datas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = datas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = datas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
					else
					{
						// With both a search key and a number filter, a chat must match the search
						// and also have a message whose belong_number contains the filter number.
						var exateDatas = datas.Where(x => x.Data.messages.Any(y => y.belong_number.Contains(filterNumber)));
						if (filter.Equals("0"))
						{
							count = exateDatas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(exateDatas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = exateDatas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = exateDatas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
				}

				// Queued after the Items assignment at the same default priority, so by the time
				// the view is swapped Items has already been replaced.
				Application.Current.Dispatcher.InvokeAsync(() => 
				{
					if (count == 0)
					{
						// A count of 0 covers both an empty match and an unrecognised filter
						// value.
						DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
						return;
					}
					DataManageVM.Instance.SelectedDataTypeView = new MessageView();
				});
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Filter

		RelayCommand _selectNumberFilterCommand;
        public RelayCommand SelectNumberFilterCommand => _selectNumberFilterCommand ?? (_selectNumberFilterCommand 
			= new RelayCommand(SelectNumberFilter));

        /// <summary>
        /// No CanExecute predicate is given, so any argument reaches the guard; a
        /// non-NumberFilterModel just leaves Items cleared.
        /// </summary>
        private void SelectNumberFilter(object para)
        {
            var item = para as NumberFilterModel;
            Items?.Clear();
            if (item == null || ChatsFileterList == null || ChatsFileterList.Count == 0) return;

			// The view filter comes from SelectedFilterItem and the number filter from the
			// argument; NumberSelectedFilter is neither read nor updated here.
			var filter = SelectedFilterItem.FilterType;
			var filterNumber = item.FiterStr;
			var simFilterType = item.FiterType;
			var searchKey = SearchKey;
			Task.Factory.StartNew(() => {
				OnSelectionFilter(filter, simFilterType, filterNumber, searchKey);
			}, TaskCreationOptions.PreferFairness);
        }

		RelayCommand _textChangeFilterCommand;
		public RelayCommand TextChangeFilterCommand => _textChangeFilterCommand ?? (_textChangeFilterCommand
			= new RelayCommand(TextChangeFilter, o => o != null));

		/// <summary>
		/// Same snapshot-then-task pattern as SelectionFilter, but it does not set
		/// SelectedFilterItem and runs OnTextChangeFilter, which also picks a chat to open.
		/// </summary>
		private void TextChangeFilter(object para)
		{
			var item = para as FilterModel;
			Items?.Clear();
			if (item == null || ChatsFileterList == null || ChatsFileterList.Count == 0) return;

			var filter = item.FilterType;
			var filterNumber = NumberSelectedFilter.FiterStr;
			var simFilterType = NumberSelectedFilter.FiterType;
			var searchKey = SearchKey;
			Task.Factory.StartNew(() => {
				OnTextChangeFilter(filter, simFilterType, filterNumber, searchKey);
			}, TaskCreationOptions.PreferFairness);

		}

		/// <summary>
		/// Builds Items by the same rules as OnSelectionFilter; only the final dispatcher step
		/// differs.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void OnTextChangeFilter(string filter, string simFilterType, string filterNumber, string searchKey)
		{
			try
			{
				var count = 0;
				if (string.IsNullOrEmpty(searchKey))
				{
					if (simFilterType == "0")
					{
						if (filter.Equals("0"))
						{
							count = ChatsFileterList.Count;
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(ChatsFileterList);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = ChatsFileterList.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = ChatsFileterList.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
					else
					{
						var datas = ChatsFileterList.Where(x => x.Data.messages.Any(y => y.belong_number.Contains(filterNumber)));
						if (filter.Equals("0"))
						{
							count = datas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(datas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = datas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = datas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
				}
				else
				{
					var datas = ChatsFileterList.Where(x => x.Data.room_name.ToLower().Contains(searchKey.ToLower()) ||
															x.Data.messages.Any(y => y.belong_number.ToLower().Contains(searchKey.ToLower()) || y.date.ToString().Contains(searchKey.ToLower()) || y.send_date.ToLower().Contains(searchKey.ToLower()) || y.text.ToLower().Contains(searchKey.ToLower()))
															|| x.Data.members.Any(y => y.first.ToLower().Contains(searchKey.ToLower()) || y.last.ToLower().Contains(searchKey.ToLower()) || y.phone_number.ToLower().Contains(searchKey.ToLower()) || y.service.ToLower().Contains(searchKey.ToLower()))
															|| x.Messages.Any(y => y.SendTime.Contains(searchKey)));
					if (simFilterType == "0")
					{
						if (filter.Equals("0"))
						{
							count = datas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(datas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = datas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = datas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
					else
					{
						var exateDatas = datas.Where(x => x.Data.messages.Any(y => y.belong_number.Contains(filterNumber)));
						if (filter.Equals("0"))
						{
							count = exateDatas.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(exateDatas);
							});
						}
						else if (filter.Equals("1"))
						{
							var tempItems = exateDatas.Where(x => x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
						else if (filter.Equals("2"))
						{
							var tempItems = exateDatas.Where(x => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(() =>
							{
								Items = new ObservableCollection<ChatModel>(tempItems);
							});
						}
					}
				}

				Application.Current.Dispatcher.InvokeAsync(() =>
				{
					if (count == 0)
					{
						DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
						return;
					}

					// Reads the Items already replaced by the earlier queued callback. A deleted
					// chat with the newest LastMsgTime is preferred; otherwise the newest chat
					// overall is chosen. Example: shown A (deleted, 10:00) and B (kept, 11:00)
					// selects A.
					var users = Items.Where(x=>x.IsDeleted);
					if (users.Count() > 0)
					{
						Instance.SelectedChat = users.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
					}
					else
					{
						Instance.SelectedChat = Items.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
					}
					
					DataManageVM.Instance.SelectedDataTypeView = new MessageView();
				});
			}
			catch (Exception)
			{
			}
		}

		RelayCommand _clearSearchKeyCommand;
        public RelayCommand ClearSearchKeyCommand => _clearSearchKeyCommand ?? (_clearSearchKeyCommand 
			= new RelayCommand(ClearSearchKey));

        private void ClearSearchKey(object para)
        {  
            // Only resets the text and raises its change notification; no filter is run here.
            SearchKey = string.Empty;
        }
		#endregion

		#region Command

		RelayCommand _leftDownSelectCommand;
		public RelayCommand LeftDownSelectCommand => _leftDownSelectCommand ?? (_leftDownSelectCommand
			= new RelayCommand(SelectData)); 

        /// <summary>
        /// Toggles a whole chat: AllSelect becomes UnSelect, while UnSelect or PartSelect becomes
        /// AllSelect, and every message is set to match. Precondition: the argument is a ChatModel.
        /// </summary>
        private void SelectData(object para)
        {
            var chatItem = para as ChatModel;
            if (chatItem.SelectedType == DataSelectedType.AllSelect)
            {
                chatItem.SelectedType = DataSelectedType.UnSelect;
                chatItem.Messages.ToList().ForEach(x =>
                {
                    x.IsSelected = false;
                });
            }
            else
            {
                chatItem.SelectedType = DataSelectedType.AllSelect;
                chatItem.Messages.ToList().ForEach(x =>
                {
                    x.IsSelected = true;
                });
            }

            // The roll-up counts over ChatsFileterList, not Items, so chats hidden by the current
            // filter still count. No chat selected gives UnSelect, every chat selected gives
            // AllSelect, mixed gives PartSelect; an empty list gives UnSelect because the
            // unselected test comes first.
            var selItemCount = Instance.ChatsFileterList.Count(x => x.SelectedType == DataSelectedType.AllSelect);
            var unSelItemCount = Instance.ChatsFileterList.Count(x => x.SelectedType == DataSelectedType.UnSelect);
            var itemCount = Instance.ChatsFileterList.Count;

            // Precondition: DataTypeItems holds an entry whose SwitchType is Messages.
            var titem = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messages);
            if (unSelItemCount == itemCount)
                titem.SelectedType = DataSelectedType.UnSelect;
            else if (selItemCount == itemCount)
                titem.SelectedType = DataSelectedType.AllSelect;
            else
                titem.SelectedType = DataSelectedType.PartSelect;

            Common.SelectAllSelecteCtlType();
        }

		RelayCommand _selectMsgCommand;
		public RelayCommand SelectMsgCommand => _selectMsgCommand ?? (_selectMsgCommand
			= new RelayCommand(SelectMsg, o => o != null));

		private void SelectMsg(object para)
		{
			// Precondition: the argument is a dictionary holding the message under "context1" and
			// its chat under "context2".
			Dictionary<string, object> dic = para as Dictionary<string, object>;
			var messageItem = dic["context1"] as MessageModel;
			var chatItem = dic["context2"] as ChatModel;
			if (messageItem.IsSelected) messageItem.IsSelected = false;
			else messageItem.IsSelected = true;

			var allTempItem = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messages);
			// Notify messages are left out of the counts, so a chat with its one text message
			// selected and its notifications unselected is AllSelect. A chat with only Notify
			// messages counts 0 == 0 and becomes AllSelect.
			var selMsgCount = chatItem.Messages.Where(x => x.MsgType != MessageContentType.Notify).Count(x => x.IsSelected == true);
			var unSelMsgCount = chatItem.Messages.Where(x => x.MsgType != MessageContentType.Notify).Count(x => x.IsSelected == false);
			var msgCount = chatItem.Messages.Where(x=>x.MsgType != MessageContentType.Notify).Count();

			if (selMsgCount == msgCount)
				chatItem.SelectedType = DataSelectedType.AllSelect;
			else if (unSelMsgCount == msgCount)
				chatItem.SelectedType = DataSelectedType.UnSelect;
			else
				chatItem.SelectedType = DataSelectedType.PartSelect;

			var selItemCount = Instance.ChatsFileterList.Count(x => x.SelectedType == DataSelectedType.AllSelect);
			var itemCount = Instance.ChatsFileterList.Count;
			var unSelItemCount = Instance.ChatsFileterList.Count(x => x.SelectedType == DataSelectedType.UnSelect);
			// Same roll-up as SelectData, but here the all-selected test comes first, so an empty
			// ChatsFileterList gives AllSelect.
			if (selItemCount == itemCount)
				allTempItem.SelectedType = DataSelectedType.AllSelect;
			else if (unSelItemCount == itemCount)
				allTempItem.SelectedType = DataSelectedType.UnSelect;
			else
				allTempItem.SelectedType = DataSelectedType.PartSelect;

			Common.SelectAllSelecteCtlType();
		}


		#endregion

		/// <summary>
		/// 初始化筛选项
		/// </summary>
		private void InitFilterList()
        {
            #region Filter
            // Reads go through Instance, which during creation already returns this object.
            // Existing lists are cleared and reused instead of replaced.
            if (Instance.FiltersItems == null) Instance.FiltersItems = new List<FilterModel>();
            else Instance.FiltersItems.Clear();

            // The FilterType strings "0", "1" and "2" are the values the filter methods branch on:
            // all chats, deleted only, existing only.
            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "0",
                FilterName = LanSer.GetString("ICR_ListView_filter_ShowAll")
            });

            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "1",
                FilterName = LanSer.GetString("ICR_ListView_filter_ShowDeleted")
            });

            Instance.FiltersItems.Add(new FilterModel()
            {
                FilterType = "2",
                FilterName = LanSer.GetString("ICR_ListView_filter_ShowExisted")
            });

            // Defaults the view filter to show-all; SelectNumberFilter reads SelectedFilterItem,
            // so it needs this value.
            Instance.SelectedFilterItem = FiltersItems.First();

            if (Instance.NumberFiltersItems == null) Instance.NumberFiltersItems = new List<NumberFilterModel>();
            else Instance.NumberFiltersItems.Clear();

            // Only the "0" number filter is created here. FiterType "0" makes the filter methods
            // skip the number test, so this FiterStr, a display label, is never used as a number
            // to match.
            Instance.NumberFiltersItems.Add(new NumberFilterModel()
            {
                FiterType = "0",
                FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone")
            });

			// Default number filter; SelectionFilter and TextChangeFilter read it, so it must be
			// set before they run.
			Instance.NumberSelectedFilter = NumberFiltersItems.First();
            #endregion
        }
        
    }

}
