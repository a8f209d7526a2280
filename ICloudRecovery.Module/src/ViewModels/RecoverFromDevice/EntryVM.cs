using AppService.VVM;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// Entry of the restore flow: GoToRestoreSetter switches to the restore setter in the given view.
    /// </summary>
    public class EntryVM : ViewModelBase
    {
        private static EntryVM _instance;

        public static EntryVM Instance => _instance ?? (_instance = new EntryVM());

        private DataRestoreSetterViewType? _restoreSetterViewType;

        /// <summary>
        /// The restore setter view shown; null until GoToRestoreSetter is called.
        /// </summary>
        public DataRestoreSetterViewType? RestoreSetterViewType
        {
            get { return _restoreSetterViewType; }
            private set
            {
                _restoreSetterViewType = value;
                RaisePropertyChanged("RestoreSetterViewType");
            }
        }

        public void GoToRestoreSetter(DataRestoreSetterViewType viewType)
        {
            RestoreSetterViewType = viewType;
        }
    }
}
