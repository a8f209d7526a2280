/*
 * Code-behind for the FileView UserControl; the constructor only initializes the XAML-defined
 * content, and no data context, handlers or other logic are set here.
 */
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.AxHost;

namespace ICloudRecovery.Module.Views.Manager.iClouds
{
    /// <summary>
    /// FileView.xaml 的交互逻辑
    /// </summary>
    public partial class FileView : UserControl
	{
		public FileView()
		{
			this.InitializeComponent();
		}
	}
}
