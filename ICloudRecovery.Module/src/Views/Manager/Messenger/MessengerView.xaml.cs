/*
 * Code-behind for the Messenger view; when li_exist has loaded, its first item is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Manager.Messenger
{
    public partial class MessengerView
    {
        public MessengerView()
        {
            InitializeComponent();
        }

        //加载后选中第一条
        private void Li_exist_Loaded(object sender, RoutedEventArgs e)
        {
            li_exist.SelectedIndex = 0;
        }
    }
}
