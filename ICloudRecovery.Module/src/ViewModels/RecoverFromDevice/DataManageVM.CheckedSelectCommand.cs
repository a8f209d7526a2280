/*
 * Lazily builds and caches a command that passes its parameter to CheckedSelectData, and enables
 * it only for a non-null parameter.
 */
using TS.UI.Presentations;
using System.Windows;
using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : AppService.VVM.ViewModelBase
    {
        public RelayCommand CheckedSelectCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same instance.
                if (_checkedSelectCommand == null)
                {
                    _checkedSelectCommand = new RelayCommand(CheckedSelectData, o => o != null);
                }
                return _checkedSelectCommand;
            }
        }
    }
}
