/*
 * Builds analytics for a recover click from the device screen. It walks the built-in data types
 * and then the third-party app types that the user has fully or partly selected. For each one it
 * may send a per-type event, and it appends a "Type(count);" fragment to one summary string.
 * Counts come from each type's singleton view model, mostly by counting items flagged as selected,
 * while attachment types use GetAttachmentSize instead. After both loops the summary goes out in a
 * single ClickRecover report with a fixed "Device" source, the local-file scan flag and a
 * "Recover" tag. The method only reads shared view-model state, so selections must already be set
 * when it runs.
 */
using DeviceProcessor.iCloud;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Data;
using TS.Foundation.Data.Backup;
using System.Net;
using AppService.VVM;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using System.Security.Policy;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using ICloudRecovery.Module.Manager;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using TS.Foundation.Data;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using static System.Net.WebRequestMethods;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Selected types are read in the order of DataTypeItems and then ThreePartDataTypeItems,
        /// and the summary keeps that order. For example, Photos with 3 selected files and Contacts
        /// with 2 give "Photos(3);Contacts(2);".
        /// </summary>
        private void GA_SizeAndCount()
        {
            // Starts as null, not empty. String concatenation treats null as empty, so the first
            // append yields a plain string. If no selected type matches any case, tmp is still
            // null when it is sent as Label1.
            string tmp = null;
            // Keeps both fully and partly selected types; only UnSelect is skipped.
            foreach (var item in DataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
                // The per-type event is sent only when IsBackRestoreModule returns false for the
                // current core-function source. The count summary below is built either way.
                if (!ICR_GAHelper.IsBackRestoreModule(ICR_GAHelper.GetAllCoreFuncSource()))
                {
                    // Label2 uses the mapped display type and falls back to the raw SwitchType
                    // name when the map yields GAShowDataType.None, so unmapped types still get a
                    // readable label.
                    var map = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                    iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Info_ClickRecover",
                        iCloudMethodAction.ResolveFuncName(true),
                        new Dictionary<string, string>()
                        {
                            {
                                "Label1",
                                iCloudMethodAction.GetICloudRecoverSource()
                            },
                            {
                                "Label2",
                                Equals(GAShowDataType.None, map) ? item.SwitchType.ToString() : map.ToString()
                            }
                        });
                }

                // Each case appends one fragment named after the SwitchType. A selected type with
                // no case adds nothing, while a type with a case but nothing ticked still adds
                // "Type(0);".
                switch (item.SwitchType)
                {
                    // For most built-in types the count is the number of entries flagged
                    // IsSelected in that type's filtered list, read through the view model's
                    // singleton Instance.
                    case DataManageType.Photos:
                        var photosCheck = PhotoManagerVM.Instance.ListPhotoFileter.Where(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({photosCheck.Count()});";
                        break;
                    case DataManageType.PhotoVideo:
                        var photoVideoCheck = PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Where(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({photoVideoCheck.Count()});";
                        break;
                    case DataManageType.Contacts:
                        var contactsCheck = ContactsVM.Instance.ContactsFileterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({contactsCheck});";
                        break;
                    case DataManageType.Messages:
                        // Chats count when they are fully or partly selected, so a chat with only
                        // some messages ticked counts as one.
                        var messageCheck = MessageVM.Instance.ChatsFileterList.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                        tmp += $"{item.SwitchType}({messageCheck});";
                        break;
                    case DataManageType.MessagesAttachment:
                        // Attachment types report the value GetAttachmentSize returns for the
                        // matching AttachmentsVM list rather than an item count.
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.MessageAttachItems)});";
                        break;
                    case DataManageType.CallHistory:
                        var callHistoryCheck = CallVM.Instance.CallFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({callHistoryCheck});";
                        break;
                    case DataManageType.Voicemails:
                        var voicemailCheck = VoiceMailVM.Instance.VoiceMailFilterList.Where(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({voicemailCheck.Count()});";
                        break;
                    case DataManageType.VoiceMemos:
                        var voiceMemoCheck = VoiceMemoVM.Instance.VoiceMemoFilterList.Where(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({voiceMemoCheck.Count()});";
                        break;
                    case DataManageType.Notes:
                        var noteCheck = NoteVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({noteCheck});";
                        break;
                    case DataManageType.NotesAttachment:
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.NotesAttachItems)});";
                        break;
                    case DataManageType.Calculator:
                        // Counts only items whose IsSelected equals true. Equals compares boxed
                        // values, so any other value, including null, is left out.
                        var calculatorCheck = CalculatorVM.Instance.FilterList.Count(x => Equals(true, x.IsSelected));
                        tmp += $"{item.SwitchType}({calculatorCheck});";
                        break;
                    case DataManageType.CalculatorMathNotes:
                        var calculatorMathNotesCheck = CalculatorMathNotesVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({calculatorMathNotesCheck});";
                        break;
                    case DataManageType.CalculatorAttachement:
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.CalculatorAttachementItems)});";
                        break;
                    case DataManageType.CallRecording:
                        var callRecordingCheck = CallRecordingVM.Instance.NoteFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({callRecordingCheck});";
                        break;
                    case DataManageType.CallRecordingAttachment:
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.CallRecordingAttachementItems)});";
                        break;
                    case DataManageType.Reminders:
                        var reminderCheck = RemindersVM.Instance.ReminderFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({reminderCheck});";
                        break;
                    case DataManageType.RemindersAttachment:
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.ReminderAttachItems)});";
                        break;
                    case DataManageType.Calendars:
                        var calendarCheck = CalendarVM.Instance.CalendarFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({calendarCheck});";
                        break;
                    case DataManageType.CalendarsAttachment:
                        tmp += $"{item.SwitchType}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.CalendarAttachItems)});";
                        break;
                    case DataManageType.SafariHistory:
                        var safariHistoryCheck = SafariHistoryVM.Instance.SafariHistoryFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({safariHistoryCheck});";
                        break;
                    case DataManageType.Bookmarks:
                        var bookMarkCheck = SafariBookmarkVM.Instance.SafariBookmarkFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({bookMarkCheck});";
                        break;
                    case DataManageType.FaceTime:
                        var faceTimeCheck = FaceTimeVM.Instance.FaceTimeFilterList.Count(x => x.IsSelected);
                        tmp += $"{item.SwitchType}({faceTimeCheck});";
                        break;
                    case DataManageType.iCloud:
                        // The iCloud Drive count comes from the AppDataItems entry whose media
                        // type is iCloud rather than from a dedicated view model.
                        var backup = ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                        // When AppDataItems has no iCloud entry, nothing is appended for this
                        // type.
                        if (backup != null)
                        {
                            // Only entries whose IsChecked is not false are summed (true, or null
                            // if the property is nullable). Items that are not iCloudFileModel are
                            // skipped. For example, two folders with 3 and 1 selected files give
                            // 4.
                            var iCloud = backup.FilterList.Where(x => x.IsChecked != false).Sum(x => x.ItemsFilter.Count(o => (o as iCloudFileModel) != null && Equals(true, (o as iCloudFileModel).IsSelected)));
                            // "Drive" is added after the type name, so the fragment reads like
                            // "iCloudDrive(4);".
                            tmp += $"{item.SwitchType}Drive({iCloud});";
                        }
                        break;
                    default:
                        break;
                }
            }

            // Repeats the per-type event of the first loop and also sends a recover-type report
            // for every selected third-party type.
            foreach (var item in ThreePartDataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
                if (!ICR_GAHelper.IsBackRestoreModule(ICR_GAHelper.GetAllCoreFuncSource()))
                {
                    var map = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                    iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Info_ClickRecover",
                        iCloudMethodAction.ResolveFuncName(true),
                        new Dictionary<string, string>()
                        {
                            {
                                "Label1",
                                iCloudMethodAction.GetICloudRecoverSource()
                            },
                            {
                                "Label2",
                                Equals(GAShowDataType.None, map) ? item.SwitchType.ToString() : map.ToString()
                            }
                        });
                }

                var datatype = item.SwitchType;
                // Fires for every selected third-party type regardless of the back-restore check
                // above. Its label joins the user's entry module and the type name with an
                // underscore.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.FunctionRecoverType, GAction.RecoverType,
                    GALabel.GetInstance().UserEntryFunctionalModules + "_" + datatype.ToString());

                switch (datatype)
                {
                    case DataManageType.AppPhotos:
                        // Requires an AppPhoto entry in AppDataItems, since a null from
                        // FirstOrDefault would make the AppTypes access throw. Only app groups
                        // whose IsChecked is not false are summed, and Cast expects every item in
                        // them to be an AttachPhotoModel. For example, two checked apps with 4 and
                        // 6 selected photos give "AppPhotos(10);".
                        var allChecked = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).AppTypes.Where(p => p.IsChecked != false);
                        var checkPhotoCount = 0;
                        foreach (var item2 in allChecked)
                        {
                            var photos = item2.Items.Cast<AttachPhotoModel>().Where(x => x.IsSelected);
                            checkPhotoCount += photos.Count();
                        }
                        tmp += $"{datatype}({checkPhotoCount});";
                        break;
                    case DataManageType.AppVideos:
                        {
                            // Same pattern as AppPhotos: it needs an AppVideo entry, and every
                            // item in a counted group must be an AttachVideoModel.
                            var allCheckedVideo = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).AppTypes.Where(p => p.IsChecked != false);
                            var checkVideoCount = 0;
                            foreach (var item2 in allCheckedVideo)
                            {
                                var videos = item2.Items.Cast<AttachVideoModel>().Where(x => x.IsSelected);
                                checkVideoCount += videos.Count();
                            }
                            tmp += $"{datatype}({checkVideoCount});";
                            break;
                        }
                    case DataManageType.AppAudios:
                        {
                            // Same pattern for the AppAudio entry, with items cast to
                            // AttachAudioModel.
                            var allCheckedAudio = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).AppTypes.Where(p => p.IsChecked != false);
                            var checkAudioCount = 0;
                            foreach (var item2 in allCheckedAudio)
                            {
                                var audios = item2.Items.Cast<AttachAudioModel>().Where(x => x.IsSelected);
                                checkAudioCount += audios.Count();
                            }
                            tmp += $"{datatype}({checkAudioCount});";
                            break;
                        }
                    case DataManageType.AppDocuments:
                        {
                            // Same pattern for the AppDocument entry, with items cast to
                            // AttachDocumentModel.
                            var allCheckedDocument = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).AppTypes.Where(p => p.IsChecked != false);
                            var checkDocumentCount = 0;
                            foreach (var item2 in allCheckedDocument)
                            {
                                var documents = item2.Items.Cast<AttachDocumentModel>().Where(x => x.IsSelected);
                                checkDocumentCount += documents.Count();
                            }
                            tmp += $"{datatype}({checkDocumentCount});";
                            break;
                        }
                    case DataManageType.WhatsApp:
                        {
                            // Counts chats in the currently selected account's chat list only,
                            // including partly selected ones. Other accounts are not added in.
                            var whatsAppCheck = WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({whatsAppCheck});";
                            break;
                        }
                    case DataManageType.WhatsAppAttachment:
                        // As in the first loop, app attachment types report GetAttachmentSize of
                        // their list instead of a count.
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.WhatsAppAttachItems)});";
                        break;
                    case DataManageType.KakaoTalk:
                        {
                            var kakaoTalkCheck = KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({kakaoTalkCheck});";
                            break;
                        }
                    case DataManageType.KakaoTalkAttachment:
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.KakaoTalkAttachItems)});";
                        break;
                    case DataManageType.Instagram:
                        {
                            var instagramCheck = InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({instagramCheck});";
                            break;
                        }
                    case DataManageType.InstagramAttachment:
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.InstagramAttachItems)});";
                        break;
                    // The braces give each case its own scope. ViberCall and Viber both declare
                    // viberCheck, and without the braces the two would clash in the shared switch
                    // scope.
                    case DataManageType.ViberCall:
                        {
                            var viberCheck = ViberCallVM.Instance.ViberCallFilterList.Count(x => x.IsSelected);
                            tmp += $"{datatype}({viberCheck});";
                            break;
                        }
                    case DataManageType.Viber:
                        {
                            var viberCheck = ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({viberCheck});";
                            break;
                        }
                    case DataManageType.ViberAttachment:
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.ViberAttachItems)});";
                        break;
                    case DataManageType.Line:
                        {
                            var lineCheck = 0;
                            // When the LINE_General item in ThreePartDataTypeItems is AllSelect,
                            // every item of every account counts; for example, accounts with 5 and
                            // 7 items give "Line(12);". Otherwise, including when no such item
                            // exists and the ?. yields null, only the selected chats of the
                            // current account count.
                            if (Equals(DataSelectedType.AllSelect, ThreePartDataTypeItems.FirstOrDefault(x => Equals(BackupOptionType.LINE_General, x.DataType))?.SelectedType))
                            {
                                lineCheck = LineAccountVM.Instance.AccountItems.Sum(x => x.Items.Count);
                            }
                            else
                                lineCheck = LineAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({lineCheck});";
                            break;
                        }
                    case DataManageType.LineAttachment:
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.LineAttachItems)});";
                        break;
                    case DataManageType.Messenger:
                        {
                            // Messenger counts selected contacts from ContactsFileterList rather
                            // than chats of a selected account.
                            var messengerCheck = MessengerVM.Instance.ContactsFileterList.Where(x => x.IsSelected).Count();
                            tmp += $"{datatype}({messengerCheck});";
                            break;
                        }
                    case DataManageType.WeChat:
                        {
                            var wechatCheck = WeChatAccountVM.Instance.SelectedChatListVM.FilterItems.Where(x => x.SelectedType != DataSelectedType.UnSelect).Count();
                            tmp += $"{datatype}({wechatCheck});";
                            break;
                        }
                    case DataManageType.WeChatAttachment:
                        tmp += $"{datatype}({GetAttachmentSize(ICloudRecovery.Module.ViewModels.Manager.Attachments.AttachmentsVM.Instance.WeChatAttachItems)});";
                        break;
                    default:
                        break;
                }
            }

            // Read once here for the combined report, separately from the per-type calls inside
            // the loops.
            var coreFunc = ICR_GAHelper.GetAllCoreFuncSource();

            // One combined report carries the whole summary as Label1. Label2 is fixed to
            // "Device", Label3 passes IsScanLocalFileGA and Label4 is fixed to "Recover".
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc,
                          null,
                          0,
                          GACategory.DataRecover, GAction.ClickRecover, new Dictionary<string, string>()
                               {
                            {
                                "Label1",
                                tmp
                            },
                            {
                                "Label2",
                                "Device"
                            },
                            {"Label3",
                                iCloudListVM.Instance.IsScanLocalFileGA
                            },
                            {
                                "Label4",
                                "Recover"
                            }
                               }, null);
        }

    }
}
