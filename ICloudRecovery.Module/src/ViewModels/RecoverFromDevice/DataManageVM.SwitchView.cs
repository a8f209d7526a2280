/*
 * Switches the data page to the category the user picks, working on singleton view models that
 * keep each category's data between visits. SwitchView returns early when the same category is
 * picked again, unless the search area still shows scan progress. Otherwise it rebuilds
 * RecoverTypes from the recovery mode in MainViewModel.Instance and the category, moves IsSwitched
 * and SelectedModel to the new item, logs and reports the switch, and sets the restore-to-device
 * button. Last, a switch on the category resets most categories' search, filter and visible list,
 * picks a default item for some, and assigns fresh search and list views. Any exception in that
 * last step is logged and swallowed.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.Call;
using ICloudRecovery.Module.Views.Manager.Calculator;
using ICloudRecovery.Module.Views.Manager.Calendar;
using ICloudRecovery.Module.Views.Manager.CallRecording;
using ICloudRecovery.Module.Views.Manager.Contact;
using ICloudRecovery.Module.Views.Manager.Instagram;
using ICloudRecovery.Module.Views.Manager.KakaoTalk;
using ICloudRecovery.Module.Views.Manager.Line;
using ICloudRecovery.Module.Views.Manager.Message;
using ICloudRecovery.Module.Views.Manager.Music;
using ICloudRecovery.Module.Views.Manager.Note;
using ICloudRecovery.Module.Views.Manager.Photo;
using ICloudRecovery.Module.Views.Manager.PhotoVideo;
using ICloudRecovery.Module.Views.Manager.Reminders;
using ICloudRecovery.Module.Views.Manager.Safari;
using ICloudRecovery.Module.Views.Manager.Videos;
using ICloudRecovery.Module.Views.Manager.Voice;
using ICloudRecovery.Module.Views.Manager.WeChat;
using ICloudRecovery.Module.Views.Manager.Whatsapp;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TS.ControlLibV2.Extends;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.Views.Manager.Kik;
using ICloudRecovery.Module.Views.Manager.Viber;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// view of dataview change tabs
    /// </summary>
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Switches the data-category page to the DataModel passed in para. It rebuilds the restore
        /// targets, sends a usage report, sets the visibility of the restore-to-device button, and
        /// then swaps both the search view and the main list view for the chosen category.
        /// </summary>
        private void SwitchView(object para)
        {
            // Forces a full collection before the views are rebuilt, because each switch creates
            // new view instances and collections and drops the old ones. This runs on every call,
            // including calls that return early.
            System.GC.Collect();

            #region 1 清除以前的数据
            // para is expected to be a DataModel. If it is not, model is null and the SwitchType
            // reads below throw a NullReferenceException, which this method does not catch.
            var model = para as DataModel;
            // On the first call SelectedModel is still null, so the same-category test is skipped
            // and the views are always built. The test reads SelectedModel on this object, while
            // the assignment further down goes through Instance, so the test depends on this
            // object being the one Instance returns.
            if (SelectedModel != null)
            {
                #region 模块被切换 且 搜索页面没有在搜索
                // Re-selecting the category that is already open does nothing unless the search
                // area is showing ScanProgressView. In that case the views are rebuilt even for
                // the same category, so the progress view gets replaced once the scan has
                // finished.
                if ((SelectedModel.SwitchType == model.SwitchType && !(this.DataFileterView is ScanProgressView))) return;
                #endregion
            }
            #endregion

            // The restore targets are rebuilt from scratch on each switch. Any category not named
            // below ends up with an empty list.
            RecoverTypes.Clear();
            #region 2 标题操作显示，IM备份模式下微信暂时只有恢复到设备，用于区分是否显示
            // type is read once here and feeds the report label, the log line, the button
            // visibility and the view switch below. The restore-target checks read
            // model.SwitchType directly, which holds the same value.
            var type = model.SwitchType;
            // In IM-backup restore mode, only the four chat apps get targets. Contacts and
            // messages get none in this mode because the else branch is not reached.
            if (Equals(DataRecoveryMode.IMBackupRestore, MainViewModel.Instance.DataRecoveryMode))
            {
                // Example: WhatsApp in this mode gets PC then Device. Photos matches none of the
                // four tests, gets no targets, and CurrentRecoverType later falls back to the
                // default RecoverType value.
                if (Equals(DataManageType.WeChat, model.SwitchType) ||
                    Equals(DataManageType.WhatsApp, model.SwitchType) ||
                    Equals(DataManageType.Line, model.SwitchType) ||
                    Equals(DataManageType.Viber, model.SwitchType))
                { 
                    // IM-backup restore uses the plain PC and Device targets, never the Save
                    // variants.
                    List<RecoverType> recoverType = new List<RecoverType>()
                    {
                        RecoverType.PC,
                        RecoverType.Device
                    };
                    // PC is added before Device, so PC is the entry that FirstOrDefault picks as
                    // CurrentRecoverType further down.
                    RecoverTypes.AddRange(recoverType);
                }
            }
            else
            {
                // Outside IM-backup restore, only contacts and messages get restore targets. Every
                // other category is left with an empty list.
                if (Equals(DataManageType.Contacts, model.SwitchType) ||
                    Equals(DataManageType.Messages, model.SwitchType))
                {
                    #region 没有在搜索
                    // Declared without a value because both branches below assign it before
                    // AddRange reads it.
                    List<RecoverType> recoverType;
                    // Backup and history sources use the SavePC and SaveDevice targets. All other
                    // modes use PC and Device.
                    if (Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode) ||
                        Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode))
                    {
                        // Example: Messages opened in Backup mode gets SavePC then SaveDevice, so
                        // SavePC becomes the default target.
                        recoverType = new List<RecoverType>()
                        {
                            RecoverType.SavePC,
                            RecoverType.SaveDevice
                        };
                    }
                    else
                    {
                        // Example: Contacts in FromDevice or FromiCloud mode gets PC then Device,
                        // so PC becomes the default target.
                        recoverType = new List<RecoverType>()
                        {
                            RecoverType.PC,
                            RecoverType.Device
                        };
                    }
                    // Runs after the Clear above, so targets from the previous category never
                    // carry over into this one.
                    RecoverTypes.AddRange(recoverType);
                    #endregion
                }
            }
            #endregion
            // Picks the first target as the default. It is the default value of RecoverType when
            // the list is empty.
            CurrentRecoverType = RecoverTypes.FirstOrDefault();
            // Clears the switched flag on both the built-in item list and the third-party item
            // list, so that exactly one item ends up marked. ToList gives ForEach a copy to run
            // over.
            DataTypeItems.ToList().ForEach(x => x.IsSwitched = false);
            // Clearing both lists drops the flag from whichever item was picked before, whether
            // that item came from the built-in list or the third-party list.
            ThreePartDataTypeItems.ToList().ForEach(x => x.IsSwitched = false);
            // Set only after both lists are cleared. In the other order the new item would lose
            // its flag again whenever it is one of the items in those lists.
            model.IsSwitched = true;

            #region 点击让SelectedModel动起来
            // Setting SelectedModel on the shared instance is what moves the selection highlight.
            // It also becomes the reference for the same-category check on the next call.
            Instance.SelectedModel = model;

            #endregion

            #region GA统计
            // Device is the fallback, so any mode other than iTunes or iCloud, such as Backup,
            // History or IMBackupRestore, is reported as Device.
            GAction action = GAction.Device;
            // Only the three From modes are tested, and the FromDevice test assigns the value that
            // action already holds, so only FromiTunes and FromiCloud change the reported action.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                action = GAction.Device;
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                action = GAction.iTunesBackup;
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                action = GAction.iCloud;
            // The report is labelled with the category name, for example "Photos" under the
            // ViewData category. It is sent through the async reporting method.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.ViewData, action, type.ToString());
            // Logged before any view is built, so the log names the requested category even when
            // building it fails later and the catch below swallows the error. Example: picking
            // contacts writes "Switch To View: Contacts".
            Logger.Info("Switch To View: " + type.ToString());
            #endregion

            #region 右上角 恢复到设备按钮 显示
            // Contacts and messages always show the restore-to-device button, in every mode,
            // including IM-backup restore where their target list is empty.
            if (type == DataManageType.Contacts || type == DataManageType.Messages)
            {
                ShowRecoverToDeviceBtn = Visibility.Visible;
            }
            else if (Equals(DataRecoveryMode.IMBackupRestore, MainViewModel.Instance.DataRecoveryMode) &&
                     (type == DataManageType.WeChat ||
                      type == DataManageType.WhatsApp ||
                      type == DataManageType.Line ||
                      type == DataManageType.Viber)) 
            {
                // Example: WeChat in IMBackupRestore mode shows the button. WeChat in FromDevice
                // mode matches neither test, and the button is hidden.
                ShowRecoverToDeviceBtn = Visibility.Visible;
            }
            else
            {
                // Hidden, not Collapsed, so the button keeps its layout space and the header does
                // not shift when it appears.
                ShowRecoverToDeviceBtn = Visibility.Hidden;
            }
            #endregion
            
            #region 数据切换逻辑
            // Any exception thrown while building a category's views is swallowed after it is
            // written to the log. A failure part-way through
            // leaves the search view and list view from the previous category in place.
            try
            {
                // Each case follows the same order. It first replaces the search-area view, but
                // only when ShouldHideProgress allows it, so a running scan's progress view is not
                // replaced. It then resets the category's search and filter state, and finally
                // assigns the list view. A category missing from this switch keeps the previous
                // views.
                switch (type)
                {
                    // The iCloud category reuses the app-file flow. It selects the matching entry
                    // in AppDataItems and shares AppDataTypeView with the app media categories.
                    case DataManageType.iCloud:
                        // Set before the lookup below, so AttachmentsVM already holds the iCloud
                        // type even if the lookup fails and the catch leaves the old views on
                        // screen.
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.iCloud;
                        // FirstOrDefault returns null when AppDataItems has no iCloud entry, so
                        // the next line would throw NullReferenceException, which the catch below
                        // swallows.
                        var appCloudFileVm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                        appCloudFileVm.SearchKey = string.Empty;
                        // The empty-key filter runs before the search view is bound, so the list
                        // starts unfiltered.
                        appCloudFileVm.TextChangeFilterCommand.Execute(string.Empty);
                        if (ShouldHideProgress())
                        {
                            // The search view binds the AppDataItems entry found above, not the
                            // AttachmentsVM singleton, so its bindings resolve against this one
                            // media type's entry.
                            DataFileterView = new AttachmensSearchView() { DataContext = appCloudFileVm };
                        }
                        // AppDataTypeView is created without a DataContext here, so under WPF
                        // inheritance it takes its parent's DataContext unless it sets one itself.
                        Instance.SelectedDataTypeView = new AppDataTypeView();
                        break;
                    // Photos and PhotoVideo rebuild their visible collection before they reset the
                    // filter item. Contacts, messages and most other list categories use the
                    // reverse order. Neither of these two categories picks a default item.
                    case DataManageType.Photos:
                        // ShouldHideProgress is asked again in each case, at the point where the
                        // search view would be replaced, rather than once before the switch.
                        if (ShouldHideProgress())
                        {
                            // The photo categories bind the shared singleton, so search state
                            // carries over between visits. That is why the key and filter are
                            // reset right below.
                            DataFileterView = new SearchContentView() { DataContext = PhotoManagerVM.Instance };
                        }
                        // Reset outside the ShouldHideProgress check, so the stored search key is
                        // cleared even when the search view stays unchanged during a scan.
                        PhotoManagerVM.Instance.SearchKey = string.Empty;
                        // Rebuilds the visible collection from the stored filter list, so results
                        // narrowed by an earlier search are dropped. The First calls below throw
                        // InvalidOperationException if FiltersItems is empty, and the catch
                        // swallows it.
                        PhotoManagerVM.Instance.Photos = new BindableCollection<PhotoModel>(PhotoManagerVM.Instance.ListPhotoFileter);
                        // If this First throws, DataFileterView may already hold the new search
                        // view, while SelectedDataTypeView still shows the previous category.
                        PhotoManagerVM.Instance.SelectedFilterItem = PhotoManagerVM.Instance.FiltersItems.First();

                        // A new PhotoManagerView is made on every switch. Only the singleton view
                        // model carries state from one visit to the next.
                        Instance.SelectedDataTypeView = new PhotoManagerView();
                        break;
                    // Same flow as Photos, on PhotoVideoManageVM. VideosPhotos is refilled from
                    // ListPhotoVideoFileter, and then the first filter item is selected.
                    case DataManageType.PhotoVideo:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = PhotoVideoManageVM.Instance };
                        }
                        PhotoVideoManageVM.Instance.SearchKey = string.Empty;
                        PhotoVideoManageVM.Instance.VideosPhotos = new BindableCollection<PhotoModel>(PhotoVideoManageVM.Instance.ListPhotoVideoFileter);
                        // Needs at least one entry in FiltersItems, as Photos does. Otherwise
                        // First throws, and the catch skips the view assignment below.
                        PhotoVideoManageVM.Instance.SelectedFilterItem = PhotoVideoManageVM.Instance.FiltersItems.First();
                        Instance.SelectedDataTypeView = new PhotoVideoManageView(); 
                        break;
                    case DataManageType.Videos:
                        if (ShouldHideProgress())
                        {
                            // Videos and music only swap the views. Their search key, filter and
                            // item list are not reset here.
                            DataFileterView = new SearchContentView() { DataContext = VideoManagerVM.Instance };
                        }
                        Instance.SelectedDataTypeView = new VideoManagerView();
                        break;
                    // Music follows the Videos flow exactly, using MusicManagerVM and
                    // MusicManagerView.
                    case DataManageType.Music:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = MusicManagerVM.Instance };
                        }
                        Instance.SelectedDataTypeView = new MusicManagerView();
                        break;
                    // Contacts always overwrites SelectedContact with a fresh default. Messages
                    // and the chat apps instead keep a chat that is already selected.
                    case DataManageType.Contacts:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = ContactsVM.Instance };
                        }
                        ContactsVM.Instance.SearchKey = string.Empty;
                        // Needs a non-empty FiltersItems. Otherwise First throws and the catch
                        // skips the rest of the case, with the new search view already in place.
                        ContactsVM.Instance.SelectedFilterItem = ContactsVM.Instance.FiltersItems.First();
                        // Items is copied from ContactsFileterList after the filter reset, so the
                        // list shows the full stored set.
                        ContactsVM.Instance.Items = new ObservableCollection<ContactModel>(ContactsVM.Instance.ContactsFileterList);

                        // Deleted contacts are preferred. The first deleted contact in ascending
                        // name order is selected. If there are none, the first remaining contact
                        // in descending name order is selected. An empty list gives null.
                        ContactsVM.Instance.SelectedContact =
                            ContactsVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? ContactsVM.Instance.Items.Where(x => x.IsDeleted).OrderBy(x => x.DisplayName).FirstOrDefault() :
                            ContactsVM.Instance.Items.Count(x => !x.IsDeleted) > 0 ? ContactsVM.Instance.Items.Where(x => !x.IsDeleted).OrderByDescending(x => x.DisplayName).FirstOrDefault() : null;

                        // Example for the pick just made: deleted Zoe and Amy plus Bob, not
                        // deleted, select Amy. Ann and Bob with neither deleted select Bob,
                        // because that branch sorts descending. An empty list leaves
                        // SelectedContact null.
                        Instance.SelectedDataTypeView = new ContactsView();
                        break;
                    // Messages follows the Contacts order: search view, search key, both filters,
                    // and then Items from ChatsFileterList, before the default chat check.
                    case DataManageType.Messages:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = MessageVM.Instance };
                        }
                        // Cleared on the MessageVM singleton before the filters, so search text
                        // from the last visit is no longer set when the list is rebuilt.
                        MessageVM.Instance.SearchKey = string.Empty;
                        // This filter and the number filter below each need at least one entry.
                        // Otherwise First throws, and the catch leaves the previous list view.
                        MessageVM.Instance.SelectedFilterItem = MessageVM.Instance.FiltersItems.First();
                        // Both the general filter and the number filter are reset to their first
                        // entries.
                        MessageVM.Instance.NumberSelectedFilter = MessageVM.Instance.NumberFiltersItems.First();
                        // The ObservableCollection constructor copies the stored list, so later
                        // changes to Items do not alter ChatsFileterList.
                        MessageVM.Instance.Items = new ObservableCollection<ChatModel>(MessageVM.Instance.ChatsFileterList);

                        // An existing chat selection is kept. A default is chosen only when
                        // nothing is selected and the stored list has entries. ?. makes a null
                        // list count as empty.
                        if (MessageVM.Instance.ChatsFileterList?.Count > 0 &&
                            MessageVM.Instance.SelectedChat == null)
                        {
                            // The deleted chat with the newest LastMsgTime is preferred. Otherwise
                            // the newest chat overall is selected.
                            var deletedModels = MessageVM.Instance.ChatsFileterList.Where(x => x.IsDeleted);
                            // deletedModels is a deferred LINQ query. Count enumerates the stored
                            // list once, and the ordering below enumerates it again.
                            if (deletedModels.Count() > 0)
                            {
                                // Example: deleted chats last active at 09:00 and 14:00 give the
                                // 14:00 chat, even when a newer chat that is not deleted exists.
                                MessageVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                            }
                            else
                            {
                                // Reached only when no chat is deleted. Example: chats last active
                                // at 08:00 and 11:00 give the 11:00 chat.
                                MessageVM.Instance.SelectedChat = MessageVM.Instance.ChatsFileterList.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                            }
                        }

                        Instance.SelectedDataTypeView = new MessageView();
                        break;
                    // Attachment categories have no search box, so the search area is cleared, but
                    // only when ShouldHideProgress allows it.
                    case DataManageType.MessagesAttachment:
                        // Marks message attachments as the active type on the shared
                        // AttachmentsVM, before anything in this case can throw.
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Message;
                        if (ShouldHideProgress())
                        {
                            // Assigned through Instance here, while other cases assign
                            // DataFileterView on this object. Both paths must reach the same
                            // object for the search area to change.
                            Instance.DataFileterView = null;
                        }
                        // Each attachment group's visible Items is refilled from its own
                        // ItemsFilter, which undoes any earlier filtering.
                        foreach (var messageAttachViewModel in AttachmentsVM.Instance.MessageAttachItems)
                        {
                            messageAttachViewModel.Items = new ObservableCollection<object>(messageAttachViewModel.ItemsFilter);
                        }
                        // A new AttachmentsView is built for every attachment category. Its
                        // DataContext is always the AttachmentsVM singleton, and only the group
                        // list bound to ic below differs per category.
                        AttachmentsView messageAttachmentsView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        // The item control inside the view is bound in code to the group list for
                        // this category. The shared AttachmentsView only shows the groups that are
                        // bound here.
                        messageAttachmentsView.ic.ItemsSource = AttachmentsVM.Instance.MessageAttachItems;
                        Instance.SelectedDataTypeView = messageAttachmentsView;
                        break;
                    // Call history resets the search key, the general filter and the number
                    // filter, but it picks no default call.
                    case DataManageType.CallHistory:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = CallVM.Instance };
                        }
                        CallVM.Instance.SearchKey = string.Empty;
                        CallVM.Instance.SelectedFilterItem = CallVM.Instance.FiltersItems.First();
                        CallVM.Instance.NumberSelectedFilter = CallVM.Instance.NumberFiltersItems.First();
                        // CallFilterList is copied into a new BindableCollection, so the visible
                        // list starts from the full stored set on each visit.
                        CallVM.Instance.Items = new BindableCollection<CallModel>(CallVM.Instance.CallFilterList);
                        Instance.SelectedDataTypeView = new CallView();
                        break;
                    // Voicemails reset the key, the filter and the list from VoiceMailFilterList,
                    // and they set no default selection here.
                    case DataManageType.Voicemails:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = VoiceMailVM.Instance };
                        }
                        VoiceMailVM.Instance.SearchKey = string.Empty;
                        VoiceMailVM.Instance.SelectedFilterItem = VoiceMailVM.Instance.FiltersItems.First();
                        VoiceMailVM.Instance.Items = new ObservableCollection<VoiceMailModel>(VoiceMailVM.Instance.VoiceMailFilterList);

                        Instance.SelectedDataTypeView = new VoiceMailView();
                        break;
                    // Voice memos use the same reset as voicemails, over VoiceMemoFilterList, with
                    // no default selection.
                    case DataManageType.VoiceMemos:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = VoiceMemoVM.Instance };
                        }
                        VoiceMemoVM.Instance.SearchKey = string.Empty;
                        VoiceMemoVM.Instance.SelectedFilterItem = VoiceMemoVM.Instance.FiltersItems.First();
                        VoiceMemoVM.Instance.Items = new ObservableCollection<VoiceMemoModel>(VoiceMemoVM.Instance.VoiceMemoFilterList);

                        Instance.SelectedDataTypeView = new VoiceMemoView();
                        break;
                    // Notes reset the key, the filter and the list from NoteFilterList, and they
                    // set no default note.
                    case DataManageType.Notes:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = NoteVM.Instance };
                        }

                        NoteVM.Instance.SearchKey = string.Empty;
                        NoteVM.Instance.SelectedFilterItem = NoteVM.Instance.FiltersItems.First();
                        NoteVM.Instance.Items = new BindableCollection<NoteModel>(NoteVM.Instance.NoteFilterList);

                        Instance.SelectedDataTypeView = new NoteView();
                        break;
                    // Note attachments use the same flow as message attachments, with the Note
                    // type and NotesAttachItems.
                    case DataManageType.NotesAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Note;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var notesAttachViewModel in AttachmentsVM.Instance.NotesAttachItems)
                        {
                            notesAttachViewModel.Items = new ObservableCollection<object>(notesAttachViewModel.ItemsFilter);
                        }
                        AttachmentsView notesAttachmentsView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        notesAttachmentsView.ic.ItemsSource = AttachmentsVM.Instance.NotesAttachItems;
                        Instance.SelectedDataTypeView = notesAttachmentsView;
                        break;
                    // Calculator and its math notes only clear SearchKey. Their filter and list
                    // keep whatever an earlier visit left.
                    case DataManageType.Calculator:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = CalculatorVM.Instance };
                        }
                        CalculatorVM.Instance.SearchKey = string.Empty;
                        // Fully qualified because the view class is named Calculator, the same as
                        // its namespace segment.
                        Instance.SelectedDataTypeView = new ICloudRecovery.Module.Views.Manager.Calculator.Calculator();
                        break;
                    // CalculatorMathNotes follows the Calculator flow with its own singleton and
                    // view.
                    case DataManageType.CalculatorMathNotes:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = CalculatorMathNotesVM.Instance };
                        }
                        CalculatorMathNotesVM.Instance.SearchKey = string.Empty;
                        Instance.SelectedDataTypeView = new CalculatorMathNotesView();
                        break;
                    // Calculator attachments use the attachment flow with the Calculator type and
                    // CalculatorAttachementItems.
                    case DataManageType.CalculatorAttachement:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Calculator;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var calculatorAttachementViewModel in AttachmentsVM.Instance.CalculatorAttachementItems)
                        {
                            calculatorAttachementViewModel.Items = new ObservableCollection<object>(calculatorAttachementViewModel.ItemsFilter);
                        }
                        AttachmentsView calculatorAttachmentView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        calculatorAttachmentView.ic.ItemsSource = AttachmentsVM.Instance.CalculatorAttachementItems;
                        Instance.SelectedDataTypeView = calculatorAttachmentView;
                        break;
                    // Call recordings, like the calculator, only clear SearchKey before the new
                    // view is created.
                    case DataManageType.CallRecording:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = CallRecordingVM.Instance };
                        }
                        CallRecordingVM.Instance.SearchKey = string.Empty;
                        Instance.SelectedDataTypeView = new CallRecordingView();
                        break;
                    // Call-recording attachments use the attachment flow with the CallRecording
                    // type and CallRecordingAttachementItems.
                    case DataManageType.CallRecordingAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.CallRecording;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var callRecordingAttachementViewModel in AttachmentsVM.Instance.CallRecordingAttachementItems)
                        {
                            callRecordingAttachementViewModel.Items = new ObservableCollection<object>(callRecordingAttachementViewModel.ItemsFilter);
                        }
                        AttachmentsView callRecordingAttachmentsView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        callRecordingAttachmentsView.ic.ItemsSource = AttachmentsVM.Instance.CallRecordingAttachementItems;
                        Instance.SelectedDataTypeView = callRecordingAttachmentsView;
                        break;
                    // Reminders reset the key, the filter and the list, and then always overwrite
                    // SelectedItem with a fresh default.
                    case DataManageType.Reminders:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = RemindersVM.Instance };
                        }
                        RemindersVM.Instance.SearchKey = string.Empty;
                        RemindersVM.Instance.SelectedFilterItem = RemindersVM.Instance.FiltersItems.First();
                        RemindersVM.Instance.Items = new ObservableCollection<RemindersModel>(RemindersVM.Instance.ReminderFilterList);

                        // Deleted reminders are preferred, and the first one in list order is
                        // selected. The OrderByDescending in the second test only feeds Count, so
                        // the fallback is the first non-deleted reminder in list order, not the
                        // latest ReminderTime.
                        RemindersVM.Instance.SelectedItem =
                            RemindersVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? RemindersVM.Instance.Items.Where(x => x.IsDeleted).FirstOrDefault() :
                            RemindersVM.Instance.Items.OrderByDescending(x => x.ReminderTime).Count(x => !x.IsDeleted) > 0 ? RemindersVM.Instance.Items.FirstOrDefault(x => !x.IsDeleted) : null;

                        // Example for the pick above: reminders A then B, neither deleted and B
                        // with the later ReminderTime, select A. Among the list views, only
                        // RemindersView and CalendarView get their DataContext set here.
                        Instance.SelectedDataTypeView = new RemindersView() { DataContext = RemindersVM.Instance };
                        break;
                    // Reminder attachments use the attachment flow with the Reminder type and
                    // ReminderAttachItems.
                    case DataManageType.RemindersAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Reminder;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var reminderAttachViewModel in AttachmentsVM.Instance.ReminderAttachItems)
                        {
                            reminderAttachViewModel.Items = new ObservableCollection<object>(reminderAttachViewModel.ItemsFilter);
                        }
                        AttachmentsView reminderAttachmentsView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        reminderAttachmentsView.ic.ItemsSource = AttachmentsVM.Instance.ReminderAttachItems;
                        Instance.SelectedDataTypeView = reminderAttachmentsView;
                        break;
                    // Calendars reset the key, the filter and the list from CalendarFilterList,
                    // and then always overwrite SelectedItem.
                    case DataManageType.Calendars:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = CalendarVM.Instance };
                        }
                        CalendarVM.Instance.SearchKey = string.Empty;
                        CalendarVM.Instance.SelectedFilterItem = CalendarVM.Instance.FiltersItems.First();
                        CalendarVM.Instance.Items = new BindableCollection<CalendarModel>(CalendarVM.Instance.CalendarFilterList);

                        // Same preference as reminders. The first deleted event wins, then the
                        // first remaining event. An empty list gives null.
                        CalendarVM.Instance.SelectedItem =
                            CalendarVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? CalendarVM.Instance.Items.Where(x => x.IsDeleted).FirstOrDefault() :
                            CalendarVM.Instance.Items.Count(x => !x.IsDeleted) > 0 ? CalendarVM.Instance.Items.Where(x => !x.IsDeleted).FirstOrDefault() : null;

                        // Example for the pick above: event X, not deleted, and event Y, deleted,
                        // select Y. X and Z, neither deleted, select X because it comes first in
                        // list order.
                        Instance.SelectedDataTypeView = new CalendarView() { DataContext = CalendarVM.Instance };
                        break;
                    // Calendar attachments use the attachment flow with the Calendar type and
                    // CalendarAttachItems.
                    case DataManageType.CalendarsAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Calendar;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var reminderAttachViewModel in AttachmentsVM.Instance.CalendarAttachItems)
                        {
                            reminderAttachViewModel.Items = new ObservableCollection<object>(reminderAttachViewModel.ItemsFilter);
                        }
                        AttachmentsView calendarAttachmentsView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        calendarAttachmentsView.ic.ItemsSource = AttachmentsVM.Instance.CalendarAttachItems;
                        Instance.SelectedDataTypeView = calendarAttachmentsView;
                        break;
                    // Safari history resets the key, the filter and the list from
                    // SafariHistoryFilterList, and then always overwrites SelectedItem.
                    case DataManageType.SafariHistory:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = SafariHistoryVM.Instance };
                        }
                        SafariHistoryVM.Instance.SearchKey = string.Empty;
                        SafariHistoryVM.Instance.SelectedFilterItem = SafariHistoryVM.Instance.FiltersItems.First();
                        SafariHistoryVM.Instance.Items = new ObservableCollection<SafariHistoryModel>(SafariHistoryVM.Instance.SafariHistoryFilterList);

                        // The first deleted entry by ascending title is preferred, then the first
                        // remaining entry by title. An empty list gives null.
                        SafariHistoryVM.Instance.SelectedItem =
                             SafariHistoryVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? SafariHistoryVM.Instance.Items.OrderBy(x => x.Title).Where(x => x.IsDeleted).FirstOrDefault() :
                            SafariHistoryVM.Instance.Items.Count(x => !x.IsDeleted) > 0 ? SafariHistoryVM.Instance.Items.OrderBy(x => x.Title).Where(x => !x.IsDeleted).FirstOrDefault() : null;

                        // Example for the pick above: deleted entries titled "news" and "mail"
                        // select "mail". With no deleted entry, the entry whose title sorts first
                        // is picked.
                        Instance.SelectedDataTypeView = new SafariHistoryView();
                        break;
                    // Bookmarks follow the Safari history pattern over SafariBookmarkFilterList.
                    case DataManageType.Bookmarks:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = SafariBookmarkVM.Instance };
                        }
                        SafariBookmarkVM.Instance.SearchKey = string.Empty;
                        SafariBookmarkVM.Instance.SelectedFilterItem = SafariBookmarkVM.Instance.FiltersItems.First();
                        SafariBookmarkVM.Instance.Items = new ObservableCollection<SafariBookmarkModel>(SafariBookmarkVM.Instance.SafariBookmarkFilterList);

                        // The whole list is sorted by Title before Where keeps the matching
                        // entries. Example: deleted bookmarks "b" and "a" select "a". With none
                        // deleted, the first bookmark by title is chosen. An empty list gives
                        // null.
                        SafariBookmarkVM.Instance.SelectedItem =
                            SafariBookmarkVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? SafariBookmarkVM.Instance.Items.OrderBy(x => x.Title).Where(x => x.IsDeleted).FirstOrDefault() :
                            SafariBookmarkVM.Instance.Items.Count(x => !x.IsDeleted) > 0 ? SafariBookmarkVM.Instance.Items.OrderBy(x => x.Title).Where(x => !x.IsDeleted).FirstOrDefault() : null;

                        Instance.SelectedDataTypeView = new SafariBookmarkView();
                        break;
                    // FaceTime entries are CallModel items, as in call history, but FaceTime also
                    // picks a default call.
                    case DataManageType.FaceTime:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = FaceTimeVM.Instance };
                        }
                        FaceTimeVM.Instance.SearchKey = string.Empty;
                        FaceTimeVM.Instance.SelectedFilterItem = FaceTimeVM.Instance.FiltersItems.First();
                        FaceTimeVM.Instance.Items = new ObservableCollection<CallModel>(FaceTimeVM.Instance.FaceTimeFilterList);

                        // Deleted FaceTime calls are preferred, taking the first one in list
                        // order.
                        FaceTimeVM.Instance.SelectedItem =
                            FaceTimeVM.Instance.Items.Count(x => x.IsDeleted) > 0 ? FaceTimeVM.Instance.Items.Where(x => x.IsDeleted).FirstOrDefault() :
                            FaceTimeVM.Instance.Items.Count(x => !x.IsDeleted) > 0 ? FaceTimeVM.Instance.Items.Where(x => !x.IsDeleted).FirstOrDefault() : null;

                        // Example for the pick above: call C1, not deleted, and call C2, deleted,
                        // select C2. With no deleted call, C1 is chosen because it is first in
                        // list order.
                        Instance.SelectedDataTypeView = new FaceTimeView();
                        break;
                    // App photos use the iCloud flow with the AppPhoto media type. The type is
                    // selected, the matching AppDataItems entry is reset, and then the views are
                    // swapped.
                    case DataManageType.AppPhotos:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.AppPhoto;
                        // A null result here throws on the next line. The catch below then
                        // swallows it and the views are not switched.
                        var appPhotoFileVm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);
                        // Cleared on the entry, not on AttachmentsVM, so each app media type keeps
                        // its own search key.
                        appPhotoFileVm.SearchKey = string.Empty;
                        appPhotoFileVm.TextChangeFilterCommand.Execute(string.Empty);
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new AttachmensSearchView() { DataContext = appPhotoFileVm };
                        }
                        Instance.SelectedDataTypeView = new AppDataTypeView();
                        break;
                    // Same flow as AppPhotos, for the AppVideo media type.
                    case DataManageType.AppVideos:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.AppVideo;
                        // FirstOrDefault takes the first entry of this media type, so only that
                        // entry is reset and bound here.
                        var appVideoFileVm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);
                        appVideoFileVm.SearchKey = string.Empty;
                        appVideoFileVm.TextChangeFilterCommand.Execute(string.Empty);
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new AttachmensSearchView() { DataContext = appVideoFileVm };
                        }
                        Instance.SelectedDataTypeView = new AppDataTypeView();
                        break;
                    // Same flow as AppPhotos, for the AppAudio media type.
                    case DataManageType.AppAudios:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.AppAudio;
                        var appAudioFileVm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);
                        appAudioFileVm.SearchKey = string.Empty;
                        appAudioFileVm.TextChangeFilterCommand.Execute(string.Empty);
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new AttachmensSearchView() { DataContext = appAudioFileVm };
                        }
                        Instance.SelectedDataTypeView = new AppDataTypeView();
                        break;
                    // Same flow as AppPhotos, for the AppDocument media type.
                    case DataManageType.AppDocuments:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.AppDocument;
                        var appDocumentFileVm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);
                        appDocumentFileVm.SearchKey = string.Empty;
                        appDocumentFileVm.TextChangeFilterCommand.Execute(string.Empty);
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new AttachmensSearchView() { DataContext = appDocumentFileVm };
                        }
                        Instance.SelectedDataTypeView = new AppDataTypeView();
                        break;
                    // WhatsApp works on the selected account's chat list, SelectedChatListVM,
                    // instead of a flat Items list on the singleton. Unlike Line, Kik and WeChat,
                    // it sets no number filter and has no fallback to the first account.
                    case DataManageType.WhatsApp:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = WhatsAppAccountVM.Instance };
                        }
                        WhatsAppAccountVM.Instance.SearchKey = string.Empty;
                        // FiltersItems must not be empty, or First throws before the chat list is
                        // reset.
                        WhatsAppAccountVM.Instance.SelectedFilterItem = WhatsAppAccountVM.Instance.FiltersItems.First();
                        // The visible chats for the currently selected account are refilled from
                        // its FilterItems. This throws if no account is selected.
                        WhatsAppAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems);

                        // While a scan is running, the busy animation is shown and the default
                        // chat is not picked, since the list is still being filled. The pick
                        // happens on a later switch made after the scan.
                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            WhatsAppAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            // Cleared once the scan is over, so an animation switched on during an
                            // earlier visit while scanning is turned off.
                            WhatsAppAccountVM.Instance.IsShowBusyAnimation = false;
                            // SelectedChat lives on the singleton, so a chat picked on an earlier
                            // visit stays selected. This default pick runs only while it is still
                            // null.
                            if (WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems?.Count > 0 &&
                            WhatsAppAccountVM.Instance.SelectedChat == null)
                            {
                                // The newest deleted chat is preferred. Otherwise the newest chat
                                // is selected, ordered by LastMsgTime.
                                var deletedModels = WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                // Count runs the deferred query once, and the ordering below runs
                                // it again.
                                if (deletedModels.Count() > 0)
                                {
                                    // Example: deleted chats last active at 10:00 and 16:00 select
                                    // the 16:00 chat.
                                    WhatsAppAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    // Reached when no chat is deleted, so the chat with the newest
                                    // LastMsgTime wins.
                                    WhatsAppAccountVM.Instance.SelectedChat = WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                        }
                        Instance.SelectedDataTypeView = new WhatsAppView();
                        break;
                    case DataManageType.WhatsAppAttachment:
                        // WhatsApp attachments use the attachment flow with the Whatsapp type and
                        // WhatsAppAttachItems.
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Whatsapp;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.WhatsAppAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView attachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        attachView.ic.ItemsSource = AttachmentsVM.Instance.WhatsAppAttachItems;
                        Instance.SelectedDataTypeView = attachView;
                        break;
                    // KakaoTalk repeats the WhatsApp flow on KakaoTalkVM, with no number filter
                    // and no account fallback.
                    case DataManageType.KakaoTalk:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = KakaoTalkVM.Instance };
                        }
                        KakaoTalkVM.Instance.SearchKey = string.Empty;
                        KakaoTalkVM.Instance.SelectedFilterItem = KakaoTalkVM.Instance.FiltersItems.First();
                        KakaoTalkVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(KakaoTalkVM.Instance.SelectedChatListVM.FilterItems);

                        // While scanning, only the busy animation is set, and any existing
                        // SelectedChat is left alone.
                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            KakaoTalkVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            KakaoTalkVM.Instance.IsShowBusyAnimation = false;
                            if (KakaoTalkVM.Instance.SelectedChatListVM.FilterItems?.Count > 0 &&
                            KakaoTalkVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    KakaoTalkVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    KakaoTalkVM.Instance.SelectedChat = KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                        }
                        Instance.SelectedDataTypeView = new KakaoTalkView();
                        break;
                    // KakaoTalk attachments use the attachment flow with the KakaoTalk type and
                    // KakaoTalkAttachItems.
                    case DataManageType.KakaoTalkAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.KakaoTalk;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.KakaoTalkAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView kakaoAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        kakaoAttachView.ic.ItemsSource = AttachmentsVM.Instance.KakaoTalkAttachItems;
                        Instance.SelectedDataTypeView = kakaoAttachView;
                        break;
                    // Instagram repeats the WhatsApp flow on InstagramAccountVM, with no number
                    // filter and no account fallback.
                    case DataManageType.Instagram:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = InstagramAccountVM.Instance };
                        }
                        InstagramAccountVM.Instance.SearchKey = string.Empty;
                        InstagramAccountVM.Instance.SelectedFilterItem = InstagramAccountVM.Instance.FiltersItems.First();
                        InstagramAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(InstagramAccountVM.Instance.SelectedChatListVM.FilterItems);

                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            InstagramAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            InstagramAccountVM.Instance.IsShowBusyAnimation = false;
                            if (InstagramAccountVM.Instance.SelectedChatListVM.FilterItems?.Count > 0 &&
                             InstagramAccountVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    InstagramAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    InstagramAccountVM.Instance.SelectedChat = InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                        }
                        Instance.SelectedDataTypeView = new InstagramView();
                        break;
                    // Instagram attachments use the attachment flow with the Instagram type and
                    // InstagramAttachItems.
                    case DataManageType.InstagramAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Instagram;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.InstagramAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView instaAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        instaAttachView.ic.ItemsSource = AttachmentsVM.Instance.InstagramAttachItems;
                        Instance.SelectedDataTypeView = instaAttachView;
                        break;
                    // Viber calls use the flat-list pattern of call history over
                    // ViberCallFilterList, with a single filter and no default pick.
                    case DataManageType.ViberCall:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = ViberCallVM.Instance };
                        }
                        ViberCallVM.Instance.SearchKey = string.Empty;
                        ViberCallVM.Instance.SelectedFilterItem = ViberCallVM.Instance.FiltersItems.First();
                        ViberCallVM.Instance.Items = new ObservableCollection<ViberCallModel>(ViberCallVM.Instance.ViberCallFilterList);
                        Instance.SelectedDataTypeView = new ViberCallView();
                        break;
                    // Viber chats follow the WhatsApp flow on ViberAccountVM.
                    case DataManageType.Viber:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = ViberAccountVM.Instance };
                        }
                        ViberAccountVM.Instance.SearchKey = string.Empty;
                        ViberAccountVM.Instance.SelectedFilterItem = ViberAccountVM.Instance.FiltersItems.First();
                        ViberAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(ViberAccountVM.Instance.SelectedChatListVM.FilterItems);

                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            ViberAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            ViberAccountVM.Instance.IsShowBusyAnimation = false;
                            if (ViberAccountVM.Instance.SelectedChatListVM.FilterItems?.Count > 0 &&
                             ViberAccountVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    ViberAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    ViberAccountVM.Instance.SelectedChat = ViberAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                        }
                        Instance.SelectedDataTypeView = new ViberView();
                        break;
                    // Viber attachments use the attachment flow with the Viber type and
                    // ViberAttachItems.
                    case DataManageType.ViberAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Viber;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.ViberAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView viberAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        viberAttachView.ic.ItemsSource = AttachmentsVM.Instance.ViberAttachItems;
                        Instance.SelectedDataTypeView = viberAttachView;
                        break;
                    // Line adds two steps to the WhatsApp flow. It falls back to the first account
                    // when none is selected, and it sets the number filter that matches that
                    // account.
                    case DataManageType.Line:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = LineAccountVM.Instance };
                        }
                        LineAccountVM.Instance.SearchKey = string.Empty;
                        LineAccountVM.Instance.SelectedFilterItem = LineAccountVM.Instance.FiltersItems.First();
                        // First with a predicate throws InvalidOperationException when no number
                        // filter matches the selected account's UniqueIdentifyCode, or when there
                        // is no account. The catch then skips the rest of this case.
                        if (LineAccountVM.Instance.SelectedChatListVM == null)
                        {
                            // The order of AccountItems decides the default account, because the
                            // first entry is taken.
                            LineAccountVM.Instance.SelectedChatListVM = LineAccountVM.Instance.AccountItems.FirstOrDefault();
                        }
                        // Example: if the selected account's UniqueIdentifyCode is "A1" and
                        // NumberFiltersItems holds entries with SearchCode "A1" and "B2", the "A1"
                        // entry becomes NumberSelectedFilter.
                        LineAccountVM.Instance.NumberSelectedFilter = LineAccountVM.Instance.NumberFiltersItems.First(x => x.SearchCode == LineAccountVM.Instance.SelectedChatListVM.UniqueIdentifyCode);
                        // Only the selected account's visible chats are reset. Other accounts in
                        // AccountItems keep their Items as they were.
                        LineAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(LineAccountVM.Instance.SelectedChatListVM.FilterItems);

                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            LineAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            LineAccountVM.Instance.IsShowBusyAnimation = false;
                            #region
                            // Falls back to the first account when none is selected. The same
                            // fallback also runs above, before SelectedChatListVM is first read.
                            if (LineAccountVM.Instance.SelectedChatListVM == null)
                            {
                                // With AccountItems empty this stays null, and the ?. chain below
                                // then counts as having no chats, so no chat is picked.
                                LineAccountVM.Instance.SelectedChatListVM = LineAccountVM.Instance.AccountItems.FirstOrDefault();
                            }
                            if (LineAccountVM.Instance.SelectedChatListVM?.FilterItems?.Count > 0 &&
                           LineAccountVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = LineAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    LineAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    LineAccountVM.Instance.SelectedChat = LineAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                            #endregion
                        }
                        Instance.SelectedDataTypeView = new LineView();
                        break;
                    // Line attachments use the attachment flow with the Line type and
                    // LineAttachItems.
                    case DataManageType.LineAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Line;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.LineAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView lineAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        lineAttachView.ic.ItemsSource = AttachmentsVM.Instance.LineAttachItems;
                        Instance.SelectedDataTypeView = lineAttachView;
                        break;

                    // Kik follows the Line flow on KikAccountVM, including the account fallback
                    // and the number filter keyed by UniqueIdentifyCode.
                    case DataManageType.Kik:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = KikAccountVM.Instance };
                        }
                        KikAccountVM.Instance.SearchKey = string.Empty;
                        KikAccountVM.Instance.SelectedFilterItem = KikAccountVM.Instance.FiltersItems.First();
                        // Requires a number filter whose SearchCode matches the selected account,
                        // the same as for Line.
                        if (KikAccountVM.Instance.SelectedChatListVM == null)
                        {
                            KikAccountVM.Instance.SelectedChatListVM = KikAccountVM.Instance.AccountItems.FirstOrDefault();
                        }
                        KikAccountVM.Instance.NumberSelectedFilter = KikAccountVM.Instance.NumberFiltersItems.First(x => x.SearchCode == KikAccountVM.Instance.SelectedChatListVM.UniqueIdentifyCode);
                        // Only the selected Kik account's chat list is refilled. Other accounts
                        // keep their current Items.
                        KikAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(KikAccountVM.Instance.SelectedChatListVM.FilterItems);

                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            KikAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            KikAccountVM.Instance.IsShowBusyAnimation = false;
                            #region
                            if (KikAccountVM.Instance.SelectedChatListVM == null)
                            {
                                KikAccountVM.Instance.SelectedChatListVM = KikAccountVM.Instance.AccountItems.FirstOrDefault();
                            }
                            if (KikAccountVM.Instance.SelectedChatListVM?.FilterItems?.Count > 0 &&
                           KikAccountVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = KikAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    KikAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    KikAccountVM.Instance.SelectedChat = KikAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                            #endregion
                        }
                        Instance.SelectedDataTypeView = new KikView();
                        break;
                    // Kik attachments use the attachment flow with the Kik type and
                    // KikAttachItems.
                    case DataManageType.KikAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Kik;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.KikAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView kikAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        kikAttachView.ic.ItemsSource = AttachmentsVM.Instance.KikAttachItems;
                        Instance.SelectedDataTypeView = kikAttachView;
                        break;

                    // Messenger resets the key, the filter and the list from ContactsFileterList
                    // on MessengerVM but, unlike Contacts, picks no default contact.
                    case DataManageType.Messenger:
                        if (ShouldHideProgress())
                        {
                            DataFileterView = new SearchContentView() { DataContext = MessengerVM.Instance };
                        }
                        // Cleared on MessengerVM, not on ContactsVM, even though the list view
                        // created below is ContactsView.
                        MessengerVM.Instance.SearchKey = string.Empty;
                        MessengerVM.Instance.SelectedFilterItem = MessengerVM.Instance.FiltersItems.First();
                        // Messenger reuses ContactsView but fills MessengerVM. The view's own
                        // binding decides which singleton it shows.
                        MessengerVM.Instance.Items = new ObservableCollection<ContactModel>(MessengerVM.Instance.ContactsFileterList);
                        Instance.SelectedDataTypeView = new ContactsView();
                        break;
                    // WeChat follows the Line flow on WeChatAccountVM, with the account fallback
                    // and the matching number filter.
                    case DataManageType.WeChat:
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = new SearchContentView() { DataContext = WeChatAccountVM.Instance };
                        }
                        WeChatAccountVM.Instance.SearchKey = string.Empty;
                        WeChatAccountVM.Instance.SelectedFilterItem = WeChatAccountVM.Instance.FiltersItems.First();
                        // The number filter must match the selected WeChat account. Otherwise
                        // First throws and the rest of this case is skipped.
                        if (WeChatAccountVM.Instance.SelectedChatListVM == null)
                        {
                            WeChatAccountVM.Instance.SelectedChatListVM = WeChatAccountVM.Instance.AccountItems.FirstOrDefault();
                        }
                        // Example: if the fallback selects the first account, with code "w1", the
                        // number filter whose SearchCode is "w1" is chosen.
                        WeChatAccountVM.Instance.NumberSelectedFilter = WeChatAccountVM.Instance.NumberFiltersItems.First(x => x.SearchCode == WeChatAccountVM.Instance.SelectedChatListVM.UniqueIdentifyCode);
                        WeChatAccountVM.Instance.SelectedChatListVM.Items = new ObservableCollection<ChatVM>(WeChatAccountVM.Instance.SelectedChatListVM.FilterItems);

                        // The view setup in this case does not check the recovery mode, so it is
                        // the same in IM-backup restore as in every other mode.
                        if (Equals(ScanResultType.Scanning, ScanResult))
                        {
                            WeChatAccountVM.Instance.IsShowBusyAnimation = true;
                        }
                        else
                        {
                            WeChatAccountVM.Instance.IsShowBusyAnimation = false;
                            #region
                            if (WeChatAccountVM.Instance.SelectedChatListVM == null)
                            {
                                WeChatAccountVM.Instance.SelectedChatListVM = WeChatAccountVM.Instance.AccountItems.FirstOrDefault();
                            }
                            if (WeChatAccountVM.Instance.SelectedChatListVM?.FilterItems?.Count > 0 &&
                           WeChatAccountVM.Instance.SelectedChat == null)
                            {
                                var deletedModels = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.IsDeleted); // 曾经删除的有哪些
                                if (deletedModels.Count() > 0)
                                {
                                    WeChatAccountVM.Instance.SelectedChat = deletedModels.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                                else
                                {
                                    WeChatAccountVM.Instance.SelectedChat = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.OrderByDescending(x => x.LastMsgTime).FirstOrDefault();
                                }
                            }
                            #endregion
                        }
                        Instance.SelectedDataTypeView = new WeChatView();
                        break;
                    // WeChat attachments use the attachment flow with the Wechat type and
                    // WeChatAttachItems.
                    case DataManageType.WeChatAttachment:
                        AttachmentsVM.Instance.SelectedAttType = SelectedAttachType.Wechat;
                        if (ShouldHideProgress())
                        {
                            Instance.DataFileterView = null;
                        }
                        foreach (var attachViewModel in AttachmentsVM.Instance.WeChatAttachItems)
                        {
                            attachViewModel.Items = new ObservableCollection<object>(attachViewModel.ItemsFilter);
                        }
                        AttachmentsView wechatAttachView = new AttachmentsView()
                        {
                            DataContext = AttachmentsVM.Instance
                        };
                        wechatAttachView.ic.ItemsSource = AttachmentsVM.Instance.WeChatAttachItems;
                        Instance.SelectedDataTypeView = wechatAttachView;
                        break;
                }

                // Runs only if the switch completed without an exception, so that the print state
                // follows the newly shown category.
                Common.UpdatePrintStatus();  //当前和打印状态，统一打印页面。
            }
            catch (System.Exception ex)
            {
                // Every exception is logged. This exception type also leaves a line with the time.
                Logger.Info("Switch view failed: " + ex);
                // The log line above holds ex.ToString(), which includes the exception type,
                // message and stack trace.
                if (ex is System.ArgumentOutOfRangeException)
                {
                    Logger.Info($"Current time: {System.DateTime.Now}");
                }
            }
            #endregion
        }
    }
}
