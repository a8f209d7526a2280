/*
 * View-model item for a previewable file, implementing IPreview. IsSelected raises a change
 * notification on every set. Path, FileName, FileSize, PreviewImage and Type are plain
 * auto-properties and raise none.
 */
using System;
using AppService.VVM;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace ICloudRecovery.Module.Base
{
    public class PreviewBase : ViewModelBase, IPreview
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }
        public string Path { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string PreviewImage { get; set; }
        public FileType Type { get; set; }
    }
}
