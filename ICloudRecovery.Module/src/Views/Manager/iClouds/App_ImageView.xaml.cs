/*
 * Code-behind for the ImageView UserControl; its constructor only loads the XAML layout, and no
 * further behaviour is defined.
 */
using ICloudRecovery.Module.Controls;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.AxHost;

namespace ICloudRecovery.Module.Views.Manager.iClouds
{
    /// <summary>
    /// ImageView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageView : UserControl
	{
		public ImageView()
		{
			this.InitializeComponent();
		}
	}
}
