/*
 * Creates the window and binds it to SignIniCloudVM.Instance, so it shows and changes the state of
 * that one shared view model.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// InputTwoVerificationDialog.xaml 的交互逻辑
    /// </summary>
    public partial class InputTwoVerificationDialog : Window
    {
        public InputTwoVerificationDialog()
        {
            InitializeComponent();
            this.DataContext = SignIniCloudVM.Instance;
        }
    }
}
