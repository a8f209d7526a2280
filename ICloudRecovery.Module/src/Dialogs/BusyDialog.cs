/*
 * Shows a busy-indicator window over the application's main window. Callers toggle it through the
 * static ShowTip, which tracks the one instance it opened in a static field and replaces or closes
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// 忙碌中进度圈的显示
    /// </summary>
    public partial class BusyDialog : Window
    {
        private Storyboard _story = new Storyboard();
        /// <summary>
        /// Instance currently opened by ShowTip, or null when none is open.
        /// </summary>
        private static BusyDialog _tip;

        private void _story_Completed(object sender, EventArgs e)
        {
            CloseTip();
        }
        /// <summary>
        /// 在主窗体上方显示忙碌进度圈
        /// </summary>
        public BusyDialog()
        {
            InitializeComponent();
            // As the owner, the main window keeps this dialog above it, and closing the main
            // window closes the dialog too.
            Owner = App.Current.MainWindow;
            Owner = App.Current.MainWindow;
            Deactivated += MessageTip_Deactivated;
        }
        private void MessageTip_Deactivated(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 关闭弹窗
        /// </summary>
        private void CloseTip()
        {
            Deactivated -= MessageTip_Deactivated;
            // Cleared before Close so a later ShowTip never calls CloseTip on an already closed
            // window.
            _tip = null;
            Close();
        }

        /// <summary>
        /// 显示或关闭忙碌进度圈
        /// </summary>
        public static void ShowTip(bool isBusy)
        {
            // Any open dialog is closed first, so calling ShowTip(true) twice replaces the window
            // instead of stacking a second one.
            if (_tip != null)
            {
                _tip.CloseTip();
            }
            if (isBusy)
            {
                _tip = new BusyDialog();
                _tip.Show();
            }
            else
            {
                if (_tip != null)
                {
                    _tip.CloseTip();
                }
            }
        }
    }
}
