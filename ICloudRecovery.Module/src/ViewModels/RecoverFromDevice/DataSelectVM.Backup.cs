/*
 * Turns the user's data-type choices into bit masks, counts and scan lists, runs a device backup
 * on a background task and acts on its result code. It also sends analytics when a scan starts.
 * GetDataTypeDetail rebuilds the shared ScanDataTypeIOS13 and ScanDataTypeOthers lists and returns
 * two masks and two counts, split between two groups. DoBackup clears extra files and then hands
 * off to ActionExportAndAnalyze, which calls StartBackup. StartBackup blocks on the helper,
 * reports the code, shows any prompt and then moves to the next view according to BackupSolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Service.Core;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
	public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
	{
		private void GetDataTypeDetail(out uint typeIOS13, out uint typeOthers, out uint nIOS13, out uint nOthers)
		{
			// Every output starts at zero, so a call with nothing selected returns four zeros and
			// leaves both scan lists empty.
			typeIOS13 = (typeOthers = (nIOS13 = (nOthers = 0u)));
			// Both scan lists are cleared first, so each call rebuilds them from the current
			// selection instead of appending to the last one.
			ScanDataTypeIOS13.Clear();
			ScanDataTypeOthers.Clear();
			// An option absent from the type lists counts as unselected.
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.ContactsLocation)?.IsSelected == true)
			{
				// Each selected option ORs its bit into a mask and adds one to the matching count.
				// For example, choosing ContactsLocation and ContactsBlocked gives typeOthers =
				// 256 | 1048576 = 1048832 and nOthers = 2.
				typeOthers |= 256u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Location);
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.ContactsBlocked)?.IsSelected == true)
			{
				typeOthers |= 1048576u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Location);
			}
			// Photos and videos add a mask bit and a count but never add an entry to the scan list.
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Photos)?.IsSelected == true)
			{
				typeOthers |= 1024u;
				nOthers++;
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Videos)?.IsSelected == true)
			{
				typeOthers |= 512u;
				nOthers++;
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Notes)?.IsSelected == true)
			{
				typeOthers |= 2048u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Notes);
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Bookmarks)?.IsSelected == true)
			{
				typeOthers |= 1u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.SafariBookmark);
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.History)?.IsSelected == true)
			{
				typeOthers |= 2u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.SafariHistory);
				// Bit 1 is also set with History, but the count rises only once. History alone
				// gives typeOthers = 3 and nOthers = 1. Adding Bookmarks keeps the mask at 3 and
				// makes nOthers 2, because repeated bits don't change the mask.
				typeOthers |= 1u;
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.ReadingList)?.IsSelected == true)
			{
				typeOthers |= 128u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.ReadingList);
				typeOthers |= 1u;
			}
			if (DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.WalletPasses)?.IsSelected == true)
			{
				// When WalletPasses is selected, the App item's DataType is ORed in and counted
				// whether or not App itself is selected. The call-recording and App checks in the
				// else branch are then skipped.
				typeOthers |= 134217728u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Calendar);
				DataModel appModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.App);
				typeOthers |= (uint)appModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.RecentCall);
			}
			else
			{
				// Call recording is matched by SwitchType, not DataType. App is checked only when
				// call recording isn't selected, so at most one of the two adds to the mask here.
				DataModel callRecordingModel = DataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.CallRecording);
				if (callRecordingModel?.IsSelected == true)
				{
					typeOthers |= (uint)callRecordingModel.DataType;
					nOthers++;
					ScanDataTypeOthers.Add(EnumScanType.RecentCall);
				}
				else
				{
					DataModel appModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.App);
					if (appModel?.IsSelected == true)
					{
						typeOthers |= (uint)appModel.DataType;
						nOthers++;
						ScanDataTypeOthers.Add(EnumScanType.RecentCall);
					}
				}
			}
			// From here on, each option is an independent check again, whatever happened in the
			// chain above.
			DataModel callHistoryModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.CallHistory);
			if (callHistoryModel?.IsSelected == true)
			{
				typeOthers |= (uint)callHistoryModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Voicemail);
			}
			DataModel contactsModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Contacts);
			if (contactsModel?.IsSelected == true)
			{
				typeOthers |= (uint)contactsModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.VoiceMemos);
			}
			DataModel messagesModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Messages);
			if (messagesModel?.IsSelected == true)
			{
				typeOthers |= (uint)messagesModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Contact);
			}
			DataModel messagesImageModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.MessagesImage);
			if (messagesImageModel != null && messagesImageModel.IsSelected)
			{
				// These three options feed the IOS13 mask, count and list instead of the Others
				// ones. Bit 1 is added by MessagesImage or IMessage. With both selected, nIOS13 =
				// 2 and bit 1 is set once.
				typeIOS13 |= (uint)messagesImageModel.DataType;
				nIOS13++;
				ScanDataTypeIOS13.Add(EnumScanType.SMS);
				typeIOS13 |= 1u;
			}
			DataModel iMessageModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.IMessage);
			if (iMessageModel != null && iMessageModel.IsSelected)
			{
				typeIOS13 |= (uint)iMessageModel.DataType;
				nIOS13++;
				ScanDataTypeIOS13.Add(EnumScanType.SMS);
				typeIOS13 |= 1u;
			}
			DataModel remindersModel = DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Reminders);
			if (remindersModel != null && remindersModel.IsSelected)
			{
				typeIOS13 |= (uint)remindersModel.DataType;
				nIOS13++;
				ScanDataTypeIOS13.Add(EnumScanType.Reminder);
			}
			// Third-party options come from ThreePartDataTypeItems, a separate list. WhatsApp
			// alone adds four bits, four scan entries and raises nOthers by 4.
			DataModel whatsAppModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.WhatsApp);
			if (whatsAppModel?.IsSelected == true)
			{
				typeOthers |= (uint)whatsAppModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.ThirdPartyApp);
				typeOthers |= 8192u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.ThirdPartyAppVideo);
				typeOthers |= 2097152u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.ThirdPartyAppAudio);
				typeOthers |= 16384u;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.ThirdPartyAppDocument);
			}
			DataModel lineModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Line);
			if (lineModel?.IsSelected == true)
			{
				typeOthers |= (uint)lineModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Line);
			}
			DataModel whatsAppBusinessModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.WhatsAppBusiness);
			if (whatsAppBusinessModel?.IsSelected == true)
			{
				typeOthers |= (uint)whatsAppBusinessModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.WhatsAppBusiness);
			}
			DataModel wechatModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Wechat);
			if (wechatModel?.IsSelected == true)
			{
				typeOthers |= (uint)wechatModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Wechat);
				// Wechat also sets bit 256, the bit ContactsLocation uses, without counting it a
				// second time.
				typeOthers |= 256u;
			}
			DataModel kikModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Kik);
			if (kikModel?.IsSelected == true)
			{
				typeOthers |= (uint)kikModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Kik);
			}
			DataModel viberModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Viber);
			if (viberModel?.IsSelected == true)
			{
				typeOthers |= (uint)viberModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Viber);
			}
			DataModel tangoModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Tango);
			if (tangoModel?.IsSelected == true)
			{
				typeOthers |= (uint)tangoModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.Tango);
			}
			DataModel babyMonitorModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.BabyMonitor);
			if (babyMonitorModel?.IsSelected == true)
			{
				typeOthers |= (uint)babyMonitorModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.BabyMonitorMedia);
			}
			// If no QQ item exists, qqModel?.IsSelected is null and object.Equals(true, null) is
			// false. A missing item is therefore skipped, just like a missing item in the checks
			// above.
			DataModel qqModel = ThreePartDataTypeItems.FirstOrDefault((DataModel x) => object.Equals(BackupOptionType.QQ, x.DataType));
			if (object.Equals(true, qqModel?.IsSelected))
			{
				typeOthers |= (uint)qqModel.DataType;
				nOthers++;
				ScanDataTypeOthers.Add(EnumScanType.QQMedia);
			}
		}

		private void DoBackup(uint uiDataType, bool bGetVoiceMemo, bool bGetPhotos, bool bChangeView, int iBackupType, bool EncryptMode, uint uiSecondDataType = 0)
		{
			// The task is created cold and only started at the end. The cleanup then runs on the
			// thread pool and DoBackup returns at once.
			Task task = new Task(delegate
			{
				ICR_DiskSpaceHelper.BackupDeleteExtraFiles();
			});
			// ContinueWith without options runs after the cleanup finishes, even if the cleanup
			// threw, so the backup starts either way.
			task.ContinueWith(delegate
			{
				// ActionExportAndAnalyze exports the voice memos and photos, picks the progress
				// ratios, builds the backup helper and calls StartBackup.
				ActionExportAndAnalyze(EncryptMode, uiDataType, uiSecondDataType, bGetVoiceMemo, bGetPhotos, iBackupType, null);
			});
			task.Start();
		}

		private void StartBackup(bool EncryptMode, TS.Foundation.Data.Device.DeviceMode curMode, double dbAnalysisRatio, DeviceBackupHelper backupHelper)
		{
			// The call blocks until the helper finishes. The code below treats 0 as success and
			// any other value as an error code.
			int result = backupHelper.StartBackup();
			_errorCode = result.ToString();
			try
			{
				// The device type and OS version go into the report only in FromDevice mode with a
				// connected device object; otherwise only the code is sent. An exception while
				// reporting is logged and swallowed, so the cleanup below still runs.
				if (result != 0 && MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice && DeviceManager.GetInstance().GetCurDeviceObj() != null)
				{
					SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ScanErrorCode, $"{DeviceManager.GetInstance().GetCurDeviceObj().DeviceType}&{DeviceManager.GetInstance().GetCurDeviceObj().Property.ProductVersion}&error{result}");
				}
				else
				{
					SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ScanErrorCode, $"error{result}");
				}
			}
			catch (Exception)
			{
				Logger.Error("SendGA");
			}
			// The helper's events are detached, BackupFinished is set and any open password dialog
			// is closed before the result is acted on.
			backupHelper.DeleteEvents();
			BackupFinished = true;
			ShowInputPwdDialog.ForceCloseWindow();
			Logger.Info("Backup return " + result + ", " + FinalBackupPath);
			SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BackupCode, result.ToString());
			// Solution 2 without encryption and solution 5 with encryption report
			// SecondBackupComplete. Every other combination reports BackupComplete.
			if ((BackupSolution == 2 && !EncryptMode) || (BackupSolution == 5 && EncryptMode))
			{
				SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.SecondBackupComplete, "");
			}
			else
			{
				SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BackupComplete, "");
			}
			// Free space and device mode are read after the backup returns, so the prompt reflects
			// the state at that moment.
			long freeSpace = DiskHelper.GetSpecifyDirectoryFreeSpace(ICR_DiskSpaceHelper.GetUltdataSavePath());
			TS.Foundation.Data.Device.DeviceMode curDeviceMode = DeviceManager.GetInstance().GetCurDeviceMode();
			// Every prompt branch requires m_bStopped to be false, so a user stop shows no prompt.
			// Code 20 prompts only when the device isn't in Normal mode, while code 23 always
			// prompts.
			if (result == 20 && curDeviceMode != TS.Foundation.Data.Device.DeviceMode.Normal && !m_bStopped)
			{
				Execute.OnUIThread(delegate
				{
					ShowDataPromptMessageVM.Instance = new ShowDataPromptMessageVM();
				});
			}
			else if (result == 23 && !m_bStopped)
			{
				Execute.OnUIThread(delegate
				{
					ShowDataPromptMessageVM.Instance = new ShowDataPromptMessageVM();
				});
			}
			else
			{
				// Codes 11, 28 and 33 get this prompt only when free space is under 104857600
				// bytes (100 × 1024 × 1024). For example, code 28 with 50 MB free shows it, while
				// code 28 with 200 MB free falls to the generic fault text below.
				if ((result == 11 || result == 28 || result == 33) && freeSpace < 104857600 && !m_bStopped)
				{
					Execute.OnUIThread(delegate
					{
						ShowDataPromptMessageVM.Instance = new ShowDataPromptMessageVM();
						string promptContent = LanguageManager.GetValue("Backup") + " " + LanguageManager.GetValue("Device.Used") + "0MB " + LanguageManager.GetValue("Device.Free") + "0MB";
						ShowDataPromptMessageVM.Instance.PromptContent = promptContent;
					});
				}
				else if (result != 0 && !m_bStopped)
				{
					// The localized text is read here and captured by the UI-thread delegate.
					string content = LanguageManager.GetValue("Main.Recover_fault");
					Execute.OnUIThread(delegate
					{
						ShowDataPromptMessageVM.Instance = new ShowDataPromptMessageVM();
						ShowDataPromptMessageVM.Instance.PromptContent = content;
					});
				}
			}
			// Navigation depends on BackupSolution and is separate from the prompt above. On
			// failure the data view is shown. On success the backup folder's path and size are
			// wrapped for the restore setter, with IsEncrypted set to true whatever EncryptMode
			// is.
			if (BackupSolution == 0 || (EncryptMode && BackupSolution == 2))
			{
				if (result != 0)
				{
					BeginShowDataView();
					return;
				}
				BackupFileInfo backupFileInfo = new BackupFileInfo();
				backupFileInfo.Path = FinalBackupPath;
				backupFileInfo.Size = (ulong)DiskHelper.GetFolderSize(FinalBackupPath);
				backupFileInfo.IsEncrypted = true;
				Execute.OnUIThread(delegate
				{
					// An existing DataRestoreSetterVM.Instance is kept, so the new backupFileInfo
					// is used only when no instance exists yet.
					if (DataRestoreSetterVM.Instance == null)
					{
						DataRestoreSetterVM.Instance = new DataRestoreSetterVM(backupFileInfo);
					}
					EntryVM.Instance.GoToRestoreSetter(DataRestoreSetterViewType.Backup);
				});
			}
			else if (BackupSolution == 3 || (EncryptMode && BackupSolution == 5))
			{
				// This branch doesn't check the result. The device mode is queried again here,
				// while the caller's curMode appears only in the log. The data view is shown only
				// if the main view is a DataManageView.
				if (DeviceManager.GetInstance().GetCurDeviceMode() != TS.Foundation.Data.Device.DeviceMode.Normal)
				{
					Logger.Info("DoBackup abort because of no device: " + curMode.ToString());
					if (MainViewModel.Instance.MainView is DataManageView)
					{
						BeginShowDataView();
					}
				}
				else
				{
					Execute.OnUIThread(delegate
					{
						if (DataRestoreSetterVM.Instance == null)
						{
							DataRestoreSetterVM.Instance = new DataRestoreSetterVM(null);
						}
						EntryVM.Instance.GoToRestoreSetter(DataRestoreSetterViewType.Extract);
					});
				}
			}
			else if (BackupSolution == 1 || BackupSolution == 4)
			{
				// Solutions 1 and 4 show the data view only once analysis has finished. Any other
				// BackupSolution value leads to no navigation in this method.
				if (AnalysisFinished)
				{
					BeginShowDataView();
				}
			}
		}

		private void GA_StartScan(CoreFunc coreFunc)
		{
			// The special group is the same three types that GetDataTypeDetail routes to the IOS13
			// mask. This check reads them through Instance, not this.
			bool hasSpecialType = Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.MessagesImage)?.IsSelected == true || Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.IMessage)?.IsSelected == true || Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Reminders)?.IsSelected == true;
			// Any selected type outside those three counts as normal.
			bool hasNormalType = Instance.DataTypeItems.Where((DataModel a) => a.IsSelected).Any((DataModel n) => n.DataType != BackupOptionType.MessagesImage && n.DataType != BackupOptionType.IMessage && n.DataType != BackupOptionType.Reminders);
			bool hasThreePartType = Instance.ThreePartDataTypeItems.Where((DataModel b) => b.IsSelected).Any();
			bool hasOtherType = hasNormalType || hasThreePartType;
			// For Device_iTunes the name comes from the selected iTunes backup, and the
			// null-conditional chain can yield null. Otherwise the current device model is used.
			string deviceName = (Equals(CoreFunc.Device_iTunes, coreFunc) ? ICloudRecovery.Module.ViewModels.RecoverFromiTunes.BackupBrowserViewModel.Instance?.ViewData?.SelectedInfo?.Info?.Name : DeviceManager.GetInstance().GetCurDeviceModel(1));
			// scanKind stays empty when nothing is selected. For example, selecting IMessage plus
			// WhatsApp gives "Both_NAS", and selecting only Reminders gives "Only_Special".
			string scanKind = "";
			if (hasSpecialType && hasOtherType)
			{
				scanKind = "Both_NAS";
			}
			else if (hasSpecialType)
			{
				scanKind = "Only_Special";
			}
			else if (hasOtherType)
			{
				scanKind = "Only_Normal";
			}
			// Label1 joins the SwitchType values of all selected items from both lists, separated
			// by semicolons.
			List<DataManageType> selectedTypes = new List<DataManageType>();
			selectedTypes.AddRange(from x in DataTypeItems
				where x.IsSelected
				select x.SwitchType);
			selectedTypes.AddRange(from x in ThreePartDataTypeItems
				where x.IsSelected
				select x.SwitchType);
			SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, 0, GACategory.DataRecover, GAction.TriggerScanBegin, new Dictionary<string, string>
			{
				["Label1"] = string.Join(";", selectedTypes),
				["Label2"] = iCloudListVM.Instance.IsScanLocalFileGA,
				["Label3"] = deviceName,
				["Label4"] = scanKind
			}, null);
			// The extra iCloud event is sent only in an iCloud backup scan context.
			if (IsICloudBackupScanContext())
			{
				iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_ScanBegin", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
				{
					["Label1"] = iCloudMethodAction.GetICloudScanCategoryLabel(),
					["Label2"] = iCloudMethodAction.GetICloudScanSource()
				});
			}
			// The start time is recorded after the reports are queued, marking the start of the
			// scan.
			_startBackupTime = DateTime.Now;
		}
	}
}
