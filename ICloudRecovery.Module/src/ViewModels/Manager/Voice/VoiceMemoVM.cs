/*
 * Backs the voice memo list. It holds the full set of memo items, the filtered subset shown in the
 * view, the filter choices and the search text, and it keeps their selection state in step with
 * the VoiceMemos entry of DataManageVM. Filtering runs on a background task that reads
 * VoiceMemoFilterList, then marshals the new Items collection and the choice between the list view
 * and the no-result view back to the UI dispatcher. Selection commands toggle IsSelected on items
 * and then recompute a three-state value (all, part, none), which is copied to both this view
 * model and the shared data-type entry. The single instance is created lazily and fills its filter
 * list on first access.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Voice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Voice
{
	public class VoiceMemoVM : ViewModelBase
	{
		private static VoiceMemoVM _instance;

		/// <summary>
		/// Backup UUID for which _isRegistered was last computed. Null forces a fresh check on the
		/// next read.
		/// </summary>
		private string uuid;

		private bool _isRegistered;

		/// <summary>
		/// Double-checked creation: the outer test skips the lock once the instance exists, and the
		/// inner test stops a thread that waited on the lock from building a second instance.
		/// InitFilterList runs after _instance is assigned, so its calls to Instance return this
		/// same object instead of recursing.
		/// </summary>
		public static VoiceMemoVM Instance
		{
			get
			{
				if (object.ReferenceEquals(_instance, null))
				{
					lock (_lockObj)
					{
						if (object.ReferenceEquals(_instance, null))
						{
							_instance = new VoiceMemoVM();
							_instance.InitFilterList();
						}
					}
				}
				return _instance;
			}
		}

		public bool HasDeleteData => true;

		public bool CanPrintData => false;

		public bool IsRegistered
		{
			get
			{
				// The cached flag is returned while the selected backup UUID is unchanged. For a
				// new UUID the registration-limit helper is asked again and the flag is flipped to
				// match. This path raises no change notification.
				if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
				{
					return _isRegistered;
				}
				uuid = DataSelectVM.Instance.iTunesBackupUUID;
				if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
				{
					_isRegistered = !_isRegistered;
				}
				return _isRegistered;
			}
			set
			{
				// Clearing uuid means the next read queries the helper again, which can replace
				// the value set here.
				uuid = null;
				if (_isRegistered != value)
				{
					_isRegistered = value;
					base.RaisePropertyChanged("IsRegistered");
				}
			}
		}

		public bool IsAnalysisCompleted { get; set; }

		public List<FilterModel> FiltersItems { get; set; }

		public FilterModel SelectedFilterItem { get; set; }

		private string _searchKey = string.Empty;

		public string SearchKey
		{
			get => _searchKey;
            set 
			{
				_searchKey = value;
				base.RaisePropertyChanged("SearchKey");
			}
		}

		/// <summary>
		/// Full, unfiltered set of memo items. Select-all, the selection counts and every filter
		/// read from this list, while Items holds only what the view shows.
		/// </summary>
		public List<VoiceMemoModel> VoiceMemoFilterList { get; set; } = new List<VoiceMemoModel>();

		public ObservableCollection<VoiceMemoModel> Items { get; set; } = new ObservableCollection<VoiceMemoModel>();

		public VoiceMemoModel SelectedItem { get; set; }

		private DataSelectedType _selectedType = DataSelectedType.UnSelect;

		public DataSelectedType SelectedType
		{
			get => _selectedType;
            set 
			{
				_selectedType = value; 
				base.RaisePropertyChanged("SelectedType");
			}
		}

		private RelayCommand _setDataCheckedCommand;

		private RelayCommand _selectAllCommand;

		private RelayCommand _checkedCommand;

		private RelayCommand _selectionFilterCommand;

		private RelayCommand _textChangeFilterCommand;

		private RelayCommand _clearSearchKeyCommand;

		public RelayCommand SetDataCheckedCommand
		{
			get
			{
				if (_setDataCheckedCommand == null)
				{
					_setDataCheckedCommand = new RelayCommand(SelectItem);
				}
				return _setDataCheckedCommand;
			}
		}

		/// <summary>
		/// Only records the current item and leaves selection flags untouched.
		/// </summary>
		private void SelectItem(object para)
		{
			SelectedItem = (para as VoiceMemoModel);
		}

		public RelayCommand SelectAllCommand
		{
			get
			{
				if (_selectAllCommand == null)
				{
					// Executable only with a non-null parameter, which SelectAll expects to be a
					// VoiceMemoVM.
					_selectAllCommand = new RelayCommand(SelectAll, (object o) => o != null);
				}
				return _selectAllCommand;
			}
		}

		private void SelectAll(object para)
		{
			VoiceMemoVM voiceMemoVM = para as VoiceMemoVM;
			// Toggles the selection. From AllSelect everything is cleared; from PartSelect or
			// UnSelect everything is selected. It acts on the whole VoiceMemoFilterList, including
			// items hidden by the current filter or search.
			if (voiceMemoVM.SelectedType == DataSelectedType.AllSelect)
			{
				voiceMemoVM.SelectedType = DataSelectedType.UnSelect;
				foreach (VoiceMemoModel voiceMemoFilter in voiceMemoVM.VoiceMemoFilterList)
				{
                    VoiceMemoModel voiceMemoModel = voiceMemoFilter;
                    if (voiceMemoModel != null)
                    {
                        voiceMemoModel.IsSelected = false;
                    }
                }
			}
			else if (voiceMemoVM.SelectedType == DataSelectedType.PartSelect || voiceMemoVM.SelectedType == DataSelectedType.UnSelect)
			{
				voiceMemoVM.SelectedType = DataSelectedType.AllSelect;
				foreach (VoiceMemoModel voiceMemoFilter2 in voiceMemoVM.VoiceMemoFilterList)
				{
                    VoiceMemoModel voiceMemoModel = voiceMemoFilter2;
                    if (voiceMemoModel != null)
                    {
                        voiceMemoModel.IsSelected = true;
                    }
                }
			}
			// Mirrors the new state onto the VoiceMemos entry in the data-type list, then lets
			// Common refresh the overall select-all control.
			DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.VoiceMemos).SelectedType = voiceMemoVM.SelectedType;
			Common.SelectAllSelecteCtlType();
		}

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

		private void SelectData(object para)
		{
			VoiceMemoModel voiceMemoModel = para as VoiceMemoModel;
			// Flips one item and tracks it as SelectedItem only while it is selected, then
			// recomputes the three-state value.
			if (voiceMemoModel.IsSelected)
			{
				voiceMemoModel.IsSelected = false;
				SelectedItem = null;
			}
			else
			{
				voiceMemoModel.IsSelected = true;
				SelectedItem = voiceMemoModel;
			}
			SetDataChecked();
		}

		public void SetDataChecked()
		{
            DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.VoiceMemos);
            // Both counts run over the full list, not the filtered Items. Example: 5 items with 2
            // selected gives neither 5 selected nor 5 unselected, so the result is PartSelect. An
            // empty list matches the first test (0 == 0) and reports AllSelect.
            int selectedCount = Instance.VoiceMemoFilterList.Count((VoiceMemoModel x) => x.IsSelected);
            int unselectedCount = Instance.VoiceMemoFilterList.Count((VoiceMemoModel x) => !x.IsSelected);
            int count = Instance.VoiceMemoFilterList.Count;
            if (selectedCount == count)
            {
                dataModel.SelectedType = DataSelectedType.AllSelect;
                Instance.SelectedType = DataSelectedType.AllSelect;
            }
            else if (unselectedCount == count)
            {
                dataModel.SelectedType = DataSelectedType.UnSelect;
                Instance.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                dataModel.SelectedType = DataSelectedType.PartSelect;
                Instance.SelectedType = DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

		public RelayCommand SelectionFilterCommand
		{
			get
			{
				if (_selectionFilterCommand == null)
				{
					_selectionFilterCommand = new RelayCommand(SelectionFilter, (object o) => o != null);
				}
				return _selectionFilterCommand;
			}
		}

		private void SelectionFilter(object para)
		{
			FilterModel filterModel = para as FilterModel;
			// Items is cleared on the calling thread before any checks, so an empty source list or
			// a missing filter still leaves the view empty.
			Items?.Clear();
			if (filterModel == null || VoiceMemoFilterList == null || VoiceMemoFilterList.Count == 0)
			{
				return;
			}
			// The filter and search text are copied now, so the background task uses the values
			// from when the command ran even if SearchKey changes meanwhile.
			string filter = filterModel.FilterType;
			string searchKey = SearchKey;
			Task.Factory.StartNew(delegate
			{
				OnSelectionFilter(filter, searchKey);
			}, TaskCreationOptions.PreferFairness);
		}

		/// <summary>
		/// Synchronized locks on this instance, a lock shared with OnTextChangeFilter, so
		/// overlapping filter requests run one after another rather than interleaving.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void OnSelectionFilter(string filter, string searchKey)
		{
			try
			{
				int count = 0;
				if (string.IsNullOrEmpty(searchKey))
				{
					// Filter codes match InitFilterList: "0" is all, "1" is deleted only and "2"
					// is existing only. Any other code leaves count at 0, so only the no-result
					// view is shown.
					if (filter.Equals("0"))
					{
						count = VoiceMemoFilterList.Count;
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(VoiceMemoFilterList);
						});
					}
					else if (filter.Equals("1"))
					{
						// The query is deferred. Count() walks it here on the background thread,
						// and the ObservableCollection constructor walks it again on the UI
						// thread, so the count and the shown items come from two separate passes.
						IEnumerable<VoiceMemoModel> tempItems = from x in VoiceMemoFilterList
							where x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
					else if (filter.Equals("2"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in VoiceMemoFilterList
							where !x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
				}
				else
				{
					// Case-insensitive substring match on the name, DateTime.ToString() in the
					// current culture, the duration and the size text; for example, key "m4a"
					// matches "Memo.m4a". A null Duration or Size can throw when reached. The
					// catch below swallows the exception, so Items stays cleared and the view is
					// unchanged.
					IEnumerable<VoiceMemoModel> datas = from x in VoiceMemoFilterList
						where x.Name.ToLower().Contains(searchKey.ToLower()) || x.DateTime.ToString().ToLower().Contains(searchKey.ToLower()) || x.Duration.ToLower().Contains(searchKey.ToLower()) || x.Size.ToLower().Contains(searchKey.ToLower())
						select x;
					if (filter.Equals("0"))
					{
						count = datas.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(datas);
						});
					}
					else if (filter.Equals("1"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in datas
							where x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
					else if (filter.Equals("2"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in datas
							where !x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
				}
				// Queued after the Items update, so the view is chosen once the list is set. No
				// matches show SearchWithNoResult bound to this instance; otherwise a new
				// VoiceMemoView is shown.
				System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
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
						DataManageVM.Instance.SelectedDataTypeView = new VoiceMemoView();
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
					_textChangeFilterCommand = new RelayCommand(TextChangeFilter, (object o) => o != null);
				}
				return _textChangeFilterCommand;
			}
		}

		/// <summary>
		/// Same guard and background hand-off as SelectionFilter.
		/// </summary>
		private void TextChangeFilter(object para)
		{
			FilterModel filterModel = para as FilterModel;
			Items?.Clear();
			if (filterModel == null || VoiceMemoFilterList == null || VoiceMemoFilterList.Count == 0)
			{
				return;
			}
			string filter = filterModel.FilterType;
			string searchKey = SearchKey;
			Task.Factory.StartNew(delegate
			{
				OnTextChangeFilter(filter, searchKey);
			}, TaskCreationOptions.PreferFairness);
		}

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
						count = VoiceMemoFilterList.Count;
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(VoiceMemoFilterList);
						});
					}
					else if (filter.Equals("1"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in VoiceMemoFilterList
							where x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
					else if (filter.Equals("2"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in VoiceMemoFilterList
							where !x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
				}
				else
				{
					// This is the only difference from OnSelectionFilter: the date is matched as
					// formatted by TimeHelper.ToStr instead of DateTime.ToString(), so search text
					// must follow that format.
					IEnumerable<VoiceMemoModel> datas = from x in VoiceMemoFilterList
						where x.Name.ToLower().Contains(searchKey.ToLower()) || TimeHelper.ToStr(x.DateTime).ToLower().Contains(searchKey.ToLower()) || x.Duration.ToLower().Contains(searchKey.ToLower()) || x.Size.ToLower().Contains(searchKey.ToLower())
						select x;
					if (filter.Equals("0"))
					{
						count = datas.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(datas);
						});
					}
					else if (filter.Equals("1"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in datas
							where x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
					else if (filter.Equals("2"))
					{
						IEnumerable<VoiceMemoModel> tempItems = from x in datas
							where !x.IsDeleted
							select x;
						count = tempItems.Count();
						System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
						{
							Items = new ObservableCollection<VoiceMemoModel>(tempItems);
						});
					}
				}
				System.Windows.Application.Current.Dispatcher.InvokeAsync(delegate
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
						DataManageVM.Instance.SelectedDataTypeView = new VoiceMemoView();
					}
				});
			}
			catch (Exception)
			{
			}
		}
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
		/// Only resets the text; no filter is run again here.
		/// </summary>
		private void ClearSearchKey(object para)
		{
			SearchKey = string.Empty;
		}

		private static readonly object _lockObj = new object();

		/// <summary>
		/// Rebuilds the three filter entries with localized names and selects the first one, code
		/// "0", as the default.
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
			SelectedFilterItem = FiltersItems.First();
		}
	}
}
