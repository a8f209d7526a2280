/*
 * Serves as the single shared view model for recovered contacts. It keeps the full contact list in
 * ContactsFileterList and rebuilds the bound Items collection from a filter code ("0" all, "1"
 * deleted, "2" existing) and the current SearchKey. The filtering runs on a background task and
 * hands results to the UI dispatcher, which then shows either ContactsView or SearchWithNoResult
 * through DataManageVM. Selecting a contact gathers its calls from CallVM's call list. Toggling a
 * contact's check mark updates the Contacts entry in DataManageVM. Language changes flip a flag so
 * bindings can react.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using TS.UI.Presentations;
using ICloudRecovery.Module.Views.Manager.Contact;

namespace ICloudRecovery.Module.ViewModels.Manager.Contacts
{
    /// <summary>
    /// Reached through the lazily created Instance, and its own code also reads state through
    /// Instance, so other singletons (MainViewModel, CallVM, DataManageVM, DataSelectVM) and this
    /// class are expected to share one object.
    /// </summary>
    public class ContactsVM : ViewModelBase
    {
        #region 变量
        /// <summary>
        /// Starts as an empty string, so the first filter pass takes the no-search branch and shows
        /// the list limited only by the filter code.
        /// </summary>
        private string _searchKey = string.Empty;
        /// <summary>
        /// Set in InitFilterList and kept so the language-change handler stays subscribed on the
        /// same service.
        /// </summary>
        private ILanguageService _languageService;
        #endregion
        #region 属性

        /// <summary>
        /// The instance is created once, under _lockObj, with double-checked locking.
        /// </summary>
        private static ContactsVM _instance;
        private static readonly object _lockObj = new object();
        public static ContactsVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            // 创建实例
                            _instance = new ContactsVM();
                            // Runs after _instance is assigned because InitFilterList reads
                            // Instance; called earlier, Instance would still be null inside it and
                            // would start creating another object recursively.
                            _instance.InitFilterList();
                        }
                    }
                }
                return _instance;
            }
        }

        private bool _isChangedLanguge;
        /// <summary>
        /// Setting it always raises PropertyChanged, even when the value is unchanged; the language
        /// handler relies on this by flipping it on every change.
        /// </summary>
        public bool IsChangedLanguge
        {
            get => _isChangedLanguge;
            set
            {
                _isChangedLanguge = value;
                RaisePropertyChanged("IsChangedLanguge");
            }
        }
        /// <summary>
        /// Holds the backup UUID for which _isRegistered was last computed; null means the next
        /// read must recompute.
        /// </summary>
        string uuid;
        private bool _isRegistered;
        public bool IsRegistered
        {
            // Caches the register-limit result per backup. While DataSelectVM's iTunesBackupUUID
            // equals the cached uuid, the stored flag is returned. Otherwise the new UUID is
            // recorded and ICR_RegisterLimitHelper.isRegDeviceLimit is asked again. For example,
            // with "A" cached and the backup switched to "B", the helper is called with "B", and
            // the flag is toggled only if its answer differs. This read path raises no
            // PropertyChanged.
            get
            {
                if (uuid == DataSelectVM.Instance.iTunesBackupUUID) return _isRegistered;
                uuid = DataSelectVM.Instance.iTunesBackupUUID;
                if (_isRegistered != ICR_RegisterLimitHelper.isRegDeviceLimit(uuid)) _isRegistered = !_isRegistered;
                return _isRegistered;
            }
            // Clearing uuid makes the next get re-query the helper, so an assigned value holds
            // only until the next read.
            set { uuid = null; if (_isRegistered == value) return; _isRegistered = value; RaisePropertyChanged("IsRegistered"); }
        }

        /// <summary>
        /// Only stored here; no logic in this class reads it.
        /// </summary>
        public bool IsAnalysisCompleted { get; set; }
        /// <summary>
        /// The full contact set that every filter and search starts from. Selection counts in
        /// SelectData also use it, not the filtered Items.
        /// </summary>
        public List<ContactModel> ContactsFileterList { get; set; } = new List<ContactModel>();
        /// <summary>
        /// The displayed list. Filter passes replace it with a new collection on the UI thread
        /// rather than refilling it, except for the Clear done when a filter command starts.
        /// </summary>
        public ObservableCollection<ContactModel> Items { get; set; } = new ObservableCollection<ContactModel>();
        /// <summary>
        /// Fixed values: deleted data is always reported as present and printing as unavailable.
        /// </summary>
        public bool HasDeleteData => true;
        public bool CanPrintData => false;

        /// <summary>
        /// Filled with three entries by InitFilterList; each FilterType code matches a branch in
        /// the filter methods.
        /// </summary>
        public List<FilterModel> FiltersItems { get; set; }
        public FilterModel SelectedFilterItem { get; set; }


        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }

        public ContactModel SelectedContact { get; set; }

        #endregion

        #region 命令
        private RelayCommand _selectContactCommand;
        public RelayCommand SelectContactCommand
        {
            get
            {
                if (_selectContactCommand == null)
                    _selectContactCommand = new RelayCommand(SelectContact);
                return _selectContactCommand;
            }
        }
        /// <summary>
        /// Sets SelectedContact. In the FromDevice, FromiTunes, Backup and History modes it also
        /// rebuilds RelatedCalls from CallVM.Instance.CallFilterList. In any other mode,
        /// RelatedCalls and CanRelateMode keep whatever they held before.
        /// </summary>
        private void SelectContact(object para)
        {
            var model = para as ContactModel;
            SelectedContact = model;
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice
                || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes
                || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup
                || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History
                )
            {
                // Replaced with a fresh list each time, so calls collected for an earlier
                // selection never build up.
                SelectedContact.RelatedCalls = new List<AllRelateCalls>();
                foreach (var singlePhone in SelectedContact.ExistPhones)
                {
                    // Matching drops spaces on both sides and ignores case. For example, "138 0000
                    // 1111" matches a call logged as "13800001111".
                    var _relatedCalls = CallVM.Instance.CallFilterList.Where(x => x.Number.Replace(" ", "").Equals(singlePhone.values.Replace(" ", ""), StringComparison.CurrentCultureIgnoreCase));
                    var allRelateCalls = new AllRelateCalls()
                    {
                        phoneNumber = singlePhone.values,
                        details = new List<SingleRelateCall>()
                    };
                    foreach (var item in _relatedCalls)
                    {
                        var tempSRC = new SingleRelateCall()
                        {
                            dateTime = item.DateTime.ToStr("yyyy-MM-dd HH:mm:ss"),
                            callType = item.CallType,
                            duration = item.Duration,
                        };

                        allRelateCalls.details.Add(tempSRC);
                    }

                    // Sorting by the "yyyy-MM-dd HH:mm:ss" string gives newest first, because that
                    // fixed-width format sorts as text in date order. A phone with no matching
                    // call is not added to RelatedCalls.
                    if (allRelateCalls.details.Count > 0)
                    {
                        //进行排序
                        var orders = allRelateCalls.details.OrderByDescending(r => r.dateTime).ToList();
                        allRelateCalls.details = orders;
                        SelectedContact.RelatedCalls.Add(allRelateCalls);
                    }
                }
                // ShowCall when at least one phone has calls; otherwise None, which also locks
                // SwitchRelateMode.
                if (SelectedContact.RelatedCalls.Count > 0)
                {
                    SelectedContact.CanRelateMode = ContactRelateMode.ShowCall;
                }
                else
                {
                    SelectedContact.CanRelateMode = ContactRelateMode.None;
                }
            }
        }

        private RelayCommand _leftDownSelectCommand;
        public RelayCommand LeftDownSelectCommand
        {
            get
            {
                if (_leftDownSelectCommand == null)
                    _leftDownSelectCommand = new RelayCommand(SelectData);
                return _leftDownSelectCommand;
            }
        }
        /// <summary>
        /// Toggles the check mark on the clicked contact. It then recomputes the tri-state
        /// selection of the Contacts item in DataManageVM.DataTypeItems from the whole
        /// ContactsFileterList.
        /// </summary>
        private void SelectData(object para)
        {
            #region

            ContactModel model = para as ContactModel;
            if (model.IsSelected)
            {
                model.IsSelected = false;
            }
            else
            {
                model.IsSelected = true;
            }
            var temp = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Contacts);
            // Example: with 10 contacts, 3 checked gives PartSelect, 0 gives UnSelect and 10 gives
            // AllSelect. With an empty list both counts are 0, so the first branch matches and the
            // state becomes AllSelect.
            int selectedCount = Instance.ContactsFileterList.Count(x => x.IsSelected);
            int totalCount = Instance.ContactsFileterList.Count;
            if (selectedCount == totalCount)
            {
                temp.SelectedType = DataSelectedType.AllSelect;
            }
            else if (selectedCount > 0 && selectedCount < totalCount)
            {
                temp.SelectedType = DataSelectedType.PartSelect;
            }
            else if (selectedCount == 0)
            {
                temp.SelectedType = DataSelectedType.UnSelect;
            }

            // Called only after the Contacts item's state is set, so it sees the new value.
            Common.SelectAllSelecteCtlType();

            #endregion
        }
        private RelayCommand _switchRelateModeCommand;

        public RelayCommand SwitchRelateModeCommand
        {
            get
            {
                if (_switchRelateModeCommand == null)
                    _switchRelateModeCommand = new RelayCommand(SwitchRelateMode);
                return _switchRelateModeCommand;
            }
        }
        /// <summary>
        /// A contact with mode None stays None. ShowCall switches to ShowMessage, and any other
        /// mode switches to ShowCall.
        /// </summary>
        private void SwitchRelateMode(object para)
        {
            //参数model 代表需要选中的model
            ContactModel model = para as ContactModel;
            if (model.CanRelateMode == ContactRelateMode.None)
            {
                return;
            }
            model.CanRelateMode = model.CanRelateMode == ContactRelateMode.ShowCall ? ContactRelateMode.ShowMessage : ContactRelateMode.ShowCall;
        }

        private RelayCommand _selectionFilterCommand;
        public RelayCommand SelectionFilterCommand
        {
            get
            {
                if (_selectionFilterCommand == null)
                {
                    // The command can run only with a non-null parameter.
                    _selectionFilterCommand = new RelayCommand(SelectionFilter, (o) => o != null);
                }
                return _selectionFilterCommand;
            }
        }
        /// <summary>
        /// Clears Items at once so stale rows vanish, then stops if there is nothing to filter.
        /// Otherwise the filter code and search key are copied into locals before the background
        /// task starts, so later edits to SearchKey do not change a pass already queued.
        /// </summary>
        private void SelectionFilter(object para)
        {
            var model = para as FilterModel;
            Items?.Clear();
            if (model == null || ContactsFileterList == null || ContactsFileterList.Count == 0)
                return;
            var filter = model.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnSelectionFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);
        }
        /// <summary>
        /// Synchronized locks on this instance. Passes from this method and OnTextChangeFilter
        /// share that lock, so they run one at a time in whichever order they get the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSelectionFilter(string filter, string searchKey)
        {
            try
            {
                int count = 0;

                // With no search key, only the deleted/existing split applies. A filter code
                // outside "0", "1" and "2" leaves count at 0 and ends on the no-result view.
                if (string.IsNullOrEmpty(searchKey))
                {
                    if (filter.Equals("0"))
                    {
                        count = ContactsFileterList.Count;
                        // The queries are deferred. Count() evaluates them on the background
                        // thread, and the ObservableCollection constructor evaluates them again on
                        // the UI thread when this callback runs.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(ContactsFileterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ContactsFileterList.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }

                }
                else
                {

                    // A contact matches when any listed field contains the lowercased key. Names,
                    // notes, organization, tag and the address, social, IM, email, phone, url and
                    // related-name entries are lowercased first, so a key of "Ann" finds "ANNA" in
                    // a first name. For addresses, socials and IMs, both their key values and
                    // their deleteStr text are searched.
                    var datas = ContactsFileterList.Where(x =>
                    x.Data.birthday.Contains(searchKey.ToLower()) ||//搜索匹配生日
                        x.Data.Last.ToLower().Contains(searchKey.ToLower()) ||//搜索姓
                        x.Data.First.ToLower().Contains(searchKey.ToLower()) ||
                        x.Data.Middle.ToLower().Contains(searchKey.ToLower()) ||//搜索中间名
                        x.Data.Note.ToLower().Contains(searchKey.ToLower()) ||//搜索notes
                        x.Data.Organization.ToLower().Contains(searchKey.ToLower()) ||
                        x.Data.tag.ToLower().Contains(searchKey.ToLower()) ||
                        x.Data.addresses.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||//搜索住址 20180926
                        x.Data.addresses.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) || //搜索住址 20181031
                        x.Data.socials.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||
                        x.Data.socials.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) ||
                        x.Data.ims.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||
                        x.Data.ims.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) ||
                        x.Data.emails.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//email
                        x.Data.phones.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//phones
                        x.Data.urls.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//个性化社交账户
                        x.Data.phones.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||
                        x.Data.relatenames.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//搜索关联人
                        x.Data.dates.Any(y => y.values.Contains(searchKey.ToLower())) ||
                        x.Data.AlternateBirthday.Contains(searchKey.ToLower()) || //搜索birthday替代字段
                        x.Tag1.Contains(searchKey.ToLower()) ||//搜索联系人tag1
                        x.Tag2.Contains(searchKey.ToLower()) ||//搜索联系人tag2
                        x.Data.Nickname.Contains(searchKey.ToLower()) ||//Nickname
                        x.Data.PreviousFamilyName.Contains(searchKey.ToLower()));//previousFamilyname

                    // The same three filter codes are then applied to the search result, so "1"
                    // with key "ann" yields only deleted contacts that match "ann".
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
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }

                }

                // Queued after the Items assignment with the same default priority, so the
                // dispatcher runs it second and Items already holds the new result here.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };

                    }
                    else
                    {
                        // Preselects the first row so the detail pane has content as soon as
                        // ContactsView appears.
                        SelectedContact = Items?.FirstOrDefault();
                        DataManageVM.Instance.SelectedDataTypeView = new ContactsView();
                    }
                });
            }
            catch (Exception)
            {
                // Any exception thrown while the query is counted in the try block ends on the
                // no-result view rather than leaving the view unchanged.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                });
            }
        }
        /// <summary>
        /// 文本内容筛选
        /// </summary>
        private RelayCommand _textChangeFilterCommand;
        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, (o) => o != null);
                }
                return _textChangeFilterCommand;
            }
        }
        /// <summary>
        /// Same setup as SelectionFilter, for the command tied to search text changes.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            var model = para as FilterModel;
            Items?.Clear();
            if (model == null || ContactsFileterList == null || ContactsFileterList.Count == 0)
                return;
            var filter = model.FilterType;
            var searchKey = SearchKey;
            Task.Factory.StartNew(() =>
            {
                OnTextChangeFilter(filter, searchKey);
            }, TaskCreationOptions.PreferFairness);

        }
        /// <summary>
        /// Applies the same empty-key branches, field search, filter codes and view switch as
        /// OnSelectionFilter, under the same instance lock.
        /// </summary>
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
                        count = ContactsFileterList.Count;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(ContactsFileterList);
                        });
                    }
                    else if (filter.Equals("1"))
                    {
                        var tempItems = ContactsFileterList.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = ContactsFileterList.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }
                else
                {
                    var datas = ContactsFileterList.Where(x => x.Data.birthday.Contains(searchKey.ToLower()) ||//搜索匹配生日
                    x.Data.Last.ToLower().Contains(searchKey.ToLower()) ||//搜索姓
                    x.Data.First.ToLower().Contains(searchKey.ToLower()) ||
                    x.Data.Middle.ToLower().Contains(searchKey.ToLower()) ||//搜索中间名
                    x.Data.Note.ToLower().Contains(searchKey.ToLower()) ||//搜索notes
                    x.Data.Organization.ToLower().Contains(searchKey.ToLower()) ||
                    x.Data.tag.ToLower().Contains(searchKey.ToLower()) ||
                    x.Data.addresses.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||//搜索住址 20180926
                    x.Data.addresses.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) || //搜索住址 20181031
                    x.Data.socials.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||
                    x.Data.socials.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) ||
                    x.Data.ims.Any(y => y.keys.Any(z => z.keyValue.ToLower().Contains(searchKey.ToLower()))) ||
                    x.Data.ims.Any(y => y.deleteStr.ToLower().Contains(searchKey.ToLower())) ||
                    x.Data.emails.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//email
                    x.Data.phones.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//phones
                    x.Data.urls.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//个性化社交账户
                    x.Data.relatenames.Any(y => y.values.ToLower().Contains(searchKey.ToLower())) ||//搜索关联人
                    x.Data.dates.Any(y => y.values.Contains(searchKey.ToLower())) ||
                    x.Data.AlternateBirthday.Contains(searchKey.ToLower()) || //搜索birthday替代字段
                    x.Tag1.Contains(searchKey.ToLower()) ||//搜索联系人tag1
                    x.Tag2.Contains(searchKey.ToLower()) ||//搜索联系人tag2
                    x.Data.Nickname.Contains(searchKey.ToLower()) ||//Nickname
                    x.Data.PreviousFamilyName.Contains(searchKey.ToLower()));//previousFamilyname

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
                        var tempItems = datas.Where(x => x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                    else if (filter.Equals("2"))
                    {
                        var tempItems = datas.Where(x => !x.IsDeleted);
                        count = tempItems.Count();
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Items = new ObservableCollection<ContactModel>(tempItems);
                        });
                    }
                }

                // Like the selection path, this runs after the Items assignment queued above, so
                // FirstOrDefault reads the new list.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult() { DataContext = Instance };
                    }
                    else
                    {
                        SelectedContact = Items?.FirstOrDefault();
                        DataManageVM.Instance.SelectedDataTypeView = new ContactsView();
                    }
                });
            }
            catch (Exception)
            {
                // Falls back to the no-result view when the pass throws.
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
                    _clearSearchKeyCommand = new RelayCommand(ClearSearchKey);
                return _clearSearchKeyCommand;
            }
        }
        /// <summary>
        /// Only empties the key; this method does not itself rerun the filter.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
        #endregion
        //初始化筛选项
        private void InitFilterList()
        {
            // Reuses the existing list when present, so a second call leaves exactly three entries
            // rather than six.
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
            // Starts on "0", which shows all contacts.
            SelectedFilterItem = FiltersItems.First();

            _languageService = IoC.Get<ILanguageService>();
            // Removing before adding keeps a single subscription even if this method runs more
            // than once.
            _languageService.LanguageChangedEvent -= _languageService_LanguageChangedEvent;
            _languageService.LanguageChangedEvent += _languageService_LanguageChangedEvent;
        }

        /// <summary>
        /// The boolean carries no meaning of its own. Each language change flips it, and each flip
        /// raises PropertyChanged on IsChangedLanguge.
        /// </summary>
        private void _languageService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // Invoke blocks the raising thread until the flip has run on the UI thread.
            App.Current.Dispatcher.Invoke(() =>
            {
                if (IsChangedLanguge)
                {
                    IsChangedLanguge = false;
                }
                else
                {
                    IsChangedLanguge = true;
                }
            });
        }
    }
}
