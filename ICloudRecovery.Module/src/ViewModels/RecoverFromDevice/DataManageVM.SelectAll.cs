/*
 * Toggles a select-all over the recovered data categories of the device data manager. The command
 * handler first checks that some files were found, then queues a background task that either
 * selects or clears everything, depending on the view model's overall SelectAllSelectType.
 * Built-in categories in DataTypeItems are handled first, then third-party app categories in
 * ThreePartDataTypeItems. Each non-empty category row gets a new SelectedType, and a switch on its
 * SwitchType reaches the matching singleton view model or attachment collection to flip item
 * flags. Chat apps also overwrite their lists in the shared Common.IMMessageCheckedStateDic, and
 * iCloud changes are announced on Messenger.Default. Common.UpdatePrintStatus runs at the end of
 * the task.
 */
using AppService.VVM;
using ICloudRecovery.Module;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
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
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TS.Common;
using TS.MvvmLight.Messaging;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 数据管理视图模型
    /// </summary>
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Command handler for the global select-all toggle. It returns as soon as the background
        /// task has been queued, so a caller that reads selection state right after the call can
        /// still see the old values. All state is read and written through the parameter, not
        /// through this instance.
        /// </summary>
        private void SelectAllType(object para)
        {
            // The caller must pass the DataManageVM itself. The as cast turns any other argument
            // into null, and the FindFileCount read below then throws before any task is queued.
            DataManageVM viewModel = para as DataManageVM;
            // With no recovered files the method returns before the background task starts, so the
            // print status is not refreshed on this path.
            if (viewModel.FindFileCount < 1)
            {
                // Example: with FindFileCount at 0 the method ends here and SelectAllSelectType
                // keeps its value. The next call after files are found therefore makes the same
                // select-or-clear choice this call would have made.
                return;
            }

            // The whole toggle runs on a thread-pool task, so every selection property below is
            // set off the calling thread. The command returns before the selection has finished.
            Task.Factory.StartNew(() =>
            {
                // A zero SelectAllSelectType is the enum's default before any toggle has run, so
                // it counts as unselected. Only UnSelect or 0 leads to select-all, and only
                // AllSelect leads to clear-all. Any other value, such as a partial selection,
                // changes nothing, and the method goes straight to the print-status refresh.
                if (viewModel.SelectAllSelectType == DataSelectedType.UnSelect || viewModel.SelectAllSelectType == 0)
                {
                    // The overall state flips before any category is touched. A second invocation
                    // while this task is still running therefore takes the opposite branch.
                    viewModel.SelectAllSelectType = DataSelectedType.AllSelect;
                    // DataTypeItems lists the built-in categories as DataModel rows. Each row
                    // carries one SwitchType, so it reaches at most one case of the switch below,
                    // and TypeDataCount decides whether the row is touched at all.
                    foreach (DataModel typeModel in viewModel.DataTypeItems)
                    {
                        // Categories with no data are skipped entirely, and their SelectedType
                        // keeps whatever value it had.
                        if (typeModel.TypeDataCount > 0)
                        {
                            // The row's own SelectedType is set for every non-empty row before the
                            // switch. A row whose SwitchType matches no case is therefore still
                            // marked AllSelect, while none of its items change.
                            typeModel.SelectedType = DataSelectedType.AllSelect;
                            // Cases take three shapes. In one, a singleton view model's list items
                            // get IsSelected, sometimes after a category-level flag. In another,
                            // an attachment collection is handed to CheckedChanged. In the last,
                            // grouped or nested data such as chats, photo groups or iCloud app
                            // types is set level by level.
                            switch (typeModel.SwitchType)
                            {
                                // Contacts changes only the item flags. No category-level value on
                                // ContactsVM is set, unlike CallHistory or Notes.
                                case DataManageType.Contacts:
                                    // The list is iterated through a ToList snapshot, so a change
                                    // to the source collection during the loop cannot break the
                                    // enumeration. The same pattern is used for every collection
                                    // below.
                                    foreach (ContactModel item in ContactsVM.Instance.ContactsFileterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                // Messages works on two levels. Each chat in ChatsFileterList gets
                                // SelectedType AllSelect, and then every message it holds gets
                                // IsSelected true.
                                case DataManageType.Messages:
                                    foreach (ChatModel item in MessageVM.Instance.ChatsFileterList.ToList())
                                    {
                                        // The chat is marked before its message loop, so a chat
                                        // whose Messages collection is empty still ends up as
                                        // AllSelect.
                                        item.SelectedType = DataSelectedType.AllSelect;
                                        // Here every message in a chat is selected, including
                                        // Notify-type messages. The clear branch skips messages
                                        // whose MsgType is Notify.
                                        foreach (MessageModel message in item.Messages.ToList())
                                        {
                                            message.IsSelected = true;
                                        }
                                    }
                                    break;
                                // CheckedChanged applies the given boolean to the whole attachment
                                // collection. The same helper is used for every attachment
                                // category, with true here and false in the clear branch.
                                case DataManageType.MessagesAttachment: CheckedChanged(AttachmentsVM.Instance.MessageAttachItems, true); break;

                                // CallHistory follows the common list shape: CallVM's own
                                // SelectedType is raised first, then each CallModel in
                                // CallFilterList is selected.
                                case DataManageType.CallHistory:
                                    CallVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (CallModel item in CallVM.Instance.CallFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                // Notes uses the same flag-then-items shape, written as a ForEach
                                // lambda over a ToList copy. The effect on the items matches the
                                // foreach loops used by other cases.
                                case DataManageType.Notes:
                                    NoteVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    NoteVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = true; });
                                    break;
                                // Note attachments are a separate category from Notes. Each has
                                // its own DataModel row and is skipped on its own when its
                                // TypeDataCount is 0.
                                case DataManageType.NotesAttachment: CheckedChanged(AttachmentsVM.Instance.NotesAttachItems, true); break;
                                case DataManageType.Calculator:
                                    // Calculator items are selected one by one. No category-level
                                    // SelectedType is set on CalculatorVM.
                                    CalculatorVM.Instance.FilterList.ToList().ForEach(x => { x.IsSelected = true; });
                                    break;
                                // Math notes are read from CalculatorMathNotesVM, a different
                                // singleton from the NoteVM used by the Notes case, and they get
                                // their own category-level SelectedType.
                                case DataManageType.CalculatorMathNotes:
                                    CalculatorMathNotesVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    CalculatorMathNotesVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = true; });
                                    break;
                                case DataManageType.CalculatorAttachement: CheckedChanged(AttachmentsVM.Instance.CalculatorAttachementItems, true); break;
                                case DataManageType.CallRecording:
                                    // Call recordings use an IsAllSelected flag instead of a
                                    // SelectedType value.
                                    CallRecordingVM.Instance.IsAllSelected = true;
                                    // The items are selected after IsAllSelected is raised, the
                                    // same flag-then-items order the other list categories use.
                                    CallRecordingVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = true; });
                                    break;
                                case DataManageType.CallRecordingAttachment: CheckedChanged(AttachmentsVM.Instance.CallRecordingAttachementItems, true); break;

                                // Calendars sets CalendarVM's SelectedType and then each
                                // CalendarModel. Calendar attachments are handled by the separate
                                // CalendarsAttachment case just below, under their own row.
                                case DataManageType.Calendars:
                                    CalendarVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (CalendarModel item in CalendarVM.Instance.CalendarFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                case DataManageType.CalendarsAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.CalendarAttachItems, true);
                                    break;
                                // Reminders repeats the Calendars shape on RemindersVM, with its
                                // attachments again in a separate case.
                                case DataManageType.Reminders:
                                    RemindersVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (RemindersModel item in RemindersVM.Instance.ReminderFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                case DataManageType.RemindersAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.ReminderAttachItems, true);
                                    break;
                                // Bookmarks has no attachment category in this switch, so only the
                                // bookmark items and SafariBookmarkVM's category flag are
                                // affected.
                                case DataManageType.Bookmarks:
                                    SafariBookmarkVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (SafariBookmarkModel item in SafariBookmarkVM.Instance.SafariBookmarkFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;

                                // VoiceMailVM here and VoiceMemoVM further down are separate
                                // singletons with separate lists. Each is raised to AllSelect
                                // before its items.
                                case DataManageType.Voicemails:
                                    VoiceMailVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (VoiceMailModel item in VoiceMailVM.Instance.VoiceMailFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                case DataManageType.Photos:
                                    // Group headers are marked AllSelect before the individual
                                    // photos are selected.
                                    PhotoManagerVM.Instance.Groups.ToList().ForEach(x => x.SelectedType = DataSelectedType.AllSelect);
                                    // Groups and photos are set in two separate passes over two
                                    // collections. A group's flag is set whether or not any of its
                                    // photos appear in ListPhotoFileter.
                                    PhotoManagerVM.Instance.ListPhotoFileter.ToList().ForEach(x => x.IsSelected = true);
                                    break;
                                case DataManageType.Videos:
                                    // Videos and music have no category-level flag here. Only the
                                    // items are set.
                                    VideoManagerVM.Instance.VideoList.ToList().ForEach(x => x.IsSelected = true);
                                    break;
                                case DataManageType.Music:
                                    MusicManagerVM.Instance.MusicList.ToList().ForEach(x => x.IsSelected = true);
                                    break;
                                case DataManageType.VoiceMemos:
                                    VoiceMemoVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (VoiceMemoModel item in VoiceMemoVM.Instance.VoiceMemoFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;

                                // Safari history uses SafariHistoryVM, apart from the
                                // SafariBookmarkVM of the Bookmarks case, so the two Safari
                                // categories are selected only when their own rows have data.
                                case DataManageType.SafariHistory:
                                    SafariHistoryVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (SafariHistoryModel item in SafariHistoryVM.Instance.SafariHistoryFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;

                                // PhotoVideo repeats the Photos pattern on PhotoVideoManageVM.
                                // Group headers come first, then the items of
                                // ListPhotoVideoFileter, written here as foreach loops.
                                case DataManageType.PhotoVideo:
                                    foreach (PhotoModelGroup item in PhotoVideoManageVM.Instance.Groups.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.AllSelect;
                                    }
                                    foreach (PhotoModel item in PhotoVideoManageVM.Instance.ListPhotoVideoFileter.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;


                                // FaceTime rows use CallModel, the same item type as CallHistory,
                                // but they are read from FaceTimeVM.Instance.FaceTimeFilterList
                                // and the flag is raised on FaceTimeVM.
                                case DataManageType.FaceTime:
                                    FaceTimeVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (CallModel item in FaceTimeVM.Instance.FaceTimeFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;

                                case DataManageType.iCloud:
                                    // FirstOrDefault yields null when no AppDataItems entry has
                                    // the iCloud media type. The loop below dereferences the
                                    // result directly.
                                    var selectedValue = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);

                                    // The broadcast under the "iCloudGroupControlCheckedAll" token
                                    // goes out before the per-item loop, so recipients react
                                    // before the rows below change.
                                    Messenger.Default.Send(true, "iCloudGroupControlCheckedAll");

                                    // Each AppTypes entry under the iCloud item is marked
                                    // IsChecked and then has its rows selected, so one pass covers
                                    // both levels.
                                    foreach (var item in selectedValue.AppTypes.ToList())
                                    {
                                        item.IsChecked = true;

                                        // Unlike the third-party media cases, the iCloud select
                                        // pass walks ItemsFilter. That is the same collection its
                                        // clear pass walks, so both directions reach the same
                                        // rows.
                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            // Only rows that are iCloudFileModel instances are
                                            // selected. Rows of any other type in ItemsFilter keep
                                            // their state.
                                            if (row is iCloudFileModel)
                                            {
                                                ((iCloudFileModel)row).IsSelected = true;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    // Third-party app categories are handled after the built-in ones, under the
                    // same rule that empty categories are skipped.
                    foreach (DataModel thirdPartyAppModel in viewModel.ThreePartDataTypeItems)
                    {
                        // Example: a WhatsApp row with TypeDataCount 0 is skipped. Its chats and
                        // its IMMessageCheckedStateDic list then keep their previous values, even
                        // though SelectAllSelectType is already AllSelect.
                        if (thirdPartyAppModel.TypeDataCount > 0)
                        {
                            thirdPartyAppModel.SelectedType = DataSelectedType.AllSelect;
                            // The cases here cover the four app media types read from
                            // AttachmentsVM.AppDataItems, chat categories paired with their
                            // attachment categories, plus ViberCall call items and Messenger
                            // contacts.
                            switch (thirdPartyAppModel.SwitchType)
                            {
                                case DataManageType.AppPhotos:
                                    // FirstOrDefault yields null when no entry has the AppPhoto
                                    // media type, and FilterList is read from the result directly.
                                    // The same holds for the AppVideo, AppAudio and AppDocument
                                    // cases.
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).FilterList.ToList())
                                    {
                                        // Each group from the AppPhoto entry's FilterList is
                                        // checked first, and then the rows inside it are selected.
                                        item.IsChecked = true;

                                        // Select walks item.Items, while the clear branch walks
                                        // item.ItemsFilter. Only rows of the matching attachment
                                        // type are changed in either case.
                                        foreach (var row in item.Items.ToList())
                                        {
                                            // The type test lets Items hold rows of mixed types. A
                                            // row that is not an AttachPhotoModel is passed over
                                            // without a cast error.
                                            if (row is AttachPhotoModel)
                                            {
                                                ((AttachPhotoModel)row).IsSelected = true;
                                            }
                                        }
                                    }
                                    break;
                                // Same shape as AppPhotos, keyed on FileMediaType.AppVideo, and
                                // only AttachVideoModel rows are selected.
                                case DataManageType.AppVideos:
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).FilterList.ToList())
                                    {
                                        item.IsChecked = true;

                                        foreach (var row in item.Items.ToList())
                                        {
                                            if (row is AttachVideoModel)
                                            {
                                                ((AttachVideoModel)row).IsSelected = true;
                                            }
                                        }
                                    }
                                    break;
                                // Same shape again for FileMediaType.AppAudio, where only
                                // AttachAudioModel rows change.
                                case DataManageType.AppAudios:
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).FilterList.ToList())
                                    {
                                        item.IsChecked = true;

                                        foreach (var row in item.Items.ToList())
                                        {
                                            if (row is AttachAudioModel)
                                            {
                                                ((AttachAudioModel)row).IsSelected = true;
                                            }
                                        }
                                    }
                                    break;
                                // Same shape for FileMediaType.AppDocument, where only
                                // AttachDocumentModel rows change.
                                case DataManageType.AppDocuments:
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).FilterList.ToList())
                                    {
                                        item.IsChecked = true;

                                        foreach (var row in item.Items.ToList())
                                        {
                                            if (row is AttachDocumentModel)
                                            {
                                                ((AttachDocumentModel)row).IsSelected = true;
                                            }
                                        }
                                    }
                                    break;

                                case DataManageType.WhatsApp:
                                    // Only chats of the currently selected account list
                                    // (SelectedChatListVM) are covered. The same holds for
                                    // KakaoTalk, Instagram and Viber. WeChat, Line and Kik instead
                                    // loop over every entry in AccountItems.
                                    foreach (ChatVM item in WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        // The chat's flag is set even when every message in it is
                                        // Notify and the message loop below changes nothing.
                                        item.SelectedType = DataSelectedType.AllSelect;
                                        // Notify messages are never selected, so only real chat
                                        // content enters the selection.
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = true;
                                        }
                                    }
                                    // The per-app flag list in IMMessageCheckedStateDic is
                                    // overwritten index by index. Its length is unchanged, so it
                                    // must already hold one entry per tracked message or chat.
                                    // Indexing by IMType.WhatsApp assumes that key exists.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WhatsApp].Count; i++)
                                    {
                                        // Example: a WhatsApp list holding false, false, false
                                        // becomes true, true, true. An empty list makes the loop
                                        // run zero times and leaves the list as it is.
                                        Common.IMMessageCheckedStateDic[IMType.WhatsApp][i] = true;
                                    }
                                    break;
                                // The attachment category is separate from the WhatsApp chat
                                // category. Each case runs only when its own row has data, so one
                                // can change while the other is skipped.
                                case DataManageType.WhatsAppAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.WhatsAppAttachItems, true);
                                    break;
                                // Attachment cases may come before their chat cases in the switch.
                                // Case order has no effect, because each DataModel row takes
                                // exactly one case.
                                case DataManageType.KakaoTalkAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.KakaoTalkAttachItems, true);
                                    break;
                                // KakaoTalk goes through KakaoTalkVM, which exposes the same
                                // SelectedChatListVM.FilterItems path as WhatsApp, so only the
                                // selected account list is covered.
                                case DataManageType.KakaoTalk:
                                    foreach (ChatVM item in KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.AllSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = true;
                                        }
                                    }
                                    // Same index-by-index overwrite as WhatsApp, on the KakaoTalk
                                    // entry of the shared dictionary.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.KakaoTalk].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.KakaoTalk][i] = true;
                                    }
                                    break;
                                case DataManageType.InstagramAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.InstagramAttachItems, true);
                                    break;
                                // Instagram follows the WhatsApp shape on InstagramAccountVM:
                                // chats of the selected account list, their non-Notify messages,
                                // then the Instagram flag list.
                                case DataManageType.Instagram:
                                    foreach (ChatVM item in InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.AllSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = true;
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Instagram].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Instagram][i] = true;
                                    }
                                    break;
                                // Viber calls are a plain list category like CallHistory. A
                                // category-level SelectedType is raised, then each item, and no
                                // IMMessageCheckedStateDic list is updated.
                                case DataManageType.ViberCall:
                                    ViberCallVM.Instance.SelectedType = DataSelectedType.AllSelect;
                                    foreach (ViberCallModel item in ViberCallVM.Instance.ViberCallFilterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                // Viber chats and Viber calls are separate rows. This case touches
                                // only chats and the Viber flag list, while ViberCall touches only
                                // call items.
                                case DataManageType.Viber:
                                    foreach (ChatVM item in ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.AllSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = true;
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Viber].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Viber][i] = true;
                                    }
                                    break;
                                case DataManageType.ViberAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.ViberAttachItems, true);
                                    break;
                                case DataManageType.WeChat:
                                    // Every WeChat account is covered, not only the selected one,
                                    // so chats in all AccountItems become selected.
                                    foreach (ChatListVM chat in WeChatAccountVM.Instance.AccountItems.ToList())
                                    {
                                        // Within each account, the chats come from that account's
                                        // FilterItems, and the Notify rule applies to each chat
                                        // just as for the single-account apps.
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.AllSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = true;
                                            }
                                        }
                                    }
                                    // The shared checked-state list for WeChat is set to true at
                                    // every index. This keeps it in step with the chat models
                                    // changed above.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WeChat].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.WeChat][i] = true;
                                    }
                                    break;
                                case DataManageType.WeChatAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.WeChatAttachItems, true);
                                    break;
                                // Line follows the WeChat pattern over all AccountItems, then
                                // fills the Line flag list.
                                case DataManageType.Line:
                                    foreach (ChatListVM chat in LineAccountVM.Instance.AccountItems.ToList())
                                    {
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.AllSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = true;
                                            }
                                        }
                                    }
                                    // The Line flag list is filled after all accounts' chats are
                                    // done, so it is written once per toggle rather than once per
                                    // account.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Line].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Line][i] = true;
                                    }
                                    break;
                                case DataManageType.LineAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.LineAttachItems, true);
                                    break;
                                case DataManageType.Messenger:
                                    // This case works on a contact list (ContactModel items), not
                                    // on chats, so no per-message flags or
                                    // IMMessageCheckedStateDic entries are touched.
                                    foreach (ContactModel item in MessengerVM.Instance.ContactsFileterList.ToList())
                                    {
                                        item.IsSelected = true;
                                    }
                                    break;
                                // Kik follows the same all-accounts pattern as WeChat and Line,
                                // followed by the Kik flag list.
                                case DataManageType.Kik:
                                    foreach (ChatListVM chat in KikAccountVM.Instance.AccountItems.ToList())
                                    {
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.AllSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = true;
                                            }
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Kik].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Kik][i] = true;
                                    }
                                    break;
                                case DataManageType.KikAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.KikAttachItems, true);
                                    break;
                            }
                        }
                    }
                }
                else if (viewModel.SelectAllSelectType == DataSelectedType.AllSelect)
                {
                    // The overall state flips to UnSelect first, mirroring the select branch, so
                    // the next call selects everything again.
                    viewModel.SelectAllSelectType = DataSelectedType.UnSelect;
                    // The clear pass visits DataTypeItems with the same set of cases as the select
                    // pass. It writes false or UnSelect where that pass wrote true or AllSelect.
                    foreach (DataModel typeModel in viewModel.DataTypeItems)
                    {
                        // As in the select branch, empty categories are left untouched, including
                        // their SelectedType.
                        if (typeModel.TypeDataCount > 0)
                        {
                            // Mirrors the select pass: each non-empty row drops to UnSelect first,
                            // whether or not a case below handles its SwitchType.
                            typeModel.SelectedType = DataSelectedType.UnSelect;
                            switch (typeModel.SwitchType)
                            {
                                // Contacts are cleared item by item only, matching the select
                                // pass, which set no ContactsVM-level flag.
                                case DataManageType.Contacts:
                                    foreach (ContactModel item in ContactsVM.Instance.ContactsFileterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }

                                    break;
                                case DataManageType.Messages:
                                    foreach (ChatModel item in MessageVM.Instance.ChatsFileterList.ToList())
                                    {
                                        // Example: after a select-all, a Notify message in this
                                        // chat is true. The clear pass skips it, so it stays true
                                        // while the chat itself reads UnSelect.
                                        item.SelectedType = DataSelectedType.UnSelect;
                                        // Messages of type Notify are excluded here and keep their
                                        // current IsSelected value.
                                        foreach (MessageModel message in item.Messages.Where(x => x.MsgType != MessageContentType.Notify).ToList())
                                        {
                                            message.IsSelected = false;
                                        }
                                    }
                                    break;
                                case DataManageType.MessagesAttachment: CheckedChanged(AttachmentsVM.Instance.MessageAttachItems, false); break;

                                // Written with a ForEach lambda here, while the select pass uses a
                                // foreach loop. The effect on the items is the same.
                                case DataManageType.CallHistory:
                                    CallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    CallVM.Instance.CallFilterList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.Notes:
                                    NoteVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    NoteVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.NotesAttachment: CheckedChanged(AttachmentsVM.Instance.NotesAttachItems, false); break;
                                // As in the select pass, CalculatorVM has no category-level flag
                                // to reset, so only the items change.
                                case DataManageType.Calculator:
                                    CalculatorVM.Instance.FilterList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.CalculatorMathNotes:
                                    CalculatorMathNotesVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    CalculatorMathNotesVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.CalculatorAttachement: CheckedChanged(AttachmentsVM.Instance.CalculatorAttachementItems, false); break;
                                // IsAllSelected is lowered before the items are cleared, the
                                // reverse of the select pass.
                                case DataManageType.CallRecording:
                                    CallRecordingVM.Instance.IsAllSelected = false;
                                    CallRecordingVM.Instance.NoteFilterList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.CallRecordingAttachment: CheckedChanged(AttachmentsVM.Instance.CallRecordingAttachementItems, false); break;
                                case DataManageType.Calendars:
                                    CalendarVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (CalendarModel item in CalendarVM.Instance.CalendarFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                case DataManageType.CalendarsAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.CalendarAttachItems, false);
                                    break;
                                case DataManageType.Reminders:
                                    RemindersVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (RemindersModel item in RemindersVM.Instance.ReminderFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                case DataManageType.RemindersAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.ReminderAttachItems, false);
                                    break;
                                case DataManageType.Bookmarks:
                                    SafariBookmarkVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (SafariBookmarkModel item in SafariBookmarkVM.Instance.SafariBookmarkFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;

                                case DataManageType.Voicemails:
                                    VoiceMailVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (VoiceMailModel item in VoiceMailVM.Instance.VoiceMailFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                // Group headers go back to UnSelect before the photos are cleared,
                                // the same two-pass order used when selecting.
                                case DataManageType.Photos:
                                    PhotoManagerVM.Instance.Groups.ToList().ForEach(x => { x.SelectedType = DataSelectedType.UnSelect; });
                                    PhotoManagerVM.Instance.ListPhotoFileter.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                // Videos and Music clear only their item flags, since the select
                                // pass raised no category-level value for them.
                                case DataManageType.Videos:
                                    VideoManagerVM.Instance.VideoList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.Music:
                                    MusicManagerVM.Instance.MusicList.ToList().ForEach(x => { x.IsSelected = false; });
                                    break;
                                case DataManageType.VoiceMemos:
                                    VoiceMemoVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (VoiceMemoModel item in VoiceMemoVM.Instance.VoiceMemoFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;

                                case DataManageType.SafariHistory:
                                    SafariHistoryVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (SafariHistoryModel item in SafariHistoryVM.Instance.SafariHistoryFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;

                                // PhotoVideo clears its group headers and then the items of
                                // ListPhotoVideoFileter, mirroring its select case.
                                case DataManageType.PhotoVideo:
                                    foreach (PhotoModelGroup item in PhotoVideoManageVM.Instance.Groups.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.UnSelect;
                                    }
                                    foreach (PhotoModel item in PhotoVideoManageVM.Instance.ListPhotoVideoFileter.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;

                                // FaceTimeVM's flag returns to UnSelect before its CallModel items
                                // are cleared.
                                case DataManageType.FaceTime:
                                    FaceTimeVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (CallModel item in FaceTimeVM.Instance.FaceTimeFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                // The iCloud entry gets its own lookup in this branch, because a
                                // single toggle runs only one of the two branches.
                                case DataManageType.iCloud:

                                    var iCloudValue = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);

                                    // Sends false on the same token used by the select branch,
                                    // ahead of the per-item clearing.
                                    Messenger.Default.Send(false, "iCloudGroupControlCheckedAll");

                                    // ToList<AppDataVM> names the element type of AppTypes
                                    // explicitly. The select pass takes the same snapshot with the
                                    // type inferred.
                                    foreach (var item in iCloudValue.AppTypes.ToList<AppDataVM>())
                                    {
                                        item.IsChecked = false;

                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            if (row is iCloudFileModel)
                                            {
                                                ((iCloudFileModel)row).IsSelected = false;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    // Third-party categories are cleared after the built-in ones, with the same
                    // skip rule for empty categories.
                    foreach (DataModel thirdPartyAppModel in viewModel.ThreePartDataTypeItems)
                    {
                        // Example: an AppPhotos row whose TypeDataCount is 0 is skipped here, so
                        // any rows it had selected keep IsSelected true after clear-all.
                        if (thirdPartyAppModel.TypeDataCount > 0)
                        {
                            // Third-party rows are marked UnSelect before their case runs, just as
                            // the built-in rows above.
                            thirdPartyAppModel.SelectedType = DataSelectedType.UnSelect;
                            switch (thirdPartyAppModel.SwitchType)
                            {
                                case DataManageType.AppPhotos:
                                    // The groups again come from the FilterList of the AppPhoto
                                    // entry, the same source the select pass used.
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).FilterList.ToList())
                                    {
                                        item.IsChecked = false;

                                        // Clearing walks ItemsFilter, the filtered view. Only
                                        // AttachPhotoModel rows are cleared.
                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            // Example: a photo row present in Items but absent
                                            // from ItemsFilter is set true by select-all. This
                                            // pass does not reach it, so it stays selected after
                                            // clear-all.
                                            if (row is AttachPhotoModel)
                                            {
                                                ((AttachPhotoModel)row).IsSelected = false;
                                            }
                                        }
                                    }
                                    break;
                                case DataManageType.AppVideos:
                                    // AppVideos, AppAudios and AppDocuments below repeat this
                                    // clear pattern, each on its own media type and row model.
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).FilterList.ToList())
                                    {
                                        item.IsChecked = false;

                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            if (row is AttachVideoModel)
                                            {
                                                ((AttachVideoModel)row).IsSelected = false;
                                            }
                                        }
                                    }
                                    break;
                                case DataManageType.AppAudios:
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).FilterList.ToList())
                                    {
                                        item.IsChecked = false;

                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            if (row is AttachAudioModel)
                                            {
                                                ((AttachAudioModel)row).IsSelected = false;
                                            }
                                        }
                                    }
                                    break;
                                case DataManageType.AppDocuments:
                                    foreach (var item in AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).FilterList.ToList())
                                    {
                                        item.IsChecked = false;

                                        foreach (var row in item.ItemsFilter.ToList())
                                        {
                                            if (row is AttachDocumentModel)
                                            {
                                                ((AttachDocumentModel)row).IsSelected = false;
                                            }
                                        }
                                    }
                                    break;

                                // Only the chats of the selected WhatsApp account list are
                                // cleared, matching the chats the select pass reached.
                                case DataManageType.WhatsApp:
                                    foreach (ChatVM item in WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.UnSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = false;
                                        }
                                    }
                                    // Resets every per-message flag for WhatsApp to false, and
                                    // assumes the IMType.WhatsApp key is present.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WhatsApp].Count; i++)
                                    {
                                        // Example: true, true becomes false, false. The list keeps
                                        // its length, because the loop only writes existing
                                        // indices.
                                        Common.IMMessageCheckedStateDic[IMType.WhatsApp][i] = false;
                                    }
                                    break;
                                // WhatsApp attachments are cleared through CheckedChanged with
                                // false, under their own row and TypeDataCount check.
                                case DataManageType.WhatsAppAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.WhatsAppAttachItems, false);
                                    break;
                                case DataManageType.KakaoTalkAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.KakaoTalkAttachItems, false);
                                    break;
                                // KakaoTalk clearing mirrors its select case: chats of the
                                // selected list, then non-Notify messages, then its flag list.
                                case DataManageType.KakaoTalk:
                                    foreach (ChatVM item in KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.UnSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = false;
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.KakaoTalk].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.KakaoTalk][i] = false;
                                    }
                                    break;
                                case DataManageType.InstagramAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.InstagramAttachItems, false);
                                    break;
                                // Instagram clearing mirrors its select case on
                                // InstagramAccountVM, ending with the Instagram flag list.
                                case DataManageType.Instagram:
                                    foreach (ChatVM item in InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.UnSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = false;
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Instagram].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Instagram][i] = false;
                                    }
                                    break;
                                // ViberCallVM's category flag returns to UnSelect before its
                                // items, and no IMMessageCheckedStateDic list is touched.
                                case DataManageType.ViberCall:
                                    ViberCallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                                    foreach (ViberCallModel item in ViberCallVM.Instance.ViberCallFilterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                // Only Viber chats and the Viber flag list are reset here. Viber
                                // calls are cleared by the ViberCall case above.
                                case DataManageType.Viber:
                                    foreach (ChatVM item in ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ToList())
                                    {
                                        item.SelectedType = DataSelectedType.UnSelect;
                                        foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                        {
                                            message.IsSelected = false;
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Viber].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Viber][i] = false;
                                    }
                                    break;
                                case DataManageType.ViberAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.ViberAttachItems, false);
                                    break;
                                // Mirrors the WeChat select case across every account in
                                // AccountItems.
                                case DataManageType.WeChat:
                                    foreach (ChatListVM chat in WeChatAccountVM.Instance.AccountItems.ToList())
                                    {
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.UnSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = false;
                                            }
                                        }
                                    }
                                    // The WeChat flag list is reset once, after all accounts'
                                    // chats have been cleared.
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.WeChat].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.WeChat][i] = false;
                                    }
                                    break;
                                case DataManageType.WeChatAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.WeChatAttachItems, false);
                                    break;
                                // Line clearing walks every account, as in its select case, before
                                // resetting the Line flag list.
                                case DataManageType.Line:
                                    foreach (ChatListVM chat in LineAccountVM.Instance.AccountItems.ToList())
                                    {
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.UnSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = false;
                                            }
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Line].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Line][i] = false;
                                    }
                                    break;
                                case DataManageType.LineAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.LineAttachItems, false);
                                    break;
                                // Messenger clears only the contact items, with no chat or
                                // flag-list changes, as in the select pass.
                                case DataManageType.Messenger:
                                    foreach (ContactModel item in MessengerVM.Instance.ContactsFileterList.ToList())
                                    {
                                        item.IsSelected = false;
                                    }
                                    break;
                                // Kik clearing walks every account's filtered chats, then resets
                                // the Kik flag list.
                                case DataManageType.Kik:
                                    foreach (ChatListVM chat in KikAccountVM.Instance.AccountItems.ToList())
                                    {
                                        foreach (ChatVM item in chat.FilterItems.ToList())
                                        {
                                            item.SelectedType = DataSelectedType.UnSelect;
                                            foreach (MsgModel message in item.Messages.Where(x => x.MessageType != MsgType.Notify).ToList())
                                            {
                                                message.IsSelected = false;
                                            }
                                        }
                                    }
                                    for (int i = 0; i < Common.IMMessageCheckedStateDic[IMType.Kik].Count; i++)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Kik][i] = false;
                                    }
                                    break;
                                // KikAttachment is the last third-party case. Once the row loop
                                // ends, the task moves on to the print-status refresh that both
                                // branches share.
                                case DataManageType.KikAttachment:
                                    CheckedChanged(AttachmentsVM.Instance.KikAttachItems, false);
                                    break;
                            }
                        }
                    }
                }
                // Runs after either branch, and also when the state matched neither branch. It
                // still runs on the background thread.
                Common.UpdatePrintStatus();
            });
        }
    }
}
