/*
 * Handles a click on one category check box of the data-management screen and passes the new state
 * down to that category's own view model. CheckedSelectData flips the clicked DataModel between
 * AllSelect and UnSelect. A switch on its SwitchType then writes that state into the matching
 * singleton: filtered item lists, header flags, chats and their non-Notify messages, attachment
 * groups through CheckedChanged, app media folders, or the iCloud file types. The chat-app
 * branches also overwrite their list in Common.IMMessageCheckedStateDic, and the iCloud branch
 * sends a messenger notice. The toggle must run before the switch, and
 * Common.SelectAllSelecteCtlType runs last so the overall state is rebuilt from what the branches
 * wrote.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.Linq;
using TS.MvvmLight.Messaging;
using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// View model for the device data-management screen; this handler toggles whole categories of
    /// recovered items on or off.
    /// </summary>
    public partial class DataManageVM:ViewModelBase
    {
        /// <summary>
        /// Command handler for a category check box. para must be a DataModel: a null or other type
        /// makes model null and the next line throws NullReferenceException.
        /// </summary>
        private void CheckedSelectData(object para)
        {
            // DataModel is a reference type, since 'as' is applied to it, so model is the same
            // object the check box is bound to. Writing its SelectedType below updates that row
            // directly. GetTriggerRecoverLabel1 reads SelectedType from the DataModel objects in
            // DataTypeItems and ThreePartDataTypeItems.
            var model = para as DataModel;
            // The toggle below changes only SelectedType, never SwitchType, so reading the type
            // here or after the toggle picks the same switch case.
            var type = model.SwitchType;
            // Two-state toggle: only AllSelect goes to UnSelect, so any other state, including a
            // partial selection, becomes AllSelect. One click on a partly checked category
            // therefore selects everything in it.
            if (model.SelectedType == DataSelectedType.AllSelect)
            {
                // This path feeds the else branches of the switch. For example, a fully checked
                // Contacts row becomes UnSelect, and the Contacts case then clears every filtered
                // contact.
                model.SelectedType = DataSelectedType.UnSelect;
            }
            else
            {
                // For example, a Messages row with 2 of 5 chats checked arrives here in a partial
                // state, becomes AllSelect, and the Messages case then checks all 5 filtered
                // chats.
                model.SelectedType = DataSelectedType.AllSelect;
            }
            // Each branch reads model.SelectedType after the toggle above, so it applies the new
            // state, not the one the user clicked from.
            switch (type)
            {
                // GetTriggerRecoverLabel1 counts a partly selected Contacts category by IsSelected
                // over this same ContactsFileterList, so these assignments are exactly what that
                // count reads.
                case DataManageType.Contacts:
                    // Only the items in the filtered list are touched; contacts hidden by the
                    // current filter keep their old selection.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // ToList takes a snapshot first, so IsSelected change handlers that add to
                        // or remove from the source list cannot break the iteration.
                        ContactsVM.Instance.ContactsFileterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        // This mirrors the select branch: every contact in the filtered snapshot
                        // is set to false, and hidden contacts are not touched.
                        ContactsVM.Instance.ContactsFileterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    // Contacts writes no header state on ContactsVM; only the item flags change.
                    break;
                // For a partly selected Messages category, GetTriggerRecoverLabel1 counts chats
                // whose SelectedType is not UnSelect, so the chat-level SelectedType written here
                // decides that number.
                case DataManageType.Messages:
                    // Each chat gets the category state, and its messages are checked one by one.
                    // Messages of type Notify are skipped, so they are never selected by this
                    // toggle.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Only chats in the filtered list change; chats outside the filter keep
                        // their state.
                        foreach (var item in MessageVM.Instance.ChatsFileterList.ToList())
                        {
                            // The chat's own state is set before its messages, so the chat reads
                            // AllSelect even when it holds no non-Notify messages at all.
                            item.SelectedType = DataSelectedType.AllSelect;
                            // Where filters the chat's current Messages, and ToList fixes that set
                            // before any IsSelected setter runs on the messages.
                            foreach (var ele in item.Messages.Where(x => x.MsgType != MessageContentType.Notify).ToList())
                            {
                                // Only non-Notify messages reach this line. Notify messages keep
                                // whatever IsSelected value they already had.
                                ele.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // The clearing pass walks the same filtered chat snapshot as the select
                        // pass, so the two branches act on exactly the same chats.
                        foreach (var item in MessageVM.Instance.ChatsFileterList.ToList())
                        {
                            // Setting UnSelect removes the chat from the Messages count in
                            // GetTriggerRecoverLabel1, which skips chats in the UnSelect state.
                            item.SelectedType = DataSelectedType.UnSelect;
                            // As in the select branch, Notify messages are excluded from the
                            // snapshot, so clearing never changes them either.
                            foreach (var ele in item.Messages.Where(x => x.MsgType != MessageContentType.Notify).ToList())
                            {
                                // After this loop every non-Notify message of every filtered chat
                                // is false, matching the chat's UnSelect state.
                                ele.IsSelected = false;
                            }
                        }
                    }
                    // Messages writes no header state on MessageVM; only chats and messages
                    // change.
                    break;
                // The list passed to CheckedChanged here is MessageAttachItems, the same list
                // GetCheckedNum reads when it counts a partly selected MessagesAttachment
                // category.
                case DataManageType.MessagesAttachment:
                    // object.Equals boxes both enum values and compares them, giving true only for
                    // AllSelect. Every attachment category passes its list to CheckedChanged with
                    // this flag.
                    CheckedChanged(AttachmentsVM.Instance.MessageAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    // CheckedChanged is the only work done for this category, and it receives a
                    // plain bool rather than the enum.
                    break;
                // For a partial CallHistory category, GetTriggerRecoverLabel1 counts IsSelected
                // items in this same CallFilterList.
                case DataManageType.CallHistory:
                    // Unlike Contacts, this branch also sets CallVM's own SelectedType, so the
                    // call view's header check box follows the category.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // In both branches the header state is written first and the items follow,
                        // so the header already shows the final state while the loop is still
                        // running.
                        CallVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        // ToList copies CallFilterList, so the loop visits only the calls that
                        // were in the filtered list at the moment of the click.
                        foreach (var item in CallVM.Instance.CallFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets UnSelect on the header, matching the item flags
                        // cleared below.
                        CallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in CallVM.Instance.CallFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    // Calls left out by the current filter keep their old IsSelected, even though
                    // the header now reads UnSelect.
                    break;
                // Notes follows the CallHistory pattern, using NoteVM's header state and its
                // NoteFilterList.
                case DataManageType.Notes:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // NoteFilterList is also the list GetTriggerRecoverLabel1 counts by
                        // IsSelected for a partly selected Notes category.
                        NoteVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        NoteVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect before clearing the
                        // filtered notes.
                        NoteVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        NoteVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Note attachments go through CheckedChanged with NotesAttachItems, the list that
                // the List overload of GetCheckedNum counts.
                case DataManageType.NotesAttachment:
                  CheckedChanged(AttachmentsVM.Instance.NotesAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // The bool header flag is written before the if below, so both the select and the
                // clear paths share that single assignment.
                case DataManageType.Calculator:
                    // Calculator keeps its header state as the bool IsAllChecked rather than a
                    // DataSelectedType. It is set before the items in both branches.
                    CalculatorVM.Instance.IsAllChecked = object.Equals(DataSelectedType.AllSelect, model.SelectedType);
                    // The counting code checks true.Equals(x.IsSelected). Assigning plain true or
                    // false here therefore puts each filtered item on one side of that test.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Only CalculatorVM.FilterList changes; math notes and calculator
                        // attachments are separate categories with their own cases.
                        CalculatorVM.Instance.FilterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        // The clearing branch mirrors the select branch over the same filtered
                        // snapshot.
                        CalculatorVM.Instance.FilterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Math notes keep a DataSelectedType header on CalculatorMathNotesVM, unlike
                // CalculatorVM's bool flag, and their items are in NoteFilterList.
                case DataManageType.CalculatorMathNotes:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Header first, then items, the same order as the other single-list
                        // categories.
                        CalculatorMathNotesVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        CalculatorMathNotesVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears every
                        // filtered math note.
                        CalculatorMathNotesVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        CalculatorMathNotesVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Calculator attachments are handed to CheckedChanged with
                // CalculatorAttachementItems, the list counted for a partial CalculatorAttachement
                // category.
                case DataManageType.CalculatorAttachement:
                  CheckedChanged(AttachmentsVM.Instance.CalculatorAttachementItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // For a partial CallRecording category, GetTriggerRecoverLabel1 counts IsSelected
                // in this same NoteFilterList of CallRecordingVM.
                case DataManageType.CallRecording:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Call recordings also use a bool header flag, IsAllSelected. The item
                        // list is NoteFilterList on CallRecordingVM.
                        CallRecordingVM.Instance.IsAllSelected = true;
                        // The bool header is set before the items, as with the DataSelectedType
                        // headers elsewhere.
                        CallRecordingVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        // The clearing branch sets IsAllSelected to false and then clears the same
                        // filtered snapshot.
                        CallRecordingVM.Instance.IsAllSelected = false;
                        CallRecordingVM.Instance.NoteFilterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Call recording attachments are passed as CallRecordingAttachementItems, the list
                // the List overload of GetCheckedNum counts.
                case DataManageType.CallRecordingAttachment:
                    CheckedChanged(AttachmentsVM.Instance.CallRecordingAttachementItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // Calendars follow the header-then-items pattern, using CalendarVM.SelectedType
                // and CalendarFilterList.
                case DataManageType.Calendars:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        CalendarVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        // The snapshot limits the change to calendar items that pass the current
                        // filter.
                        foreach (var item in CalendarVM.Instance.CalendarFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // In the clearing branch the header is set to UnSelect first, then each
                        // filtered calendar item is cleared.
                        CalendarVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in CalendarVM.Instance.CalendarFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // Calendar attachments are passed as CalendarAttachItems, the list counted for a
                // partly selected CalendarsAttachment category.
                case DataManageType.CalendarsAttachment:
                    CheckedChanged(AttachmentsVM.Instance.CalendarAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // Reminders use RemindersVM.SelectedType as the header and ReminderFilterList as
                // the item list that the partial count also reads.
                case DataManageType.Reminders:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        RemindersVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in RemindersVM.Instance.ReminderFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears the same
                        // filtered reminders.
                        RemindersVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in RemindersVM.Instance.ReminderFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // Reminder attachments are passed as ReminderAttachItems, matching the
                // RemindersAttachment count.
                case DataManageType.RemindersAttachment:
                    CheckedChanged(AttachmentsVM.Instance.ReminderAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // Bookmarks set SafariBookmarkVM's header and the IsSelected of each filtered
                // bookmark, the list that the Bookmarks count reads.
                case DataManageType.Bookmarks:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        SafariBookmarkVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in SafariBookmarkVM.Instance.SafariBookmarkFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears every
                        // filtered bookmark.
                        SafariBookmarkVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in SafariBookmarkVM.Instance.SafariBookmarkFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // Voicemails set VoiceMailVM's header and the filtered voicemail items, the list
                // GetTriggerRecoverLabel1 counts for this category.
                case DataManageType.Voicemails:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        VoiceMailVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in VoiceMailVM.Instance.VoiceMailFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears the
                        // filtered voicemail items.
                        VoiceMailVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in VoiceMailVM.Instance.VoiceMailFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // GetTriggerRecoverLabel1 counts partial Photos by IsSelected over
                // ListPhotoFileter, so only the second loop affects that number; the group loop
                // affects the headers alone.
                case DataManageType.Photos:
                    // Photos have two levels. Group headers get the state first, then every photo
                    // in ListPhotoFileter is set, so headers and items end up the same.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // The group loop does not filter groups, while the photo loop uses the
                        // filtered list. Photos outside the filter keep their old IsSelected even
                        // though their group header changes.
                        foreach (var ele in PhotoManagerVM.Instance.Groups.ToList())
                        {
                            // Every group header is set, including groups whose photos are all
                            // hidden by the filter.
                            ele.SelectedType = DataSelectedType.AllSelect;
                        }
                        // The photo loop runs after the group loop, so any photo setter that
                        // reacts to its group sees the new group state.
                        foreach (var item in PhotoManagerVM.Instance.ListPhotoFileter.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        foreach (var ele in PhotoManagerVM.Instance.Groups.ToList())
                        {
                            // The clearing branch sets every group to UnSelect before clearing the
                            // filtered photos, in the same order as the select branch.
                            ele.SelectedType = DataSelectedType.UnSelect;
                        }
                        foreach (var item in PhotoManagerVM.Instance.ListPhotoFileter.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // GetTriggerRecoverLabel1 has no case for Videos or Music, so a partly selected
                // category of either type would be reported there as zero.
                case DataManageType.Videos:
                    // Videos and Music set only the item flags; no view-level selection state is
                    // written for them here.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // This branch walks VideoList itself, with no list named as filtered, and
                        // sets each video's IsSelected.
                        VideoManagerVM.Instance.VideoList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        VideoManagerVM.Instance.VideoList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                case DataManageType.Music:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Music follows the Videos pattern over MusicList, with no header state
                        // written.
                        MusicManagerVM.Instance.MusicList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        MusicManagerVM.Instance.MusicList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Voice memos set VoiceMemoVM's header and then each item in VoiceMemoFilterList,
                // the list the VoiceMemos count reads.
                case DataManageType.VoiceMemos:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        VoiceMemoVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in VoiceMemoVM.Instance.VoiceMemoFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears the
                        // filtered voice memos.
                        VoiceMemoVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in VoiceMemoVM.Instance.VoiceMemoFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // The AppMediaFilesVM overload of GetCheckedNum counts any of the five attachment
                // models plus iCloudFileModel in these folders. Children of a kind this branch
                // does not set keep their old state but can still be counted.
                case DataManageType.AppPhotos:
                    // The App* categories look up their entry in AppDataItems by AppmediaType.
                    // FirstOrDefault returns null when no entry of that type exists, and the
                    // following .FilterList then throws NullReferenceException.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Each item is one folder entry of the AppPhoto group's FilterList, so
                        // folders left out by the filter keep their old IsChecked.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).FilterList.ToList())
                        {
                            // Each folder entry gets IsChecked and its filtered children get
                            // IsSelected. Only children of the expected model type are changed;
                            // other kinds in ItemsFilter are left as they are.
                            item.IsChecked = true;
                            // ItemsFilter is copied before the loop, so only the children visible
                            // in the folder at the moment of the click are changed.
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                // The type test guards the cast: 'as' on an element of another
                                // type would give null.
                                if (ele is AttachPhotoModel)
                                {
                                    (ele as AttachPhotoModel).IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch looks up the same AppPhoto group and walks the same
                        // filtered folders.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).FilterList.ToList())
                        {
                            // The folder flag is cleared before its children, the same order as in
                            // the select branch.
                            item.IsChecked = false;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                // Only AttachPhotoModel children are cleared; other kinds in the
                                // folder keep their selection.
                                if (ele is AttachPhotoModel)
                                {
                                    (ele as AttachPhotoModel).IsSelected = false;
                                }
                            }
                        }
                    }
                    break;
                // The count for a partly selected AppVideos category reads the AppVideo group
                // through the AppMediaFilesVM overload of GetCheckedNum.
                case DataManageType.AppVideos:
                    // Same pattern as AppPhotos, keyed on FileMediaType.AppVideo and limited to
                    // AttachVideoModel children.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Only folders in the AppVideo group's FilterList are visited; each gets
                        // IsChecked and its visible AttachVideoModel children get IsSelected.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).FilterList.ToList())
                        {
                            item.IsChecked = true;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachVideoModel)
                                {
                                    (ele as AttachVideoModel).IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch repeats the lookup and walks the same filtered
                        // folders, clearing both levels.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).FilterList.ToList())
                        {
                            item.IsChecked = false;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachVideoModel)
                                {
                                    (ele as AttachVideoModel).IsSelected = false;
                                }
                            }
                        }
                    }
                    break;
                // The count for a partial AppAudios category reads this same AppAudio group.
                case DataManageType.AppAudios:
                    // Same pattern, keyed on FileMediaType.AppAudio and limited to
                    // AttachAudioModel children.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Each filtered audio folder is checked, and then its visible
                        // AttachAudioModel children are selected.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).FilterList.ToList())
                        {
                            item.IsChecked = true;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachAudioModel)
                                {
                                    (ele as AttachAudioModel).IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch clears each filtered audio folder and its visible
                        // audio children.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).FilterList.ToList())
                        {
                            item.IsChecked = false;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachAudioModel)
                                {
                                    (ele as AttachAudioModel).IsSelected = false;
                                }
                            }
                        }
                    }
                    break; 
                // The count for a partial AppDocuments category reads this same AppDocument group.
                case DataManageType.AppDocuments:
                    // Same pattern, keyed on FileMediaType.AppDocument and limited to
                    // AttachDocumentModel children.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Each filtered document folder is checked, and its visible
                        // AttachDocumentModel children are selected. AttachOtherDocModel children
                        // are not touched by this branch.
                        foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).FilterList.ToList())
                        {
                            item.IsChecked = true;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachDocumentModel)
                                {
                                    (ele as AttachDocumentModel).IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch runs the same lookup and clears each filtered
                        // document folder and its AttachDocumentModel children.
                        foreach (var item in
                          AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).FilterList.ToList())
                        {
                            item.IsChecked = false;
                            foreach (var ele in item.ItemsFilter.ToList())
                            {
                                if (ele is AttachDocumentModel)
                                {
                                    (ele as AttachDocumentModel).IsSelected = false;
                                }
                            }
                        }
                    }
                    break;
                // For a partial WhatsApp category, GetTriggerRecoverLabel1 counts chats in this
                // same SelectedChatListVM.FilterItems whose SelectedType is not UnSelect.
                case DataManageType.WhatsApp:
                    // This projects the ChatIds to a list and discards the result. The only effect
                    // is enumerating FilterItems, and it throws if SelectedChatListVM is null.
                    WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Select(x => { return x.ChatId; }).ToList();
                    // Only chats of the currently selected account's chat list change; Notify
                    // messages are skipped as in Messages.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // The chat snapshot is taken from the selected account's filtered chats at
                        // the moment of the click.
                        foreach (var item in WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            // The chat state is set before its messages, so a chat holding only
                            // Notify messages still ends as AllSelect.
                            item.SelectedType = DataSelectedType.AllSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch walks the same filtered chats of the selected
                        // account.
                        foreach (var item in WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.UnSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = false;
                            }
                        }
                    }
                    // The shared per-entry checked-state list for WhatsApp in
                    // Common.IMMessageCheckedStateDic is set to match. Indexing the dictionary
                    // throws KeyNotFoundException if there is no WhatsApp key, and an empty list
                    // leaves nothing to update.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WhatsApp].Count; i++)
                    {
                        // model.SelectedType does not change inside the loop, so every entry gets
                        // the same value. For example, a list of 4 entries becomes [true, true,
                        // true, true] after a select.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.WhatsApp][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.WhatsApp][i] = false;
                        }
                    }
                    // The shared list is written after the chats, so both end in the same state by
                    // the time the global refresh below runs.
                    break;
                case DataManageType.WhatsAppAttachment:
                    CheckedChanged(AttachmentsVM.Instance.WhatsAppAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // KakaoTalk uses KakaoTalkVM directly, not an account VM, but follows the WhatsApp
                // chat-level pattern over its SelectedChatListVM.
                case DataManageType.KakaoTalk:
                    // Same discarded ChatId projection as in WhatsApp; it only forces enumeration.
                    KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Select(x => { return x.ChatId; }).ToList();
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Only the filtered chats of KakaoTalkVM's selected chat list change. The
                        // partial KakaoTalk count reads the same list.
                        foreach (var item in KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.AllSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.UnSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = false;
                            }
                        }
                    }
                    // Keeps the shared KakaoTalk checked-state list equal to the new category
                    // state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.KakaoTalk].Count; i++)
                    {
                        // Every entry of the KakaoTalk list gets the same value, because the
                        // condition does not depend on i.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.KakaoTalk][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.KakaoTalk][i] = false;
                        }
                    }
                    break;
                case DataManageType.KakaoTalkAttachment:
                    CheckedChanged(AttachmentsVM.Instance.KakaoTalkAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // Instagram follows the WhatsApp pattern on InstagramAccountVM's selected chat
                // list.
                case DataManageType.Instagram:
                    // Same discarded ChatId projection as in WhatsApp.
                    InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Select(x => { return x.ChatId; }).ToList();
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // The snapshot of the selected account's filtered chats is the same list
                        // the Instagram count reads.
                        foreach (var item in InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.AllSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.UnSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = false;
                            }
                        }
                    }
                    // Keeps the shared Instagram checked-state list equal to the new category
                    // state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Instagram].Count; i++)
                    {
                        // Each entry of the Instagram list is set to true when the category is
                        // selected and to false otherwise.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.Instagram][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.Instagram][i] = false;
                        }
                    }
                    break;
                case DataManageType.InstagramAttachment:
                    CheckedChanged(AttachmentsVM.Instance.InstagramAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // Viber calls use a header-and-list pattern like CallHistory, over
                // ViberCallFilterList, which is separate from Viber chats.
                case DataManageType.ViberCall:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        ViberCallVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in ViberCallVM.Instance.ViberCallFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets ViberCallVM's header to UnSelect, then clears
                        // the filtered calls.
                        ViberCallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in ViberCallVM.Instance.ViberCallFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // Viber chats follow the WhatsApp pattern on ViberAccountVM's selected chat list.
                case DataManageType.Viber:
                    // Same discarded ChatId projection as in WhatsApp.
                    ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Select(x => { return x.ChatId; }).ToList();
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Only the selected account's filtered chats change here, and the Viber
                        // count reads the same list.
                        foreach (var item in ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.AllSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                        {
                            item.SelectedType = DataSelectedType.UnSelect;
                            foreach (var ele in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                            {
                                ele.IsSelected = false;
                            }
                        }
                    }
                    // Keeps the shared Viber checked-state list equal to the new category state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Viber].Count; i++)
                    {
                        // The condition does not depend on i, so the whole Viber list ends all
                        // true or all false.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.Viber][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.Viber][i] = false;
                        }
                    }
                    break;
                case DataManageType.ViberAttachment:
                    CheckedChanged(AttachmentsVM.Instance.ViberAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // FaceTime sets FaceTimeVM's header and each item in FaceTimeFilterList, the list
                // the FaceTime count reads.
                case DataManageType.FaceTime:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        FaceTimeVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in FaceTimeVM.Instance.FaceTimeFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears the
                        // filtered FaceTime items.
                        FaceTimeVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in FaceTimeVM.Instance.FaceTimeFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // GetTriggerRecoverLabel1 counts partial PhotoVideo from ListPhotoVideoFileter, so
                // only the item loops affect that count.
                case DataManageType.PhotoVideo:
                    // Same two-level update as Photos, using PhotoVideoManageVM's groups and its
                    // filtered ListPhotoVideoFileter.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Every group is set, not only groups that have visible items.
                        foreach (var ele in PhotoVideoManageVM.Instance.Groups.ToList())
                        {
                            ele.SelectedType = DataSelectedType.AllSelect;
                        }
                        foreach (var item in PhotoVideoManageVM.Instance.ListPhotoVideoFileter.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch resets all groups first and then the filtered items,
                        // in the same order as the select branch.
                        foreach (var ele in PhotoVideoManageVM.Instance.Groups.ToList())
                        {
                            ele.SelectedType = DataSelectedType.UnSelect;
                        }
                        foreach (var item in PhotoVideoManageVM.Instance.ListPhotoVideoFileter.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // GetTriggerRecoverLabel1 counts partial WeChat from the selected account's
                // SelectedChatListVM only, while this branch changes chats in every filtered
                // account.
                case DataManageType.WeChat:
                    // WeChat covers every account in AccountFileterList and every filtered chat of
                    // each, not just the selected account as WhatsApp does. Notify messages are
                    // skipped.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // The outer loop covers each account in AccountFileterList, and the inner
                        // loop covers each filtered chat of that account.
                        foreach (var list in WeChatAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                // For example, two accounts with 3 and 2 filtered chats give 5
                                // chats set to AllSelect, along with their non-Notify messages.
                                ele.SelectedType = DataSelectedType.AllSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clearing branch walks the same accounts and filtered chats and sets
                        // each one to UnSelect.
                        foreach (var list in WeChatAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                ele.SelectedType = DataSelectedType.UnSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = false;
                                }
                            }
                        }
                    }
                    // Keeps the shared WeChat checked-state list equal to the new category state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WeChat].Count; i++)
                    {
                        // The WeChat list entries all receive the new category state, whatever
                        // they held before.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.WeChat][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.WeChat][i] = false;
                        }
                    }
                    break;
                case DataManageType.WeChatAttachment:
                    CheckedChanged(AttachmentsVM.Instance.WeChatAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // As with WeChat, the partial Line count reads only
                // LineAccountVM.SelectedChatListVM, while this branch covers all filtered
                // accounts.
                case DataManageType.Line:
                    // Line walks all filtered accounts and their filtered chats, the same way as
                    // WeChat.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Each filtered Line account's filtered chats are set to AllSelect,
                        // together with their non-Notify messages.
                        foreach (var list in LineAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                ele.SelectedType = DataSelectedType.AllSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var list in LineAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                ele.SelectedType = DataSelectedType.UnSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = false;
                                }
                            }
                        }
                    }
                    // Keeps the shared Line checked-state list equal to the new category state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Line].Count; i++)
                    {
                        // The whole Line list is set to the single new state.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.Line][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.Line][i] = false;
                        }
                    }
                    break;
                case DataManageType.LineAttachment:
                    CheckedChanged(AttachmentsVM.Instance.LineAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // GetTriggerRecoverLabel1 has an empty Kik case, so a partly selected Kik category
                // is reported as Kik(0) no matter what this branch sets.
                case DataManageType.Kik:
                    // Kik walks all filtered accounts and their filtered chats, the same way as
                    // WeChat.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Each account in KikAccountVM.AccountFileterList is walked, then each of
                        // its filtered chats.
                        foreach (var list in KikAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                ele.SelectedType = DataSelectedType.AllSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var list in KikAccountVM.Instance.AccountFileterList.ToList())
                        {
                            foreach (var ele in list.FilterItems.ToList())
                            {
                                ele.SelectedType = DataSelectedType.UnSelect;
                                foreach (var item in ele.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                {
                                    item.IsSelected = false;
                                }
                            }
                        }
                    }
                    // Keeps the shared Kik checked-state list equal to the new category state.
                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Kik].Count; i++)
                    {
                        // The whole Kik list is set to the single new state.
                        if (model.SelectedType == DataSelectedType.AllSelect)
                        {
                            Common.IMMessageCheckedStateDic[IMType.Kik][i] = true;
                        }
                        else
                        {
                            Common.IMMessageCheckedStateDic[IMType.Kik][i] = false;
                        }
                    }
                    break;
                // GetTriggerRecoverLabel1 also has an empty KikAttachment case, so a partial
                // selection made through these items is reported as zero.
                case DataManageType.KikAttachment:
                    CheckedChanged(AttachmentsVM.Instance.KikAttachItems, object.Equals(DataSelectedType.AllSelect, model.SelectedType));
                    break;
                // GetTriggerRecoverLabel1 counts partial Messenger from this same
                // MessengerVM.ContactsFileterList by IsSelected.
                case DataManageType.Messenger:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Messenger toggles ContactsFileterList items only; no chat messages or
                        // shared checked-state list are touched here.
                        MessengerVM.Instance.ContactsFileterList.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        MessengerVM.Instance.ContactsFileterList.ToList().ForEach(x => x.IsSelected = false);
                    }
                    break;
                // Safari history sets SafariHistoryVM's header and its filtered items, the list
                // the SafariHistory count reads.
                case DataManageType.SafariHistory:
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        SafariHistoryVM.Instance.SelectedType = DataSelectedType.AllSelect;
                        foreach (var item in SafariHistoryVM.Instance.SafariHistoryFilterList.ToList())
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        // The clearing branch sets the header to UnSelect, then clears the
                        // filtered history items.
                        SafariHistoryVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        foreach (var item in SafariHistoryVM.Instance.SafariHistoryFilterList.ToList())
                        {
                            item.IsSelected = false;
                        }
                    }
                    break;
                // This branch works through filemedia.AppTypes, while the iCloud count in
                // GetTriggerRecoverLabel1 walks the same entry's FilterList.
                case DataManageType.iCloud:
                    // filemedia is null when AppDataItems has no iCloud entry, and the AppTypes
                    // access below then throws NullReferenceException.
                    var filemedia= AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                    // In both branches the messenger notice is sent before the local loop, so
                    // receivers react before AppTypes is updated here.
                    if (model.SelectedType == DataSelectedType.AllSelect)
                    {
                        // Broadcasts through the MVVM Light messenger with the
                        // "iCloudGroupControlCheckedAll" token so listeners registered for it,
                        // such as group controls, can check all. The token string must match the
                        // receiver's exactly.
                        Messenger.Default.Send<bool>(true, "iCloudGroupControlCheckedAll");
                        // The item loop runs only if some type is not yet checked. When all are
                        // already checked, their children are not walked again, so a child
                        // unchecked on its own stays unchecked.
                        if (filemedia.AppTypes.Any(x => x.IsChecked != true)) //是否存在未选择的
                        {
                            // Every AppTypes entry is visited once any single one is unchecked.
                            // Entries already checked are set again, and their children are walked
                            // too.
                            foreach (var item in filemedia.AppTypes.ToList())
                            {
                                // The entry flag is set before its children, matching the order of
                                // the App* branches.
                                item.IsChecked = true;
                                foreach (var ele in item.ItemsFilter.ToList())
                                {
                                    // Only iCloudFileModel children are changed, and those are the
                                    // kind the AppMediaFilesVM overload tests with
                                    // true.Equals(IsSelected).
                                    if (ele is iCloudFileModel)
                                    {
                                        (ele as iCloudFileModel).IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The same token carries false for the clearing case, so receivers must
                        // read the bool value to tell select from clear.
                        Messenger.Default.Send<bool>(false, "iCloudGroupControlCheckedAll");
                        // Mirror of the select case: the loop is skipped when every type already
                        // has IsChecked == false.
                        if (filemedia.AppTypes.Any(x => x.IsChecked != false))
                        {
                            // The clearing loop visits every entry once any single one is not
                            // false, and sets each entry and its iCloudFileModel children to
                            // false.
                            foreach (var item in filemedia.AppTypes.ToList())
                            {
                                item.IsChecked = false;
                                foreach (var ele in item.ItemsFilter.ToList())
                                {
                                    if (ele is iCloudFileModel)
                                    {
                                        (ele as iCloudFileModel).IsSelected = false;
                                    }
                                }
                            }
                        }
                    }
                    // The iCloud branch does not write to Common.IMMessageCheckedStateDic; only
                    // the chat-app branches do.
                    break;
                // Types with no case here only flip model.SelectedType. No item lists change, but
                // the global refresh below still runs.
                default:
                    // MusicList and VideoList have cases here, but other types, such as the
                    // label-only categories, land in default with their row state already flipped.
                    break;
            }
            // Runs after every branch, including default, so the overall selection state is
            // recomputed from the per-category states just written.
            Common.SelectAllSelecteCtlType();
        }
    }
}
