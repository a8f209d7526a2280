/*
 * Holds the model for files and folders found during an iCloud disk scan, plus the wrappers used
 * to bind and serialize them. DiskBase carries the common file facts and change-notifying UI
 * flags. DiskFile adds protobuf field numbers, a compressed source path and preview data. Its
 * UpdatePreview must run before the preview members Path, FileSize, Type and PreviewImage reflect
 * the file. DiskDataWrapper groups DiskFile entries under a uuid for serialization.
 * DiskBaseWrapper pairs one DiskBase with scan, search and visibility flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using ProtoBuf;
using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Binds one DiskBase to three flags. Scan and search selection raise change notifications only
    /// when the value actually changes.
    /// </summary>
    public class DiskBaseWrapper : TS.MvvmLight.BindBase
    {
        private DiskBase _diskData;
        private bool _isScanSelected;
        private bool _isSearchSelected;
        /// <summary>
        /// Stored as a long so that Interlocked.Read and Interlocked.Exchange can be used on it; 1
        /// means visible and 0 means hidden.
        /// </summary>
        private long _isVisiable;

        public DiskBase DiskData
        {
            get
            {
                return _diskData;
            }
            set
            {
                if (_diskData != value)
                {
                    _diskData = value;
                    RaisePropertyChanged("DiskData");
                }
            }
        }

        public bool IsScanSelected
        {
            get
            {
                return _isScanSelected;
            }
            set
            {
                if (_isScanSelected != value)
                {
                    _isScanSelected = value;
                    RaisePropertyChanged("IsScanSelected");
                }
            }
        }

        public bool IsSearchSelected
        {
            get
            {
                return _isSearchSelected;
            }
            set
            {
                if (_isSearchSelected != value)
                {
                    _isSearchSelected = value;
                    RaisePropertyChanged("IsSearchSelected");
                }
            }
        }

        /// <summary>
        /// Reads and writes are atomic, so the value can be set from any thread. Unlike the other
        /// properties it raises no change notification, so bound views are not told when it flips.
        /// </summary>
        public bool IsVisiable
        {
            get
            {
                return Interlocked.Read(ref _isVisiable) == 1;
            }
            set
            {
                Interlocked.Exchange(ref _isVisiable, value ? 1L : 0L);
            }
        }
    }

    /// <summary>
    /// No member of this base class carries a ProtoMember attribute. Only the values that
    /// subclasses re-declare or override with field numbers take part in protobuf serialization.
    /// </summary>
    [ProtoContract]
    public abstract class DiskBase : SelectedBindBase
    {
        #region 私有字段
        protected string _fileName;
        private FileDecode _fileDecode;
        private int _downloadStatus;
        private uint _count;
        #endregion

        #region 属性
        /// <summary>
        /// id 用作临时标识
        /// </summary>
        public int Id { get; private set; }

        public int ParentId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public virtual string FullPath { get; set; }

        public FolderType FolderType { get; set; }

        public ICloudCategoryType CategoryType { get; set; }

        public string MountPoint { get; set; }
        
        /// <summary>
        /// 文件后缀
        /// </summary>
        public string Extension
        {
            get
            {
                // Recomputed from the file name on every read and lowercased, so comparisons
                // against extensions are case-insensitive.
                return ICR_PathHelper.GetExtension(_fileName).ToLowerInvariant();
            }
        }
        public virtual ulong? Size { get; set; }

        public virtual long? Create_time { get; set; }
        
        public virtual long? Modify_time { get; set; }

        public bool IsFolder { get; set; }

        /// <summary>
        /// A three-state check value (true, false or null) that starts as false and notifies only
        /// on a real change.
        /// </summary>
        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// 解密标志
        /// </summary>
        public FileDecode FileDecode
        {
            get
            {
                return _fileDecode;
            }
            set
            {
                if (_fileDecode != value)
                {
                    _fileDecode = value;
                    RaisePropertyChanged("FileDecode");
                }
            }
        }

        public int DownloadStatus
        {
            get
            {
                return _downloadStatus;
            }
            set
            {
                if (_downloadStatus != value)
                {
                    _downloadStatus = value;
                    RaisePropertyChanged("DownloadStatus");
                }
            }
        }

        public string Key { get; set; }

        public string TagName { get; set; }

        public string ThumbnailUrl { get; set; }

        public bool IsExist { get; set; }

        public uint Count
        {
            get
            {
                return _count;
            }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    RaisePropertyChanged("Count");
                }
            }
        }

        #endregion

        /// <summary>
        /// The only way to assign Id from outside, because its setter is private.
        /// </summary>
        public void SetId(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Serializes one group of DiskFile entries under field numbers 6 and 7, with the uuid beside
    /// the list.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(8, typeof(DiskFile))]
    public class DiskDataWrapper
    {
        [ProtoMember(6)]
        public string Uuid { get; set; }

        [ProtoMember(7)]
        public List<DiskFile> File_list { get; set; }
    }

    /// <summary>
    /// Adds the protobuf-mapped fields and the preview state on top of DiskBase. Field numbers 1 to
    /// 14 here must stay stable for previously serialized data to read back correctly.
    /// </summary>
    [ProtoContract]
    public class DiskFile : DiskBase, CYSAREX.Preview.Interfaces.IPreview
    {
        /// <summary>
        /// The id of the folder that holds the file: its key in ICloudDataHelper.TypeFolderDic.
        /// </summary>
        public int ParentTypeId { get; set; }

        /// <summary>
        /// FixedSize makes protobuf write this value in a fixed-width encoding instead of a varint.
        /// </summary>
        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public FileScanType ScanType { get; set; }

        /// <summary>
        /// 缩略图地址
        /// </summary>
        [ProtoMember(2)]
        public new string ThumbnailUrl { get; set; }

        /// <summary>
        /// This and the other `new` properties hide the base members rather than override them. A
        /// value set through a DiskBase-typed reference lands in the base property, is not
        /// serialized, and is not seen when read through DiskFile.
        /// </summary>
        [ProtoMember(3)]
        public new bool IsExist { get; set; }

        //解密之后的源文件包含泄密容器的路径
        [ProtoMember(6)]
        public string TempFullPath { get; set; }
        //原路径的索引
        private int _sourcePathIndex;
        //原路径的父路径
        private string _sourceName;
        //原路径,只存子目录结构
        [ProtoMember(7)]
        public string SourcePath
        {
            get
            {
                // The full path is not stored. It is rebuilt on every read from the saved parent
                // name and the index returned by the setter.
                return ICloudDataHelper.UnCompressSourcePath(_sourceName, _sourcePathIndex);
            }
            set
            {
                // Hands the path to ICloudDataHelper, which returns an index and the parent name.
                // Only those two values are kept in this object.
                _sourcePathIndex = ICloudDataHelper.SaveSourcePathToDic(value, out _sourceName);
            }
        }

        /// <summary>
        /// Overridden only to attach a fixed-width protobuf field number; the value still lives in
        /// the base property. Create_time and Modify_time below follow the same pattern.
        /// </summary>
        [ProtoMember(8, DataFormat = DataFormat.FixedSize)]
        public override ulong? Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
            }
        }

        [ProtoMember(9, DataFormat = DataFormat.FixedSize)]
        public override long? Create_time
        {
            get
            {
                return base.Create_time;
            }
            set
            {
                base.Create_time = value;
            }
        }

        [ProtoMember(10, DataFormat = DataFormat.FixedSize)]
        public override long? Modify_time
        {
            get
            {
                return base.Modify_time;
            }
            set
            {
                base.Modify_time = value;
            }
        }

        [ProtoMember(11)]
        public new string Key { get; set; }
        
        [ProtoMember(14)]
        public new string TagName { get; set; }
        
        #region 预览属性

        private bool _isPreviewChecked;
        /// <summary>
        /// 右侧预览是否被选中
        /// </summary>
        public bool IsPreviewChecked
        {
            get
            {
                return _isPreviewChecked;
            }
            set
            {
                if (_isPreviewChecked != value)
                {
                    _isPreviewChecked = value;
                    RaisePropertyChanged("IsPreviewChecked");
                }
            }
        }

        private bool _isPreviewSelected;
        public bool IsPreviewSelected
        {
            get
            {
                return _isPreviewSelected;
            }
            set
            {
                if (_isPreviewSelected != value)
                {
                    _isPreviewSelected = value;
                    RaisePropertyChanged("IsPreviewSelected");
                }
            }
        }

        private string _path;
        /// <summary>
        /// 用于预览的路径
        /// 视频:可播放文件路径
        /// 音频&图片:源文件路径
        /// </summary>
        public string Path
        {
            get
            {
                // Whitespace-only or empty values count as unset, so the getter falls back to the
                // rebuilt source path.
                if (!string.IsNullOrWhiteSpace(_path))
                {
                    return _path;
                }
                return SourcePath;
            }
            set
            {
                _path = value;
            }
        }

        public long FileSize { get; set; }

        /// <summary>
        /// 视频预览截图
        /// </summary>
        public string PreviewImage { get; set; }

        public CYSAREX.Preview.Enums.FileType Type { get; set; }

        #endregion
        
        /// <summary>
        /// 更新预览路径
        /// 用于视频的格式转换
        /// </summary>
        public void UpdatePreview()
        {
            // Stores the current source path in the backing field first, so photo, audio and other
            // types preview the source file. A later change to SourcePath does not reach Path
            // until this method runs again.
            Path = SourcePath;
            string previewImagePath = null;
            CYSAREX.Preview.Enums.FileType type = CYSAREX.Preview.Enums.FileType.OTHER;
            switch (FolderType)
            {
                case FolderType.BPhoto:
                    type = CYSAREX.Preview.Enums.FileType.Image;
                    break;
                case FolderType.CVideo:
                    type = CYSAREX.Preview.Enums.FileType.Video;
                    {
                        // Videos preview a playable file from the disk-space helper instead of the
                        // source path.
                        Path = ICR_DiskSpaceHelper.GetPreviewPlayableFile(this);
                        // A preview image path is looked up only for videos that did not come from
                        // an iCloud disk scan.
                        if (ScanType != FileScanType.ICLOUD_DISK_SCAN)
                        {
                            previewImagePath = ICR_DiskSpaceHelper.GetTempFile(this);
                        }
                    }
                    break;
                case FolderType.EAudio:
                    type = CYSAREX.Preview.Enums.FileType.Audio;
                    break;
            }
            // A missing size becomes 0; otherwise the unsigned size is cast to long.
            FileSize = Size != null ? (long)Size.Value : 0;
            Type = type;
            // PreviewImage is set only when a candidate path exists and the file is present on
            // disk, and is null otherwise.
            PreviewImage = previewImagePath == null || !File.Exists(previewImagePath) ? null : previewImagePath;
        }
    }
}
