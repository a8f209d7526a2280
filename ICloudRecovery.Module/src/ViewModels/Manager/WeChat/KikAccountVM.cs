/*
 * Backs the Kik view of recovered chats as a lazily created singleton. It filters each account's
 * chats by deleted state and search text, and tracks which messages are checked. The account and
 * filter commands capture the current filter code, account code and search key on the UI thread.
 * They then run a filter on a background task, which pushes the new chat collection and the result
 * view back through the dispatcher. Selection commands write check states into the shared
 * Common.IMMessageCheckedStateDic under IMType.Kik. They then recompute a tri-state for the chat
 * and for the Kik entry in DataManageVM.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Kik;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;
namespace ICloudRecovery.Module.ViewModels.Manager.WeChat
{
	public class KikAccountVM : ViewModelBase
	{
		/// <summary>
		/// Single shared instance, created under double-checked locking on _lockObj and filled with
		/// the filter list on first access.
		/// </summary>
		private static KikAccountVM _instance;

		private static readonly object _lockObj = new object();

		/// <summary>
		/// Backup UUID whose registration result is held in _isRegistered; null forces a fresh
		/// lookup on the next read.
		/// </summary>
		private string uuid;

		private bool _isRegistered;

		private bool _isShowBusyAnimation;

		private RelayCommand _selectionFilterCommand;

		private RelayCommand _selectNumberFilterCommand;

		private string _searchKey = string.Empty;

		private RelayCommand _textChangeFilterCommand;

		private RelayCommand _clearSearchKeyCommand;

		private RelayCommand _leftDownSelectCommand;

		private RelayCommand _selectMsgCommand;

		public static KikAccountVM Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_lockObj)
					{
						if (_instance == null)
						{
							_instance = new KikAccountVM();
							// _instance is assigned before this call, so the Instance reads inside
							// InitFilterList return this object instead of entering construction
							// again.
							_instance.InitFilterList();
						}
					}
				}
				return _instance;
			}
		}

		public bool HasDeleteData => false;

		public bool CanPrintData => true;

		public bool IsRegistered
		{
			// Backup-restore mode always counts as registered. Otherwise the helper is asked only
			// when the selected backup UUID differs from the cached one. For example, switching
			// from backup A to backup B triggers one isRegDeviceLimit lookup for B, and later
			// reads while B stays selected return the cached flag.
			get
			{
				if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
				{
					return true;
				}
				if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
				{
					return _isRegistered;
				}
				uuid = DataSelectVM.Instance.iTunesBackupUUID;
				// Flipping only on a mismatch leaves _isRegistered equal to the helper result for
				// the new uuid.
				if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
				{
					_isRegistered = !_isRegistered;
				}
				return _isRegistered;
			}
			set
			{
				// Clearing uuid means the next read outside backup-restore mode re-queries the
				// helper, so the value set here can be replaced by the helper's answer.
				uuid = null;
				if (_isRegistered != value)
				{
					_isRegistered = value;
					RaisePropertyChanged("IsRegistered");
				}
			}
		}

		public bool IsAnalysisCompleted
		{
			get;
			set;
		}

		public ChatListVM SelectedChatListVM
		{
			get;
			set;
		}

		public ChatVM SelectedChat
		{
			get;
			set;
		}

		public ObservableCollection<ChatListVM> AccountItems
		{
			get;
			protected set;
		} = new ObservableCollection<ChatListVM>();


		public List<ChatListVM> AccountFileterList
		{
			get;
			set;
		} = new List<ChatListVM>();


		public List<FilterModel> FiltersItems
		{
			get;
			set;
		}

		public FilterModel SelectedFilterItem
		{
			get;
			set;
		}

		public List<NumberFilterModel> NumberFiltersItems
		{
			get;
			set;
		}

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

		public FilterModel SelectedFilter
		{
			get;
			set;
		}

		public NumberFilterModel NumberSelectedFilter
		{
			get;
			set;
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
				RaisePropertyChanged("IsShowBusyAnimation");
			}
		}

		public RelayCommand SelectionFilterCommand
		{
			get
			{
				if (_selectionFilterCommand == null)
				{
					// Lazily built; it can run only with a non-null parameter, which
					// SelectionFilter expects to be a FilterModel.
					_selectionFilterCommand = new RelayCommand(SelectionFilter, (object o) => o != null);
				}
				return _selectionFilterCommand;
			}
		}

		public RelayCommand SelectNumberFilterCommand
		{
			get
			{
				if (_selectNumberFilterCommand == null)
				{
					// No can-execute check; SelectNumberFilter still clears the current list when
					// the parameter is not a NumberFilterModel.
					_selectNumberFilterCommand = new RelayCommand(SelectNumberFilter, null);
				}
				return _selectNumberFilterCommand;
			}
		}

		public RelayCommand TextChangeFilterCommand
		{
			get
			{
				if (_textChangeFilterCommand == null)
				{
					_textChangeFilterCommand = new RelayCommand(TextChangeFilter, (object o) => o != null);
				}
				return _textChangeFilterCommand;
			}
		}

		public RelayCommand ClearSearchKeyCommand
		{
			get
			{
				if (_clearSearchKeyCommand == null)
				{
					_clearSearchKeyCommand = new RelayCommand(ClearSearchKey, null);
				}
				return _clearSearchKeyCommand;
			}
		}

		public RelayCommand LeftDownSelectCommand
		{
			get
			{
				if (_leftDownSelectCommand == null)
				{
					_leftDownSelectCommand = new RelayCommand(SelectData, null);
				}
				return _leftDownSelectCommand;
			}
		}

		public RelayCommand SelectMsgCommand
		{
			get
			{
				if (_selectMsgCommand == null)
				{
					_selectMsgCommand = new RelayCommand(SelectMsg, (object o) => o != null);
				}
				return _selectMsgCommand;
			}
		}

		private void SelectionFilter(object para)
		{
			// Filtering is ignored while a scan is still in progress.
			if (!ScanResultType.Scanning.Equals(DataManageVM.Instance.ScanResult))
			{
				FilterModel filterModel = para as FilterModel;
				Instance.SelectedFilter = filterModel;
				if (filterModel != null)
				{
					string filter = filterModel.FilterType;
					// The account is found by matching its UniqueIdentifyCode to the selected
					// number filter's SearchCode; with no match, SelectedChatListVM becomes null
					// and the filter shows the no-result view.
					string filterNumber = NumberSelectedFilter.SearchCode;
					SelectedChatListVM = AccountItems.FirstOrDefault((ChatListVM x) => x.UniqueIdentifyCode.Equals(filterNumber));
					SelectedChatListVM?.Items?.Clear();
					// The search key is copied here so the background task works on the value from
					// the moment of the click.
					string searchKey = SearchKey;
					// Changing the deleted/existing filter goes through the database-backed search
					// in OnTextChangeFilter.
					Task.Factory.StartNew(delegate
					{
						OnTextChangeFilter(filter, filterNumber, searchKey);
					}, TaskCreationOptions.PreferFairness);
				}
			}
		}

		private void SelectNumberFilter(object para)
		{
			if (!ScanResultType.Scanning.Equals(DataManageVM.Instance.ScanResult))
			{
				NumberFilterModel numberFilterModel = para as NumberFilterModel;
				// Clears the previous account's list, if any, before switching.
				SelectedChatListVM?.Items?.Clear();
				if (numberFilterModel != null)
				{
					// Unlike SelectionFilter, switching accounts runs the in-memory search in
					// OnSelectionFilter and does not pass the account code along; the task reads
					// SelectedChatListVM as set just above.
					string filter = SelectedFilter.FilterType;
					string filterNumber = numberFilterModel.SearchCode;
					SelectedChatListVM = AccountItems.FirstOrDefault((ChatListVM x) => x.UniqueIdentifyCode.Equals(filterNumber));
					string searchKey = SearchKey;
					Task.Factory.StartNew(delegate
					{
						OnSelectionFilter(filter, searchKey);
					}, TaskCreationOptions.PreferFairness);
				}
			}
		}

		/// <summary>
		/// Synchronized locks on this instance, so overlapping background runs of this method and
		/// OnTextChangeFilter execute one at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void OnSelectionFilter(string filter, string searchKey)
		{
			try
			{
				// Runs only when Common.IsNeedExecuteSearch is set and an account list was found;
				// otherwise nothing changes.
				if (Common.IsNeedExecuteSearch && SelectedChatListVM != null)
				{
					DataModel dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.Kik);
					if (dataModel != null)
					{
						// The Kik type count shows the account's full chat total, before any
						// deleted or search filter.
						dataModel.TypeDataCount = SelectedChatListVM.FilterItems.Count;
					}
					int count = 0;
					if (string.IsNullOrEmpty(searchKey))
					{
						// Filter codes come from InitFilterList: "0" shows every chat, "1" only
						// deleted chats and "2" only existing ones. Any other code leaves count at
						// 0.
						if (filter.Equals("0"))
						{
							count = SelectedChatListVM.FilterItems.Count;
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								// Items is replaced on the UI thread, while the count has already
								// been taken on this background thread.
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
							});
						}
						else if (filter.Equals("1"))
						{
							// The query is deferred, so it runs twice: once for the count here and
							// again when the dispatcher builds the collection.
							IEnumerable<ChatVM> tempItems2 = SelectedChatListVM.FilterItems.Where((ChatVM x) => x.IsDeleted);
							count = tempItems2.Count();
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems2);
							});
						}
						else if (filter.Equals("2"))
						{
							IEnumerable<ChatVM> tempItems = SelectedChatListVM.FilterItems.Where((ChatVM x) => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems);
							});
						}
					}
					else
					{
						// A chat matches when its display name contains the key, ignoring case, or
						// when any message's time, contact name, media backup path, subtitle, text
						// or title contains it. The last check is against the message time parsed
						// and reformatted. For example, the key "john" matches a chat named "John
						// Doe" without any message being checked.
						IEnumerable<ChatVM> datas = SelectedChatListVM.FilterItems.Where(delegate(ChatVM x)
						{
							if (!x.DisplayName.ToLower().Contains(searchKey.ToLower()))
							{
								List<StructWechatMessage> messages = x.Data.messages;
								if (!messages.Any((StructWechatMessage y) => y.data_time.Contains(searchKey.ToLower())))
								{
									List<StructWechatMessage> messages2 = x.Data.messages;
									if (!messages2.Any((StructWechatMessage y) => y.contact_name.ToLower().Contains(searchKey.ToLower())))
									{
										List<StructWechatMessage> messages3 = x.Data.messages;
										if (!messages3.Any((StructWechatMessage y) => y.data_time.ToLower().Contains(searchKey.ToLower())))
										{
											List<StructWechatMessage> messages4 = x.Data.messages;
											if (!messages4.Any((StructWechatMessage y) => y.media_backup.ToLower().Contains(searchKey.ToLower())))
											{
												List<StructWechatMessage> messages5 = x.Data.messages;
												if (!messages5.Any((StructWechatMessage y) => y.sub_title.ToLower().Contains(searchKey.ToLower())))
												{
													List<StructWechatMessage> messages6 = x.Data.messages;
													if (!messages6.Any((StructWechatMessage y) => y.text.ToLower().Contains(searchKey.ToLower())))
													{
														List<StructWechatMessage> messages7 = x.Data.messages;
														if (!messages7.Any((StructWechatMessage y) => y.title.ToLower().Contains(searchKey.ToLower())))
														{
															List<StructWechatMessage> messages8 = x.Data.messages;
															// The time is parsed with invariant culture; a parse
															// exception reaches the catch below, which ends this
															// run without updating the view.
															if (!messages8.Any((StructWechatMessage y) => Convert.ToDateTime(y.data_time, System.Globalization.DateTimeFormatInfo.InvariantInfo).ToStr().Contains(searchKey)))
															{
																return false;
															}
														}
													}
												}
											}
										}
									}
								}
							}
							return true;
						});
						if (filter.Equals("0"))
						{
							count = datas.Count();
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(datas);
							});
						}
						else if (filter.Equals("1"))
						{
							IEnumerable<ChatVM> tempItems2 = datas.Where((ChatVM x) => x.IsDeleted);
							count = tempItems2.Count();
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems2);
							});
						}
						else if (filter.Equals("2"))
						{
							IEnumerable<ChatVM> tempItems = datas.Where((ChatVM x) => !x.IsDeleted);
							count = tempItems.Count();
							Application.Current.Dispatcher.InvokeAsync(delegate
							{
								SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems);
							});
						}
					}
					// A zero count swaps in the no-result view bound to this view model; any other
					// count shows the Kik chat view.
					Application.Current.Dispatcher.InvokeAsync(delegate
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
							DataManageVM.Instance.SelectedDataTypeView = new KikView();
						}
					});
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Unlike the other filter commands, this one runs even during a scan.
		/// </summary>
		private void TextChangeFilter(object para)
		{
			FilterModel filterModel = para as FilterModel;
			if (filterModel != null)
			{
				string filter = filterModel.FilterType;
				string filterNumber = NumberSelectedFilter.SearchCode;
				SelectedChatListVM = AccountItems.FirstOrDefault((ChatListVM x) => x.UniqueIdentifyCode.Equals(filterNumber));
				SelectedChatListVM?.Items?.Clear();
				string searchKey = SearchKey;
				Task.Factory.StartNew(delegate
				{
					OnTextChangeFilter(filter, filterNumber, searchKey);
				}, TaskCreationOptions.PreferFairness);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void OnTextChangeFilter(string filter, string filterNumber, string searchKey)
		{
			int count = 0;
			// No account list: count stays 0 and the no-result view is shown.
			if (SelectedChatListVM == null)
			{
				// No account list: count stays 0 and the no-result view is shown.
			}
			else if (string.IsNullOrEmpty(searchKey))
			{
				if (filter.Equals("0"))
				{
					count = SelectedChatListVM.FilterItems.Count;
					// Here Items is assigned directly on the background thread, while the other
					// branches go through the dispatcher.
					SelectedChatListVM.Items = new ObservableCollection<ChatVM>(SelectedChatListVM.FilterItems);
				}
				else if (filter.Equals("1"))
				{
					IEnumerable<ChatVM> tempItems2 = SelectedChatListVM.FilterItems.Where((ChatVM x) => x.IsDeleted);
					count = tempItems2.Count();
					Application.Current.Dispatcher.InvokeAsync(delegate
					{
						SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems2);
					});
				}
				else if (filter.Equals("2"))
				{
					IEnumerable<ChatVM> tempItems = SelectedChatListVM.FilterItems.Where((ChatVM x) => !x.IsDeleted);
					count = tempItems.Count();
					Application.Current.Dispatcher.InvokeAsync(delegate
					{
						SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems);
					});
				}
			}
			else
			{
				// With a key, matching chat ids come from the message database for the Kik message
				// type. Ids of chats whose display name contains the key, ignoring case, are added
				// to them. A chat found by both gets a duplicate id, which Contains below
				// tolerates.
				List<string> chatids = SqliteDBHelper.Instance.GetChatIdsBySearchKey(searchKey, typeof(KikMessageModel));
				List<string> temp = (from x in SelectedChatListVM.FilterItems.Where((ChatVM x) => x.DisplayName.ToLower().Contains(searchKey.ToLower()))
				select x.ChatId).ToList();
				if (temp?.Count > 0)
				{
					chatids.AddRange(temp);
				}
				// When neither source nor the time matches, count stays 0 and the no-result view is
				// shown.
				if (chatids != null)
				{
					// A chat is kept when its id was matched or its last message time, as text,
					// contains the key, case-sensitively. For example, the key "2021" keeps a chat
					// whose last message time string includes 2021 even if no text matched.
					IEnumerable<ChatVM> datas = from x in SelectedChatListVM.FilterItems
					where chatids.Contains(x.ChatId) || x.LastMsgTime.ToStr().Contains(searchKey)
					select x;
					if (filter.Equals("0"))
					{
						count = datas.Count();
						Application.Current.Dispatcher.InvokeAsync(delegate
						{
							SelectedChatListVM.Items = new ObservableCollection<ChatVM>(datas);
						});
					}
					else if (filter.Equals("1"))
					{
						IEnumerable<ChatVM> tempItems2 = datas.Where((ChatVM x) => x.IsDeleted);
						count = tempItems2.Count();
						Application.Current.Dispatcher.InvokeAsync(delegate
						{
							SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems2);
						});
					}
					else if (filter.Equals("2"))
					{
						IEnumerable<ChatVM> tempItems = datas.Where((ChatVM x) => !x.IsDeleted);
						count = tempItems.Count();
						Application.Current.Dispatcher.InvokeAsync(delegate
						{
							SelectedChatListVM.Items = new ObservableCollection<ChatVM>(tempItems);
						});
					}
				}
			}
			// Invoke blocks until the view is switched, so the synchronized lock is held until the
			// UI has the new view.
			Application.Current.Dispatcher.Invoke(delegate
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
					DataManageVM.Instance.SelectedDataTypeView = new KikView();
				}
			});
		}

		private void ClearSearchKey(object para)
		{
			// Clearing the key only updates the bound text; no filter is run from here.
			SearchKey = string.Empty;
		}

		private void SelectData(object para)
		{
			ChatVM model = para as ChatVM;
			// A fully selected chat becomes unselected; an unselected or partly selected chat
			// becomes fully selected. Notify messages are left as they are.
			if (model.SelectedType == DataSelectedType.AllSelect)
			{
				model.SelectedType = DataSelectedType.UnSelect;
				model.Messages.Where((MsgModel x) => x.MessageType != MsgType.Notify).ToList().ForEach(delegate(MsgModel x)
				{
					x.IsSelected = false;
				});
			}
			else
			{
				model.SelectedType = DataSelectedType.AllSelect;
				model.Messages.Where((MsgModel x) => x.MessageType != MsgType.Notify).ToList().ForEach(delegate(MsgModel x)
				{
					x.IsSelected = true;
				});
			}
			// The shared checked-state dictionary is updated for every non-notify message id of
			// the chat in the database, not only the loaded Messages. The task reads SelectedType
			// when it runs.
			Task.Factory.StartNew(delegate
			{
				foreach (int item in SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(model.ChatId, typeof(KikMessageModel)))
				{
					if (model.SelectedType == DataSelectedType.AllSelect)
					{
						Common.IMMessageCheckedStateDic[IMType.Kik][item] = true;
					}
					else
					{
						Common.IMMessageCheckedStateDic[IMType.Kik][item] = false;
					}
				}
			});
			// Despite its name, unselectCount counts accounts whose every chat is fully selected,
			// and selectCount counts accounts whose every chat is unselected. An account with no
			// chats counts in both.
			int unselectCount = Instance.AccountFileterList.Count((ChatListVM x) => x.FilterItems.Count == x.FilterItems.Count((ChatVM y) => y.SelectedType == DataSelectedType.AllSelect));
			int selectCount = Instance.AccountFileterList.Count((ChatListVM x) => x.FilterItems.Count == x.FilterItems.Count((ChatVM y) => y.SelectedType == DataSelectedType.UnSelect));
			int totalCount = Instance.AccountFileterList.Count;
			DataModel dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.Kik);
			// For example, with 3 accounts where 1 has all chats selected and 2 have none, neither
			// count reaches 3, so the Kik entry becomes PartSelect. With no accounts at all, 0
			// equals 0 and the result is UnSelect.
			if (totalCount == selectCount)
			{
				dataModel.SelectedType = DataSelectedType.UnSelect;
			}
			else if (totalCount == unselectCount)
			{
				dataModel.SelectedType = DataSelectedType.AllSelect;
			}
			else
			{
				dataModel.SelectedType = DataSelectedType.PartSelect;
			}
			// Lets the global select-all control reflect the updated Kik state.
			Common.SelectAllSelecteCtlType();
		}

		private void SelectMsg(object para)
		{
			// The parameter must be a dictionary carrying the message under "context1" and its
			// chat under "context2".
			Dictionary<string, object> dic = para as Dictionary<string, object>;
			MsgModel msg = dic["context1"] as MsgModel;
			ChatVM chat = dic["context2"] as ChatVM;
			if (msg.IsSelected)
			{
				msg.IsSelected = false;
				// The check state is stored by the message's UniqId, the same key the chat-level
				// toggle writes from database ids.
				Common.IMMessageCheckedStateDic[IMType.Kik][msg.UniqId] = false;
			}
			else
			{
				msg.IsSelected = true;
				Common.IMMessageCheckedStateDic[IMType.Kik][msg.UniqId] = true;
			}
			DataModel datamodel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.Kik);
			Task.Factory.StartNew(delegate
			{
				// The chat's state is rebuilt from the shared dictionary and the database message
				// list. For example, 4 checked out of 10 non-notify messages gives PartSelect, 0
				// gives UnSelect and 10 gives AllSelect.
				List<int> list = SqliteDBHelper.Instance.GetMsgIdsIgnorNotifyByChatId(chat.ChatId, typeof(KikMessageModel));
				int allcount = SqliteDBHelper.Instance.GetMessageCountIgnorNotify(chat.ChatId, typeof(KikMessageModel));
				int realcount = 0;
				foreach (int item in list)
				{
					// The indexer expects an entry for every listed id in the Kik dictionary.
					if (Common.IMMessageCheckedStateDic[IMType.Kik][item])
					{
						realcount++;
					}
				}
				int unselectCount;
				int selectCount;
				int totalCount;
				if (realcount == 0)
				{
					chat.SelectedType = DataSelectedType.UnSelect;
				}
				else if (realcount == allcount)
				{
					chat.SelectedType = DataSelectedType.AllSelect;
				}
				else
				{
					chat.SelectedType = DataSelectedType.PartSelect;
				}
				// Same account-level tally as in SelectData: the first count is of fully selected
				// accounts, the second of fully unselected ones.
				unselectCount = Instance.AccountFileterList.Count((ChatListVM x) => x.FilterItems.Count == x.FilterItems.Count((ChatVM y) => y.SelectedType == DataSelectedType.AllSelect));
				selectCount = Instance.AccountFileterList.Count((ChatListVM x) => x.FilterItems.Count == x.FilterItems.Count((ChatVM y) => y.SelectedType == DataSelectedType.UnSelect));
				totalCount = Instance.AccountFileterList.Count;
				if (totalCount == selectCount)
				{
					datamodel.SelectedType = DataSelectedType.UnSelect;
				}
				else if (totalCount == unselectCount)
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
		/// Rebuilds the three deleted-state filters whose codes "0", "1" and "2" the filter methods
		/// branch on, with labels from localized strings. Show All becomes the default selection,
		/// and the account filter list is left empty.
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
			// SelectedFilter drives filtering, while SelectedFilterItem holds the same first
			// entry.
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
	}
}
