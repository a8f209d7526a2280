/*
 * Partial code-behind for IMBackupRestoreView; its constructor only loads the XAML layout, and no
 * other members are declared.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Manager;
using System.Windows;

namespace ICloudRecovery.Module.Views.Manager.IMBackRestore
{
    /// <summary>
    /// IMBackupRestoreView.xaml 的交互逻辑
    /// </summary>
    public partial class IMBackupRestoreView
    {
        public IMBackupRestoreView()
        {
            InitializeComponent();
        }
    }
}
