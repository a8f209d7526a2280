using System;
using System.ComponentModel;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// An iCloud download kept on this computer: whose it is, where it is, when it was made and
    /// its size once measured.
    /// </summary>
    public class iCloudBackModel : INotifyPropertyChanged
    {
        private long _backupSize;

        public event PropertyChangedEventHandler PropertyChanged;

        public string BackupAccount { get; set; }

        public string BackupPath { get; set; }

        public DateTime BackupDate { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long BackupSize
        {
            get { return _backupSize; }
            set
            {
                if (_backupSize != value)
                {
                    _backupSize = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackupSize)));
                }
            }
        }

        /// <summary>
        /// Set once the size has been measured (or measuring failed), so it is not measured again.
        /// </summary>
        public bool HasCaculatedSize { get; set; }
    }
}
