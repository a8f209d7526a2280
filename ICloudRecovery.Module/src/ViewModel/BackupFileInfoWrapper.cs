using TS.Foundation.Data.Backup;
using TS.MvvmLight;

namespace ICloudRecovery.Module.ViewModel
{
    /// <summary>
    /// One backup in the backup lists: the backup record, the folder that is analysed
    /// (the decrypted copy for an encrypted backup) and whether its size is worked out.
    /// </summary>
    public class BackupFileInfoWrapper : SelectedBindBase
    {
        public BackupFileInfoWrapper(BackupFileInfo info)
        {
            Info = info;
            Folder = info?.Path;
        }

        public BackupFileInfo Info { get; }

        public string Folder { get; set; }

        public string UUID => Info?.Uuid;

        private bool _calculated;

        public bool Calculated
        {
            get { return _calculated; }
            set { Set(ref _calculated, value); }
        }
    }
}
