/*
 * Rebuilds the two collections held by the DataManageVM singleton, one for built-in data types and
 * one for third-party app types, from the items the user has marked IsSelected in this view
 * model's DataTypeItems and ThreePartDataTypeItems. Both target collections are emptied and then
 * refilled in a fixed order written into the method, whatever order the source lists have. Some
 * selections are passed through as the same DataModel instance. Others are replaced by newly built
 * entries, usually a main entry plus one or more attachment entries, with names from the language
 * service and icons under a shared image folder. For example, selecting Photos, Notes and WhatsApp
 * yields dataItems [Photos, Notes, NotesAttachment] and threePartItems [WhatsApp,
 * WhatsAppAttachment].
 */
using System.Linq;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Service.Core;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// A WPF component resource path into this module's DataTypes image folder. Every ImgPath
        /// below is this prefix plus a file name, so "Notes.png" becomes
        /// ".../Themes/Images/DataTypes/Notes.png".
        /// </summary>
        private const string ImageFolder = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/";

        /// <summary>
        /// Copies the current selection into DataManageVM's lists. A selected type only appears in
        /// the output if it has a matching block below; any other selected SwitchType is silently
        /// dropped.
        /// </summary>
        private void InitDataManageVMDataTypes()
        {
            // Used only to resolve the localized display names of the entries built here.
            var lan = AppService.Component.Components.LanSer;
            // These are the singleton's own collections and are changed in place, so anything
            // already holding or binding to them sees the new contents.
            var dataItems = DataManageVM.Instance.DataTypeItems;
            var threePartItems = DataManageVM.Instance.ThreePartDataTypeItems;

            // Clearing first makes repeated calls replace the previous result instead of appending
            // duplicates. With nothing selected, both lists end up empty.
            dataItems.Clear();
            threePartItems.Clear();

            // Where is deferred, so each FirstOrDefault below re-scans the source list and reads
            // IsSelected as it is at that moment. If two selected items share a SwitchType, only
            // the first one found is used.
            var selectedItems = DataTypeItems.Where(x => x.IsSelected);
            var selectedThreePartItems = ThreePartDataTypeItems.Where(x => x.IsSelected);

            // Pass-through case: the selected DataModel object itself is added, so the same
            // instance sits in both this view model's list and DataManageVM's list.
            DataModel photos = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Photos);
            if (photos != null)
            {
                dataItems.Add(photos);
            }

            DataModel photoVideo = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.PhotoVideo);
            if (photoVideo != null)
            {
                dataItems.Add(photoVideo);
            }

            DataModel videos = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Videos);
            if (videos != null)
            {
                dataItems.Add(videos);
            }

            DataModel music = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Music);
            if (music != null)
            {
                dataItems.Add(music);
            }

            DataModel contacts = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Contacts);
            if (contacts != null)
            {
                dataItems.Add(contacts);
            }

            // Messages is not passed through. It becomes two new entries in the SmsCallHistory
            // category. The attachment entry sets no DataType, so it keeps whatever DataModel's
            // default is.
            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messages) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_Messages"), ImgPath = ImageFolder + "Messages.png", DataType = BackupOptionType.Messages, SwitchType = DataManageType.Messages, DataCategoryType = DataCategory.SmsCallHistory });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_MessageAttachements"), ImgPath = ImageFolder + "Messages.png", SwitchType = DataManageType.MessagesAttachment, DataCategoryType = DataCategory.SmsCallHistory });
            }

            DataModel callHistory = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallHistory);
            if (callHistory != null)
            {
                dataItems.Add(callHistory);
            }

            DataModel faceTime = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.FaceTime);
            if (faceTime != null)
            {
                dataItems.Add(faceTime);
            }

            DataModel voicemails = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Voicemails);
            if (voicemails != null)
            {
                dataItems.Add(voicemails);
            }

            // A selected CallRecording expands into a logs entry and an attachment entry, both
            // icon CallRecording.png and category SmsCallHistory. The attachment entry, like the
            // other two-entry groups, sets no DataType.
            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallRecording) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_CallLogs"), ImgPath = ImageFolder + "CallRecording.png", DataType = BackupOptionType.Notes, SwitchType = DataManageType.CallRecording, DataCategoryType = DataCategory.SmsCallHistory });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_CallRecordingAttachment"), ImgPath = ImageFolder + "CallRecording.png", SwitchType = DataManageType.CallRecordingAttachment, DataCategoryType = DataCategory.SmsCallHistory });
            }

            // Notes, Reminders and Calendars follow the same pattern: a main entry with a
            // BackupOptionType and an attachment entry without one, both in MemOther.
            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Notes) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_Notes"), ImgPath = ImageFolder + "Notes.png", DataType = BackupOptionType.Notes, SwitchType = DataManageType.Notes, DataCategoryType = DataCategory.MemOther });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_NoteAttachements"), ImgPath = ImageFolder + "Notes.png", SwitchType = DataManageType.NotesAttachment, DataCategoryType = DataCategory.MemOther });
            }

            DataModel voiceMemos = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.VoiceMemos);
            if (voiceMemos != null)
            {
                dataItems.Add(voiceMemos);
            }

            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Reminders) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_Reminders"), ImgPath = ImageFolder + "Reminders.png", DataType = BackupOptionType.Reminders, SwitchType = DataManageType.Reminders, DataCategoryType = DataCategory.MemOther });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_ReminderAttachements"), ImgPath = ImageFolder + "Reminders.png", SwitchType = DataManageType.RemindersAttachment, DataCategoryType = DataCategory.MemOther });
            }

            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Calendars) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_Calendar"), ImgPath = ImageFolder + "Calendar.png", DataType = BackupOptionType.Calendar, SwitchType = DataManageType.Calendars, DataCategoryType = DataCategory.MemOther });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_CalendarAttachements"), ImgPath = ImageFolder + "Calendar.png", SwitchType = DataManageType.CalendarsAttachment, DataCategoryType = DataCategory.MemOther });
            }

            // Calculator expands into three entries: record, math notes and attachments. Unlike
            // the two-entry groups, all three carry BackupOptionType.Calculator and differ only in
            // SwitchType and name.
            if (selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Calculator) != null)
            {
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_CalculatorRecord"), ImgPath = ImageFolder + "Calculator.png", DataType = BackupOptionType.Calculator, SwitchType = DataManageType.Calculator, DataCategoryType = DataCategory.MemOther });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_CalculatorMathNotes"), ImgPath = ImageFolder + "Calculator.png", DataType = BackupOptionType.Calculator, SwitchType = DataManageType.CalculatorMathNotes, DataCategoryType = DataCategory.MemOther });
                dataItems.Add(new DataModel { TypeName = lan.GetString("ICR_CalculatorAttachements"), ImgPath = ImageFolder + "Calculator.png", DataType = BackupOptionType.Calculator, SwitchType = DataManageType.CalculatorAttachement, DataCategoryType = DataCategory.MemOther });
            }

            // Bookmarks and Safari history are pass-throughs placed after the MemOther groups, so
            // they always come last in dataItems.
            DataModel bookmarks = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.Bookmarks);
            if (bookmarks != null)
            {
                dataItems.Add(bookmarks);
            }

            DataModel safariHistory = selectedItems.FirstOrDefault(x => x.SwitchType == DataManageType.SafariHistory);
            if (safariHistory != null)
            {
                dataItems.Add(safariHistory);
            }

            // Third-party section: selections are read from selectedThreePartItems and written
            // only to threePartItems, never to dataItems.
            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsApp) != null)
            {
                // The message entry carries BackupOptionType.WhatsApp. The attachment entry has a
                // distinct SwitchType and no DataType, matching the LINE, KakaoTalk and WeChat
                // groups.
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_WhatsAppMessage"), ImgPath = ImageFolder + "WhatsApp.png", DataType = BackupOptionType.WhatsApp, SwitchType = DataManageType.WhatsApp, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_WhatsAppAttachements"), ImgPath = ImageFolder + "WhatsApp.png", SwitchType = DataManageType.WhatsAppAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.Line) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_LINEMessage"), ImgPath = ImageFolder + "LINE.png", DataType = BackupOptionType.Line, SwitchType = DataManageType.Line, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_LINEAttachements"), ImgPath = ImageFolder + "LINE.png", SwitchType = DataManageType.LineAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            // Instagram yields a single message entry with no attachment companion.
            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.Instagram) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_InstagramMessage"), ImgPath = ImageFolder + "Instagram.png", DataType = BackupOptionType.Instagram, SwitchType = DataManageType.Instagram, DataCategoryType = DataCategory.ThirdApp });
            }

            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalk) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_kakaotalk"), ImgPath = ImageFolder + "Kakaotalk.png", DataType = BackupOptionType.KakaoTalk, SwitchType = DataManageType.KakaoTalk, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_kakaotalk_attachments"), ImgPath = ImageFolder + "Kakaotalk.png", SwitchType = DataManageType.KakaoTalkAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            // Messenger is the only third-party type passed through as the original selected
            // object instead of being rebuilt.
            DataModel messenger = selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messenger);
            if (messenger != null)
            {
                threePartItems.Add(messenger);
            }

            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChat) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_WeChatMessage"), ImgPath = ImageFolder + "WeChat.png", DataType = BackupOptionType.WeChat, SwitchType = DataManageType.WeChat, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_WeChatAttachements"), ImgPath = ImageFolder + "WeChat.png", SwitchType = DataManageType.WeChatAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            // A selected Viber item expands into calls, messages and attachments. The calls entry
            // uses SwitchType ViberCall, while the messages entry keeps SwitchType Viber. All
            // three carry BackupOptionType.Viber.
            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.Viber) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_ViberCalls"), ImgPath = ImageFolder + "Viber.png", DataType = BackupOptionType.Viber, SwitchType = DataManageType.ViberCall, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_ViberMessages"), ImgPath = ImageFolder + "Viber.png", DataType = BackupOptionType.Viber, SwitchType = DataManageType.Viber, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_ViberAttachements"), ImgPath = ImageFolder + "Viber.png", DataType = BackupOptionType.Viber, SwitchType = DataManageType.ViberAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            // Both Kik entries carry BackupOptionType.Kik, unlike groups whose attachment entry
            // leaves DataType unset.
            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.Kik) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_KikMessages"), ImgPath = ImageFolder + "Kik.png", DataType = BackupOptionType.Kik, SwitchType = DataManageType.Kik, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_ListView_Parameter_KikAttachements"), ImgPath = ImageFolder + "Kik.png", DataType = BackupOptionType.Kik, SwitchType = DataManageType.KikAttachment, DataCategoryType = DataCategory.ThirdApp });
            }

            // A single AppPhotos selection fans out into four entries for photos, videos, audio
            // and documents. Each gets its own BackupOptionType and SwitchType, so the one
            // checkbox covers all four media kinds from other apps.
            if (selectedThreePartItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppPhotos) != null)
            {
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_other_app_photos"), ImgPath = ImageFolder + "OtherApp.png", DataType = BackupOptionType.AppPhotos, SwitchType = DataManageType.AppPhotos, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_other_app_vidoes"), ImgPath = ImageFolder + "OtherApp.png", DataType = BackupOptionType.AppVideos, SwitchType = DataManageType.AppVideos, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_other_app_audio"), ImgPath = ImageFolder + "OtherApp.png", DataType = BackupOptionType.AppAudios, SwitchType = DataManageType.AppAudios, DataCategoryType = DataCategory.ThirdApp });
                threePartItems.Add(new DataModel { TypeName = lan.GetString("ICR_other_app_documents"), ImgPath = ImageFolder + "OtherApp.png", DataType = BackupOptionType.AppDocuments, SwitchType = DataManageType.AppDocuments, DataCategoryType = DataCategory.ThirdApp });
            }
        }
    }
}
