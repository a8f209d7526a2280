/*
 * Runs text recognition on a photo and shows the recognized text, which the user can copy to the
 * clipboard. SetPhotoPath must be called before the window loads, because the Loaded handler
 * starts the recognition request with the stored path. A waiting panel stays visible while the
 * request runs in the background. The window then either shows the text, or closes and stores a
 * failure code that the caller can read through GetFailReason. Either way, the outcome is reported
 * to analytics together with the photo extension.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppService.Core;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using log4net;
using MessageBox = ICloudRecovery.Module.Dialogs.MessageBox;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// PhotoOcrDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoOcrDialog : BaseWindow
    {
        private string _photoPath = string.Empty;
        private string _photoExt = string.Empty;
        /// <summary>
        /// 0 means success; otherwise it holds -1, -2 or -255 as mapped in the Loaded handler.
        /// </summary>
        private int _failReason = 0;

        private log4net.ILog _logger = LogManager.GetLogger("PhotoOcrDialog");

        public PhotoOcrDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 复制到剪贴板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_copyall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.OCR, GAction.Click_Copy, "");

                // Passing true keeps the text on the clipboard after the app exits; the call
                // retries 3 times, 200 ms apart, if the clipboard is busy.
                System.Windows.Forms.Clipboard.SetDataObject(txt_result?.Text, true, 3, 200);
                sp_copymsg.Visibility = Visibility.Visible;
                // Hides the "copied" message again after 3 seconds, switching back to the UI
                // thread to touch the control.
                Task.Run(() =>
                {
                    Thread.Sleep(3000);
                    Execute.UIThreadBeginInvoke(() =>
                    {
                        sp_copymsg.Visibility = Visibility.Hidden;
                    });
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"Btn_copyall_Click ex:{ex.Message}");
            }
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ui_waiting.Visibility = Visibility.Visible;
            ui_result.Visibility = Visibility.Collapsed;

            Task.Factory.StartNew(async () =>
            {
                var ocrResult = await CallOcrInterfaceAsync();

                // The result is handled on the UI thread because it updates controls and may close
                // the window.
                Execute.UIThreadBeginInvoke(() =>
                {
                    //检测有没有网络
                    var hasNet = NetworkInterface.GetIsNetworkAvailable();
                    // Normalizes the status: no network gives -1 whatever the status, 500 and
                    // above gives -2, and any other non-200 status gives -255. For example, 503
                    // becomes -2 and 404 becomes -255, while 200 is left as it is.
                    if (!hasNet)
                    {
                        ocrResult.Item1 = -1;
                    }
                    else if (ocrResult.Item1 >= 500)
                    {
                        ocrResult.Item1 = -2;
                    }
                    else if (ocrResult.Item1 != 200)
                    {
                        ocrResult.Item1 = -255;
                    }

                    if (ocrResult.Item1 == 200)
                    {
                        // A successful request that returns empty text still counts as a failure
                        // with code -255.
                        if (string.IsNullOrEmpty(ocrResult.Item2))
                        {
                            _logger.Info($"CallOcrInterface ok, but get no text");
                            _failReason = -255;
                            this.Close();
                        }
                        else
                        {
                            ui_waiting.Visibility = Visibility.Collapsed;
                            ui_result.Visibility = Visibility.Visible;
                            sp_copymsg.Visibility = Visibility.Hidden;

                            txt_result.Text = ocrResult.Item2;

                            _failReason = 0;
                        }
                    }
                    else
                    {
                        _logger.Info($"CallOcrInterface failed, result is :{ocrResult}");
                        _failReason = ocrResult.Item1;
                        this.Close();
                    }

                    //发送GA
                    var strExt = _photoExt?.TrimStart('.')?.ToUpper();
                    var result = _failReason == 0 ? "Success" : "Fail";
                    var failReason = _failReason == 0 ? "" : _failReason.ToString();
                    SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.OCR, GAction.OCR_Search_Resut,
                        new System.Collections.Generic.Dictionary<string, string>()
                        {
                            {"Label1", strExt},
                            {"Label2", result},
                            {"Label3", failReason}
                        });
                });
            });
        }

        public void SetPhotoPath(string photoPath, string photoExt)
        {
            _photoPath = photoPath;
            _photoExt = photoExt;
        }

        public int GetFailReason()
        {
            return _failReason;
        }

        /// <summary>
        /// Returns a tuple of status code and recognized text, as the Loaded handler reads it.
        /// </summary>
        private async Task<(int, string)> CallOcrInterfaceAsync()
        {
            var op = new OcrHelper();
            return await op.GetOcrStringAsync(_photoPath, "CHN_ENG");
        }
    }
}
