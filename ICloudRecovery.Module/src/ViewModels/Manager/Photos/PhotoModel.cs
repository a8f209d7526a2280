/*
 * Wraps one recovered photo record as a selectable, previewable view model. The constructor copies
 * the record's fields and picks a display path: the original file if it exists, else an existing
 * thumbnail, else the original path anyway. It then registers size and duration with AnalysisUtil,
 * adds the size to a shared running total in DataManageVM, and parses the record's date. Duration
 * is later read back from AnalysisUtil by Path, so it depends on that registration.
 */
using AppService.VVM;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using UltDataLibs.DataAnalysis;


namespace ICloudRecovery.Module.ViewModels.Manager.Photos
{
    public class PhotoModel : ViewModelBase , IPreview
    {
        public PhotoModel()
        {
        }

        public PhotoModel(StructPhotoData info)
        {
            Data = info;
            // Any exception here is swallowed, so a bad date string leaves both dates at their
            // defaults; the size has already been added to the total by then.
            try
            {
              
                Thumbnail = info.thumb_file_path;
                if (File.Exists(info.origin_file_path))
                {
                    Path = info.origin_file_path;
                }
                else if (!string.IsNullOrWhiteSpace(info.thumb_file_path) && File.Exists(info.thumb_file_path))
                {
                    Path = info.thumb_file_path;
                }
                else
                {
                    Path = info.origin_file_path;
                }
                FileName = info.name;
                FileSize = info.filesize;
                PreviewImage = File.Exists(info.thumb_file_path) ? info.thumb_file_path : string.Empty;
                
                // Duration is scaled by 1000 before rounding, so 2.5 becomes 2500.
                AnalysisUtil.SetFileSizeAndDuration(Path, FileSize, Convert.ToInt64(Data.duration * 1000));
                // Counted once per constructed model, so building two models from the same record
                // counts its size twice.
                RecoverFromDevice.DataManageVM.Instance._findFileSizeTmp += FileSize;
                if (!string.IsNullOrWhiteSpace(info.date))
                {
                    // Parsed with the invariant culture; the next line drops the time of day so
                    // DateCreated groups by day while DateForSort keeps the full timestamp.
                    DateTime dt = DateTime.Parse(info.date, DateTimeFormatInfo.InvariantInfo);
                    DateCreated = new DateTime(dt.Year, dt.Month, dt.Day);
                    DateForSort = dt;
                }
            }
            catch (Exception)
            {
            }
            // is_deleted equal to 1 decides alone; otherwise tag must equal "deleted" exactly, and
            // tag must be non-null because this runs outside the try.
            IsDeleted = (info.is_deleted == 1 ? true : info.tag.Equals("deleted"));
            if (IsDeleted)
            {
                // Deleted items get the fixed date 2200-01-01 for both created and sort dates,
                // replacing any parsed date.
                DateCreated = new DateTime(2200, 1, 1);
                DateForSort = DateCreated;
            }
        }

        /// <summary>
        /// Creates the save folder if absent, then sets Thumbnail to the record's thumbnail path in
        /// either recovery mode.
        /// </summary>
        private void SetThumbImage(StructPhotoData info)
        {
            string SaveUltDataPath = System.IO.Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Peldabex", "SaveImage");
            if (!Directory.Exists(SaveUltDataPath))
            {
                Directory.CreateDirectory(SaveUltDataPath);
            }
            string SaveImageName = System.IO.Path.Combine(SaveUltDataPath, $"{info.origin_file_id}.jpg");
            string ImagePath = info.thumb_file_path;
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                Thumbnail = ImagePath;

            }
            else
            {
                Thumbnail = ImagePath;
            }

        }

       
        public StructPhotoData Data { get; set; }

        public string Thumbnail { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsDeleted { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateForSort { get; set; }

        public uint AlbumOptions { get; set; } 
        public long Duration { get { return AnalysisUtil.GetDuration(Path); } }
        public string FileName { get; set; } 
        public long FileSize { get; set; }
        public string Path { get; set; } 
        public string PreviewImage { get; set; } 
        public FileType Type { get; set; } 
        /// <summary>
        /// Reads return FileSize; writes made through IPreview are ignored.
        /// </summary>
        long IPreview.FileSize
        {
            get
            {
                return FileSize;
            }

            set
            {
                
            }
        }
    }
}
