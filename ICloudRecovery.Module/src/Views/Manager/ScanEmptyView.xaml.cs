/*
 * Fills the waiting texts shown while data is being analysed, choosing the strings by the current
 * recovery mode. Loaded subscribes to the language service's change event and fills the texts, and
 * Unloaded removes that subscription. Each language change refills the texts on the UI dispatcher,
 * so the view follows the new language without being reloaded.
 */
using System.Windows;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.Views.Manager
{
    /// <summary>
    /// ScanEmptyView.xaml 的交互逻辑
    /// </summary>
    public partial class ScanEmptyView
    {
        /// <summary>
        /// Resolved once per instance; the null checks below mean a missing service only stops live
        /// language updates, while the texts are still filled on load.
        /// </summary>
        ILanguageService _languageSer = IoC.Get<ILanguageService>();


        #region 构造函数
        public ScanEmptyView()
        {
            InitializeComponent();
        }
        #endregion

        #region 切换语言

        /// <summary>
        /// Pairs with the subscription in Loaded; without it a view that is loaded again would hold
        /// two handlers and refill its texts twice per change.
        /// </summary>
        private void ScanEmptyView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_languageSer != null)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
            }
        }

        private void ScanEmptyView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_languageSer != null)
            {
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
            // Runs on every load so the texts match the recovery mode at that moment, not the mode
            // when the view was built.
            InitText();
        }

        public void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            // Invoke marshals the refill onto the UI thread, because the text blocks can only be
            // touched there even if the event is raised elsewhere.
            App.Current.Dispatcher.Invoke(() => { InitText(); });
        }

        #endregion
        
        private void InitText()
        {
            // A mode not listed here sets nothing. Backup and History set only the title, so
            // tbText1 and tbText2 keep whatever text they already had.
            switch (MainViewModel.Instance.DataRecoveryMode)
            {
                case DataRecoveryMode.Backup:
                case DataRecoveryMode.History:
                    tbTitle.Text = LanSer.GetString("ICR_DataAnalyse_Wait");
                    break;
                case DataRecoveryMode.FromiTunes:
                    tbTitle.Text = LanSer.GetString("ICR_DataAnalyse_Wait");
                    tbText1.Text = LanSer.GetString("ICR_DataAnalyse_WaitTipiTunes");
                    tbText2.Text = LanSer.GetString("ICR_DataAnalyse_WaitWasterTimeiTunes");
                    break;
                case DataRecoveryMode.FromiCloud:
                    tbTitle.Text = LanSer.GetString("ICR_DataAnalyse_Wait");
                    tbText1.Text = LanSer.GetString("ICR_DataAnalyse_WaitTipiCloud");
                    tbText2.Text = LanSer.GetString("ICR_DataAnalyse_WaitWasteTimeiCloud");
                    break;
                    case DataRecoveryMode.IMBackupRestore:
                        tbTitle.Text = LanSer.GetString("ICR_SocialApp_NotDisConnectDevice");
                        tbText2.Text = LanSer.GetString("ICR_SocialApp_TakesSomeTimeAnalyse");
                        // With no IM item selected, tbText1 keeps its previous text.
                        if (IMBackRestoreVM.Instance.SelectedItem != null)
                        {
                            // The selected item's IMName fills the placeholder of the localized
                            // format string.
                            tbText1.Text = string.Format(LanSer.GetString("ICR_SocialApp_TakesSomeTimeScan"),
                                IMBackRestoreVM.Instance.SelectedItem.IMName);
                        }
                    break;
            }
        }


    }
}
