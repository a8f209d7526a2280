/*
 * Window code-behind that only loads its XAML. Any DataContext and behavior come from the markup
 * or whoever opens the window.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudRecoverDialog.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudRecoverDialog : Window
    {
        public iCloudRecoverDialog()
        {
            InitializeComponent();
        }
    }
}
