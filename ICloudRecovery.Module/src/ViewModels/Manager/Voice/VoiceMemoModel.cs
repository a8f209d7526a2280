/*
 * Wraps one recovered voice memo record as a selectable, previewable list item. As with the
 * voicemail wrapper, the constructor stores the record immediately. It defers name, duration, date
 * and size parsing to the UI dispatcher and then adds the final SortSize to DataManageVM's running
 * total. IsDeleted and SortStr are set synchronously from the record's tag.
 */
using AppService.VVM;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Windows;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Voice
{
	public class VoiceMemoModel : ViewModelBase, IPreview
	{
		private bool _isSelected;

		public StructVoiceMemoData Data { get; set; }

		public bool IsDeleted { get; set; }

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				_isSelected = value;
				base.RaisePropertyChanged("IsSelected");
			}
		}

		public string SortStr { get; set; }

		public string Name { get; set; }

		public string Duration { get; set; }

		public DateTime DateTime { get; set; }

		public string Size { get; set; }

		public long SortSize { get; set; }

		public string Path
		{
			get
			{
				return Data?.media_backup;
			}
			set
			{
			}
		}

		public string FileName
		{
			get
			{
				return Data?.media_path;
			}
			set
			{
			}
		}
		
		public long FileSize 
        { 
			get => SortSize;
			set
			{
			}
		}

        public string PreviewImage { get; set; }

        public CYSAREX.Preview.Enums.FileType Type { get; set; } = CYSAREX.Preview.Enums.FileType.Audio;

        public VoiceMemoModel(StructVoiceMemoData data)
		{
			Data = data;
			App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate
			{
				string extension = System.IO.Path.GetExtension(data.media_path);
				// The display name is the label plus the media file's extension. For example,
				// label "Memo" and media_path "x.m4a" give "Memo.m4a".
				Name = data.label + extension;
				try
				{
					// The duration string goes through double so fractional seconds are accepted.
					// Convert.ToInt32 rounds to the nearest even number, so "12.5" becomes 12 and
					// "13.5" becomes 14. A failure here also skips the date parse below.
					int number = Convert.ToInt32(Convert.ToDouble(data.duration));
					Duration = TimeHelper.NumberToDuration(number);
					// TimeHelper first turns the timestamp into a string, which is then parsed
					// with the current culture.
					DateTime = DateTime.Parse(TimeHelper.TimeStampToDatetimeStr(data.datetime));
				}
				catch (Exception)
				{
					Logger.Info(data.datetime ?? "");
				}
				// When filesize is not positive and the backup file is missing, SortSize stays 0,
				// so that item adds nothing to the running total.
				if (data.filesize > 0)
				{
					StorageConverterHelper storageConverterHelper = new StorageConverterHelper();
					Size = storageConverterHelper.FromSizeToStorage((ulong)data.filesize);
					SortSize = (long)data.filesize;
				}
				else if (data.media_backup.Length > 0 && System.IO.File.Exists(data.media_backup))
				{
					Size = FileSizeHelper.GetFileSize(data.media_backup);
					SortSize = FileSizeHelper.GetSortSize(data.media_backup);
				}
				else
				{
					DeviceProcessor.Utils.LogUtil.Info("文件大小小于等于0，且文件路径不存在：" + data.media_backup);
				}
				DataManageVM.Instance._findFileSizeTmp += SortSize;
			}));
			IsDeleted = data.tag == "deleted";
			// Deleted items get "a" and others get "b", so an ascending sort on SortStr lists
			// deleted memos first.
			SortStr = ((data.tag == "deleted") ? "a" : "b");
		}
	}
}
