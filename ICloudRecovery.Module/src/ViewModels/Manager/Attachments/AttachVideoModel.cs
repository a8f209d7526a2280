/*
 * Wraps an app video StructMediaData record as an IPreview item. It takes the name and extension
 * from relative_path and the size from the backup file or the recorded file_size, adding that size
 * to the shared DataManageVM total. The thumbnail comes from AnalysisUtil.GetVideoImage on the
 * backup path and is used for ImgSource, PreviewImage and the fallback record's VideoImage. A
 * stored InsFileInfo found by backup path takes precedence, and Duration is asked of AnalysisUtil
 * on every read instead of being stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppService.VVM;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Manager.Attachments;
using CYSAREX.Preview.Enums;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class AttachVideoModel : ViewModelBase, CYSAREX.Preview.Interfaces.IPreview
    {
        public FileType Type { get; set; }=FileType.Video;
        public AttachVideoModel(StructMediaData data)
        {
            Data = data;
            // Takes the text after the last '/'; a path without '/' is kept whole.
            FileName = data.relative_path.Substring(data.relative_path.LastIndexOf('/') + 1);
            Path = data.backup_path;
            try
            {
                FileExtention = System.IO.Path.GetExtension(data.relative_path);
            }
            catch (Exception ex)
            {
                var s = data.relative_path.LastIndexOf('.');
                // When the path has no '.', LastIndexOf returns -1 and the extension is left
                // empty.
                FileExtention = s >= 0 ? data.relative_path.Substring(s) : string.Empty;
            }

            // A file present on disk wins over the recorded size, and every construction adds this
            // size to the running total.
            SortSize = File.Exists(data.backup_path) ? FileSizeHelper.GetSortSize(data.backup_path) : data.file_size;
            FileSize = FileSizeHelper.GetFileSize(SortSize);
            DataManageVM.Instance._findFileSizeTmp += SortSize;
            string rootPath = string.Empty;
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                if (iCloudListVM.Instance.IsScanLocalFile)
                    rootPath = iCloudListVM.Instance.SelectedItem.BackupPath;
                else if (iCloudListVM.Instance.DownLoadItem != null)
                    rootPath = iCloudListVM.Instance.DownLoadItem.BackupPath;
            }
            else
                rootPath = ICR_DiskSpaceHelper.GetUltdataSavePath();

            // The thumbnail is taken from the video at the backup path. The same value becomes
            // PreviewImage and, when no record exists, the new record's VideoImage.
            ImgSource = AnalysisUtil.GetVideoImage(Path);
            PreviewImage = ImgSource;

            // A found record is used as it is; only its FileName is copied onto this item.
            _info = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(data.backup_path);
            if (_info == null)
            {
                _info = new InsFileInfo(MediaType.Video)
                {
                    Url = data.backup_path,
                    Path = data.backup_path,
                    Status = DownloadFileStatus.DownloadSuccess,
                    VideoImage = ImgSource
                };
            }
            else
            {
                FileName = _info.FileName;
            }
        }

        /// <summary>
        /// 时长
        /// </summary>
        public long Duration
        {
            get
            {
                return AnalysisUtil.GetDuration(this.Path);
            }
        }

        /// <summary>
        /// 数据
        /// </summary>
        public StructMediaData Data
        {
            get; set;
        }

        private string _imgSource;
        /// <summary>
        /// 预览图源
        /// </summary>
        public string ImgSource
        {
            get
            {
                return _imgSource;
            }
            set
            {
                _imgSource = value;
                RaisePropertyChanged("ImgSource");
            }
        }

        private bool _isSelected;
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string FileName { get; set; }

        public string FileExtention { get; set; }

        public long SortSize { get; set; }
        /// <summary>
        /// 文件大小，UI展示用
        /// </summary>
        public string FileSize { get; set; }

        private InsFileInfo _info;

        public InsFileInfo Info
        {
            get { return _info; }
            set
            {
                // Assigning the same reference again raises no change notification.
                if (_info == value) return;
                _info = value;
                this.RaisePropertyChanged("Info");
            }
        }
        public string Path { get; set; }

        public string PreviewImage { get; set; }

        /// <summary>
        /// IPreview reads the numeric SortSize, and writes through the interface are ignored.
        /// </summary>
        long CYSAREX.Preview.Interfaces.IPreview.FileSize { get => this.SortSize; set { } }
    }
}
