/*
 * Holds the messenger contact list as a lazily created singleton and filters it for display.
 * ContactsFileterList is the full source list. The filter and search commands clear Items, capture
 * the filter code and the current SearchKey, and run the filtering on a background task. That task
 * counts the matches and then posts two things to the UI thread: a new Items collection, and
 * either the contacts view or the no-result view as DataManageVM's selected view. Selection clicks
 * toggle a contact and recompute the all, part or none state of the Messenger entry in
 * DataManageVM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Contact;
using System.Collections.ObjectModel;

using System.Runtime.CompilerServices;
using System.Text;
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using TS.UI.Presentations;
using System.Windows;

namespace ICloudRecovery.Module.ViewModels.Manager.Contacts
{
    public class MessengerVM : ViewModelBase
    {
        #region Auto language change
        /// <summary>
        /// Filled in InitFilterList and kept so the same handler can be detached and attached
        /// again.
        /// </summary>
        private ILanguageService _languageService;
        #endregion

        #region Static Members

        static private MessengerVM _instance;
        public static MessengerVM Instance
        {
            get
            {
                // The first caller's CompareExchange stores its new instance, and only that call
                // runs InitFilterList. Inside InitFilterList, Instance already returns the stored
                // object, so it is not initialized twice. Later calls create a new MessengerVM
                // that is not stored and return the existing one.
                if (Interlocked.CompareExchange(ref _instance, new MessengerVM(), null) == null)
                {
                    _instance.InitFilterList();
                }
                return _instance;
            }
        }
        #endregion

        #region 公有属性
        private bool _isChangedLanguge = false;
        public bool IsChangedLanguge
        {
            get { return _isChangedLanguge; }
            set
            {
                _isChangedLanguge = value;
                // This flag only flips on each language change, so anything bound to it is
                // notified that the language changed.
                this.RaisePropertyChanged("IsChangedLanguge");
            }
        }
        /// <summary>
        /// Always false for this data type, as is CanPrintData below.
        /// </summary>
        public bool HasDeleteData { get { return false; } }
        public bool CanPrintData { get { return false; } }

        private string uuid = null;
        private bool _isRegistered = false;
        /// <summary>
        /// Caches the registration result per backup UUID taken from DataSelectVM. When that UUID
        /// differs from the cached one, the getter asks ICR_RegisterLimitHelper again and flips the
        /// value to match. It raises no change notification on that refresh.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                {
                    return _isRegistered;
                }
                else
                {
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    if (_isRegistered != Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid))
                    {
                        _isRegistered = !_isRegistered;
                    }
                }
                return _isRegistered;
            }
            set
            {
                // Clearing the cached uuid makes the next read compare against the current backup
                // UUID. Unless that UUID is null, the next read queries the helper again and can
                // replace the value set here.
                uuid = null;
                if (_isRegistered == value) return;
                _isRegistered = value;
                this.RaisePropertyChanged("IsRegistered");
            }
        }
        public bool IsAnalysisCompleted { get; set; }

        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                this.RaisePropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// Set by SelectContactCommand. It is a plain property and raises no change notification.
        /// </summary>
        public ContactModel SelectedContact { get; set; }
        #endregion

        #region 成员变量
        /// <summary>
        /// The complete source list. Items only ever holds a filtered copy of it.
        /// </summary>
        public List<ContactModel> ContactsFileterList { get; set; } = new List<ContactModel>();
        private string _searchKey = string.Empty;
        public ObservableCollection<ContactModel> Items { get; set; } = new ObservableCollection<ContactModel>();
        #endregion

        #region 构造函数
        public MessengerVM()
        {

        }
        #endregion

        #region 命令

        private RelayCommand _selectContactCommand;
        public RelayCommand SelectContactCommand
        {
            get
            {
                if (_selectContactCommand == null)
                {
                    _selectContactCommand = new RelayCommand(SelectContact);
                }

                return _selectContactCommand;
            }
        }

        private void SelectContact(object para)
        {
            var data = para as ContactModel;
            SelectedContact = data;
        }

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

        /// <summary>
        /// para must be a ContactModel, otherwise data is null and reading IsSelected throws.
        /// </summary>
        void SelectData(object para)
        {
            var data = para as ContactModel;
            if (data.IsSelected)
            {
                data.IsSelected = false;
            }
            else
            {
                data.IsSelected = true;
            }
            // Assumes DataManageVM has a Messenger entry, since message is dereferenced below.
            var message = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == Enum.DataManageType.Messenger);
            // Counts run over the whole source list, not just the shown Items. For example, 1
            // selected out of 3 gives PartSelect. With an empty list both counts equal the total
            // of 0, and the first branch gives AllSelect.
            var selectTotal = Instance.ContactsFileterList.Count(x => x.IsSelected == true);
            var unselectTotal = Instance.ContactsFileterList.Count(x => x.IsSelected == false);
            var total = Instance.ContactsFileterList.Count;
            if (selectTotal == total)
            {
                message.SelectedType = Enum.DataSelectedType.AllSelect;
            }
            else if (unselectTotal == total)
            {
                message.SelectedType = Enum.DataSelectedType.UnSelect;
            }
            else
            {
                message.SelectedType = Enum.DataSelectedType.PartSelect;
            }
            Common.SelectAllSelecteCtlType();
        }

        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    // The command can run only with a non-null parameter.
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, o => o != null);
                }

                return _selectionFilterCommand;
            }
        }

        private void SelectionFilter(object para)
        {
            var data = para as FilterModel;
            // Items is cleared right away, so the list is empty while the background filter runs.
            // A null parameter or an empty source list leaves it empty.
            Items?.Clear();
            if (data == null || ContactsFileterList == null || ContactsFileterList.Count == 0)
            {
                return;
            }

            // Both values are captured before the task starts, so later edits to the selection or
            // SearchKey do not affect this run.
            var filter = data.FilterType;
            var searchKey = SearchKey;
            // PreferFairness only hints that tasks should run in the order they were queued. The
            // Synchronized attribute on the worker is what keeps runs from overlapping.
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Synchronized takes a lock on this instance, so filter and search runs started in quick
        /// succession execute one at a time. The filter codes come from InitFilterList: "0" shows
        /// all, "1" deleted only and "2" existing only. Any other code leaves count at 0, so the
        /// no-result view is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ContactsFileterList.Count;
                        // Items is replaced only on the UI thread, because the new collection is
                        // what the bound list uses.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(ContactsFileterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        // The Where query is deferred. Count() runs it here, and building the
                        // collection on the UI thread runs it again.
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Case-insensitive substring match on last, first and middle name or any phone
                    // value. A null name part or phone value throws, and the catch below then
                    // shows the no-result view.
                    var datas = ContactsFileterList.Where(
                               x => x.Data.Last.ToLower().Contains(searchKey.ToLower())
                               || x.Data.First.ToLower().Contains(searchKey.ToLower())
                               || x.Data.Middle.ToLower().Contains(searchKey.ToLower())
                               || x.Data.phones.Any(y => y.values.ToLower().Contains(searchKey.ToLower())));
                    // The same three filter codes are applied on top of the search matches.
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }
                // Queued after the Items update, so the dispatcher runs the view switch after the
                // new collection has been built. A zero count shows the no-result view with this
                // instance as its context.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                         DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new ContactsView();
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception during filtering also ends in the no-result view, and the
                // exception itself is not logged.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                });
            }
        }

        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    // Bound to text changes of the search box. Like SelectionFilterCommand, it
                    // needs a non-null FilterModel parameter.
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }

                return _textChangeFilterCommand;
            }
        }

        private void TextChangeFilter(object para)
        {
            // Follows the same steps as SelectionFilter but runs OnTextChangeFilter.
            var data = para as FilterModel;
            Items?.Clear();
            if (data == null || ContactsFileterList == null || ContactsFileterList.Count == 0)
            {
                return;
            }

            var filter = data.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Uses the same codes, search matching and view choice as OnSelectionFilter, and takes the
        /// same instance lock, so text and filter runs serialize with each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTextChangeFilter(string filter, string searchKey)
        {
            try
            {
                var count = 0;
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ContactsFileterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(ContactsFileterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }
                else
                {
                    // Matches as in OnSelectionFilter, case-insensitively on last, first and
                    // middle name and any phone value. A null part throws into the catch below.
                    var datas = ContactsFileterList.Where(
                               x => x.Data.Last.ToLower().Contains(searchKey.ToLower())
                               || x.Data.First.ToLower().Contains(searchKey.ToLower())
                               || x.Data.Middle.ToLower().Contains(searchKey.ToLower())
                               || x.Data.phones.Any(y => y.values.ToLower().Contains(searchKey.ToLower())));
                    if (filter.Equals("0"))
                    {
                        count = datas.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(datas);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == true);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => x.IsDeleted == false);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }
                // A zero count, including an unknown filter code, swaps in the no-result view.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                         DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new ContactsView();
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures fall back to the no-result view without logging.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                });
            }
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
        /// Only clears the text. Filtering runs again only if a filter command is raised
        /// afterwards.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
        #endregion

        #region 方法

        /// <summary>
        /// Runs once from the Instance getter. It rebuilds the three filter entries with localized
        /// names, selects "0" (show all), and subscribes to language changes.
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
            Instance.FiltersItems.Add(new FilterModel { FilterType = "0", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowAll") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "1", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowDeleted") });
            Instance.FiltersItems.Add(new FilterModel { FilterType = "2", FilterName = Components.LanSer.GetString("ICR_ListView_filter_ShowExisted") });
            SelectedFilterItem = FiltersItems.First();

            _languageService = IoC.Get<ILanguageService>();
            // Detaching first keeps the handler from being attached twice if this method runs
            // again.
            _languageService.LanguageChangedEvent-= _languageService_LanguageChangedEvent;
            _languageService.LanguageChangedEvent += _languageService_LanguageChangedEvent;
        }
        private void _languageService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Invoke blocks the raising thread until the flag has been flipped on the UI thread.
            App.Current.Dispatcher.Invoke(() =>
            {
                if (IsChangedLanguge == true)
                {
                    IsChangedLanguge = false;
                }
                else
                {
                    IsChangedLanguge = true;

                }
            });
        }
        #endregion
    }
}
