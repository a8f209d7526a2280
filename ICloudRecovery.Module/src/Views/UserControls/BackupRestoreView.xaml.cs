/*
 * Code-behind for the backup restore view that only loads its XAML and sets no DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.UserControls
{
    /// <summary>
    /// BackupRestoreView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupRestoreView : UserControl
    {
        public BackupRestoreView()
        {
            InitializeComponent();
        }
    }
}
