/*
 * Backs one group of attachments (photos, videos, audio, documents or other files) on an app's
 * attachment page. The group keeps its full list in ItemsFilter and the shown, possibly
 * search-filtered list in Items. Ticking items or the group header updates the group's three-state
 * IsChecked. It then rolls the header ticks of every group of the selected app up into the
 * matching DataManageVM tree entry through GetChecked. Search text filters ItemsFilter into a new
 * Items collection on the dispatcher and swaps in a view chosen by AttType, while preview and back
 * commands open a preview window or rebuild the app's attachment overview from AttachmentsVM's
 * shared lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using CYSAREX.Preview.Interfaces;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class AttachmentsModelVM : ViewModelBaseOld
    {
        AppService.Component.ILanguageService LanService;
        /// <summary>
        /// Backup UUID for which _isRegistered was last refreshed. A null value makes the next
        /// IsRegistered read query the register limit again unless the current backup UUID is also
        /// null.
        /// </summary>
        string uuid = null;

        private string _typeName = string.Empty;
        /// <summary>
        /// Full, unfiltered set of this group's items. SetDataChecked counts ticks over it,
        /// SelectAll ticks it, and TextChangeFilter filters it into Items. Every element must
        /// implement IPreview, because SetDataChecked casts each one.
        /// </summary>
        public List<object> ItemsFilter { get; set; } = new List<object>();
        /// <summary>
        /// Starts from the pay-user flag. Outside IMBackupRestore mode, IsRegistered overwrites it
        /// with the per-backup limit check.
        /// </summary>
        private bool _isRegistered = Helper.iCloudMethodAction.IsPayUser;
        private string _imgSource;

        private bool _isShowEmptyView;
        private object _selectedItem;
        private RelayCommand _rightClickMenuCommand;
        private RelayCommand _setDataCheckedCommand;
        /// <summary>
        /// Three-state header tick: true when all ItemsFilter entries are selected, null when only
        /// some are, and false when none are. GetChecked reads this value across all groups of an
        /// app.
        /// </summary>
        public bool? _isChecked = false;
        private RelayCommand _selectAllCommand;
        private RelayCommand _scanImageCommand;
        private RelayCommand _backPreViewCommand;
        private RelayCommand _textChangeFilterCommand;
        private string _searchKey = string.Empty;
        private RelayCommand _clearSearchKeyCommand;
        /// <summary>
        /// Items has no initializer, so a new instance always takes the first branch and gets an
        /// empty collection.
        /// </summary>
        public AttachmentsModelVM()
        {
            if (this.Items == null)
            {
                Items = new ObservableCollection<object>();
            }

            else
            {
                Items.Clear();
            }
        }

        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; RaisePropertyChanged("TypeName"); }
        }

        /// <summary>
        /// Always false for attachment groups.
        /// </summary>
        public bool HasDeleteData
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always false for attachment groups.
        /// </summary>
        public bool CanPrintData
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// In IMBackupRestore mode every group counts as registered. Otherwise the limit check runs
        /// only when the selected backup UUID differs from the cached uuid. For the same UUID the
        /// cached flag is returned without a lookup. The getter can change the flag but raises no
        /// change notification.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                if (MainViewModel.Instance.DataRecoveryMode == Module.Enum.DataRecoveryMode.IMBackupRestore)
                {
                    return true;
                }
                else
                {
                    if (uuid == DataSelectVM.Instance.iTunesBackupUUID)
                    {
                        return _isRegistered;
                    }
                    uuid = DataSelectVM.Instance.iTunesBackupUUID;
                    bool isReg = Helper.ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                    // This branch runs only when the two values differ, so flipping the flag is
                    // the same as assigning isReg.
                    if (_isRegistered != isReg)
                    {
                        _isRegistered = !_isRegistered;
                    }
                    return _isRegistered;
                }
            }
            // Clearing uuid makes the next read re-run the limit check. A value set here therefore
            // lasts only until the getter runs outside IMBackupRestore mode with a backup
            // selected.
            set { uuid = null; if (_isRegistered == value) return; _isRegistered = value; RaisePropertyChanged("IsRegistered"); }
        }
        /// <summary>
        /// Raises no change notification, unlike most properties here.
        /// </summary>
        public string ImgSource { get { return _imgSource; } set { _imgSource = value; } }
        public ObservableCollection<object> Items { get; set; }
        /// <summary>
        /// Counts Items, the filtered list, not ItemsFilter. During a search, e.g. 3 matches out of
        /// 10 files, it reports 3.
        /// </summary>
        public int TypeDataCount
        {
            get
            {
                return Items.Count;
            }
        }
        /// <summary>
        /// Setting null shows the partial state. SetDataChecked and SelectAll write it, and
        /// GetChecked reads it.
        /// </summary>
        public bool? IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }
        /// <summary>
        /// Chooses which view TextChangeFilter builds after a non-empty search result.
        /// </summary>
        public AttachmentsType AttType { get; set; }
        public bool IsShowEmptyView
        {
            get
            {
                return _isShowEmptyView;
            }
            set
            {
                _isShowEmptyView = value;
                RaisePropertyChanged("IsShowEmptyView");
            }
        }
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Read by TextChangeFilter. Setting it only raises a notification and does not filter by
        /// itself.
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
        public RelayCommand RightClickMenuCommand
        {
            get
            {
                // Created on first read and reused afterwards. It has no CanExecute guard, so it
                // also runs with a null parameter.
                if (_rightClickMenuCommand == null)
                {
                    _rightClickMenuCommand = new RelayCommand(RightClickMenu);
                }

                return _rightClickMenuCommand;
            }
        }

        public void RightClickMenu(object para)
        {
            // Hands the clicked item to the shared menu logic with an empty second argument.
            DataManageVM.Instance.JudgeAndShowMenu(para, "");
        }

        public RelayCommand SetDataCheckedCommand
        {
            get
            {
                if (_setDataCheckedCommand == null)
                {
                    // The command is enabled only for a non-null parameter. SetDataChecked itself
                    // never reads the parameter.
                    _setDataCheckedCommand = new RelayCommand(SetDataChecked, o => o != null);
                }
                return _setDataCheckedCommand;
            }
        }

        /// <summary>
        /// Recomputes this group's header tick from its items, then pushes the roll-up of all
        /// groups of the selected app into the data-type tree. Example: 2 of 5 items selected gives
        /// IsChecked null, and 0 of 0 gives false.
        /// </summary>
        public void SetDataChecked(object para)
        {
            // Cast is lazy, so both counts below enumerate ItemsFilter again, and an element that
            // is not IPreview throws on the first count.
            var con = ItemsFilter.Cast<IPreview>();

                var checkedCount = con.Count((x => x.IsSelected));
                var countMax = con.Count();
                if (checkedCount == 0)
                {
                IsChecked = false;
                }
                else if (checkedCount > 0 && checkedCount < countMax)
                {
                this.IsChecked = null;
                }
                else
                {
                IsChecked = true;
                }
            // Chat apps update ThreePartDataTypeItems and built-in apps update DataTypeItems. Both
            // compute GetChecked over every group of that app, so this group's IsChecked must
            // already be set above. A type with no case here leaves the tree unchanged.
            switch (AttachmentsVM.Instance.SelectedAttType)
            {
                case SelectedAttachType.Whatsapp:
                    DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsAppAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.WhatsAppAttachItems);
                    break;
                case SelectedAttachType.KakaoTalk:
                    DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalkAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.KakaoTalkAttachItems);
                    break; 
                case SelectedAttachType.Line:
                    DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.LineAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.LineAttachItems);
                    break; 
                case SelectedAttachType.Wechat:
                    DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChatAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.WeChatAttachItems);
                    break;
                case SelectedAttachType.Viber:
                    DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.ViberAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.ViberAttachItems);
                    break;
                case SelectedAttachType.Message:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.MessagesAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.MessageAttachItems);
                    break;
                case SelectedAttachType.Note:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.NotesAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.NotesAttachItems);
                    break;
                case SelectedAttachType.Calculator:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalculatorAttachement).SelectedType
                        = GetChecked(AttachmentsVM.Instance.CalculatorAttachementItems);
                    break;
                case SelectedAttachType.CallRecording:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecordingAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.CallRecordingAttachementItems);
                    break;
                case SelectedAttachType.Reminder:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.RemindersAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.ReminderAttachItems);
                    break;
                case SelectedAttachType.Calendar:
                    DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalendarsAttachment).SelectedType
                        = GetChecked(AttachmentsVM.Instance.CalendarAttachItems);
                    break;
                default:
                    break;
            }
            // Called after the tree entry changes, so it sees the updated SelectedType.
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// Maps the header ticks of an app's groups to one tree state. AllSelect needs every group
        /// true. PartSelect needs at least one true among others, or any null. Anything else is
        /// UnSelect. Example: (true, null, false) gives PartSelect and (false, false) gives
        /// UnSelect. An empty list gives AllSelect, because zero true ticks equals a count of zero.
        /// </summary>
        private DataSelectedType GetChecked(List<AttachmentsModelVM> items)
        {
            var selectedItemsCount = items.Count;
            var selectCount = items.Count(x => x.IsChecked == null);
            var selectTrueCount = items.Count(x => x.IsChecked == true);
            var selectFalseCount = items.Count(x => x.IsChecked == false);
            if (selectTrueCount == selectedItemsCount)
            {
                return DataSelectedType.AllSelect;
            }
            else if ((selectTrueCount < selectedItemsCount && selectTrueCount != 0) || selectCount > 0)
            {
                return DataSelectedType.PartSelect;
            }
            else
            {
                return DataSelectedType.UnSelect;
            }
        }
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // Enabled only for a non-null parameter, which SelectAll treats as the group
                    // to toggle.
                    _selectAllCommand = new RelayCommand(SelectAll, o => o != null);
                }
                return _selectAllCommand;
            }
        }
        /// <summary>
        /// para must be the group itself, because a null from the cast throws on the first line. A
        /// full tick clears everything, and a partial or empty tick selects everything. Photo,
        /// video, audio, document and other item types are changed here, together with the
        /// header tick.
        /// </summary>
        private void SelectAll(object para)
        {
            var confromatt = para as AttachmentsModelVM;
            if (confromatt.IsChecked == true)
            {
                confromatt.IsChecked = false;

                foreach (var item in confromatt.ItemsFilter)
                {
                    // Items of any other type keep their selection, although the header still
                    // changes.
                    if (item is AttachAudioModel)
                    {
                        (item as AttachAudioModel).IsSelected = false;
                    }
                    else if (item is AttachDocumentModel)
                    {
                        (item as AttachDocumentModel).IsSelected = false;
                    }
                    else if (item is AttachOtherDocModel)
                    {
                        (item as AttachOtherDocModel).IsSelected = false;
                    }
                    else if (item is AttachPhotoModel)
                    {
                        (item as AttachPhotoModel).IsSelected = false;
                    }
                    else if (item is AttachVideoModel)
                    {
                        (item as AttachVideoModel).IsSelected = false;
                    }
                }
            }
            else if (confromatt.IsChecked == null || confromatt.IsChecked == false)
            {
                confromatt.IsChecked = true;
                foreach (var item in confromatt.ItemsFilter)
                {
                    if (item is AttachAudioModel)
                    {
                        (item as AttachAudioModel).IsSelected = true;
                    }
                    else if (item is AttachDocumentModel)
                    {
                        (item as AttachDocumentModel).IsSelected = true;
                    }
                    else if (item is AttachOtherDocModel)
                    {
                        (item as AttachOtherDocModel).IsSelected = true;
                    }
                    else if (item is AttachPhotoModel)
                    {
                        (item as AttachPhotoModel).IsSelected = true;
                    }
                    else if (item is AttachVideoModel)
                    {
                        (item as AttachVideoModel).IsSelected = true;
                    }
                }
            }
            // After the group and its items change, the shared attachment selection is refreshed
            // first, then the overall selection.
            Common.SetAttachmentsSelect();
            Common.SelectAllSelecteCtlType();
        }

        public RelayCommand ScanImageCommand
        {
            get
            {
                if (_scanImageCommand == null)
                {
                    // Enabled only for a non-null parameter, which ScanImage expects to be a
                    // dictionary.
                    _scanImageCommand = new RelayCommand(ScanImage, o => o != null);
                }

                return _scanImageCommand;
            }
        }

        /// <summary>
        /// The context1 entry holds the group and context2 holds the clicked item. Only photo and
        /// video items open a preview, and any other item type does nothing.
        /// </summary>
        private void ScanImage(object para)
        {
            var para2 = para as Dictionary<string, object>;
            if (para2["context2"] is AttachPhotoModel)
            {
                var attVM = para2["context1"] as AttachmentsModelVM;
                List<IPreview> previewList = new List<IPreview>();
                // The foreach casts every element of Items, so the preview covers the currently
                // shown, search-filtered items and expects each one to be a photo.
                foreach (AttachPhotoModel item1 in attVM.Items)
                {
                    previewList.Add(item1);
                }

                var view = Views.Manager.Photo.PreviewWindow.Show(previewList,
                para2["context2"] as AttachPhotoModel, false);
                // Every tick change in the preview re-runs the group's header and tree roll-up.
                // SetDataChecked ignores the new object passed to it.
                view.CheckedChanged += (s, arg) =>
                {
                    attVM.SetDataChecked(new object());
                };
            }
            else if (para2["context2"] is AttachVideoModel)
            {
                var attVM = para2["context1"] as AttachmentsModelVM;
                List<IPreview> previewList = new List<IPreview>();
                // Same as the photo branch, but every shown item must be a video.
                foreach (AttachVideoModel item1 in attVM.Items)
                {
                    previewList.Add(item1);
                }

                var view = Views.Manager.Photo.PreviewWindow.Show(previewList,
                   para2["context2"] as AttachVideoModel, false);
                view.CheckedChanged += (s, arg) =>
                {
                    attVM.SetDataChecked(new object());
                };
            }
        }
        public RelayCommand BackPreViewCommand
        {
            get
            {
                if (_backPreViewCommand == null)
                {
                    _backPreViewCommand = new RelayCommand(BackPreView);
                }

                return _backPreViewCommand;
            }
        }

        /// <summary>
        /// Returns from a single group view to the attachment overview of the data type selected in
        /// DataManageVM. It binds a fresh AttachmentsView to AttachmentsVM and to the matching
        /// shared group list.
        /// </summary>
        private void BackPreView(object para)
        {
            // The filter view is dropped only while no scan is in progress.
            if (!object.Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
                DataManageVM.Instance.DataFileterView = null;

            // With a null SelectedModel the null-conditional yields null, which matches no case,
            // so the current view stays in place.
            switch (DataManageVM.Instance.SelectedModel?.SwitchType)
            {
                case DataManageType.MessagesAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        // ItemsSource is set directly on the view's ic control, besides the shared
                        // DataContext, so each case only changes which list is shown.
                        view.ic.ItemsSource = AttachmentsVM.Instance.MessageAttachItems;

                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }

                case DataManageType.NotesAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.NotesAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.WhatsAppAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.WhatsAppAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.KakaoTalkAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.KakaoTalkAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.WeChatAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.WeChatAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.LineAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.LineAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.ViberAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.ViberAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.CalculatorAttachement:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.CalculatorAttachementItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.CallRecordingAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.CallRecordingAttachementItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.RemindersAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.ReminderAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.CalendarsAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.CalendarAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                // Instagram and Kik have cases here but none in SetDataChecked, so ticking items
                // in those groups leaves the tree entries as they were.
                case DataManageType.InstagramAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.InstagramAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                case DataManageType.KikAttachment:
                    {
                        var view = new Views.Manager.Attachments.AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        view.ic.ItemsSource = AttachmentsVM.Instance.KikAttachItems;
                        DataManageVM.Instance.SelectedDataTypeView = view;
                        break;
                    }
                default:
                    break;
            }
        }

        public RelayCommand TextChangeFilterCommand
        {
            get
            {
                if (_textChangeFilterCommand == null)
                {
                    // Enabled only for a non-null parameter, the group whose search box changed.
                    _textChangeFilterCommand = new RelayCommand(TextChangeFilter, o => o != null);
                }

                return _textChangeFilterCommand;
            }
        }
        /// <summary>
        /// Rebuilds Items from ItemsFilter by the search key and replaces the displayed view. The
        /// work is queued asynchronously on the UI dispatcher, so it runs after the current input
        /// event and Items changes after this method returns.
        /// </summary>
        private void TextChangeFilter(object para)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Any exception in filtering or view creation is caught and dropped, leaving Items
                // and the view as they were at that point.
                try
                {
                    // The parameter is cast to the group whose view is rebuilt, while SearchKey
                    // and ItemsFilter are read from this instance.
                    var scm = para as AttachmentsModelVM;

                    // An empty or null key restores the full list as a new collection.
                    if (string.IsNullOrEmpty(SearchKey))
                    {
                        scm.Items = new ObservableCollection<object>(ItemsFilter);
                    }
                    else if (scm.ItemsFilter.Count > 0 && scm.ItemsFilter.First() is AttachPhotoModel)
                    {
                        var query1 = from x in ItemsFilter.Cast<AttachPhotoModel>()
                                     where
                                        x.FileName.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileExtention.ToLower().Contains(SearchKey.ToLower())
                                     select x;
                        Items = new ObservableCollection<object>(query1);
                    }
                    else if (scm.ItemsFilter.Count > 0 && scm.ItemsFilter.First() is AttachVideoModel)
                    {
                        // Videos, audio, documents and other files also match on the size text.
                        // For example, the key "mb" matches a FileSize of "2.3 MB".
                        var query2 = from x in ItemsFilter.Cast<AttachVideoModel>()
                                     where
                                        x.FileName.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileExtention.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileSize.ToLower().Contains(SearchKey.ToLower())
                                     select x;
                        Items = new ObservableCollection<object>(query2);
                    }
                    else if (scm.ItemsFilter.Count > 0 && scm.ItemsFilter.First() is AttachAudioModel)
                    {
                        var query3 = from x in ItemsFilter.Cast<AttachAudioModel>()
                                     where
                                        x.FileName.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileExtention.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileSize.ToLower().Contains(SearchKey.ToLower())
                                     select x;
                        Items = new ObservableCollection<object>(query3);
                    }
                    else if (scm.ItemsFilter.Count > 0 && scm.ItemsFilter.First() is AttachDocumentModel)
                    {
                        var query4 = from x in ItemsFilter.Cast<AttachDocumentModel>()
                                     where
                                        x.FileName.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileExtention.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileSize.ToLower().Contains(SearchKey.ToLower())
                                     select x;
                        Items = new ObservableCollection<object>(query4);
                    }
                    else if (scm.ItemsFilter.Count > 0 && scm.ItemsFilter.First() is AttachOtherDocModel)
                    {
                        var query5 = from x in ItemsFilter.Cast<AttachOtherDocModel>()
                                     where
                                        x.FileName.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileExtention.ToLower().Contains(SearchKey.ToLower())
                                     || x.FileSize.ToLower().Contains(SearchKey.ToLower())
                                     select x;
                        Items = new ObservableCollection<object>(query5);
                    }

                    // An empty result shows the no-result view bound to the group. Otherwise a new
                    // view for the group's AttType replaces the current one.
                    if (Items.Count == 0)
                    {
                        DataManageVM.Instance.SelectedDataTypeView = new Views.Content.SearchWithNoResult() { DataContext = scm };
                    }
                    else
                    {
                        // Set to null first. An AttType with no case below leaves the view null.
                        DataManageVM.Instance.SelectedDataTypeView = null;
                        switch (scm.AttType)
                        {
                            case Enum.AttachmentsType.Photos:
                                DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Attachments.PhotoAttView() { DataContext = scm };
                                break;
                            case Enum.AttachmentsType.Videos:
                                DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Attachments.VideoAttView() { DataContext = scm };
                                break;
                            case Enum.AttachmentsType.Audios:
                                DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Attachments.AudioAttView() { DataContext = scm };
                                break;
                            case Enum.AttachmentsType.Documents:
                                DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Attachments.DocAttView() { DataContext = scm };
                                break;
                            case Enum.AttachmentsType.Others:
                                DataManageVM.Instance.SelectedDataTypeView = new Views.Manager.Attachments.OtherAttView() { DataContext = scm };
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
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
        /// Only clears the key. The filter does not run here, so Items stays as it was until the
        /// filter command runs again.
        /// </summary>
        private void ClearSearchKey(object para)
        {
            SearchKey = string.Empty;
        }
    }
}
