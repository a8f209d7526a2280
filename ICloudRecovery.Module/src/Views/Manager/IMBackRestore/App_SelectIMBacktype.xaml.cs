/*
 * Code-behind for the SelectIMBackType UserControl; its constructor only loads the XAML layout,
 * and no other behaviour is defined.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Manager.IMBackRestore
{
    /// <summary>
    /// SelectIMBackType.xaml 的交互逻辑
    /// </summary>
    public partial class SelectIMBackType : UserControl
    {
        public SelectIMBackType()
        {
            InitializeComponent();
        }

    }
}
