/*
 * Three IPreview item wrappers, for app audio, documents and other documents, each built from a
 * StructMediaData record. Each constructor takes the name and extension from relative_path and the
 * size from the backup file on disk, or from the record's file_size when the file is absent. It
 * adds that size to DataManageVM.Instance._findFileSizeTmp. It then looks up a stored InsFileInfo
 * by backup_path and builds one marked DownloadSuccess when none exists. Because the running total
 * grows on every construction, building an item twice counts its size twice.
 */
using System;
using System.IO;
using System.Linq;
using AppService.VVM;
using DeviceProcessor.Enums.Interlayers;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Manager.Attachments;
using CYSAREX.Preview.Enums;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    /// <summary>
    /// Audio attachment item. Its Info falls back to a MediaType.Audio record pointing at the
    /// backup file.
    /// </summary>
    public class AttachAudioModel : ViewModelBase, CYSAREX.Preview.Interfaces.IPreview
    {
        public FileType Type { get; set; } = FileType.Audio;
        public AttachAudioModel(StructMediaData data)
        {
            Data = data;
            Path = data.backup_path;
            // Takes the text after the last '/': "a/b/song.m4a" gives "song.m4a". With no '/',
            // LastIndexOf returns -1, so the whole path is kept.
            FileName = data.relative_path.Substring(data.relative_path.LastIndexOf('/') + 1);
            try
            {
                // GetExtension keeps the dot, so "song.m4a" gives ".m4a". The catch only runs if
                // this call throws.
                FileExtention = System.IO.Path.GetExtension(data.relative_path);
            }
            catch (Exception ex)
            {
                var s = data.relative_path.LastIndexOf('.');
                // When the path has no '.', LastIndexOf returns -1 and the extension is left
                // empty.
                FileExtention = s >= 0 ? data.relative_path.Substring(s) : string.Empty;
            }

            // A file present on disk wins over the recorded file_size, so the shown size follows
            // what was actually written to backup_path.
            SortSize = File.Exists(data.backup_path) ? FileSizeHelper.GetSortSize(data.backup_path) : data.file_size;
            FileSize = FileSizeHelper.GetFileSize(SortSize);
            // Adds to a running total kept on the shared DataManageVM instance; nothing here
            // subtracts it again.
            DataManageVM.Instance._findFileSizeTmp += SortSize;

            // A record found by backup path replaces the path-derived FileName with its stored
            // name.
            _info = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(data.backup_path);
            if (_info == null)
            {
                // With no stored record, the item points Url and Path at the backup file and marks
                // it as already downloaded.
                _info = new InsFileInfo(MediaType.Audio)
                {
                    Url = data.backup_path,
                    Path = data.backup_path,
                    Status = DownloadFileStatus.DownloadSuccess,
                };
            }
            else
            {
                FileName = _info.FileName;
            }
        }

        /// <summary>
        /// 数据
        /// </summary>
        public StructMediaData Data
        {
            get; set;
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

        /// <summary>
        /// 文件大小，UI展示用
        /// </summary>
        public string FileSize
        {
            get; set;
        }

        public long SortSize
        { get; set; }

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
        /// IPreview reads the numeric SortSize in bytes, and writes through the interface are
        /// ignored. The string FileSize stays display-only.
        /// </summary>
        long CYSAREX.Preview.Interfaces.IPreview.FileSize { get => this.SortSize; set { } }
    }

    /// <summary>
    /// Document attachment item. It is built the same way as AttachAudioModel but uses
    /// ViewModelBaseOld and a MediaType.Document fallback record.
    /// </summary>
    public class AttachDocumentModel : ViewModelBaseOld, CYSAREX.Preview.Interfaces.IPreview
    {
        public FileType Type { get; set; } = FileType.Document;
        public AttachDocumentModel(StructMediaData data)
        {
            Data = data;
            this.Path = data.backup_path;
            FileName = data.relative_path.Substring(data.relative_path.LastIndexOf('/') + 1);
            try
            {
                FileExtention = System.IO.Path.GetExtension(data.relative_path);
            }
            catch (Exception ex)
            {
                // Fallback extraction gives the same result as the audio version: the text from
                // the last '.', or empty when there is none.
                var s = data.relative_path.Contains(".")
                    ? data.relative_path.Substring(data.relative_path.LastIndexOf("."))
                    : string.Empty;
                FileExtention = s;
            }

            SortSize = File.Exists(data.backup_path) ? FileSizeHelper.GetSortSize(data.backup_path) : data.file_size;
            FileSize = FileSizeHelper.GetFileSize(SortSize);
            DataManageVM.Instance._findFileSizeTmp += SortSize;

            _info = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(data.backup_path);
            if (_info == null)
            {
                _info = new InsFileInfo(MediaType.Document)
                {
                    Url = data.backup_path,
                    Path = data.backup_path,
                    Status = DownloadFileStatus.DownloadSuccess,
                };
            }
            else
            {
                FileName = _info.FileName;
            }

        }

        /// <summary>
        /// 数据
        /// </summary>
        public StructMediaData Data
        {
            get; set;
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

        /// <summary>
        /// 文件大小，UI展示用
        /// </summary>
        public string FileSize
        {
            get; set;
        }
        public long SortSize
        { get; set; }

        private InsFileInfo _info;

        public InsFileInfo Info
        {
            get { return _info; }
            set
            {
                if (_info == value) return;
                _info = value;
                RaisePropertyChanged("Info");
            }
        }
        public string Path { get; set; }

        public string PreviewImage { get; set; }

        long CYSAREX.Preview.Interfaces.IPreview.FileSize { get => this.SortSize; set { } }
    }

    /// <summary>
    /// Second document item type. Its construction matches AttachDocumentModel, including the
    /// MediaType.Document fallback record.
    /// </summary>
    public class AttachOtherDocModel : ViewModelBaseOld, CYSAREX.Preview.Interfaces.IPreview
    {
        public FileType Type { get; set; } = FileType.Document;

        public AttachOtherDocModel(StructMediaData data)
        {
            Data = data;
            this.Path = data.backup_path;
            FileName = data.relative_path.Substring(data.relative_path.LastIndexOf('/') + 1);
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

            SortSize = File.Exists(data.backup_path) ? FileSizeHelper.GetSortSize(data.backup_path) : data.file_size;
            FileSize = FileSizeHelper.GetFileSize(SortSize);
            DataManageVM.Instance._findFileSizeTmp += SortSize;
            // The lookup happens after the size is added to the shared total, so the total counts
            // the item whether or not a record exists.
            _info = SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(data.backup_path);
            if (_info == null)
            {
                _info = new InsFileInfo(MediaType.Document)
                {
                    Url = data.backup_path,
                    Path = data.backup_path,
                    Status = DownloadFileStatus.DownloadSuccess,
                };
            }
            else
            {
                FileName = _info.FileName;
            }
        }


        /// <summary>
        /// 数据
        /// </summary>
        public StructMediaData Data
        {
            get; set;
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

        /// <summary>
        /// 文件大小，UI展示用
        /// </summary>
        public string FileSize
        {
            get; set;
        }
        public long SortSize
        { get; set; }

        private InsFileInfo _info;

        public InsFileInfo Info
        {
            get { return _info; }
            set
            {
                if (_info == value) return;
                _info = value;
                RaisePropertyChanged("Info");
            }
        }
        public string Path { get; set; }

        public string PreviewImage { get; set; }

        long CYSAREX.Preview.Interfaces.IPreview.FileSize { get => this.SortSize; set { } }
    }
}
