/*
 * Code-behind for the backup home screen that loads its XAML and binds it to the shared
 * BackupHomeVM singleton, so every instance shows the same state.
 */
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.UserControls
{
    /// <summary>
    /// BackupHomeView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupHomeView : UserControl
    {
        public BackupHomeView()
        {
            InitializeComponent();
            DataContext = BackupHomeVM.Instance;
        }
    }
}
