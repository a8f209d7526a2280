/*
 * Wraps an app photo StructMediaData record as an IPreview item whose preview is a ready-made jpg
 * thumbnail. The thumbnail root depends on recovery mode: for iCloud it is the selected item's
 * BackupPath when scanning local files, otherwise the download item's BackupPath; other modes use
 * the save path. Unlike the other attachment models, Info is always built fresh around the
 * thumbnail instead of being read from the record database. Nearly all of the work sits inside the
 * try, so a failure leaves size, thumbnail and Info unset and only fills in the extension.
 */
using System;
using System.IO;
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
    public class AttachPhotoModel : ViewModelBase, CYSAREX.Preview.Interfaces.IPreview
    {

        public AttachPhotoModel(StructMediaData data)
        {
            Data = data;
            FileName = data.relative_path.Substring(data.relative_path.LastIndexOf('/') + 1);
            Path = data.backup_path;
            try
            {
                FileExtention = System.IO.Path.GetExtension(data.relative_path);
                string rootPath = string.Empty;
                // In iCloud mode with neither a local scan nor a download item, rootPath stays
                // empty and the thumbnail path becomes relative.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    if (iCloudListVM.Instance.IsScanLocalFile)
                        rootPath = iCloudListVM.Instance.SelectedItem.BackupPath;
                    else if (iCloudListVM.Instance.DownLoadItem != null)
                        rootPath = iCloudListVM.Instance.DownLoadItem.BackupPath;
                }
                else
                    rootPath = ICR_DiskSpaceHelper.GetUltdataSavePath();

                // Size uses the file on disk when present, otherwise the record's file_size, and
                // is added to the shared running total.
                SortSize = File.Exists(data.backup_path) ? FileSizeHelper.GetSortSize(data.backup_path) : data.file_size;
                FileSize = FileSizeHelper.GetFileSize(SortSize);
                DataManageVM.Instance._findFileSizeTmp += SortSize;
                var imgPath = string.Empty;
                var fileName = System.IO.Path.GetFileNameWithoutExtension(data.backup_path);
                // The thumbnail is expected as "<backup file name without extension>.jpg" under
                // "Peldabex/AttPhotoPath"; for example "abc.heic" maps to "abc.jpg".
                imgPath = System.IO.Path.Combine(rootPath, "Peldabex", "AttPhotoPath", fileName + ".jpg");
                // When no thumbnail exists, ImgSource is empty, and Info's Url and Path are empty
                // too.
                ImgSource = File.Exists(imgPath) ? imgPath : string.Empty;
                _info = new InsFileInfo(MediaType.Image)
                {
                    Url = ImgSource,
                    Path = ImgSource,
                    Status = DownloadFileStatus.DownloadSuccess,
                };
            }
            catch (Exception ex)
            {
                // With no '.', LastIndexOf returns -1 and the extension is left empty.
                var s = data.relative_path.LastIndexOf('.');
                FileExtention = s == -1 ? string.Empty : data.relative_path.Substring(s);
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

        /// <summary>
        /// 文件大小，UI展示用
        /// </summary>
        public string FileSize
        {
            get; set;
        }

        public string FileName { get; set; }

        /// <summary>
        /// 文件大小，排序使用
        /// </summary>
        public long SortSize
        { get; set; }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string FileExtention { get; set; }

        private InsFileInfo _info;

        public InsFileInfo Info
        {
            get { return _info; }
            set
            {
                if (_info == value) return;
                _info = value;
                this.RaisePropertyChanged("Info");
            }
        }
        public string Path { get; set; }

        public string PreviewImage { get; set; }

        /// <summary>
        /// Unlike the other attachment models, Type has no initializer here, so it holds the enum's
        /// default unless set elsewhere.
        /// </summary>
        public CYSAREX.Preview.Enums.FileType Type { get; set; }

        /// <summary>
        /// IPreview reads the numeric SortSize, and writes through the interface are ignored.
        /// </summary>
        long CYSAREX.Preview.Interfaces.IPreview.FileSize { get => this.SortSize; set { } }
    }
}
