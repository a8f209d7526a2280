using System.Collections.ObjectModel;
using ICloudRecovery.Module.ViewModel;
using TS.MvvmLight;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiTunes
{
    /// <summary>
    /// What the iTunes backup list shows: the backups found, the selected one and whether the list is empty.
    /// </summary>
    public class BackupBrowserViewData : BindBase
    {
        public ObservableCollection<BackupFileInfoWrapper> BackedupFiles { get; } = new ObservableCollection<BackupFileInfoWrapper>();

        private BackupFileInfoWrapper _selectedInfo;

        public BackupFileInfoWrapper SelectedInfo
        {
            get { return _selectedInfo; }
            set { Set(ref _selectedInfo, value); }
        }

        private bool _isEmptyData;

        public bool IsEmptyData
        {
            get { return _isEmptyData; }
            set { Set(ref _isEmptyData, value); }
        }
    }
}
