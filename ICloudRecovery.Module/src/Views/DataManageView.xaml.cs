/*
 * Code-behind for the data management view that only loads its XAML. The constructor sets no
 * DataContext, so bindings get their source from the XAML or inherit it from the parent element,
 * as WPF does.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TS.UI.Presentations;
using System.Windows.Interop;
using ICloudRecovery.Module.Enum;
using TS.MvvmLight.Messaging;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.Model;

namespace ICloudRecovery.Module.Views
{
    /// <summary>
    /// DataManageView.xaml 的交互逻辑
    /// </summary>
    public partial class DataManageView : UserControl
    {
        public DataManageView()
        {
            InitializeComponent();
        }
    }
}
