/*
 * Refreshes the display name of one data-category item after the interface language changes.
 * TypeNameLangChanged switches on the item's SwitchType and writes the string that
 * Components.LanSer.GetString returns for a fixed resource key into item.TypeName. The iCloud case
 * also relabels the filter entries of the shared AttachmentsVM iCloud app-data item. The method
 * handles a single item and does not loop, so the caller must run it once for each item.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System.Linq;
using System.Windows;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
	public partial class DataManageVM : ViewModelBase
	{
		#region 语言切换dataitem的typename

		/// <summary>
		/// Changes the passed item in place and returns nothing. The item must not be null, because
		/// SwitchType is read from it with no null check.
		/// </summary>
		private void TypeNameLangChanged(DataModel item)
		{
			// Each listed category maps to exactly one resource key. There is no default branch,
			// so a SwitchType with no case leaves TypeName unchanged. Such an item keeps the text
			// of the previous language.
			switch (item.SwitchType)
			{
				case DataManageType.Photos:
				item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Photo");
				break;
			case DataManageType.PhotoVideo:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_PhotoVideo");
						break;
			case DataManageType.Videos:
						item.TypeName = Components.LanSer.GetString("ICR_TvVideo");
						break;
			case DataManageType.Music:
						item.TypeName = Components.LanSer.GetString("ICR_MusicAudio");
						break;
			case DataManageType.Contacts:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Contacts");
						break;
			case DataManageType.Messages:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Messages");
						break;
			case DataManageType.MessagesAttachment:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_MessageAttachements");
						break;
			case DataManageType.CallHistory:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_CallHiICR_story");
						break;
			case DataManageType.Voicemails:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Voicemail");
						break;
			case DataManageType.VoiceMemos:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_VoiceMemos");
						break;
			case DataManageType.Notes:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Notes");
						break;
			case DataManageType.NotesAttachment:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_NoteAttachements");
						break;
			case DataManageType.Calculator:
						item.TypeName = Components.LanSer.GetString("ICR_CalculatorRecord");
						break;
			case DataManageType.CalculatorMathNotes:
						item.TypeName = Components.LanSer.GetString("ICR_CalculatorMathNotes");
						break;
			case DataManageType.CalculatorAttachement:
						item.TypeName = Components.LanSer.GetString("ICR_CalculatorAttachements");
						break;
			case DataManageType.CallRecording:
						item.TypeName = Components.LanSer.GetString("ICR_CallLogs");
						break;
			case DataManageType.CallRecordingAttachment:
						item.TypeName = Components.LanSer.GetString("ICR_CallRecordingAttachment");
						break;
			case DataManageType.Reminders:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Reminders");
						break;
			case DataManageType.RemindersAttachment:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ReminderAttachements");
						break;
			case DataManageType.Calendars:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Calendar");
						break;
			case DataManageType.CalendarsAttachment:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_CalendarAttachements");
						break;
			case DataManageType.SafariHistory:
						item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_SafariHiICR_story");
						break;
			case DataManageType.Bookmarks:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariBookmarks");
						break;
			case DataManageType.FaceTime:
						item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_FaceTime");
						break;
			// iCloud is the only case whose effect reaches past the item. It also renames entries
			// held by the AttachmentsVM singleton, so it depends on that instance already
			// existing.
			case DataManageType.iCloud:
				item.TypeName = Components.LanSer.GetString("ICR_iCloud");
				// FirstOrDefault takes the first app-data entry whose AppmediaType is iCloud. When
				// no such entry exists, the null check skips the loop, and only the item's own
				// name is refreshed.
				var faavm = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x=>x.AppmediaType==FileMediaType.iCloud);
				if (faavm != null)
				{ foreach (var app in faavm.FilterList)
					{
						// Each filter entry is looked up by its own stored TypeKey rather than by
						// a fixed key. For example, an entry holding key K gets GetString(K) in
						// the new language, and this lookup repeats on every language change.
						app.TypeName = Components.LanSer.GetString(app.TypeKey);
					}
				}
				break;
			// The four "other app" media categories (photos, videos, audio, documents) each have
			// their own key, separate from the built-in Photos, Videos and Music cases above.
			case DataManageType.AppPhotos:
			item.TypeName = Components.LanSer.GetString("ICR_other_app_photos");
			break;
			case DataManageType.AppVideos:
			item.TypeName = Components.LanSer.GetString("ICR_other_app_vidoes");
			break;
			case DataManageType.AppAudios:
			item.TypeName = Components.LanSer.GetString("ICR_other_app_audio");
			break;
			case DataManageType.AppDocuments:
			item.TypeName = Components.LanSer.GetString("ICR_other_app_documents");
			break;
			// Messaging apps mostly come in pairs, one case for message text and one for
			// attachments. Adding a new app here needs a case for each DataManageType value it
			// uses.
			case DataManageType.WhatsApp:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WhatsAppMessage"); break;
			case DataManageType.WhatsAppAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WhatsAppAttachements"); break;
			case DataManageType.KakaoTalk:
			item.TypeName = Components.LanSer.GetString("ICR_kakaotalk"); break;
			case DataManageType.KakaoTalkAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_kakaotalk_attachments"); break;
			case DataManageType.Instagram:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_InstagramMessage"); break;
			case DataManageType.InstagramAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_InstagramAttachements"); break;
			case DataManageType.Viber:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberMessages"); break;
			case DataManageType.ViberAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberAttachements"); break;
			// Viber is the only app with a third entry, for calls, next to its messages and
			// attachments.
			case DataManageType.ViberCall:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberCalls"); break;
			case DataManageType.Line:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_LINEMessage"); break;
			case DataManageType.LineAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_LINEAttachements"); break;
			// Messenger has a single case and no attachment case.
			case DataManageType.Messenger:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Messenger"); break;
			case DataManageType.WeChat:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WeChatMessage"); break;
			case DataManageType.WeChatAttachment:
			item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WeChatAttachements"); break;
			// Tango has a case but no assignment, so its TypeName is never relocalized by this
			// method and keeps whatever text it was given earlier.
			case DataManageType.Tango:
			break;
			}
		}
		#endregion
	}
}
