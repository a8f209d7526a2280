/*
 * Restores a category's analysed results from a DataCacheHelper into the singleton view models
 * that show them, so a category can be displayed again from the cache. Run picks, by
 * DataManageType, which cache section to read and which view model to fill, and does all of it
 * inside Task.Run so the caller awaits the returned task. Most list categories follow one pattern:
 * read the list, put deleted entries first, mirror it into a bound collection where the view model
 * has one, and set the counts of three filters. Attachment categories only assign the list they
 * read. The chat-app categories also fill per-account chat lists and add one unchecked state per
 * message to Common.IMMessageCheckedStateDic.
 */
using AppService.VVM;
using DeviceProcessor.iCloud;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using UltDataLibs.DataAnalysis;
using Newtonsoft.Json;
using System.Data;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Fills the view model for one category from dataCache and returns the task doing the
        /// work; dataCache is captured by the delegate, so it must stay usable until that task
        /// finishes. The cache section is chosen by a DataCacheType paired with each case, and the
        /// chat-app cases also pass a string key to the two-argument GetChats overload to read
        /// named sub-sections.
        /// </summary>
        private Task Run(DataManageType type, DataCacheHelper dataCache)
        {
            // The switch runs on a thread-pool thread, not the caller's. Any exception thrown
            // inside, such as a missing filter entry, surfaces through the returned Task rather
            // than at the call site, so callers must await or observe it.
            return Task.Run(delegate
            {
                // A DataManageType with no case here matches nothing; the task then completes
                // without changing any view model.
                switch (type)
                {
                    case DataManageType.Photos:
                        {
                            // OrderByDescending on a bool puts true before false, so deleted
                            // photos come first; the sort is stable, so the cache order is kept
                            // within each group. For example, cached [kept A, deleted B, kept C]
                            // becomes [B, A, C]. The sorted list is stored before the display
                            // collection is rebuilt from it.
                            PhotoManagerVM.Instance.ListPhotoFileter = dataCache.GetPhotos(DataCacheType.Photo).OrderByDescending((PhotoModel x) => x.IsDeleted).ToList();
                            // Clearing before AddRange makes Photos hold exactly the new list,
                            // with nothing left from an earlier load.
                            PhotoManagerVM.Instance.Photos.Clear();
                            PhotoManagerVM.Instance.Photos.AddRange(PhotoManagerVM.Instance.ListPhotoFileter);
                            // Filter "0" counts all items, "1" the deleted ones and "2" the rest,
                            // so "1" plus "2" always equals "0"; with 10 photos of which 3 are
                            // deleted the counts are 10, 3 and 7. FiltersItems must already hold
                            // entries with these three types, since FirstOrDefault gives null for
                            // a missing one and the assignment would then throw.
                            PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = PhotoManagerVM.Instance.ListPhotoFileter.Count();
                            PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = PhotoManagerVM.Instance.ListPhotoFileter.Count((PhotoModel x) => x.IsDeleted);
                            PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = PhotoManagerVM.Instance.ListPhotoFileter.Count((PhotoModel x) => !x.IsDeleted);
                            // The analysis flag is raised only after the list and all three counts
                            // are in place, and UpdateGroupInfo runs last so it sees the finished
                            // list.
                            PhotoManagerVM.Instance.IsAnalysisCompleted = true;
                            PhotoManagerVM.Instance.UpdateGroupInfo();
                            break;
                        }
                    case DataManageType.PhotoVideo:
                        {
                            // Same steps as the Photos case, but the data comes from the
                            // VideoInPhoto cache section and goes to PhotoVideoManageVM, whose
                            // display collection is VideosPhotos.
                            PhotoVideoManageVM.Instance.ListPhotoVideoFileter = dataCache.GetPhotos(DataCacheType.VideoInPhoto).OrderByDescending((PhotoModel x) => x.IsDeleted).ToList();
                            PhotoVideoManageVM.Instance.VideosPhotos.Clear();
                            PhotoVideoManageVM.Instance.VideosPhotos.AddRange(PhotoVideoManageVM.Instance.ListPhotoVideoFileter);
                            PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Count();
                            PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Count((PhotoModel x) => x.IsDeleted);
                            PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Count((PhotoModel x) => !x.IsDeleted);
                            PhotoVideoManageVM.Instance.IsAnalysisCompleted = true;
                            // As with Photos, group information is rebuilt only once the list and
                            // counts are set.
                            PhotoVideoManageVM.Instance.UpdateGroupInfo();
                            break;
                        }
                    case DataManageType.Videos:
                        {
                            // Videos come from the TvVideo section. Unlike the two photo cases,
                            // this case does not call UpdateGroupInfo.
                            VideoManagerVM.Instance.VideoList = dataCache.GetVideos(DataCacheType.TvVideo).OrderByDescending((VideoInfo x) => x.IsDeleted).ToList();
                            VideoManagerVM.Instance.Videos.Clear();
                            VideoManagerVM.Instance.Videos.AddRange(VideoManagerVM.Instance.VideoList);
                            VideoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = VideoManagerVM.Instance.VideoList.Count();
                            VideoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = VideoManagerVM.Instance.VideoList.Count((VideoInfo x) => x.IsDeleted);
                            VideoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = VideoManagerVM.Instance.VideoList.Count((VideoInfo x) => !x.IsDeleted);
                            VideoManagerVM.Instance.IsAnalysisCompleted = true;
                            break;
                        }
                    case DataManageType.Music:
                        {
                            // Music follows the Videos pattern: sort deleted first, mirror into
                            // Musics, set the three counts, then mark analysis complete.
                            MusicManagerVM.Instance.MusicList = dataCache.GetMusics(DataCacheType.Music).OrderByDescending((MusicInfo x) => x.IsDeleted).ToList();
                            MusicManagerVM.Instance.Musics.Clear();
                            MusicManagerVM.Instance.Musics.AddRange(MusicManagerVM.Instance.MusicList);
                            MusicManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = MusicManagerVM.Instance.MusicList.Count();
                            MusicManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = MusicManagerVM.Instance.MusicList.Count((MusicInfo x) => x.IsDeleted);
                            MusicManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = MusicManagerVM.Instance.MusicList.Count((MusicInfo x) => !x.IsDeleted);
                            MusicManagerVM.Instance.IsAnalysisCompleted = true;
                            break;
                        }
                    // Attachment cases store the list exactly as GetAttachs returns it: no
                    // sorting, no filter counts and no analysis flag. Each attachment kind has its
                    // own property on the shared AttachmentsVM singleton.
                    case DataManageType.MessagesAttachment:
                        AttachmentsVM.Instance.MessageAttachItems = dataCache.GetAttachs(DataCacheType.MessageAttach);
                        break;
                    case DataManageType.CallRecordingAttachment:
                        AttachmentsVM.Instance.CallRecordingAttachementItems = dataCache.GetAttachs(DataCacheType.CallRecordingAttach);
                        break;
                    case DataManageType.NotesAttachment:
                        AttachmentsVM.Instance.NotesAttachItems = dataCache.GetAttachs(DataCacheType.NotesAttach);
                        break;
                    case DataManageType.RemindersAttachment:
                        AttachmentsVM.Instance.ReminderAttachItems = dataCache.GetAttachs(DataCacheType.ReminderAttach);
                        break;
                    case DataManageType.CalendarsAttachment:
                        AttachmentsVM.Instance.CalendarAttachItems = dataCache.GetAttachs(DataCacheType.CalendarAttach);
                        break;
                    case DataManageType.CalculatorAttachement:
                        AttachmentsVM.Instance.CalculatorAttachementItems = dataCache.GetAttachs(DataCacheType.CalculatorAttach);
                        break;
                    case DataManageType.Contacts:
                        {
                            // Contacts only receive the sorted filter list and its counts; no
                            // display collection is rebuilt here. The list's Count property gives
                            // the same total that Count() gives in the other cases.
                            ContactsVM.Instance.ContactsFileterList = dataCache.GetChats<ContactModel>(DataCacheType.Contacts).OrderByDescending((ContactModel x) => x.IsDeleted).ToList();
                            ContactsVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = ContactsVM.Instance.ContactsFileterList.Count;
                            ContactsVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = ContactsVM.Instance.ContactsFileterList.Count((ContactModel x) => x.IsDeleted);
                            ContactsVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = ContactsVM.Instance.ContactsFileterList.Count((ContactModel x) => !x.IsDeleted);
                            break;
                        }
                    case DataManageType.Messages:
                        // Messages, like Contacts, get the sorted list and its three counts, with
                        // no display collection filled in this case.
                        MessageVM.Instance.ChatsFileterList = dataCache.GetChats<ChatModel>(DataCacheType.Message).OrderByDescending((ChatModel x) => x.IsDeleted).ToList();
                        MessageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = MessageVM.Instance.ChatsFileterList.Count();
                        MessageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = MessageVM.Instance.ChatsFileterList.Count((ChatModel x) => x.IsDeleted);
                        MessageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = MessageVM.Instance.ChatsFileterList.Count((ChatModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.CallHistory:
                        {
                            // Call history fills both the sorted filter list and the Items
                            // collection, cleared first so Items mirrors the list exactly.
                            CallVM.Instance.CallFilterList = dataCache.GetChats<CallModel>(DataCacheType.CallHistory).OrderByDescending((CallModel x) => x.IsDeleted).ToList();
                            CallVM.Instance.Items.Clear();
                            CallVM.Instance.Items.AddRange(CallVM.Instance.CallFilterList);
                            CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CallVM.Instance.CallFilterList.Count();
                            CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CallVM.Instance.CallFilterList.Count((CallModel x) => x.IsDeleted);
                            CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CallVM.Instance.CallFilterList.Count((CallModel x) => !x.IsDeleted);
                            break;
                        }
                    case DataManageType.CallRecording:
                        {
                            // Call recordings are read as NoteModel entries and stored in
                            // NoteFilterList, then mirrored into Items with the same
                            // clear-then-add step used for calls.
                            CallRecordingVM.Instance.NoteFilterList = dataCache.GetChats<NoteModel>(DataCacheType.CallRecording).OrderByDescending((NoteModel x) => x.IsDeleted).ToList();
                            CallRecordingVM.Instance.Items.Clear();
                            CallRecordingVM.Instance.Items.AddRange(CallRecordingVM.Instance.NoteFilterList);
                            CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CallRecordingVM.Instance.NoteFilterList.Count();
                            CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CallRecordingVM.Instance.NoteFilterList.Count((NoteModel x) => x.IsDeleted);
                            CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CallRecordingVM.Instance.NoteFilterList.Count((NoteModel x) => !x.IsDeleted);
                            break;
                        }
                    case DataManageType.Notes:
                        // Notes get the sorted list and three counts only; no Items collection is
                        // touched here.
                        NoteVM.Instance.NoteFilterList = dataCache.GetChats<NoteModel>(DataCacheType.Notes).OrderByDescending((NoteModel x) => x.IsDeleted).ToList();
                        NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = NoteVM.Instance.NoteFilterList.Count();
                        NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = NoteVM.Instance.NoteFilterList.Count((NoteModel x) => x.IsDeleted);
                        NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = NoteVM.Instance.NoteFilterList.Count((NoteModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.VoiceMemos:
                        {
                            // Voice memos follow the Notes pattern: sorted list plus counts, no
                            // display collection.
                            VoiceMemoVM.Instance.VoiceMemoFilterList = dataCache.GetChats<VoiceMemoModel>(DataCacheType.VoiceMemos).OrderByDescending((VoiceMemoModel x) => x.IsDeleted).ToList();
                            VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = VoiceMemoVM.Instance.VoiceMemoFilterList.Count();
                            VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = VoiceMemoVM.Instance.VoiceMemoFilterList.Count((VoiceMemoModel x) => x.IsDeleted);
                            VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = VoiceMemoVM.Instance.VoiceMemoFilterList.Count((VoiceMemoModel x) => !x.IsDeleted);
                            break;
                        }
                    case DataManageType.Reminders:
                        // Reminders get the sorted list and the three filter counts.
                        RemindersVM.Instance.ReminderFilterList = dataCache.GetChats<RemindersModel>(DataCacheType.Reminder).OrderByDescending((RemindersModel x) => x.IsDeleted).ToList();
                        RemindersVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = RemindersVM.Instance.ReminderFilterList.Count();
                        RemindersVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = RemindersVM.Instance.ReminderFilterList.Count((RemindersModel x) => x.IsDeleted);
                        RemindersVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = RemindersVM.Instance.ReminderFilterList.Count((RemindersModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.Calendars:
                        // Calendars get the sorted list and the three filter counts.
                        CalendarVM.Instance.CalendarFilterList = dataCache.GetChats<CalendarModel>(DataCacheType.Calendar).OrderByDescending((CalendarModel x) => x.IsDeleted).ToList();
                        CalendarVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CalendarVM.Instance.CalendarFilterList.Count();
                        CalendarVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CalendarVM.Instance.CalendarFilterList.Count((CalendarModel x) => x.IsDeleted);
                        CalendarVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CalendarVM.Instance.CalendarFilterList.Count((CalendarModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.Calculator:
                        {
                            // Calculator history is kept in cache order, with no deleted-first
                            // sort, and every entry is treated as not deleted.
                            CalculatorVM.Instance.FilterList = dataCache.GetChats<CalculatorInfo>(DataCacheType.CalculatorHistory);
                            CalculatorVM.Instance.Items.Clear();
                            CalculatorVM.Instance.Items.AddRange(CalculatorVM.Instance.FilterList);
                            CalculatorVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CalculatorVM.Instance.FilterList.Count();
                            // The deleted filter is set to 0 and the not-deleted filter to the
                            // total, so 5 history entries give counts of 5, 0 and 5.
                            CalculatorVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = 0;
                            CalculatorVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CalculatorVM.Instance.FilterList.Count();
                            break;
                        }
                    case DataManageType.CalculatorMathNotes:
                        {
                            // Math notes use the NoteModel pattern again: deleted first, mirrored
                            // into Items, then the three counts.
                            CalculatorMathNotesVM.Instance.NoteFilterList = dataCache.GetChats<NoteModel>(DataCacheType.CalculatorMathNotes).OrderByDescending((NoteModel x) => x.IsDeleted).ToList();
                            CalculatorMathNotesVM.Instance.Items.Clear();
                            CalculatorMathNotesVM.Instance.Items.AddRange(CalculatorMathNotesVM.Instance.NoteFilterList);
                            CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CalculatorMathNotesVM.Instance.NoteFilterList.Count();
                            CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CalculatorMathNotesVM.Instance.NoteFilterList.Count((NoteModel x) => x.IsDeleted);
                            CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CalculatorMathNotesVM.Instance.NoteFilterList.Count((NoteModel x) => !x.IsDeleted);
                            break;
                        }
                    case DataManageType.Bookmarks:
                        // Bookmarks read from the Safari section get the sorted list and three
                        // counts.
                        SafariBookmarkVM.Instance.SafariBookmarkFilterList = dataCache.GetChats<SafariBookmarkModel>(DataCacheType.Safari).OrderByDescending((SafariBookmarkModel x) => x.IsDeleted).ToList();
                        SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count();
                        SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count((SafariBookmarkModel x) => x.IsDeleted);
                        SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count((SafariBookmarkModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.SafariHistory:
                        // Safari history comes from its own SafariHistory section, separate from
                        // bookmarks, and gets the same sorted list and counts.
                        SafariHistoryVM.Instance.SafariHistoryFilterList = dataCache.GetChats<SafariHistoryModel>(DataCacheType.SafariHistory).OrderByDescending((SafariHistoryModel x) => x.IsDeleted).ToList();
                        SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = SafariHistoryVM.Instance.SafariHistoryFilterList.Count();
                        SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = SafariHistoryVM.Instance.SafariHistoryFilterList.Count((SafariHistoryModel x) => x.IsDeleted);
                        SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = SafariHistoryVM.Instance.SafariHistoryFilterList.Count((SafariHistoryModel x) => !x.IsDeleted);
                        break;
                    case DataManageType.FaceTime:
                        // FaceTime reuses CallModel, as call history does, but reads the FaceTime
                        // section and fills only the filter list and counts.
                        FaceTimeVM.Instance.FaceTimeFilterList = dataCache.GetChats<CallModel>(DataCacheType.FaceTime).OrderByDescending((CallModel x) => x.IsDeleted).ToList();
                        FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = FaceTimeVM.Instance.FaceTimeFilterList.Count();
                        FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = FaceTimeVM.Instance.FaceTimeFilterList.Count((CallModel x) => x.IsDeleted);
                        FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = FaceTimeVM.Instance.FaceTimeFilterList.Count((CallModel x) => !x.IsDeleted);
                        break;
                    // The messaging-app attachment cases follow the same rule as the built-in
                    // ones: the list is assigned as read, with no sorting or counts.
                    case DataManageType.WhatsAppAttachment:
                        AttachmentsVM.Instance.WhatsAppAttachItems = dataCache.GetAttachs(DataCacheType.WhatsAppAttach);
                        break;
                    case DataManageType.LineAttachment:
                        AttachmentsVM.Instance.LineAttachItems = dataCache.GetAttachs(DataCacheType.LINEAttach);
                        break;
                    case DataManageType.KakaoTalkAttachment:
                        AttachmentsVM.Instance.KakaoTalkAttachItems = dataCache.GetAttachs(DataCacheType.KakaoTalkAttach);
                        break;
                    case DataManageType.WeChatAttachment:
                        AttachmentsVM.Instance.WeChatAttachItems = dataCache.GetAttachs(DataCacheType.WeChatAttach);
                        break;
                    case DataManageType.ViberAttachment:
                        AttachmentsVM.Instance.ViberAttachItems = dataCache.GetAttachs(DataCacheType.ViberAttach);
                        break;
                    case DataManageType.WhatsApp:
                        // WhatsApp data is loaded only when a chat list is already selected;
                        // otherwise the case does nothing. The selected list's FilterItems is
                        // replaced wholesale, and no message check states are added for WhatsApp
                        // here.
                        if (WhatsAppAccountVM.Instance.SelectedChatListVM != null)
                        {
                            WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems = dataCache.GetChats<ChatVM>(DataCacheType.WhatsApp);
                        }
                        break;
                    case DataManageType.Line:
                        // LINE data is stored in keyed sub-sections: the account list under
                        // "AccountFileterList" and each account's chats under that account's
                        // UniqueIdentifyCode.
                        LineAccountVM.Instance.AccountFileterList = dataCache.GetChats<ChatListVM>(DataCacheType.LINE, "AccountFileterList");
                        // AccountItems is cleared and refilled before the chats are attached; it
                        // holds the same ChatListVM objects, so chats added to them below show
                        // through AccountItems too.
                        LineAccountVM.Instance.AccountItems.Clear();
                        LineAccountVM.Instance.AccountItems.AddRange(LineAccountVM.Instance.AccountFileterList);
                        // Each account's chats are appended to its existing FilterItems rather
                        // than replacing them, so this case relies on those lists starting empty
                        // to avoid duplicates.
                        LineAccountVM.Instance.AccountFileterList.ForEach(delegate (ChatListVM x)
                        {
                            x.FilterItems.AddRange(dataCache.GetChats<ChatVM>(DataCacheType.LINE, x.UniqueIdentifyCode));
                        });
                        // This runs after every account has its chats, and appends one false per
                        // message, walking account, then chat, then message. Two accounts whose
                        // chats hold 3 and 4 messages add 7 entries, in that order. The dictionary
                        // must already have an IMType.Line list, or the indexer throws.
                        LineAccountVM.Instance.AccountFileterList.ForEach(delegate (ChatListVM x)
                        {
                            x.FilterItems.ForEach(delegate (ChatVM c)
                            {
                                c.Data.messages.ForEach(delegate (StructWechatMessage m)
                                {
                                    Common.IMMessageCheckedStateDic[IMType.Line].Add(false);
                                });
                            });
                        });
                        // The first account becomes the selection; an empty account list leaves
                        // SelectedChatListVM null.
                        LineAccountVM.Instance.SelectedChatListVM = LineAccountVM.Instance.AccountFileterList.FirstOrDefault();
                        // The number filters come from their own keyed sub-section,
                        // "NumberFiltersItems".
                        LineAccountVM.Instance.NumberFiltersItems = dataCache.GetChats<NumberFilterModel>(DataCacheType.LINE, "NumberFiltersItems");
                        break;
                    case DataManageType.WeChat:
                        // WeChat uses the same keyed layout as LINE, with the account list under
                        // "AccountFileterList" and each account's chats under its
                        // UniqueIdentifyCode.
                        WeChatAccountVM.Instance.AccountFileterList = dataCache.GetChats<ChatListVM>(DataCacheType.WeChat, "AccountFileterList");
                        WeChatAccountVM.Instance.AccountFileterList.ForEach(delegate (ChatListVM x)
                        {
                            x.FilterItems.AddRange(dataCache.GetChats<ChatVM>(DataCacheType.WeChat, x.UniqueIdentifyCode));
                        });
                        // One unchecked state per WeChat message is appended in account, chat,
                        // message order, after all chats are loaded.
                        WeChatAccountVM.Instance.AccountFileterList.ForEach(delegate (ChatListVM x)
                        {
                            x.FilterItems.ForEach(delegate (ChatVM c)
                            {
                                c.Data.messages.ForEach(delegate (StructWechatMessage m)
                                {
                                    Common.IMMessageCheckedStateDic[IMType.WeChat].Add(false);
                                });
                            });
                        });
                        // Unlike LINE, AccountItems is mirrored only after the chats and check
                        // states are in place.
                        WeChatAccountVM.Instance.AccountItems.Clear();
                        WeChatAccountVM.Instance.AccountItems.AddRange(WeChatAccountVM.Instance.AccountFileterList);
                        WeChatAccountVM.Instance.SelectedChatListVM = WeChatAccountVM.Instance.AccountFileterList.FirstOrDefault();
                        WeChatAccountVM.Instance.NumberFiltersItems = dataCache.GetChats<NumberFilterModel>(DataCacheType.WeChat, "NumberFiltersItems");
                        // Counts come from the selected account's chats, not from all accounts. If
                        // there are no accounts, the selection is null and the three counts keep
                        // their earlier values.
                        if (WeChatAccountVM.Instance.SelectedChatListVM != null)
                        {
                            WeChatAccountVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Count();
                            WeChatAccountVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Count((ChatVM x) => x.IsDeleted);
                            WeChatAccountVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Count((ChatVM x) => !x.IsDeleted);
                        }
                        break;
                    case DataManageType.KakaoTalk:
                        // KakaoTalk is handled like WhatsApp: chats are loaded only into an
                        // existing selection, and no check states are added.
                        if (KakaoTalkVM.Instance.SelectedChatListVM != null)
                        {
                            KakaoTalkVM.Instance.SelectedChatListVM.FilterItems = dataCache.GetChats<ChatVM>(DataCacheType.KakaoTalk);
                        }
                        break;
                    case DataManageType.ViberCall:
                        // Viber calls are stored as read from the ViberCallRecording section, with
                        // no sort and no filter counts.
                        ViberCallVM.Instance.ViberCallFilterList = dataCache.GetChats<ViberCallModel>(DataCacheType.ViberCallRecording);
                        break;
                    case DataManageType.Viber:
                        {
                            // Viber chats go into the current selection only when one exists, and
                            // only then is one unchecked state per message appended under
                            // IMType.Viber, in chat, then message order.
                            if (ViberAccountVM.Instance.SelectedChatListVM != null)
                            {
                                ViberAccountVM.Instance.SelectedChatListVM.FilterItems = dataCache.GetChats<ChatVM>(DataCacheType.Viber);
                                ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ForEach(delegate (ChatVM c)
                                {
                                    c.Data.messages.ForEach(delegate (StructWechatMessage m)
                                    {
                                        Common.IMMessageCheckedStateDic[IMType.Viber].Add(false);
                                    });
                                });
                            }
                            break;
                        }
                }
            });
        }
    }
}
