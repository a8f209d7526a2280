/*
 * Code-behind for the FaceTime view. It loads the XAML layout and sets FaceTimeVM.Instance as the
 * DataContext, which all its bindings resolve against.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Call;

namespace ICloudRecovery.Module.Views.Manager.Call
{
    /// <summary>
    /// FaceTimeView.xaml 的交互逻辑
    /// </summary>
    public partial class FaceTimeView : UserControl
    {
        public FaceTimeView()
        {
            InitializeComponent();
            this.DataContext = FaceTimeVM.Instance;
        }
    }
}
