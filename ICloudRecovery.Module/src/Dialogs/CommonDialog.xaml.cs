/*
 * Shows any content inside a reusable dialog window in two modes, each tracked by its own static
 * instance. ShowDialogContent opens a modal copy through the application dispatcher; while that
 * copy is still open, a second call only replaces its content and width. ShowContent keeps a
 * non-modal, topmost copy near the bottom-right corner of the primary screen area, and CloseWin
 * closes that copy.
 */
using AppService.Core;
using ICloudRecovery.Module.Manager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using ICloudRecovery.Module.Helper;
using log4net;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// CommonDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CommonDialog : BaseWindow
    {
        /// <summary>
        /// Modal instance. It is reset to null once ShowDialog returns, so the next call builds a
        /// new window.
        /// </summary>
        static CommonDialog _showingDialogWin = null;
        /// <summary>
        /// Non-modal instance. It is cleared by CloseWin or by its own Closed handler.
        /// </summary>
        static CommonDialog _showingWin = null;
        CommonDialog()
        {
            InitializeComponent();
        }
        
        public static void ShowDialogContent(FrameworkElement content, double width = 450, Window owner = null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (_showingDialogWin == null)
                {
                    _showingDialogWin = new CommonDialog();
                }
                _showingDialogWin.cp.Content = content;
                _showingDialogWin.Width = width;
                // A loaded window is already open, so the call only swaps its content. Otherwise
                // ShowDialog blocks here until the user closes the window.
                if (!_showingDialogWin.IsLoaded)
                {
                    if (owner == null) owner = Application.Current.MainWindow;
                    _showingDialogWin.Owner = owner;
                    _showingDialogWin.ShowDialog();
                    _showingDialogWin = null;
                }
            });
        }

        public static void ShowContent(FrameworkElement content, double width = 450, Window owner = null)
        {
            if (_showingWin == null)
            {
                _showingWin = new CommonDialog();
                // The identity check stops a stale window's Closed event from clearing a newer
                // instance.
                _showingWin.Closed += (s, e) => { if (ReferenceEquals(_showingWin, s)) _showingWin = null; };
            }
            _showingWin.cp.Content = content;
            _showingWin.Width = width;
            _showingWin.Topmost = true;
            _showingWin.WindowStartupLocation = WindowStartupLocation.Manual;
            if (!_showingWin.IsLoaded)
            {
                _showingWin.Show();
            }

            // Leaves a 20-pixel margin from the right and bottom edges. For example, a width of
            // 450 and a MaxAreaWidth of 1920 give a Left of 1450.
            _showingWin.Left = ICR_PrimaryScreen.MaxAreaWidth - _showingWin.Width - 20;
            _showingWin.Top = ICR_PrimaryScreen.MaxAreaHeight - _showingWin.Height - 20;
        }

        public static void CloseWin()
        {
            if (_showingWin != null)
            {
                _showingWin.Close();
                _showingWin = null;
            }
        }
    }
}
