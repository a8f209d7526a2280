/*
 * Code-behind for the call view. It loads the XAML layout and sets CallVM.Instance as the
 * DataContext, which all its bindings resolve against.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Call;

namespace ICloudRecovery.Module.Views.Manager.Call
{
    /// <summary>
    /// CallView.xaml 的交互逻辑
    /// </summary>
    public partial class CallView : UserControl
    {
        public CallView()
        {
            InitializeComponent();
            this.DataContext = CallVM.Instance;
        }
    }
}
