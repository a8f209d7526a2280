/*
 * Resets the recovery results screen so a new scan or data source starts from an empty state. In
 * the non-forced iCloud case that does not scan a local file, it first sends an analytics event
 * and stamps a SaveTime.txt file in the download item's backup folder. It then walks the two type
 * lists, DataTypeItems and ThreePartDataTypeItems. For each entry it zeroes the shared counters on
 * DataSelectVM and empties the item, filter and attachment collections held by the matching
 * singleton view model. Only types that appear in one of these lists are reset this way. The lists
 * themselves are cleared only after both loops have read them, and the progress and selection
 * fields are reset last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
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
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Returns true when it reaches the end. Passing bForce as true skips only the analytics
        /// and timestamp block; the reset below runs either way.
        /// </summary>
        public bool ClearAllData(bool bForce = false)
        {
            Logger.Info($"ClearAllData:{bForce}");
            // All three conditions must hold for the block to run: not forced, the recovery mode
            // is FromiCloud, and the iCloud list is not scanning a local file. For example, with
            // bForce false, FromiCloud mode and IsScanLocalFile true, the block is skipped and the
            // method goes straight to the reset.
            if (!bForce && MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromiCloud && !iCloudListVM.Instance.IsScanLocalFile)
            {
                // The core function value is gathered once and passed to the report call, so the
                // event covers all core functions together rather than one per data type.
                CoreFunc cFunc = ICR_GAHelper.GetAllCoreFuncSource();
                // The event is sent under the DataRecover category with the TriggerRecover action.
                // Its label dictionary holds the trigger label from GetTriggerRecoverLabel1, the
                // fixed value "PC", and the local-file flag string from iCloudListVM.
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(cFunc, null, 0, GACategory.DataRecover, GAction.TriggerRecover, new Dictionary<string, string>() { { "label1", GetTriggerRecoverLabel1() }, { "label2", "PC" }, { "Label3", iCloudListVM.Instance.IsScanLocalFileGA } }, null);
                // The timestamp file is written only when a download item is set. Without one
                // there is no BackupPath to write into, and the method moves on to the reset.
                if (iCloudListVM.Instance.DownLoadItem != null)
                {
                    // Creating the folder first matters, because File.Create below throws
                    // DirectoryNotFoundException when the parent directory does not exist.
                    if (!Directory.Exists(iCloudListVM.Instance.DownLoadItem.BackupPath))
                    {
                        Directory.CreateDirectory(iCloudListVM.Instance.DownLoadItem.BackupPath);
                    }
                    // The timestamp lives in a file named SaveTime.txt directly inside the
                    // download item's backup folder.
                    var saveTimeFile = Path.Combine(iCloudListVM.Instance.DownLoadItem.BackupPath, "SaveTime.txt");
                    if (!File.Exists(saveTimeFile))
                    {
                        // File.Create returns an open FileStream. Closing it at once releases the
                        // handle, so the helper can then open the same path without a sharing
                        // conflict.
                        var fileSaveTime = File.Create(saveTimeFile);
                        fileSaveTime.Close();
                        fileSaveTime.Dispose();
                    }
                    // The current local time, formatted by the ToStr extension, is handed to the
                    // helper for this file. This runs whether or not the file existed beforehand.
                    ICR_WriteReadDataHelper.WriteData(saveTimeFile, DateTime.Now.ToStr());
                }
            }
            // These flags are cleared before the per-type loops, so no close, search or cache-read
            // logic keyed on them acts on the half-cleared data.
            IsClose = false;
            Common.IsNeedExecuteSearch = false;
            IsReadCache = false;
            // Message check marks and the select-type state on the iCloud selection view model are
            // reset together with the data they refer to.
            Common.ClearMessageChecked();
            iCloudDataSelectVM.Instance.InitSelectType();
            // The overall "select all" state goes back to UnSelect, matching the per-type
            // SelectedType resets inside the switch.
            Instance.SelectAllSelectType = DataSelectedType.UnSelect;
            // Walks the built-in data types. Each entry's own count is zeroed first, and then the
            // switch resets the view model for that type. A type missing from this list keeps
            // whatever its view model held.
            foreach (var item in Instance.DataTypeItems)
            {
                item.TypeDataCount = 0;
                switch (item.SwitchType)
                {
                    case DataManageType.Contacts:
                        // FirstOrDefault picks the first filter, which is usually the default one.
                        // If FiltersItems is empty, the selection becomes null instead of
                        // throwing.
                        ContactsVM.Instance.SelectedFilterItem = ContactsVM.Instance.FiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.contactCount = 0;
                        ContactsVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        ContactsVM.Instance.Items.Clear();
                        ContactsVM.Instance.ContactsFileterList.Clear();
                        break;
                    // Messages and its attachment type share one branch, so when both entries are
                    // present the branch runs twice. Every step either clears a collection or sets
                    // a fixed value, so the second pass leaves the same end state.
                    case DataManageType.Messages:
                    case DataManageType.MessagesAttachment:
                        MessageVM.Instance.SelectedFilterItem = MessageVM.Instance.FiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.smsCount = 0;
                        DataSelectVM.Instance.countAttSMS = 0;
                        DataSelectVM.Instance.countSMSPhoneNumber = 0;
                        MessageVM.Instance.Items.Clear();
                        MessageVM.Instance.ChatsFileterList.Clear();
                        MessageVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        MessageVM.Instance.NumberFiltersItems.Clear();
                        // After the number filters are cleared, one default "all phones" entry
                        // with FiterType "0" is added back. That way the selection on the next
                        // line lands on a real entry and not on null.
                        MessageVM.Instance.NumberFiltersItems.Add(new NumberFilterModel() { FiterType = "0", FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone") });
                        MessageVM.Instance.NumberSelectedFilter = MessageVM.Instance.NumberFiltersItems.FirstOrDefault();
                        MessageVM.Instance.ChatsFileterList.Clear();
                        // Each attachment group's Items and ItemsFilter are emptied before the
                        // group list itself is cleared. Anything still holding a reference to a
                        // group therefore sees it empty too, not still full of old data.
                        foreach (var messageAttachVM in AttachmentsVM.Instance.MessageAttachItems)
                        {
                            messageAttachVM.Items.Clear();
                            messageAttachVM.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.MessageAttachItems.Clear();
                        break;
                    // Call history and FaceTime share a branch that resets both CallVM and
                    // FaceTimeVM. Either entry alone wipes both views, including their
                    // phone-number counters.
                    case DataManageType.CallHistory:
                    case DataManageType.FaceTime:
                        DataSelectVM.Instance.countCallHistory = 0;
                        DataSelectVM.Instance.countCallHisPhoneNumber = 0;
                        DataSelectVM.Instance.countFaceTimePhoneNumber = 0;
                        CallVM.Instance.SelectedFilterItem = CallVM.Instance.FiltersItems.FirstOrDefault();
                        CallVM.Instance.Items.Clear();
                        CallVM.Instance.CallFilterList.Clear();
                        CallVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        CallVM.Instance.NumberFiltersItems.Clear();
                        CallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        CallVM.Instance.NumberFiltersItems.Add(new NumberFilterModel() { FiterType = "0", FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone") });
                        CallVM.Instance.NumberSelectedFilter = CallVM.Instance.NumberFiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.countFaceTime = 0;
                        FaceTimeVM.Instance.SelectedFilterItem = FaceTimeVM.Instance.FiltersItems.FirstOrDefault();
                        FaceTimeVM.Instance.Items.Clear();
                        FaceTimeVM.Instance.FaceTimeFilterList.Clear();
                        FaceTimeVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        FaceTimeVM.Instance.NumberFiltersItems.Clear();
                        FaceTimeVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        // FaceTime gets its own default number filter entry in the same way. Each
                        // view model therefore keeps a separate one-item list and a separate
                        // selection.
                        FaceTimeVM.Instance.NumberFiltersItems.Add(new NumberFilterModel() { FiterType = "0", FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone") });
                        FaceTimeVM.Instance.NumberSelectedFilter = FaceTimeVM.Instance.NumberFiltersItems.FirstOrDefault();
                        break;
                    // Notes and note attachments share this branch, so either entry clears the
                    // notes list, its filter view and all note attachment groups, and zeroes both
                    // note counters.
                    case DataManageType.Notes:
                    case DataManageType.NotesAttachment:
                        DataSelectVM.Instance.countNotes = 0;
                        NoteVM.Instance.SelectedFilterItem = NoteVM.Instance.FiltersItems.FirstOrDefault();
                        NoteVM.Instance.Items.Clear();
                        NoteVM.Instance.NoteFilterList.Clear();
                        NoteVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        NoteVM.Instance.SelectedType = DataSelectedType.UnSelect;

                        DataSelectVM.Instance.countNotesAttachments = 0;
                        foreach (var attach in AttachmentsVM.Instance.NotesAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.NotesAttachItems.Clear();
                        break;
                    // The calculator entries are handled as separate cases. Its records, its
                    // attachments and its math notes are each cleared only when their own type is
                    // listed.
                    case DataManageType.Calculator:
                        DataSelectVM.Instance.countCalculator = 0;
                        CalculatorVM.Instance.Items.Clear();
                        CalculatorVM.Instance.FilterList.Clear();
                        break;
                    // Attachment groups are emptied one by one before their list is cleared, the
                    // same order used by the other attachment branches.
                    case DataManageType.CalculatorAttachement:
                        DataSelectVM.Instance.countCalculatorAttachments = 0;
                        foreach (var attach in AttachmentsVM.Instance.CalculatorAttachementItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.CalculatorAttachementItems.Clear();
                        break;
                    // Math notes keep their filter view in NoteFilterList, which is cleared here
                    // together with the items.
                    case DataManageType.CalculatorMathNotes:
                        DataSelectVM.Instance.countCalculatorMathNotes = 0;
                        CalculatorMathNotesVM.Instance.Items.Clear();
                        CalculatorMathNotesVM.Instance.NoteFilterList.Clear();
                        break;
                    // Call recordings and their attachments are separate cases, so each is reset
                    // only when its own type entry is present.
                    case DataManageType.CallRecording:
                        DataSelectVM.Instance.countCallRecording = 0;
                        CallRecordingVM.Instance.Items.Clear();
                        CallRecordingVM.Instance.NoteFilterList.Clear();
                        break;
                    case DataManageType.CallRecordingAttachment:
                        DataSelectVM.Instance.countCallRecordingAttachments = 0;
                        foreach (var attach in AttachmentsVM.Instance.CallRecordingAttachementItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.CallRecordingAttachementItems.Clear();
                        break;
                    case DataManageType.Calendars:
                    case DataManageType.CalendarsAttachment:
                        DataSelectVM.Instance.countCalendar = 0;
                        DataSelectVM.Instance.countCalAttach = 0;
                        DataSelectVM.Instance.countCalAttachInvalid = 0;
                        DataSelectVM.Instance.countCalAttachNoPath = 0;
                        CalendarVM.Instance.SelectedFilterItem = CalendarVM.Instance.FiltersItems.FirstOrDefault();
                        CalendarVM.Instance.Items.Clear();
                        CalendarVM.Instance.CalendarFilterList.Clear();
                        CalendarVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        CalendarVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        DataSelectVM.Instance.countAttCalendar = 0;

                        foreach (var attach in AttachmentsVM.Instance.CalendarAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.CalendarAttachItems.Clear();
                        break;
                    // Reminders and their attachments are reset together. The filter list and the
                    // attachment counter are cleared in the same pass as the reminder items.
                    case DataManageType.Reminders:
                    case DataManageType.RemindersAttachment:
                        DataSelectVM.Instance.countReminders = 0;
                        RemindersVM.Instance.SelectedFilterItem = RemindersVM.Instance.FiltersItems.FirstOrDefault();
                        RemindersVM.Instance.Items.Clear();
                        RemindersVM.Instance.ReminderFilterList.Clear();
                        RemindersVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        RemindersVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        DataSelectVM.Instance.countAttReminder = 0;
                        foreach (var attach in AttachmentsVM.Instance.ReminderAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.ReminderAttachItems.Clear();
                        break;
                    // Bookmarks reset the selected filter, the counter, the selection state, the
                    // items, the filter counts and the filtered view. SelectedType is set to
                    // UnSelect once before and once after the items are cleared.
                    case DataManageType.Bookmarks:
                        SafariBookmarkVM.Instance.SelectedFilterItem = SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.countSafariBookmark = 0;
                        SafariBookmarkVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        SafariBookmarkVM.Instance.Items.Clear();
                        SafariBookmarkVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        SafariBookmarkVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        SafariBookmarkVM.Instance.SafariBookmarkFilterList.Clear();
                        break;
                    // Voicemail clears its items before zeroing filter counts and clearing
                    // VoiceMailFilterList, so the filtered view and the counts end up empty
                    // together.
                    case DataManageType.Voicemails:
                        DataSelectVM.Instance.countVoiceMail = 0;
                        VoiceMailVM.Instance.SelectedFilterItem = VoiceMailVM.Instance.FiltersItems.FirstOrDefault();
                        VoiceMailVM.Instance.Items.Clear();
                        VoiceMailVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        VoiceMailVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        VoiceMailVM.Instance.VoiceMailFilterList.Clear();
                        break;
                    // Photos and PhotoVideo share a branch that resets both PhotoManagerVM and
                    // PhotoVideoManageVM. It zeroes their regular and deleted counters and also
                    // empties DataSelectVM.LocalPhotos.
                    case DataManageType.Photos:
                    case DataManageType.PhotoVideo:
                        PhotoManagerVM.Instance.SelectedFilterItem = PhotoManagerVM.Instance.FiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.countPhotos = 0;
                        DataSelectVM.Instance.countPhotosDelete = 0;
                        // Groups are cleared alongside the flat photo list, so the grouped view
                        // and the plain list both end up empty.
                        PhotoManagerVM.Instance.Groups.Clear();
                        PhotoManagerVM.Instance.Photos.Clear();
                        PhotoManagerVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        PhotoManagerVM.Instance.ListPhotoFileter.Clear();
                        DataSelectVM.Instance.LocalPhotos.Clear();
                        DataSelectVM.Instance.countPhotoVideos = 0;
                        DataSelectVM.Instance.countPhotoVideosDelete = 0;
                        PhotoVideoManageVM.Instance.SelectedFilterItem = PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault();
                        PhotoVideoManageVM.Instance.Groups.Clear();
                        PhotoVideoManageVM.Instance.VideosPhotos.Clear();
                        PhotoVideoManageVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Clear();
                        break;
                    case DataManageType.Videos:
                        VideoManagerVM.Instance.SelectedFilterItem = VideoManagerVM.Instance.FiltersItems.FirstOrDefault();
                        VideoManagerVM.Instance.Videos.Clear();
                        VideoManagerVM.Instance.VideoList.Clear();
                        VideoManagerVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        break;
                    // Music follows the same pattern as videos: reset the filter selection, clear
                    // Musics and MusicList, and zero the filter counts.
                    case DataManageType.Music:
                        MusicManagerVM.Instance.SelectedFilterItem = MusicManagerVM.Instance.FiltersItems.FirstOrDefault();
                        MusicManagerVM.Instance.Musics.Clear();
                        MusicManagerVM.Instance.MusicList.Clear();
                        MusicManagerVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        break;
                    // Voice memos reset the counter, the items, the filter counts, the filtered
                    // list and the selection state.
                    case DataManageType.VoiceMemos:
                        VoiceMemoVM.Instance.SelectedFilterItem = VoiceMemoVM.Instance.FiltersItems.FirstOrDefault();
                        DataSelectVM.Instance.countVoiceMemo = 0;
                        VoiceMemoVM.Instance.Items.Clear();
                        VoiceMemoVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        VoiceMemoVM.Instance.VoiceMemoFilterList.Clear();
                        VoiceMemoVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        break;
                    // Safari history resets its counter, filter selection, selection state, items,
                    // filtered list and filter counts.
                    case DataManageType.SafariHistory:
                        DataSelectVM.Instance.countSafariHistory = 0;
                        SafariHistoryVM.Instance.SelectedFilterItem = SafariHistoryVM.Instance.FiltersItems.FirstOrDefault();
                        SafariHistoryVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        SafariHistoryVM.Instance.Items.Clear();
                        SafariHistoryVM.Instance.SafariHistoryFilterList.Clear();
                        SafariHistoryVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        break;
                    // iCloud data lives in the shared AppDataItems list and is found by its media
                    // type. The null check skips the branch when no iCloud entry exists.
                    case DataManageType.iCloud:
                        var iClouds = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                        if (iClouds != null)
                        {
                            foreach (var appDataVM in iClouds.AppTypes)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            foreach (var appDataVM in iClouds.FilterList)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            iClouds.AppTypes.Clear();
                            iClouds.FilterList.Clear();
                        }
                        break;
                }
            }
            // Walks the third-party app types with the same pattern as the first loop: zero the
            // entry count, then reset the matching view models.
            foreach (var item in Instance.ThreePartDataTypeItems)
            {
                item.TypeDataCount = 0;
                switch (item.SwitchType)
                {
                    case DataManageType.AppPhotos:
                        DataSelectVM.Instance.countAppPhoto = 0;
                        // The AppPhoto entry is looked up in AppDataItems by media type. Its
                        // children's lists are cleared first, and then its AppTypes and
                        // FilterList.
                        var photos = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);
                        foreach (var appDataVM in photos.AppTypes)
                        {
                            appDataVM.Items.Clear();
                            appDataVM.ItemsFilter.Clear();
                        }
                        foreach (var appDataVM in photos.FilterList)
                        {
                            appDataVM.Items.Clear();
                            appDataVM.ItemsFilter.Clear();
                        }
                        photos.AppTypes.Clear();
                        photos.FilterList.Clear();
                        break;
                    case DataManageType.AppVideos:
                        {
                            DataSelectVM.Instance.countAppVideo = 0;
                            var videos = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);
                            foreach (var appDataVM in videos.AppTypes)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            foreach (var appDataVM in videos.FilterList)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            videos.AppTypes.Clear();
                            videos.FilterList.Clear();
                            break;
                        }
                    case DataManageType.AppDocuments:
                        {
                            DataSelectVM.Instance.countAppDocument = 0;
                            var doc = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);
                            foreach (var appDataVM in doc.AppTypes)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            foreach (var appDataVM in doc.FilterList)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            doc.AppTypes.Clear();
                            doc.FilterList.Clear();
                            break;
                        }
                    case DataManageType.AppAudios:
                        {
                            DataSelectVM.Instance.countAppAudio = 0;
                            var audios = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);
                            foreach (var appDataVM in audios.AppTypes)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            foreach (var appDataVM in audios.FilterList)
                            {
                                appDataVM.Items.Clear();
                                appDataVM.ItemsFilter.Clear();
                            }
                            audios.AppTypes.Clear();
                            audios.FilterList.Clear();
                            break;
                        }
                    // WhatsApp and its attachments share a branch. Only the currently selected
                    // chat list is cleared, and the null check covers the case where no chat has
                    // been selected yet.
                    case DataManageType.WhatsApp:
                    case DataManageType.WhatsAppAttachment:
                        DataSelectVM.Instance.countWhatsapp = 0;
                        DataSelectVM.Instance.countAttWhatsApp = 0;
                        WhatsAppAccountVM.Instance.SelectedFilterItem = WhatsAppAccountVM.Instance.FiltersItems.FirstOrDefault();
                        WhatsAppAccountVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        WhatsAppAccountVM.Instance.NumberFiltersItems.Clear();
                        if (WhatsAppAccountVM.Instance.SelectedChatListVM != null)
                        {
                            WhatsAppAccountVM.Instance.SelectedChatListVM.Items.Clear();
                            WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }

                        foreach (var attach in AttachmentsVM.Instance.WhatsAppAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.WhatsAppAttachItems.Clear();
                        break;
                    // KakaoTalk resets the same way as WhatsApp: counters, filter selection and
                    // counts, number filters, the selected chat list if any, and the attachment
                    // groups.
                    case DataManageType.KakaoTalk:
                    case DataManageType.KakaoTalkAttachment:
                        DataSelectVM.Instance.countKakaoTalk = 0;
                        DataSelectVM.Instance.countAttKakaoTalk = 0;
                        KakaoTalkVM.Instance.SelectedFilterItem = KakaoTalkVM.Instance.FiltersItems.FirstOrDefault();
                        KakaoTalkVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        KakaoTalkVM.Instance.NumberFiltersItems.Clear();
                        if (KakaoTalkVM.Instance.SelectedChatListVM != null)
                        {
                            KakaoTalkVM.Instance.SelectedChatListVM.Items.Clear();
                            KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }

                        foreach (var attach in AttachmentsVM.Instance.KakaoTalkAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.KakaoTalkAttachItems.Clear();
                        break;
                    // Instagram also clears its account list and account filter list, which the
                    // WhatsApp and KakaoTalk branches do not.
                    case DataManageType.Instagram:
                    case DataManageType.InstagramAttachment:
                        DataSelectVM.Instance.countInstagram = 0;
                        DataSelectVM.Instance.countAttInstagram = 0;
                        InstagramAccountVM.Instance.SelectedFilterItem = InstagramAccountVM.Instance.FiltersItems.FirstOrDefault();
                        InstagramAccountVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        InstagramAccountVM.Instance.AccountItems.Clear();
                        InstagramAccountVM.Instance.AccountFileterList.Clear();
                        InstagramAccountVM.Instance.NumberFiltersItems.Clear();
                        if (InstagramAccountVM.Instance.SelectedChatListVM != null)
                        {
                            InstagramAccountVM.Instance.SelectedChatListVM.Items.Clear();
                            InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }

                        foreach (var attach in AttachmentsVM.Instance.InstagramAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.InstagramAttachItems.Clear();
                        break;
                    // Viber call, Viber messages and Viber attachments share one branch. Any one
                    // of these entries resets both ViberCallVM and ViberAccountVM, their counters
                    // and the Viber attachment groups.
                    case DataManageType.ViberCall:
                    case DataManageType.Viber:
                    case DataManageType.ViberAttachment:
                        DataSelectVM.Instance.countViberCall = 0;
                        ViberCallVM.Instance.Items.Clear();
                        ViberCallVM.Instance.ViberCallFilterList.Clear();
                        ViberCallVM.Instance.SelectedType = DataSelectedType.UnSelect;
                        ViberCallVM.Instance.SelectedFilterItem = ViberCallVM.Instance.FiltersItems.FirstOrDefault();
                        ViberAccountVM.Instance.SelectedFilterItem = ViberAccountVM.Instance.FiltersItems.FirstOrDefault();
                        ViberAccountVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        ViberAccountVM.Instance.NumberFiltersItems.Clear();
                        if (ViberAccountVM.Instance.SelectedChatListVM != null)
                        {
                            ViberAccountVM.Instance.SelectedChatListVM.Items.Clear();
                            ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }
                        DataSelectVM.Instance.countViberMsg = 0;
                        DataSelectVM.Instance.countAttViber = 0;
                        foreach (var attach in AttachmentsVM.Instance.ViberAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.ViberAttachItems.Clear();
                        break;
                    // WeChat clears its account lists and number filters, the selected chat list
                    // if any, and the WeChat attachment groups, and zeroes both WeChat counters.
                    case DataManageType.WeChat:
                    case DataManageType.WeChatAttachment:
                        DataSelectVM.Instance.countWeChatAccount = 0;
                        DataSelectVM.Instance.countAttWeChat = 0;
                        WeChatAccountVM.Instance.SelectedFilterItem = WeChatAccountVM.Instance.FiltersItems.FirstOrDefault();
                        WeChatAccountVM.Instance.AccountItems.Clear();
                        WeChatAccountVM.Instance.AccountFileterList.Clear();
                        WeChatAccountVM.Instance.NumberFiltersItems.Clear();
                        WeChatAccountVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        if (WeChatAccountVM.Instance.SelectedChatListVM != null)
                        {
                            WeChatAccountVM.Instance.SelectedChatListVM.Items.Clear();
                            WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }

                        foreach (var attach in AttachmentsVM.Instance.WeChatAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.WeChatAttachItems.Clear();
                        break;
                    // The Line branch zeroes the Line counters and countAttKik, then clears the
                    // Line account lists, the selected chat list and the Line attachment groups.
                    case DataManageType.Line:
                    case DataManageType.LineAttachment:
                        DataSelectVM.Instance.countLine = 0;
                        DataSelectVM.Instance.countAttLine = 0;
                        DataSelectVM.Instance.countAttKik = 0;
                        LineAccountVM.Instance.SelectedFilterItem = LineAccountVM.Instance.FiltersItems.FirstOrDefault();
                        LineAccountVM.Instance.FiltersItems.ForEach(x => x.FilterCount = 0);
                        LineAccountVM.Instance.AccountItems.Clear();
                        LineAccountVM.Instance.AccountFileterList.Clear();
                        LineAccountVM.Instance.NumberFiltersItems.Clear();
                        if (LineAccountVM.Instance.SelectedChatListVM != null)
                        {
                            LineAccountVM.Instance.SelectedChatListVM.Items.Clear();
                            LineAccountVM.Instance.SelectedChatListVM.FilterItems.Clear();
                        }

                        foreach (var attach in AttachmentsVM.Instance.LineAttachItems)
                        {
                            attach.Items.Clear();
                            attach.ItemsFilter.Clear();
                        }
                        AttachmentsVM.Instance.LineAttachItems.Clear();
                        break;
                    // Messenger resets its counter and filter selection, then clears Items and
                    // ContactsFileterList.
                    case DataManageType.Messenger:
                        DataSelectVM.Instance.countMessenger = 0;
                        MessengerVM.Instance.SelectedFilterItem = MessengerVM.Instance.FiltersItems.FirstOrDefault();
                        MessengerVM.Instance.Items.Clear();
                        MessengerVM.Instance.ContactsFileterList.Clear();
                        break;
                    case DataManageType.Kik:
                        break;
                    case DataManageType.KikAttachment:
                        break;
                }
            }

            // Both type lists are cleared only after the loops above have used them. Clearing them
            // first would empty the lists the loops iterate, and every per-type view model would
            // keep its old data.
            DataTypeItems.Clear();
            ThreePartDataTypeItems.Clear();
            // The scan progress values go back to zero so the next scan's progress starts from the
            // beginning.
            ScanPercent = 0;
            PercentInternal = 0;
            PercentInternal = 0;
            // The memory flush runs only after every collection has been cleared, so the released
            // items are no longer held by these view models when it runs.
            ICR_MultProcessUtil.FlushMemory();
            // The recover tip, the selected item, the recover-to-device button and the accumulated
            // file size are all reset, so nothing from the earlier result stays visible.
            IsShowDataRevTip = false;
            SelectedModel = null;
            ShowRecoverToDeviceBtn = Visibility.Collapsed;
            _findFileSizeTmp = 0;
            // Setting the shared filter view to null drops the last reference this view model
            // holds to the old filtered data.
            Instance.DataFileterView = null;
            // GC.Collect forces a full collection right away, now that the cleared collections and
            // the dropped view references have freed their objects.
            System.GC.Collect();
            return true;
        }
    }
}
