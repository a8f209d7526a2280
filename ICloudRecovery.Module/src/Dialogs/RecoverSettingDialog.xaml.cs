/*
 * Shows the recovery settings window bound to the shared RecoverSettingVM instance, which closes
 * it through its CloseAction callback; the constructor attaches that callback and the Closed
 * handler detaches it so the singleton stops reaching a closed window.
 */
using ICloudRecovery.Module.ViewModels;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Dialogs
{
    public partial class RecoverSettingDialog : BaseWindow
    {
        private ILog _logger = LogManager.GetLogger("RecoverSettingDialog");
        public RecoverSettingDialog()
        {
            InitializeComponent();
            this.DataContext = RecoverSettingVM.Instance;
            // Removing before adding leaves exactly one CloseFunc registration on the singleton.
            RecoverSettingVM.Instance.CloseAction -= CloseFunc;
            RecoverSettingVM.Instance.CloseAction += CloseFunc;
            this.Closed -= RecoverSettingDialog_Closed;
            this.Closed += RecoverSettingDialog_Closed;
        }

        private void RecoverSettingDialog_Closed(object sender, System.EventArgs e)
        {
            this.Closed -= RecoverSettingDialog_Closed;
            RecoverSettingVM.Instance.CloseAction -= CloseFunc;
        }

        private void CloseFunc(bool? obj)
        {
            if (this.IsLoaded)
            {
                 // A result already set is kept; only the first close request supplies
                 // DialogResult.
                 if (!this.DialogResult.HasValue)
                {
                    this.DialogResult = obj;
                } 
              
            } 
          this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RecoverSettingVM.Instance.LoadSettings(true);
            this.Close();
        }
    }
}
