/*
 * Estimates the total byte size of everything selected for recovery, across the built-in data
 * types and the third-party app types, and reports how many items of each type are selected.
 * CalcSizeAndCount walks the selected entries of DataTypeItems and then of ThreePartDataTypeItems.
 * For each entry it reads the selection from that type's singleton view model, adds file bytes to
 * a running total, passes counts to DataRecoverVM.Instance.AddFileCount and appends a
 * "Type(count);" fragment to an analytics memo. Media types add measured or stored file sizes.
 * Record-only types such as contacts or chats add no bytes; instead they raise a flag that adds a
 * fixed allowance at the end. The memo and the fromRightMenu flag go into one summary analytics
 * event after both loops.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Timers;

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


using TS.Foundation.Data.Backup;
using CYSAREX.Preview;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : AppService.VVM.ViewModelBase
    {
        /// <summary>
        /// Returns the estimated byte total for the current selection. As side effects it calls
        /// AddFileCount once per selected type, or once per app for app media, and fires analytics
        /// events. It never resets DataRecoverVM's counts, so calling it twice for the same
        /// selection passes every count twice. fromRightMenu only changes the Label4 value of the
        /// final summary event, "RightClick" versus "Recover". It does not change the size or the
        /// counts.
        /// </summary>
        private long CalcSizeAndCount(bool fromRightMenu)
        {
            // Running byte total. It is passed by reference to GetAttachmentCount, so any bytes
            // that method adds also count toward the returned value.
            long totalSize = 0;
            // Set by every record-only case (contacts, messages, notes, chats and the like). When
            // it is true, the return adds a fixed 104857600 bytes, which is 100 × 1024 × 1024.
            // That allowance is added once, no matter how many record-only types are selected.
            bool hasSpecial = false;
            // Starts as null. C# string concatenation treats null as empty, so the first += gives
            // just that fragment. If no type adds a fragment, null is sent as Label1 of the
            // summary event.
            string gaMemo = null;

            // An extra "_All" report is sent only when the overall select-all state is AllSelect.
            // It is sent before the per-type reports in the loops below.
            if (SelectAllSelectType == DataSelectedType.AllSelect)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.FunctionRecoverType, GAction.RecoverType, GALabel.GetInstance().UserEntryFunctionalModules + "_All");
            }

            // Entries that are partly selected are included as well as fully selected ones,
            // because only UnSelect is filtered out. Each entry gets its analytics reports first
            // and then its size and count handling.
            foreach (var item in DataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
#region 【ICR 数据类型统计埋点】
                // The per-type ICR event is skipped when the core function source is a
                // backup-restore module. The same check guards the summary event after the loops.
                if (!ICR_GAHelper.IsBackRestoreModule(ICR_GAHelper.GetAllCoreFuncSource()))
                {
                    // Label2 prefers the mapped display type. When the mapping yields
                    // GAShowDataType.None, the raw SwitchType name is sent instead, so unmapped
                    // types are still reported.
                    var dt = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                    iCloudMethodAction.NotifyGa(notifyVersion: "iCloudV1_DataRecover",
                    notifyAction: "Info_ClickRecover",
                    notifyLabel: iCloudMethodAction.ResolveFuncName(true),
                    infosDic: new Dictionary<string, string> { { "Label1", iCloudMethodAction.GetICloudRecoverSource() }, { "Label2", !Equals(GAShowDataType.None, dt) ? dt.ToString() : item.SwitchType.ToString() } }
                    );
                }
#endregion
                // Sent for every selected type, whatever the module check above decides. The label
                // is the entry module name joined to the type with an underscore.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.FunctionRecoverType, GAction.RecoverType, $"{GALabel.GetInstance().UserEntryFunctionalModules}_{item.SwitchType}");
                // Each case reads its selection from that type's singleton view model. Types with
                // no case here are still reported above but add no size, no count and no memo
                // fragment.
                switch (item.SwitchType)
                {
                    case DataManageType.Photos:
                        // Where is deferred, so the loop, Count() and Sum() below each filter
                        // ListPhotoFileter again rather than working on a fixed snapshot.
                        var ListPhoto = PhotoManagerVM.Instance.ListPhotoFileter.Where(x => x.IsSelected);
                        foreach (var photo in ListPhoto)
                        {
                            // A positive stored filesize is used as-is. Otherwise the size is
                            // measured on disk. Example: filesize 0 and no file at
                            // origin_file_path, so GetSortSize reads thumb_file_path and the
                            // thumbnail's size is added.
                            if (photo.Data.filesize > 0)
                                totalSize += photo.Data.filesize;
                            else
                            {
                                var sortPath = File.Exists(photo.Data.origin_file_path) ? photo.Data.origin_file_path : photo.Data.thumb_file_path;
                                totalSize += FileSizeHelper.GetSortSize(sortPath);
                            }
                        }
                        // The sum passed here comes from the view model's FileSize. totalSize
                        // above uses Data.filesize or a measured size, so the two figures can
                        // differ for the same photos.
                        DataRecoverVM.Instance.AddFileCount(ListPhoto.Count(), ListPhoto.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({ListPhoto.Count()});";
                        break;
                    case DataManageType.PhotoVideo:
                        // Uses the same size rule as Photos: the stored size when positive,
                        // otherwise the origin file, falling back to the thumbnail.
                        var ListPhotoVideo = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Where(x => x.IsSelected);
                        foreach (var photo in ListPhotoVideo)
                        {
                            if (photo.Data.filesize > 0)
                                totalSize += photo.Data.filesize;
                            else
                            {
                                var sortPath = File.Exists(photo.Data.origin_file_path) ? photo.Data.origin_file_path : photo.Data.thumb_file_path;
                                totalSize += FileSizeHelper.GetSortSize(sortPath);
                            }
                        }
                        DataRecoverVM.Instance.AddFileCount(ListPhotoVideo.Count(), ListPhotoVideo.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({ListPhotoVideo.Count()});";
                        break;
                    case DataManageType.Videos:
                        var VideoList = VideoManagerVM.Instance.VideoList.Where(x => x.IsSelected);
                        foreach (var video in VideoList)
                        {
                            // Size comes from the view model's FileSize, not from Data. A
                            // non-positive value falls back to measuring the file at Path.
                            if (video.FileSize > 0)
                                totalSize += video.FileSize;//不能直接使用文件data的大小，因为有可能路径变了但还是沿用文件大小计算
                            else
                                totalSize += FileSizeHelper.GetSortSize(video.Path);
                        }
                        DataRecoverVM.Instance.AddFileCount(VideoList.Count(), VideoList.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({VideoList.Count()});";
                        break;
                    case DataManageType.Music:
                        var MusicList = MusicManagerVM.Instance.MusicList.Where(x => x.IsSelected);
                        foreach (var music in MusicList)
                        {
                            // Same rule as Videos: the view model's FileSize when positive,
                            // otherwise the size measured at Path.
                            if (music.FileSize > 0)
                                totalSize += music.FileSize;//不能直接使用文件data的大小，因为有可能路径变了但还是沿用文件大小计算
                            else
                                totalSize += FileSizeHelper.GetSortSize(music.Path);
                        }
                        DataRecoverVM.Instance.AddFileCount(MusicList.Count(), MusicList.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({MusicList.Count()});";
                        break;
                    // Contacts are counted but add no bytes; hasSpecial covers their size. An
                    // extra RecoverProportion report is sent for this type only.
                    case DataManageType.Contacts:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverProportion, GAction.Contact, "RecoverToPC");
                        hasSpecial = true;
                        var ListContact = ContactsVM.Instance.ContactsFileterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(ListContact);
                        gaMemo += $"{item.SwitchType}({ListContact});";
                        break;
                    case DataManageType.Messages:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverProportion, GAction.Message, "RecoverToPC001");
                        hasSpecial = true;
                        // Counts chats that are fully or partly selected, each as one item.
                        // Messages inside a chat are not counted separately.
                        var ListMessage = MessageVM.Instance.ChatsFileterList.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(ListMessage);
                        gaMemo += $"{item.SwitchType}({ListMessage});";
                        break;
                    case DataManageType.MessagesAttachment:
                        // Attachment types delegate both the size and the count to
                        // GetAttachmentCount, and its return value becomes the memo count. No
                        // AddFileCount call appears in this case itself.
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.MessageAttachItems)});";
                        break;
                    case DataManageType.CallHistory:
                        hasSpecial = true;
                        // Call history is counted by selected entries and adds no bytes, the same
                        // as the other record-only types.
                        var CallHistory = CallVM.Instance.CallFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(CallHistory);
                        gaMemo += $"{item.SwitchType}({CallHistory});";
                        break;
                    case DataManageType.Voicemails:
                        var ListVoicemail = VoiceMailVM.Instance.VoiceMailFilterList.Where(x => x.IsSelected);
                        foreach (var voice in ListVoicemail)
                        {
                            // Size is the actual length of the file at media_backup. A voicemail
                            // whose file is missing adds 0 bytes but is still counted below.
                            if (File.Exists(voice.Data.media_backup))
                            {
                                var file = new FileInfo(voice.Data.media_backup);
                                totalSize += file.Length;
                            }
                        }
                        DataRecoverVM.Instance.AddFileCount(ListVoicemail.Count(), ListVoicemail.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({ListVoicemail.Count()});";
                        break;
                    case DataManageType.VoiceMemos:
                        var VoiceMemoList = VoiceMemoVM.Instance.VoiceMemoFilterList.Where(x => x.IsSelected);
                        foreach (var info in VoiceMemoList)
                        {
                            // The size source depends on the recovery mode: SortSize from iTunes,
                            // Data.filesize from a device. In any other mode the memos are counted
                            // but add 0 bytes.
                            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                            {
                                totalSize += info.SortSize;
                            }
                            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                            {
                                totalSize += info.Data.filesize;
                            }
                        }
                        DataRecoverVM.Instance.AddFileCount(VoiceMemoList.Count(), VoiceMemoList.Sum(x => x.FileSize));
                        gaMemo += $"{item.SwitchType}({VoiceMemoList.Count()});";
                        break;
                    case DataManageType.Notes:
                        hasSpecial = true;
                        // Notes add only a count; their text content is covered by the hasSpecial
                        // allowance.
                        var NoteList = NoteVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(NoteList);
                        gaMemo += $"{item.SwitchType}({NoteList});";
                        break;
                    case DataManageType.NotesAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.NotesAttachItems)});";
                        break;
                    case DataManageType.Calculator:
                        hasSpecial = true;
                        // true.Equals counts only entries whose IsSelected is exactly true.
                        var calculatorCount = CalculatorVM.Instance.FilterList.Count(x => true.Equals(x.IsSelected));
                        DataRecoverVM.Instance.AddFileCount(calculatorCount);
                        gaMemo += $"{item.SwitchType}({calculatorCount});";
                        break;
                    case DataManageType.CalculatorMathNotes:
                        hasSpecial = true;
                        // Math notes are counted from their own view model's list, separately from
                        // the Calculator entries above.
                        var CalculatorMathNotesCount = CalculatorMathNotesVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(CalculatorMathNotesCount);
                        gaMemo += $"{item.SwitchType}({CalculatorMathNotesCount});";
                        break;
                    case DataManageType.CalculatorAttachement:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.CalculatorAttachementItems)});";
                        break;
                    case DataManageType.CallRecording:
                        hasSpecial = true;
                        // Only recordings selected in this list are counted here. Their attached
                        // media are sized in the CallRecordingAttachment case.
                        var CallRecordingCount = CallRecordingVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(CallRecordingCount);
                        gaMemo += $"{item.SwitchType}({CallRecordingCount});";
                        break;
                    case DataManageType.CallRecordingAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.CallRecordingAttachementItems)});";
                        break;
                    case DataManageType.Reminders:
                        hasSpecial = true;
                        // Reminders add only a count; their attachments are handled by the
                        // RemindersAttachment case.
                        var RemindersCount = RemindersVM.Instance.ReminderFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(RemindersCount);
                        gaMemo += $"{item.SwitchType}({RemindersCount});";
                        break;
                    case DataManageType.RemindersAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.ReminderAttachItems)});";
                        break;
                    case DataManageType.Calendars:
                        hasSpecial = true;
                        // Counts selected calendar entries. Bytes come only through the hasSpecial
                        // allowance and the CalendarsAttachment case.
                        var count = CalendarVM.Instance.CalendarFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(count);
                        gaMemo += $"{item.SwitchType}({count});";
                        break;
                    case DataManageType.CalendarsAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.CalendarAttachItems)});";
                        break;
                    case DataManageType.SafariHistory:
                        hasSpecial = true;
                        // Safari history, bookmarks and FaceTime below are all counted by selected
                        // entries and add no bytes.
                        var SafariHistoryCount = SafariHistoryVM.Instance.SafariHistoryFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(SafariHistoryCount);
                        gaMemo += $"{item.SwitchType}({SafariHistoryCount});";
                        break;
                    case DataManageType.Bookmarks:
                        hasSpecial = true;
                        var BookmarksCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(BookmarksCount);
                        gaMemo += $"{item.SwitchType}({BookmarksCount});";
                        break;
                    case DataManageType.FaceTime:
                        hasSpecial = true;
                        var FaceTimeCount = FaceTimeVM.Instance.FaceTimeFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(FaceTimeCount);
                        gaMemo += $"{item.SwitchType}({FaceTimeCount});";
                        break;
                    case DataManageType.iCloud:
                        hasSpecial = true;
                        // iCloud data is looked up in AttachmentsVM.AppDataItems by media type. If
                        // that entry is absent, the case records no count and no memo fragment,
                        // but hasSpecial is already set.
                        var AppMediaFile = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                        if (AppMediaFile != null)
                        {
                            // Folders are kept when IsChecked is not false, so checked and
                            // indeterminate folders both count. Inside them only iCloudFileModel
                            // items with IsSelected true are summed. Example: two kept folders
                            // holding 3 and 1 selected files give 4. The memo fragment uses the
                            // type name followed by "Drive".
                            var icloudDriveCount = AppMediaFile.FilterList.Where(x => !false.Equals(x.IsChecked)).Sum(x => x.ItemsFilter.Count(o => (o is iCloudFileModel iCloudFile) && true.Equals(iCloudFile.IsSelected)));
                            DataRecoverVM.Instance.AddFileCount(icloudDriveCount);
                            gaMemo += $"{item.SwitchType}Drive({icloudDriveCount});";
                        }
                        break;
                }
            }

            // Third-party app types get the same reporting sequence as above: the module-gated ICR
            // event, the per-type report, then the switch.
            foreach (var item in ThreePartDataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
#region 【ICR 数据类型统计埋点】
                if (!ICR_GAHelper.IsBackRestoreModule(ICR_GAHelper.GetAllCoreFuncSource()))
                {
                    var dt = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                    iCloudMethodAction.NotifyGa(notifyVersion: "iCloudV1_DataRecover",
                    notifyAction: "Info_ClickRecover",
                    notifyLabel: iCloudMethodAction.ResolveFuncName(true),
                    infosDic: new Dictionary<string, string> { { "Label1", iCloudMethodAction.GetICloudRecoverSource() }, { "Label2", !Equals(GAShowDataType.None, dt) ? dt.ToString() : item.SwitchType.ToString() } }
                    );
                }
#endregion
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.FunctionRecoverType, GAction.RecoverType, $"{GALabel.GetInstance().UserEntryFunctionalModules}_{item.SwitchType}");
                switch (item.SwitchType)
                {
                    case Enum.DataManageType.AppPhotos:
                        int countAppPhoto = 0;
                        // The app entry for this media type is found by FileMediaType. Apps whose
                        // IsChecked is not false are kept, so partly checked apps are included.
                        var appPhotoList = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto)
                            .AppTypes.Where(p => !false.Equals(p.IsChecked));
                        foreach (var app in appPhotoList)
                        {
                            // Every item must be an AttachPhotoModel or null for Cast to succeed.
                            // Nulls are then skipped by the ?. check.
                            var selectedItem = app.Items.Cast<AttachPhotoModel>().Where(x => x?.IsSelected == true);
                            foreach (var file in selectedItem)
                            {
                                // File.Exists returns false for a null path, so an item without
                                // Data or without backup_path adds no bytes but is still counted.
                                if (File.Exists(file.Data?.backup_path))
                                {
                                    var fileInfo = new FileInfo(file.Data?.backup_path);
                                    totalSize += fileInfo.Length;
                                }
                            }
                            // AddFileCount is called once per app with that app's count and
                            // SortSize sum, while countAppPhoto adds up across apps. Example: two
                            // apps with 3 and 2 selected photos give two calls and the memo
                            // "AppPhotos(5);".
                            DataRecoverVM.Instance.AddFileCount(selectedItem.Count(), selectedItem.Sum(x => x.SortSize));
                            countAppPhoto += selectedItem.Count();
                        }
                        gaMemo += $"{item.SwitchType}({countAppPhoto});";
                        break;
                    case Enum.DataManageType.AppVideos:
                        int countAppVideo = 0;
                        // Videos follow the same per-app pattern as AppPhotos, with items cast to
                        // AttachVideoModel.
                        var appVideoList = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo)
                            .AppTypes.Where(p => !false.Equals(p.IsChecked));
                        foreach (var app in appVideoList)
                        {
                            var selectedItem = app.Items.Cast<AttachVideoModel>().Where(x => x?.IsSelected == true);
                            foreach (var file in selectedItem)
                            {
                                if (File.Exists(file.Data?.backup_path))
                                {
                                    var fileInfo = new FileInfo(file.Data?.backup_path);
                                    totalSize += fileInfo.Length;
                                }
                            }
                            DataRecoverVM.Instance.AddFileCount(selectedItem.Count(), selectedItem.Sum(x => x.SortSize));
                            countAppVideo += selectedItem.Count();
                        }
                        gaMemo += $"{item.SwitchType}({countAppVideo});";
                        break;
                    case Enum.DataManageType.AppAudios:
                        int countAppAudio = 0;
                        // Audio follows the same per-app pattern, with items cast to
                        // AttachAudioModel.
                        var appAudioList = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio)
                            .AppTypes.Where(p => !false.Equals(p.IsChecked));
                        foreach (var app in appAudioList)
                        {
                            var selectedItem = app.Items.Cast<AttachAudioModel>().Where(x => x?.IsSelected == true);
                            foreach (var file in selectedItem)
                            {
                                if (File.Exists(file.Data?.backup_path))
                                {
                                    var fileInfo = new FileInfo(file.Data?.backup_path);
                                    totalSize += fileInfo.Length;
                                }
                            }
                            DataRecoverVM.Instance.AddFileCount(selectedItem.Count(), selectedItem.Sum(x => x.SortSize));
                            countAppAudio += selectedItem.Count();
                        }
                        gaMemo += $"{item.SwitchType}({countAppAudio});";
                        break;
                    case Enum.DataManageType.AppDocuments:
                        int countAppDoc = 0;
                        // Documents follow the same per-app pattern, with items cast to
                        // AttachDocumentModel.
                        var appDocList = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument)
                            .AppTypes.Where(p => !false.Equals(p.IsChecked));
                        foreach (var app in appDocList)
                        {
                            var selectedItem = app.Items.Cast<AttachDocumentModel>().Where(x => x?.IsSelected == true);
                            foreach (var file in selectedItem)
                            {
                                if (File.Exists(file.Data?.backup_path))
                                {
                                    var fileInfo = new FileInfo(file.Data?.backup_path);
                                    totalSize += fileInfo.Length;
                                }
                            }
                            DataRecoverVM.Instance.AddFileCount(selectedItem.Count(), selectedItem.Sum(x => x.SortSize));
                            countAppDoc += selectedItem.Count();
                        }
                        gaMemo += $"{item.SwitchType}({countAppDoc});";
                        break;
                    case DataManageType.WhatsApp:
                        hasSpecial = true;
                        // Counts only the chat list of WhatsAppAccountVM's currently selected
                        // account. Chats are counted whether they are fully or partly selected.
                        var WhatsAppCount = WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(WhatsAppCount);
                        gaMemo += $"{item.SwitchType}({WhatsAppCount});";
                        break;
                    case DataManageType.WhatsAppAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.WhatsAppAttachItems)});";
                        break;
                    case DataManageType.KakaoTalk:
                        hasSpecial = true;
                        // Like WhatsApp, only the currently selected KakaoTalk account's chats are
                        // counted.
                        var KakaoTalkCount = KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(KakaoTalkCount);
                        gaMemo += $"{item.SwitchType}({KakaoTalkCount});";
                        break;
                    case DataManageType.KakaoTalkAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.KakaoTalkAttachItems)});";
                        break;
                    case DataManageType.Instagram:
                        hasSpecial = true;
                        // Only the currently selected Instagram account's chats are counted.
                        var InstagramCount = InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(InstagramCount);
                        gaMemo += $"{item.SwitchType}({InstagramCount});";
                        break;
                    case DataManageType.InstagramAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.InstagramAttachItems)});";
                        break;
                    case DataManageType.ViberCall:
                        hasSpecial = true;
                        // Viber calls are counted from a flat filtered list, unlike the
                        // per-account Viber chats below.
                        var ViberCallCount = ViberCallVM.Instance.ViberCallFilterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(ViberCallCount);
                        gaMemo += $"{item.SwitchType}({ViberCallCount});";
                        break;
                    case DataManageType.Viber:
                        hasSpecial = true;
                        // Only the currently selected Viber account's chats are counted.
                        var ViberCount = ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(ViberCount);
                        gaMemo += $"{item.SwitchType}({ViberCount});";
                        break;
                    case DataManageType.ViberAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.ViberAttachItems)});";
                        break;
                    case DataManageType.Line:
                        hasSpecial = true;
						var lineCount = 0;
                        // The Line entry's own selection state is looked up by DataType. When it
                        // is AllSelect, the items of every Line account are counted. Otherwise
                        // only the selected account's partly or fully selected chats are counted.
                        // Example: two accounts with 5 and 7 items, all selected, give 12.
                        if (Equals(DataSelectedType.AllSelect, ThreePartDataTypeItems.FirstOrDefault(x => Equals(BackupOptionType.Line, x.DataType))?.SelectedType))
                        {//全选的话统计 Line 下面所有账号的个数
                            lineCount = LineAccountVM.Instance.AccountItems.Sum(x => x.Items.Count);
                        }
                        else
                        {
                            lineCount = LineAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        }
                        DataRecoverVM.Instance.AddFileCount(lineCount);
                        gaMemo += $"{item.SwitchType}({lineCount});";
                        break;
                    
                    case DataManageType.LineAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.LineAttachItems)});";
                        break;
                    case DataManageType.Messenger:
                        hasSpecial = true;
                        // Messenger is counted from a contacts-style list of selected entries, not
                        // from a per-account chat list.
                        var MessengerCount = MessengerVM.Instance.ContactsFileterList.Count(x => x.IsSelected);
                        DataRecoverVM.Instance.AddFileCount(MessengerCount);
                        gaMemo += $"{item.SwitchType}({MessengerCount});";
                        break;
                    case DataManageType.WeChat:
                        hasSpecial = true;
                        // Only the currently selected WeChat account's chats are counted.
                        var WeChatCount = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        DataRecoverVM.Instance.AddFileCount(WeChatCount);
                        gaMemo += $"{item.SwitchType}({WeChatCount});";
                        break;
                    case DataManageType.WeChatAttachment:
                        gaMemo += $"{item.SwitchType}({GetAttachmentCount(ref totalSize, AttachmentsVM.Instance.WeChatAttachItems)});";
                        break;
                }
            }

            // The source is read once and used for both the module check and the summary report.
            var allCoreFuncSource = ICR_GAHelper.GetAllCoreFuncSource();
            if (!ICR_GAHelper.IsBackRestoreModule(allCoreFuncSource))
            {
                // One summary event carries the accumulated memo, the fixed "PC" target, the
                // local-scan flag from iCloudListVM and the trigger from fromRightMenu. It is sent
                // only outside backup-restore modules.
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(allCoreFuncSource, null, 0, GACategory.DataRecover, GAction.ClickRecover, new Dictionary<string, string> { { "Label1", gaMemo }, { "Label2", $"PC" }, { "Label3", iCloudListVM.Instance.IsScanLocalFileGA }, { "Label4", fromRightMenu ? "RightClick" : "Recover" } });
            }

            //特殊类型数据预估大小
            return totalSize + (hasSpecial ? 104857600 : 0);
        }
    }
}
