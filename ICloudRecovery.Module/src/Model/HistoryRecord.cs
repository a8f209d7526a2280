using System;
using System.ComponentModel;
using SqlSugar;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// A device backup made or imported by the program, as listed in the backup history.
    /// </summary>
    public class HistoryRecord : INotifyPropertyChanged
    {
        private long _size;

        public event PropertyChangedEventHandler PropertyChanged;

        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        public string Uuid { get; set; }

        public string DeviceName { get; set; }

        public string DeviceModel { get; set; }

        /// <summary>
        /// Folder of the backup; one record per folder.
        /// </summary>
        public string FolderPath { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// The data types scanned, as JSON.
        /// </summary>
        public string ScanTypes { get; set; }

        /// <summary>
        /// True for a backup imported from another folder rather than made by the program.
        /// </summary>
        public bool IsImport { get; set; }

        /// <summary>
        /// Size in bytes; -1 while not measured.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Size)));
                }
            }
        }
    }
}
