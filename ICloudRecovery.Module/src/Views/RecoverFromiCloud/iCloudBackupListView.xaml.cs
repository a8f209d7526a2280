/*
 * Code-behind for the iCloud backup list screen. It binds the view to the shared list view model.
 * As each loading, empty and failure panel loads, it gets its image from the resource helper.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;

using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudBackupListView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudBackupListView : UserControl
    {
        
        public iCloudBackupListView()
        {
            InitializeComponent();
            // The DataContext is the singleton, so every instance of this view shows the same list
            // state.
            DataContext = iCloudBackupListViewVM.Instance;
        }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Grid_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void LoadingGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The image is set when this panel raises Loaded, not in the constructor, so the named
            // image element is only filled once its panel is in the tree.
            imgLoad.Source = iCloudResourceResetHelper.GetBackupListImg;
        }

        private void EmptyGrid_Loaded(object sender, RoutedEventArgs e)
        {
            imgNull.Source = iCloudResourceResetHelper.GetBakupListNullImg;
        }

        private void FailGrid_Loaded(object sender, RoutedEventArgs e)
        {
            imgFail.Source = iCloudResourceResetHelper.GetBackupListFailImg;
        }
    }
}
