/*
 * Code-behind for the backup history list. It binds to the shared BackupHistoryVM singleton and
 * sends an analytics report each time the view loads.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.UserControls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.UserControls
{
    /// <summary>
    /// BackupHistoryView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupHistoryView : UserControl
    {
        public BackupHistoryView()
        {
            InitializeComponent();
            DataContext = BackupHistoryVM.Instance;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, and WPF raises Loaded again whenever the control is
            // re-added to the tree. label1 carries the record count at that moment, for example
            // "3" when three records are listed.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone,
                                                       null, 0,
                                                       GACategory.HistoricalBackup, GAction.ClickHistoricalBackup,
                                                       dicLabels: new Dictionary<string, string>()
                                                                    {
                                                                        { "label1", BackupHistoryVM.Instance.Records.Count.ToString() }
                                                                    });
        }
    }
}
