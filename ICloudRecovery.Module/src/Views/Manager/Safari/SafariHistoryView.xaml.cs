/*
 * Code-behind for the Safari history view, which loads its XAML and sets its DataContext to the
 * shared SafariHistoryVM instance.
 */
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Manager.Safari
{
    /// <summary>
    /// SafariHistoryView.xaml 的交互逻辑
    /// </summary>
    public partial class SafariHistoryView : UserControl
    {
        public SafariHistoryView()
        {
            InitializeComponent();
            this.DataContext = SafariHistoryVM.Instance;
        }
    }
}
