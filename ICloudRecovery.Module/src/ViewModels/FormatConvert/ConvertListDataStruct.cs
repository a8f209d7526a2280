/*
 * Holds one row of the conversion list: the source and target paths, the conversion and procedure
 * types, and display text for name, size, progress and errors. Each display property raises
 * PropertyChanged on every set, even when the value is unchanged, so bound views refresh. The
 * Preview region implements IPreview with plain auto-properties that raise no change notification.
 */
using System;
using System.Windows.Threading;
using System.Windows.Forms;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Views;
using System.Windows;
using TS.UI.Presentations;
using System.Windows.Controls;
using System.Collections.Concurrent;
using UltDataLibs;
using TS.ControlLibV2.Enums;
using Newtonsoft.Json;
using System.IO;
using System.Runtime.CompilerServices;
using CYSAREX.Preview.Interfaces;
using AppService.VVM;
using AppService.Core;

namespace ICloudRecovery.Module.ViewModels.FormatConvert
{
    /// <summary>
    /// Text fields start as string.Empty rather than null, so a new row binds to empty text.
    /// </summary>
    public class ConvertListDataStruct : ViewModelBase, IPreview
    {
        private ConvertFunctionType _convertType;
        public ConvertFunctionType convertType
        {
            get { return _convertType; }
            // The name passed to RaisePropertyChanged is a literal that must match the property
            // name; if the property is renamed and the literal is not, bound views stop updating.
            set { _convertType = value; RaisePropertyChanged("convertType"); }
        }

        private ConvertProcedureType _procedureType;
        public ConvertProcedureType procedureType
        {
            get { return _procedureType; }
            set { _procedureType = value; RaisePropertyChanged("procedureType"); }
        }

        private string _thumbImage = string.Empty;
        public string thumbImage
        {
            get { return _thumbImage; }
            set { _thumbImage = value; RaisePropertyChanged("thumbImage"); }
        }

        private string _fileName = string.Empty;
        public string fileName
        {
            get { return _fileName; }
            set { _fileName = value; RaisePropertyChanged("fileName"); }
        }

        private string _fileSize = string.Empty;
        /// <summary>
        /// This size is display text; the IPreview FileSize below holds a size as a long, and
        /// nothing in this class keeps the two in step.
        /// </summary>
        public string fileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; RaisePropertyChanged("fileSize"); }
        }

        private string _showProgressText = string.Empty;
        public string showProgressText
        {
            get { return _showProgressText; }
            set { _showProgressText = value; RaisePropertyChanged("showProgressText"); }
        }

        private double _showProgressValue = 0;
        /// <summary>
        /// The class does not clamp or check this value; it only stores it and notifies.
        /// </summary>
        public double showProgressValue
        {
            get { return _showProgressValue; }
            set { _showProgressValue = value; RaisePropertyChanged("showProgressValue"); }
        }

        private string _errorMsg = string.Empty;
        public string errorMsg
        {
            get { return _errorMsg; }
            set { _errorMsg = value; RaisePropertyChanged("errorMsg"); }
        }

        private string _sourcePath = string.Empty;
        public string sourcePath
        {
            get { return _sourcePath; }
            set { _sourcePath = value; RaisePropertyChanged("sourcePath"); }
        }

        private string _targetPath = string.Empty;
        public string targetPath
        {
            get { return _targetPath; }
            set { _targetPath = value; RaisePropertyChanged("targetPath"); }
        }

        private int _processId = 0;
        public int processId
        {
            get { return _processId; }
            set { _processId = value; RaisePropertyChanged("processId"); }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        #region Preview
        /// <summary>
        /// FileName and FileSize differ from fileName and fileSize above only in case; they are
        /// separate storage, so setting one pair leaves the other unchanged.
        /// </summary>
        public string FileName { get; set; }


        public long FileSize { get; set; }


        public string Path { get; set; }


        /// <summary>
        /// PreviewImage and thumbImage are likewise separate, and only thumbImage notifies views.
        /// </summary>
        public string PreviewImage { get; set; }
        /// <summary>
        /// 预览文件类型
        /// </summary>


        public CYSAREX.Preview.Enums.FileType Type { get; set; }

        #endregion
    }
}
