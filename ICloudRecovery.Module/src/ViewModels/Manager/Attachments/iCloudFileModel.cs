/*
 * Represents one iCloud file entry in a grouped, selectable list, wrapping an iCloudNode with its
 * path, download status and size text built on first read.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Themes.Controls;
using log4net;
using System;
using TS.ControlLibV2.Bases;
using UltDataLibs.iCloudWrapper;
using TS.ControlLibV2.Interfaces;
using UltDataLibs;
using TS.ControlLibV2.Enums;
using AppService.Component;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class iCloudFileModel : NotifyPropertyChangedBase, IGroupSubItem
    {
        private bool? _isSelected = false;
        private string _path;
        private DownloadFileStatus _status;
        private string _size;
        public string Path
        {
            get { return _path; }
            set
            {
                // An equal value returns early so no change event fires; IsSelected and Status
                // below raise on every set.
                if (_path == value)
                    return;
                _path = value;
                OnPropertyChanged("Path");
            }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Accepts null as well as true and false.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public DownloadFileStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public iCloudNode Node { get; set; }
        public string GroupName { get; set; }
        public GroupSubItemType Type { get; set; }
        public string Size
        {
            get
            {
                string size = this.GetSize();
                return size;
            }
        }

        /// <summary>
        /// Formats Node.Size once and caches it in _size; later changes to Node do not update it,
        /// and Size raises no PropertyChanged.
        /// </summary>
        private string GetSize()
        {
            if (!string.IsNullOrEmpty(_size))
                return _size;
            if(Node == null)
            {
                // A missing node gives "0B", which is cached too, so assigning Node later still
                // leaves "0B".
                _size = "0B";
                return _size;
            }

            _size = FileSizeHelper.GetFileSize(Node.Size);
            return _size;
        }
    }
}
