/*
 * Code-behind for the scan progress view; it only loads the control's XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Content
{
    /// <summary>
    /// ScanProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class ScanProgressView : UserControl
    {
        public ScanProgressView()
        {
            InitializeComponent();
        }
    }
}
