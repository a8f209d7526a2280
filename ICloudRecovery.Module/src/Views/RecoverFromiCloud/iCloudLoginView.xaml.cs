/*
 * Code-behind for the iCloud login view. It only loads its XAML, so bindings and behavior come
 * from the markup and the DataContext it receives.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudLoginView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudLoginView : UserControl
    {
        public iCloudLoginView()
        {
            InitializeComponent();
        }
    }
}
