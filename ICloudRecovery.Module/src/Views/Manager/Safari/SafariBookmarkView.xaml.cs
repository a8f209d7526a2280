/*
 * Code-behind for the Safari bookmark view, which loads its XAML and binds it to the shared
 * SafariBookmarkVM instance.
 */
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Manager.Safari
{
    /// <summary>
    /// SafariBookmarkView.xaml 的交互逻辑
    /// </summary>
    public partial class SafariBookmarkView : UserControl
    {
        public SafariBookmarkView()
        {
            InitializeComponent();
            this.DataContext = SafariBookmarkVM.Instance;
        }
    }
}
