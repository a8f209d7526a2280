/*
 * Code-behind for the iCloud scan view. It only loads its XAML, so bindings and behavior come from
 * the markup and its DataContext.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudScanView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudScanView : UserControl
    {
        public iCloudScanView()
        {
            InitializeComponent();
        }
     }
}
