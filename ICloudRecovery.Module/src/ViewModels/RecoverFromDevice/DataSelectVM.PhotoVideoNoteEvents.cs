/*
 * Turns analysis callbacks into view-model state for photos, photo videos, videos, music, notes
 * and call recordings. Each handler takes a batch of parsed records, or a single note, and builds
 * display models. It appends them to the matching singleton manager view model, updates the
 * "0"/"1"/"2" filter counts and the data-type total, then calls UpdateMainCheckStatus for that
 * category. Photo and note counts are running fields on this instance, so they grow with every
 * batch. Any failure is logged with the serialized input and thrown again to the caller.
 */
using AppService.VVM;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Service.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Message.iTunesDecrypt;
using CYSAREX.Preview.Enums;
using UltDataLibs.DataAnalysis;
using TS.Foundation.Data.Backup;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
	{
		/// <summary>
		/// Handles one batch of photo records, where is_video 0 marks a still photo and 1 a photo
		/// video. In Backup mode each file is first copied off the device before the counters,
		/// filters and lists are updated.
		/// </summary>
		public void Wrap_eventAnalysisPhoto(object sender, List<StructPhotoData> data, bool isLast = false)
		{
			try
			{
				if (DataRecoveryMode.Backup.Equals(MainViewModel.Instance.DataRecoveryMode))
				{
					foreach (StructPhotoData structPhotoData in data)
					{
						// Edited photos export the mutation file rather than the original. The
						// name then takes the mutation's extension, so name "IMG_1" with mutation
						// path "a/b.jpg" gives "IMG_1.jpg" in the thumbnail's folder.
						bool hasAdjustments = object.Equals(1, structPhotoData.has_adjustments);
						string sourceFileName = hasAdjustments ? structPhotoData.mutation_device_path : structPhotoData.origin_file_path;
						string destFileName = Path.Combine(Path.GetDirectoryName(structPhotoData.thumb_file_path), hasAdjustments ? (structPhotoData.name + Path.GetExtension(structPhotoData.mutation_device_path)) : structPhotoData.name);
						try
						{
							// The returned name replaces the planned one, and it is both the
							// export target and the path checked afterwards.
							destFileName = DiskHelper.GenerateLoadFileName(destFileName, 0);
							int exportResult = AppService.Core.Singleton<ICloudRecovery.Module.Manager.DeviceManager>.GetInstance().ExportFileFromDevice(sourceFileName, destFileName);
							// origin_file_path is repointed to the local copy only when the export
							// returns 0 and the file exists. Otherwise the record keeps its
							// original path.
							if (object.Equals(0, exportResult) && File.Exists(destFileName))
							{
								structPhotoData.origin_file_path = destFileName;
							}
						}
						catch (Exception ex)
						{
							// This catch is per photo, so one failed export is logged and the rest
							// of the batch still gets exported.
							Logger.Info("Photo recover exception: " + ex.Message);
						}
					}
				}
				// Counters accumulate across batches. Records whose is_video is neither 0 nor 1
				// are added to none of the four.
				this.countPhotos += data.Count((StructPhotoData x) => x.is_video == 0);
				this.countPhotosDelete += data.Count((StructPhotoData x) => x.is_video == 0 && x.is_deleted == 1);
				this.countPhotoVideos += data.Count((StructPhotoData x) => x.is_video == 1);
				this.countPhotoVideosDelete += data.Count((StructPhotoData x) => x.is_video == 1 && x.is_deleted == 1);
				// Filter "0" is all items, "1" deleted and "2" not deleted, so 10 photos with 3
				// deleted give 10, 3 and 7. If a filter type is absent, FirstOrDefault yields null
				// and the assignment throws into the outer catch.
				PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countPhotos;
				PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = this.countPhotosDelete;
				PhotoManagerVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = this.countPhotos - this.countPhotosDelete;
				PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countPhotoVideos;
				PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = this.countPhotoVideosDelete;
				PhotoVideoManageVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = this.countPhotoVideos - this.countPhotoVideosDelete;
				if (iCloudListVM.Instance.IsScanLocalFile)
				{
					this.DealWithPhotos(data);
				}
				else
				{
					this.DealWithPhotos(data);
				}
				// Check status is refreshed only for the kinds actually present in this batch.
				if (data.Count((StructPhotoData x) => x.is_video == 0) > 0)
				{
					this.UpdateMainCheckStatus(DataManageType.Photos);
				}
				if (data.Count((StructPhotoData x) => x.is_video == 1) > 0)
				{
					this.UpdateMainCheckStatus(DataManageType.PhotoVideo);
				}
			}
			catch (Exception ex)
			{
				// The whole batch is serialized to the log before the exception is recorded and
				// rethrown.
				Logger.Info(JsonUtil.ToJson(data));
				Logger.Error("Wrap_eventAnalysisPhoto", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Adds a batch's photos and photo videos to both managers' lists and copies the running
		/// counters into the data-type totals. It therefore relies on the caller having updated
		/// countPhotos and countPhotoVideos first.
		/// </summary>
		private void DealWithPhotos(IEnumerable<StructPhotoData> photos)
		{
			DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.Photos);
			DataModel dataModel2 = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.PhotoVideo);
			// This query is deferred, so each AddRange below enumerates it again and builds its
			// own PhotoModel instances from the same records.
			IEnumerable<PhotoModel> enumerable = from x in photos
			where object.Equals(0, x.is_video)
			select new PhotoModel(x);
			PhotoManagerVM.Instance.Photos.AddRange(enumerable, -1);
			PhotoManagerVM.Instance.ListPhotoFileter.AddRange(enumerable);
			IEnumerable<PhotoModel> enumerable2 = from x in photos
			where object.Equals(1, x.is_video)
			select new PhotoModel(x);
			PhotoVideoManageVM.Instance.VideosPhotos.AddRange(enumerable2, -1);
			PhotoVideoManageVM.Instance.ListPhotoVideoFileter.AddRange(enumerable2);
			// Records with any other is_video value go into neither list; only their count and
			// distinct values are written to the console.
			IEnumerable<StructPhotoData> enumerable3 = from x in photos
			where x.is_video != 0 && x.is_video != 1
			select x;
			Console.WriteLine($"DealWithPhotos:{enumerable3.Count()},is_video:{string.Join(",", enumerable3.Select((StructPhotoData x) => x.is_video).Distinct())}");
			// Either data-type entry may be missing, and then only that total is skipped.
			if (dataModel != null)
			{
				dataModel.TypeDataCount = countPhotos;
			}
			if (dataModel2 != null)
			{
				dataModel2.TypeDataCount = countPhotoVideos;
			}
			PhotoManagerVM.Instance.UpdateGroupInfo();
			PhotoVideoManageVM.Instance.UpdateGroupInfo();
			// Both managers are flagged complete after every batch, not only after the last one.
			PhotoManagerVM.Instance.IsAnalysisCompleted = true;
			PhotoVideoManageVM.Instance.IsAnalysisCompleted = true;
		}

		/// <summary>
		/// Turns a batch into video entries, but only when video export is enabled and a Videos
		/// data type exists. Otherwise the batch is dropped silently.
		/// </summary>
		public void Wrap_eventAnalysisVideos(object sender, List<StructPhotoData> data, bool isLast)
		{
			try
			{
				if (!m_bHaveExportTvVideos)
				{
					return;
				}
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => object.Equals(DataManageType.Videos, x.SwitchType));
				if (dataModel == null)
				{
					return;
				}
				List<ICloudRecovery.Module.ViewModels.Manager.Videos.VideoInfo> list = new List<ICloudRecovery.Module.ViewModels.Manager.Videos.VideoInfo>();
				foreach (StructPhotoData structPhotoData in data)
				{
					// FileName joins name and origin_file_id directly. The preview image is
					// obtained from the file path and id at this point, once per record.
					list.Add(new ICloudRecovery.Module.ViewModels.Manager.Videos.VideoInfo
					{
						Path = structPhotoData.origin_file_path,
						FileName = structPhotoData.name + structPhotoData.origin_file_id,
						FileSize = structPhotoData.filesize,
						PreviewImage = DeviceProcessor.Utils.AnalysisUtil.GetVideoImage(structPhotoData.origin_file_path, structPhotoData.origin_file_id, true),
						Type = FileType.Video,
						Duration = structPhotoData.duration
					});
				}
				VideoManagerVM.Instance.VideoList.AddRange(list);
				VideoManagerVM.Instance.Videos.AddRange(list, -1);
				// Unlike the photo path, the total comes from the list's current size, so it has
				// no separate counter to keep in step.
				dataModel.TypeDataCount = VideoManagerVM.Instance.VideoList.Count;
				// Filter counts are recomputed over the whole list after each batch. Filter types
				// other than "0", "1" and "2" are left unchanged.
				foreach (FilterModel filterModel in VideoManagerVM.Instance.FiltersItems)
				{
					switch (filterModel.FilterType)
					{
					case "0":
						filterModel.FilterCount = VideoManagerVM.Instance.VideoList.Count;
						break;
					case "1":
						filterModel.FilterCount = VideoManagerVM.Instance.VideoList.Count((ICloudRecovery.Module.ViewModels.Manager.Videos.VideoInfo x) => x.IsDeleted);
						break;
					case "2":
						filterModel.FilterCount = VideoManagerVM.Instance.VideoList.Count((ICloudRecovery.Module.ViewModels.Manager.Videos.VideoInfo x) => !x.IsDeleted);
						break;
					}
				}
				this.UpdateMainCheckStatus(DataManageType.Videos);
			}
			catch (Exception ex)
			{
				Logger.Info(JsonUtil.ToJson(data));
				Logger.Error("Wrap_eventAnalysisVideos", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Mirrors the video handler for audio records and is gated by the music export flag.
		/// Album, artist and duration are copied straight across, and origin_file_id is stored as
		/// Ext as well as suffixed to FileName.
		/// </summary>
		public void Wrap_eventAnalysisMusic(object sender, List<StructPhotoData> data, bool isLast)
		{
			try
			{
				if (!m_bHaveExportMusic)
				{
					return;
				}
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => object.Equals(DataManageType.Music, x.SwitchType));
				if (dataModel == null)
				{
					return;
				}
				List<MusicInfo> list = new List<MusicInfo>();
				foreach (StructPhotoData structPhotoData in data)
				{
					list.Add(new MusicInfo
					{
						Path = structPhotoData.origin_file_path,
						FileName = structPhotoData.name + structPhotoData.origin_file_id,
						FileSize = structPhotoData.filesize,
						Type = FileType.Audio,
						Duration = structPhotoData.duration,
						Album = structPhotoData.Album,
						Artist = structPhotoData.Artist,
						Ext = structPhotoData.origin_file_id
					});
				}
				MusicManagerVM.Instance.MusicList.AddRange(list);
				MusicManagerVM.Instance.Musics.AddRange(list, -1);
				// Totals and filters come from the full MusicList after appending, so repeated
				// batches stay consistent without a counter.
				dataModel.TypeDataCount = MusicManagerVM.Instance.MusicList.Count;
				foreach (FilterModel filterModel in MusicManagerVM.Instance.FiltersItems)
				{
					switch (filterModel.FilterType)
					{
					case "0":
						filterModel.FilterCount = MusicManagerVM.Instance.MusicList.Count;
						break;
					case "1":
						filterModel.FilterCount = MusicManagerVM.Instance.MusicList.Count((MusicInfo x) => x.IsDeleted);
						break;
					case "2":
						filterModel.FilterCount = MusicManagerVM.Instance.MusicList.Count((MusicInfo x) => !x.IsDeleted);
						break;
					}
				}
				this.UpdateMainCheckStatus(DataManageType.Music);
			}
			catch (Exception ex)
			{
				Logger.Info(JsonUtil.ToJson(data));
				Logger.Error("Wrap_eventAnalysisMusic", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Handles one note per call and does nothing when no Notes data type is present.
		/// </summary>
		public void Wrap_eventAnalysisNote(object sender, StructNoteData data)
		{
			try
			{
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => object.Equals(DataManageType.Notes, x.SwitchType));
				if (dataModel == null)
				{
					return;
				}
				// countNotes drives the total and the "0" filter. The deleted and not-deleted
				// counts instead rescan every item in Items on each call.
				this.countNotes++;
				NoteModel item = new NoteModel(data);
				NoteVM.Instance.Items.Add(item);
				NoteVM.Instance.NoteFilterList.Add(item);
				dataModel.TypeDataCount = this.countNotes;
				NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countNotes;
				NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = NoteVM.Instance.Items.Count((NoteModel x) => x.IsDeleted);
				NoteVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = NoteVM.Instance.Items.Count((NoteModel x) => !x.IsDeleted);
				this.UpdateMainCheckStatus(DataManageType.Notes);
			}
			catch (Exception ex)
			{
				Logger.Info(JsonUtil.ToJson(data));
				Logger.Error("Wrap_eventAnalysisNote", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Call recordings reuse the note model and counting scheme, but they use their own counter
		/// and view model.
		/// </summary>
		internal void Wrap_eventAnalysisCallRecording(object sender, StructNoteData data)
		{
			try
			{
				DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => object.Equals(DataManageType.CallRecording, x.SwitchType));
				if (dataModel == null)
				{
					return;
				}
				this.countCallRecording++;
				NoteModel noteModel = new NoteModel(data);
				// The title becomes the first item text that is not empty. If no item has such
				// text, the title NoteModel built from the data stays.
				string text = data.items.FirstOrDefault((StructNoteItem x) => !string.IsNullOrEmpty(x.additional_indexable_text))?.additional_indexable_text;
				if (!string.IsNullOrEmpty(text))
				{
					noteModel.Title = text;
				}
				CallRecordingVM.Instance.Items.Add(noteModel);
				CallRecordingVM.Instance.NoteFilterList.Add(noteModel);
				// The total comes from countCallRecording, which is incremented before the model
				// is added, so a failure after the increment leaves the counter one ahead of the
				// list.
				dataModel.TypeDataCount = this.countCallRecording;
				CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = this.countCallRecording;
				CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CallRecordingVM.Instance.Items.Count((NoteModel x) => x.IsDeleted);
				CallRecordingVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CallRecordingVM.Instance.Items.Count((NoteModel x) => !x.IsDeleted);
				this.UpdateMainCheckStatus(DataManageType.CallRecording);
			}
			catch (Exception ex)
			{
				Logger.Info(JsonUtil.ToJson(data));
				Logger.Error("Wrap_eventAnalysisCallRecording", ex);
				throw ex;
			}
		}
	}
}
