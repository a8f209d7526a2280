/*
 * Every instance of this view shares the single SignIniCloudVM instance as its DataContext, set in
 * the constructor.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// OtherLogExcept.xaml 的交互逻辑
    /// </summary>
    public partial class OtherLogExcept : UserControl
    {
        public OtherLogExcept()
        {
            InitializeComponent();
            this.DataContext = SignIniCloudVM.Instance;
        }

    }


}
