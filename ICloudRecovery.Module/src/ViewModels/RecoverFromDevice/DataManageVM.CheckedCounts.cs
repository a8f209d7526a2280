/*
 * Builds a semicolon-joined summary of how many items are checked in each data type chosen for
 * recovery, with each entry written as "Type(count)". The built-in and third-party type lists are
 * merged, and each type is handled by its selection state. Unselected types are skipped, and fully
 * selected types report their stored total. Partly selected types ask the matching manager view
 * model singleton to count selected entries in its filter list. Attachment and app-media types go
 * through two GetCheckedNum overloads, which walk nested attachment collections and count selected
 * items of several attachment model kinds. Because the counts are read live from those singletons,
 * the result reflects whatever filters and selections are active at the moment of the call.
 */
using AppService.VVM;
using System;
using System.Collections.Generic;
using System.Linq;
using ICloudRecovery.Module.Enum;
using TS.ControlLibV2.Extends;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using System.Windows;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using System.Windows.Documents;
using TS.MvvmLight.Messaging;
using AppService;
using System.Windows.Threading;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Returns the summary string. For example, if Contacts is fully selected with
        /// TypeDataCount 120, Notes has 3 checked notes, and every other type is unselected, the
        /// result is "Contacts(120);Notes(3)".
        /// </summary>
        public string GetTriggerRecoverLabel1()
        {
            // A fresh list is filled so the two source collections are not changed. DataTypeItems
            // comes first, so built-in types always precede third-party types in the output.
            var dataTypeItems = new List<DataModel>();
            dataTypeItems.AddRange(DataTypeItems);
            dataTypeItems.AddRange(ThreePartDataTypeItems);
            var responsList = new List<string>();
            foreach (var type in dataTypeItems)
            {
                // Unselected types add no entry at all, not even a "(0)" one.
                if (type.SelectedType == DataSelectedType.UnSelect)
                {
                    continue;
                }
                // A full selection uses the stored TypeDataCount directly instead of counting
                // checked entries in the view model.
                if (type.SelectedType == DataSelectedType.AllSelect)
                {
                    responsList.Add($"{type.SwitchType}({type.TypeDataCount})");
                    continue;
                }
                // Only a partial selection reaches here. The count stays 0 for any SwitchType
                // without a case below, and such a type still gets an entry such as "Kik(0)".
                int typeCount = 0;
                switch (type.SwitchType)
                {
                    case DataManageType.iCloud:
                        // The overload reads FilterList from its argument, so AppDataItems is
                        // expected to hold an entry with this media type. The same holds for the
                        // four App* cases further down.
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud));
                        break;
                    case DataManageType.Photos:
                        typeCount = PhotoManagerVM.Instance.ListPhotoFileter.Count(x => x.IsSelected);
                        break;
                    case DataManageType.PhotoVideo:
                        typeCount = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Contacts:
                        typeCount = ContactsVM.Instance.ContactsFileterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Messages:
                        // Counts chats that are partly or fully selected, so a chat adds one no
                        // matter how many of its messages are checked.
                        typeCount = MessageVM.Instance.ChatsFileterList.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.MessagesAttachment:
                        // Attachment categories count individual selected files across every
                        // attachment group rather than counting groups.
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.MessageAttachItems);
                        break;
                    case DataManageType.CallHistory:
                        typeCount = CallVM.Instance.CallFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Voicemails:
                        typeCount = VoiceMailVM.Instance.VoiceMailFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.VoiceMemos:
                        typeCount = VoiceMemoVM.Instance.VoiceMemoFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Notes:
                        typeCount = NoteVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.NotesAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.NotesAttachItems);
                        break;
                    case DataManageType.Calculator:
                        // true.Equals counts only entries whose IsSelected equals true.
                        typeCount = CalculatorVM.Instance.FilterList.Count(x => true.Equals(x.IsSelected));
                        break;
                    case DataManageType.CalculatorMathNotes:
                        typeCount = CalculatorMathNotesVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.CalculatorAttachement:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.CalculatorAttachementItems);
                        break;
                    case DataManageType.CallRecording:
                        typeCount = CallRecordingVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.CallRecordingAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.CallRecordingAttachementItems);
                        break;
                    case DataManageType.Reminders:
                        typeCount = RemindersVM.Instance.ReminderFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.RemindersAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.ReminderAttachItems);
                        break;
                    case DataManageType.Calendars:
                        typeCount = CalendarVM.Instance.CalendarFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.CalendarsAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.CalendarAttachItems);
                        break;
                    case DataManageType.SafariHistory:
                        typeCount = SafariHistoryVM.Instance.SafariHistoryFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Bookmarks:
                        typeCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.FaceTime:
                        typeCount = FaceTimeVM.Instance.FaceTimeFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.AppPhotos:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto));
                        break;
                    case DataManageType.AppVideos:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo));
                        break;
                    case DataManageType.AppAudios:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio));
                        break;
                    case DataManageType.AppDocuments:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument));
                        break;
                    case DataManageType.WhatsApp:
                        // Only the chat list of the currently selected account is counted, and a
                        // chat counts once if it is partly or fully selected. The Viber, Line,
                        // WeChat, Instagram and KakaoTalk cases below follow the same pattern.
                        typeCount = WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.WhatsAppAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.WhatsAppAttachItems);
                        break;
                    case DataManageType.ViberCall:
                        typeCount = ViberCallVM.Instance.ViberCallFilterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.Viber:
                        typeCount = ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.ViberAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.ViberAttachItems);
                        break;
                    case DataManageType.Line:
                        typeCount = LineAccountVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.LineAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.LineAttachItems);
                        break;
                    case DataManageType.Messenger:
                        // Unlike the other chat apps, Messenger counts selected entries of a
                        // single singleton list rather than per-account chat lists.
                        typeCount = MessengerVM.Instance.ContactsFileterList.Count(x => x.IsSelected);
                        break;
                    case DataManageType.WeChat:
                        typeCount = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.WeChatAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.WeChatAttachItems);
                        break;
                    case DataManageType.Instagram:
                        typeCount = InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.InstagramAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.InstagramAttachItems);
                        break;
                    case DataManageType.KakaoTalk:
                        typeCount = KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Count(x => x.SelectedType != DataSelectedType.UnSelect);
                        break;
                    case DataManageType.KakaoTalkAttachment:
                        typeCount = GetCheckedNum(AttachmentsVM.Instance.KakaoTalkAttachItems);
                        break;
                    // Kik and KikAttachment leave typeCount at 0, so a partly selected Kik type
                    // always reports zero.
                    case DataManageType.Kik:
                        break;
                    case DataManageType.KikAttachment:
                        break;
                }
                // The enum name of SwitchType forms the label, so renaming an enum member changes
                // this output.
                responsList.Add($"{type.SwitchType}({typeCount})");
            }
            // Returns an empty string when no type is selected.
            return string.Join(";", responsList);
        }
        /// <summary>
        /// Counts selected files across all attachment groups in items, looking at each group's
        /// ItemsFilter. For example, a group with 2 selected photos and 1 unselected video, plus
        /// another group with 1 selected document, gives 3. An empty list gives 0.
        /// </summary>
        private int GetCheckedNum(List<AttachmentsModelVM> items)
        {
            var count = 0;
            foreach (var item in items)
            {
                foreach (var attach in item.ItemsFilter)
                {
                    // An entry is skipped unless it is one of the five attachment kinds and its
                    // IsSelected is true. Items of any other type are never counted, even if they
                    // carry a selection flag.
                    if (!(attach is AttachPhotoModel photo && photo.IsSelected) &&
                        !(attach is AttachVideoModel video && video.IsSelected) &&
                        !(attach is AttachAudioModel audio && audio.IsSelected) &&
                        !(attach is AttachDocumentModel doc && doc.IsSelected) &&
                        !(attach is AttachOtherDocModel other && other.IsSelected))
                        continue;
                    // An entry that matches more than one pattern is still counted once, because
                    // the test is a single combined condition.
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Does the same count for an app-media view model, walking each detail in its FilterList
        /// instead of a list of attachment groups.
        /// </summary>
        private int GetCheckedNum(AppMediaFilesVM appMedias)
        {
            var count = 0;
            foreach (var detail in appMedias.FilterList)
            {
                foreach (var attach in detail.ItemsFilter)
                {
                    // Beyond the five attachment kinds, this overload also counts iCloudFileModel
                    // entries, which are accepted only when IsSelected equals true. This lets the
                    // iCloud case of GetTriggerRecoverLabel1 use this overload.
                    if (!(attach is AttachPhotoModel photo && photo.IsSelected) &&
                        !(attach is AttachVideoModel video && video.IsSelected) &&
                        !(attach is AttachAudioModel audio && audio.IsSelected) &&
                        !(attach is AttachDocumentModel doc && doc.IsSelected) &&
                        !(attach is AttachOtherDocModel other && other.IsSelected) &&
                        !(attach is iCloudFileModel itunes && true.Equals(itunes.IsSelected)))
                        continue;
                    count++;
                }
            }
            // Returns 0 when FilterList or every ItemsFilter is empty.
            return count;
        }
    }
}
