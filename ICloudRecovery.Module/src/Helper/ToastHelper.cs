/*
 * Shows one toast window at a time over the main window. A second call while a toast is loaded
 * updates that window instead of opening another. Work runs on the UI dispatcher under a lock
 * shared with the window's Closed handler, which clears the stored reference.
 */
using ICloudRecovery.Module.Dialogs.Tip;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    public static class ToastHelper
    {
        private static ToastTipWindow _currentToast;
        private static readonly object _lock = new object();

        /// <summary>
        /// 显示带图标和文本的Toast
        /// </summary>
        /// <param name="image">提示图标</param>
        /// <param name="text">提示文本</param>
        /// <param name="seconds">Toast显示秒数</param>
        public static void ShowToast(ToastIcon image, string text, int seconds)
        {
            // Invoke runs the body synchronously on the UI thread, so callers on any thread can
            // use this.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    // A toast that exists but has not loaded yet is replaced by a new window.
                    if (_currentToast != null && _currentToast.IsLoaded)
                    {
                        _currentToast.UpdateContent(image, text, seconds);
                        return;
                    }

                    _currentToast = new ToastTipWindow(image, text, seconds);

                    _currentToast.Owner = Application.Current.MainWindow;

                    _currentToast.Loaded += (s, e) =>
                    {
                        // 强制刷新布局，确保ActualWidth/ActualHeight正确
                        _currentToast.UpdateLayout();

                        _currentToast.WindowStartupLocation = WindowStartupLocation.Manual;

                        // Once loaded, the toast is placed 610 px right of the owner's left edge,
                        // with its bottom 156 px above the owner's bottom edge.
                        double x = _currentToast.Owner.Left + 610;
                        double y = _currentToast.Owner.Top + _currentToast.Owner.ActualHeight - 156 - _currentToast.Height;

                        _currentToast.Left = x;
                        _currentToast.Top = y;
                    };

                    _currentToast.Show();

                    _currentToast.Closed += (s, e) =>
                    {
                        lock (_lock)
                        {
                            // The reference is cleared only if it still points to this window, so
                            // a late close of a replaced toast leaves the newer one registered.
                            if (_currentToast == s)
                                _currentToast = null;
                        }
                    };
                }
            });
        }
    }
}
