/*
 * Code-behind for the Viber call view. It loads the XAML layout and sets ViberCallVM.Instance as
 * the DataContext, which all of its bindings resolve against.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Call;

namespace ICloudRecovery.Module.Views.Manager.Call
{
    /// <summary>
    /// ViberCallView.xaml 的交互逻辑
    /// </summary>
    public partial class ViberCallView : UserControl
    {
        public ViberCallView()
        {
            InitializeComponent();
            this.DataContext = ViberCallVM.Instance;
        }
    }
}
