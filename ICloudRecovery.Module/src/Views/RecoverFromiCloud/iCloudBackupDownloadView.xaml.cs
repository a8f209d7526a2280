/*
 * Code-behind of the iCloud backup download view. It builds the XAML content and binds it to the
 * shared download view model instance.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudBackupDownloadView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudBackupDownloadView : UserControl
    {
        public iCloudBackupDownloadView()
        {
            InitializeComponent();
            DataContext = iCloudBackupDownloadViewVM.Instance;
        }
    }
}
