/*
 * Small toast window with an icon and text that closes itself after a given number of seconds. The
 * countdown starts when the window loads. UpdateContent replaces the icon and text and restarts
 * the countdown with a new length. A DispatcherTimer drives the countdown, so its ticks run on the
 * UI thread.
 */
using ICloudRecovery.Module.Helper;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ICloudRecovery.Module.Dialogs.Tip
{
    /// <summary>
    /// ToastTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastTipWindow
    {
        // 关闭计时器
        private DispatcherTimer _closeTimer;

        // 构造函数
        public ToastTipWindow(ToastIcon image, string text, int seconds)
        {
            InitializeComponent();

            ToastImage.Source = new BitmapImage(new Uri(GetToastIcon(image), UriKind.RelativeOrAbsolute));
            ToastText.Text = text;

            // The timer starts only after loading, so the countdown measures time on screen.
            // Example: seconds = 3 closes the toast about 3 seconds after it appears.
            this.Loaded += (s, e) =>
            {
                StartCloseTimer(seconds);
            };
        }

        /// <summary>
        /// 更新提示窗口内容
        /// </summary>
        /// <param name="image">图标</param>
        /// <param name="text">文本</param>
        public void UpdateContent(ToastIcon image, string text, int seconds)
        {
            ToastImage.Source = new BitmapImage(new Uri(GetToastIcon(image), UriKind.RelativeOrAbsolute));
            ToastText.Text = text;
            // 文本更新时,重置关闭计时器
            ResetCloseTimer(seconds);
        }

        /// <summary>
        /// 启动自动关闭计时器
        /// </summary>
        /// <param name="seconds">关闭时间</param>
        private void StartCloseTimer(int seconds)
        {
            _closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(seconds)
            };

            _closeTimer.Tick += (s, e) =>
            {
                CloseToast();
            };

            _closeTimer.Start();
        }

        /// <summary>
        /// 重置关闭计时器
        /// </summary>
        /// <param name="seconds">关闭时间</param>
        private void ResetCloseTimer(int seconds)
        {
            // Does nothing before the window has loaded, since no timer exists yet. The timer
            // later started in Loaded still uses the constructor's seconds.
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer.Interval = TimeSpan.FromSeconds(seconds);
                _closeTimer.Start();
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseToast()
        {
            // The null check skips closing once OnClosed has cleared the timer, and stopping first
            // keeps the timer from ticking again.
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Stopping and dropping the timer on every close keeps a pending tick from reaching a
            // closed window.
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer = null;
            }
        }

        /// <summary>
        /// Maps each of the three icon kinds to an image packed in this module's assembly.
        /// </summary>
        private string GetToastIcon(ToastIcon ti)
        {
            string iconPath = string.Empty;
            switch (ti)
            {
                case ToastIcon.TI_Execute: iconPath = "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/Toast1.png"; break;
                case ToastIcon.TI_Success: iconPath = "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/Toast2.png"; break;
                case ToastIcon.TI_Fail: iconPath = "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/Toast3.png"; break;
            }

            return iconPath;
        }
    }   
}
