/*
 * On load, sets the backup and web option images and puts a shared background image in each
 * image's Tag, all from iCloudResourceResetHelper.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Helper;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudFunctionSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudFunctionSelectView : UserControl
    {
        public iCloudFunctionSelectView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.imgBackup.Source = iCloudResourceResetHelper.iCloudBackupImg;
            this.imgWeb.Source = iCloudResourceResetHelper.iCloudWebImg;
            this.imgBackup.Tag = iCloudResourceResetHelper.MainSelectBGImg;
            this.imgWeb.Tag = iCloudResourceResetHelper.MainSelectBGImg;
            // The Loaded command runs only after the images are assigned. With any other
            // DataContext, only the images are set.
            if (this.DataContext is iCloudFunctionSelectViewVM vm)
            {
                if (vm.ExecuteLoaded.CanExecute(null))
                {
                    vm.ExecuteLoaded.Execute(null);
                }
            }
        }
    }
}
