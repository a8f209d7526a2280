/*
 * Wraps one recovered voicemail record as a selectable, previewable list item. The constructor
 * stores the raw record at once. It queues the parsing of sender, date, size and duration on the
 * UI dispatcher, so those properties keep their defaults until the dispatcher runs that delegate.
 * Each parsed size is also added to the shared running total in DataManageVM.
 */
using AppService.VVM;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Globalization;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Voice
{
	public class VoiceMailModel : ViewModelBase, CYSAREX.Preview.Interfaces.IPreview
	{
		private bool _isSelected;

		public StructVoiceMailData Data { get; set; }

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

		public string Sender { get; set; }

		public DateTime DateTime { get; set; }

		public string Duration { get; set; }

		public long SortSize { get; set; }

		/// <summary>
		/// Path and FileName read through to Data and return null while Data is null. Assigning to
		/// them has no effect.
		/// </summary>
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
				return Data?.sender;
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

		public VoiceMailModel(StructVoiceMailData data)
		{
			Data = data;
			App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate
			{
				Sender = data.sender;
				try
				{
					// Parsed with the invariant culture. If this or the size lookup throws,
					// SortSize stays 0 and nothing is added to the total.
					DateTime = DateTime.Parse(data.datetime, DateTimeFormatInfo.InvariantInfo);
					SortSize = FileSizeHelper.GetSortSize(data.media_backup);
					DataManageVM.Instance._findFileSizeTmp += SortSize;
				}
				catch (Exception)
				{
				}
				// Outside the try block; a non-numeric or null duration leaves Duration unset.
				int durationValue;
				if (int.TryParse(data.duration, out durationValue))
				{
					Duration = TimeHelper.NumberToDuration(durationValue);
				}
			}));
			// Set synchronously. Voicemail items are never flagged as deleted.
			IsDeleted = false;
		}
	}
}
