/*
 * Hosts the video manager screen and binds it to the shared VideoManagerVM instance, so every copy
 * of this view shows the same state.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Videos;

namespace ICloudRecovery.Module.Views.Manager.Videos
{
    /// <summary>
    /// VideoManagerView.xaml 的交互逻辑
    /// </summary>
    public partial class VideoManagerView : UserControl
    {
        public VideoManagerView()
        {
            InitializeComponent();
            DataContext = VideoManagerVM.Instance;
        }
    }
}
