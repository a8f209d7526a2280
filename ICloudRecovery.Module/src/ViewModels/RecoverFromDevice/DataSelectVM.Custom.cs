/*
 * Receives analysed records and files each one into the matching singleton view model's item and
 * filter lists. Voice memos, voicemail, Safari history and Safari bookmarks arrive one record per
 * call and are marshalled synchronously onto the UI dispatcher at background priority. Calculator
 * records arrive as a whole batch, and calculator math notes arrive one at a time; both of these
 * run on the caller's thread. Per-type counter fields on the instance carry the running total
 * across calls, and that total is pushed into the DataManageVM type entry and the view model's
 * filter counts. Each successful path ends with UpdateMainCheckStatus for its type, and any
 * exception is logged with the serialised record, then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Service;
using ICloudRecovery.Service.Core;
using log4net;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.Device;
using TS.Foundation.Message.iTunesDecrypt;
using TS.UI;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
	public partial class DataSelectVM : IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
	{
		public void Wrap_eventAnalysisVoiceMemo(object sender, StructVoiceMemoData data)
		{
			// Invoke blocks the raising thread until the UI thread has added the record, so the
			// bound collections and the counter are only changed on the dispatcher thread.
			App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
			{
				try
				{
					// A record with no media_backup is dropped before counting, so the counter and
					// every count cover only records that carry that value.
					if (string.IsNullOrEmpty(data.media_backup))
					{
						return;
					}
					this.countVoiceMemo++;
					VoiceMemoModel voiceMemoModel = new VoiceMemoModel(data);
					VoiceMemoVM.Instance.Items.Add(voiceMemoModel);
					VoiceMemoVM.Instance.VoiceMemoFilterList.Add(voiceMemoModel);
					// The type entry is found by its numeric DataType. If none matches, only the
					// voice memo view model's own lists and filters are updated.
					DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => (int)x.DataType == 2048);
					if (dataModel != null)
					{
						dataModel.TypeDataCount = this.countVoiceMemo;
					}
					// Filter "0" gets the running total, "1" the deleted items and "2" the rest.
					// For example, after three records with one deleted, the counts are 3, 1 and
					// 2. The last two are recounted over all Items on every call.
					VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countVoiceMemo;
					VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = VoiceMemoVM.Instance.Items.Count((VoiceMemoModel x) => x.IsDeleted);
					VoiceMemoVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = VoiceMemoVM.Instance.Items.Count((VoiceMemoModel x) => !x.IsDeleted);
					this.UpdateMainCheckStatus(DataManageType.VoiceMemos);
				}
				catch (Exception ex)
				{
					// The record is serialised into the log ahead of the error, and the exception
					// then propagates out of Invoke to the thread that raised the event.
					base.Logger.Info(JsonUtil.ToJson(data));
					base.Logger.Error("Wrap_eventAnalysisVoiceMemo", ex);
					throw ex;
				}
			}));
		}

		/// <summary>
		/// Handles the full calculator record set in one call, without the dispatcher. If
		/// DataTypeItems has no Calculator entry, nothing is added to CalculatorVM at all.
		/// </summary>
		internal void Wrap_eventAnalysisCalculator(object sender, StructCalculatorData data)
		{
			try
			{
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => DataManageType.Calculator.Equals(x.SwitchType));
				if (dataModel == null)
				{
					return;
				}
				// Assigned the batch size rather than incremented, so the type count reflects only
				// the latest batch, while the lists below keep appending.
				dataModel.TypeDataCount = data.CalculatorRecords.Count;
				List<CalculatorInfo> calculators = new List<CalculatorInfo>();
				foreach (StructCalculatorRecord structCalculatorRecord in data.CalculatorRecords)
				{
					// ToDateTime can throw on an unreadable CreateTime. That throw abandons the
					// whole batch before anything reaches CalculatorVM.
					calculators.Add(new CalculatorInfo
					{
						ResultValue = structCalculatorRecord.ResultValue,
						Mode = structCalculatorRecord.Mode,
						InputValue = structCalculatorRecord.InputValue,
						CreateTime = this.ToDateTime(structCalculatorRecord.CreateTime),
						InputUnit = structCalculatorRecord.InputUnit,
						ResultUnit = structCalculatorRecord.ResultUnit
					});
				}
				// Newest records come first. Records with equal times keep their input order,
				// because LINQ ordering is stable.
				calculators = (from x in calculators
				orderby x.CreateTime descending
				select x).ToList<CalculatorInfo>();
				CalculatorVM.Instance.FilterList.AddRange(calculators);
				CalculatorVM.Instance.Items.AddRange(calculators, -1);
				// Filters "0" and "2" both receive the full FilterList count. Filter "1" is not
				// touched, since this mapping gives calculator records no deleted flag.
				CalculatorVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = CalculatorVM.Instance.FilterList.Count;
				CalculatorVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CalculatorVM.Instance.FilterList.Count;
				this.UpdateMainCheckStatus(DataManageType.Calculator);
			}
			catch (Exception ex)
			{
				base.Logger.Info(JsonUtil.ToJson(data));
				base.Logger.Error("Wrap_eventAnalysisCalculator", ex);
				throw ex;
			}
		}

		/// <summary>
		/// First tries Convert.ToDateTime, which uses the current culture. Only if that throws does
		/// it try the invariant "MM-dd-yyyy HH:mm:ss" form. For example, a month-first string
		/// rejected by a day-first culture is still read by the exact pattern.
		/// </summary>
		private DateTime ToDateTime(string timeStr)
		{
			DateTime result;
			try
			{
				result = Convert.ToDateTime(timeStr);
			}
			catch (Exception ex)
			{
				DateTime value;
				if (DateTime.TryParseExact(timeStr, "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				{
					return value;
				}
				// When both parses fail, the first exception from Convert.ToDateTime is the one
				// rethrown.
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Runs on the caller's thread. Unlike the voice memo path, a missing CalculatorMathNotes
		/// type entry skips adding the note as well as counting it.
		/// </summary>
		internal void Wrap_eventAnalysisCalculatorMathNotes(object sender, StructNoteData data)
		{
			try
			{
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => DataManageType.CalculatorMathNotes.Equals(x.SwitchType));
				if (dataModel != null)
				{
					// The counter is incremented only when the type entry exists, so it always
					// matches the number of notes added here.
					this.countCalculatorMathNotes++;
					NoteModel value = new NoteModel(data);
					CalculatorMathNotesVM.Instance.Items.Add(value);
					CalculatorMathNotesVM.Instance.NoteFilterList.Add(value);
					dataModel.TypeDataCount = this.countCalculatorMathNotes;
					CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countCalculatorMathNotes;
					// Deleted and non-deleted counts are recomputed over every item on each call,
					// so filter "0" equals the sum of filters "1" and "2".
					CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CalculatorMathNotesVM.Instance.Items.Count((NoteModel x) => x.IsDeleted);
					CalculatorMathNotesVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CalculatorMathNotesVM.Instance.Items.Count((NoteModel x) => !x.IsDeleted);
					this.UpdateMainCheckStatus(DataManageType.CalculatorMathNotes);
				}
			}
			catch (Exception ex)
			{
				base.Logger.Info(JsonUtil.ToJson(data));
				base.Logger.Error("Wrap_eventAnalysisCalculatorMathNotes", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Follows the voice memo pattern but has no media check, so every voicemail record is
		/// counted and listed.
		/// </summary>
		public void Wrap_eventAnalysisVoiceMail(object sender, StructVoiceMailData data)
		{
			App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
			{
				try
				{
					this.countVoiceMail++;
					VoiceMailModel voiceMailModel = new VoiceMailModel(data);
					VoiceMailVM.Instance.Items.Add(voiceMailModel);
					VoiceMailVM.Instance.VoiceMailFilterList.Add(voiceMailModel);
					// Matched by numeric DataType. If the entry is missing, only the VoiceMailVM
					// lists and filters change.
					DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => (int)x.DataType == 128);
					if (dataModel != null)
					{
						dataModel.TypeDataCount = this.countVoiceMail;
					}
					VoiceMailVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countVoiceMail;
					VoiceMailVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = VoiceMailVM.Instance.Items.Count((VoiceMailModel x) => x.IsDeleted);
					VoiceMailVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = VoiceMailVM.Instance.Items.Count((VoiceMailModel x) => !x.IsDeleted);
					this.UpdateMainCheckStatus(DataManageType.Voicemails);
				}
				catch (Exception ex)
				{
					base.Logger.Info(JsonUtil.ToJson(data));
					base.Logger.Error("Wrap_eventAnalysisVoiceMail", ex);
					throw ex;
				}
				return;
			}));
		}

		/// <summary>
		/// Same per-record flow for Safari history, marshalled synchronously onto the UI thread at
		/// background priority.
		/// </summary>
		public void Wrap_eventAnalysisSafariHistory(object sender, StructSafariHistoryData data)
		{
			App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
			{
				try
				{
					this.countSafariHistory++;
					SafariHistoryModel safariHistoryModel = new SafariHistoryModel(data);
					SafariHistoryVM.Instance.Items.Add(safariHistoryModel);
					SafariHistoryVM.Instance.SafariHistoryFilterList.Add(safariHistoryModel);
					// The history type entry is matched by its numeric DataType, and the count is
					// skipped when no entry matches.
					DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => (int)x.DataType == 33554432);
					if (dataModel != null)
					{
						dataModel.TypeDataCount = this.countSafariHistory;
					}
					SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countSafariHistory;
					SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = SafariHistoryVM.Instance.Items.Count((SafariHistoryModel x) => x.IsDeleted);
					SafariHistoryVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = SafariHistoryVM.Instance.Items.Count((SafariHistoryModel x) => !x.IsDeleted);
					this.UpdateMainCheckStatus(DataManageType.SafariHistory);
				}
				catch (Exception ex)
				{
					base.Logger.Info(JsonUtil.ToJson(data));
					base.Logger.Error("Wrap_eventAnalysisSafariHistory", ex);
					throw ex;
				}
				return;
			}));
		}

		/// <summary>
		/// Same per-record flow for Safari bookmarks.
		/// </summary>
		public void Wrap_eventAnalysisSafariBookmark(object sender, StructSafariBookmarkData data)
		{
			App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
			{
				try
				{
					this.countSafariBookmark++;
					SafariBookmarkModel safariBookmarkModel = new SafariBookmarkModel(data);
					SafariBookmarkVM.Instance.Items.Add(safariBookmarkModel);
					SafariBookmarkVM.Instance.SafariBookmarkFilterList.Add(safariBookmarkModel);
					// This type entry is matched by the BackupOptionType.Bookmarks enum value, not
					// by a raw number.
					DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Bookmarks);
					if (dataModel != null)
					{
						dataModel.TypeDataCount = this.countSafariBookmark;
					}
					SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countSafariBookmark;
					SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = SafariBookmarkVM.Instance.Items.Count((SafariBookmarkModel x) => x.IsDeleted);
					SafariBookmarkVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = SafariBookmarkVM.Instance.Items.Count((SafariBookmarkModel x) => !x.IsDeleted);
					// The check status is refreshed for the Bookmarks type after its counts are
					// current, as in the other handlers.
					this.UpdateMainCheckStatus(DataManageType.Bookmarks);
				}
				catch (Exception ex)
				{
					base.Logger.Info(JsonUtil.ToJson(data));
					base.Logger.Error("Wrap_eventAnalysisSafariBookmark", ex);
					throw ex;
				}
				return;
			}));
		}
	}
}
