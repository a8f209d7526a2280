/*
 * Runs either a single-file format conversion or a batch copy of already converted files into a
 * folder, showing progress and then a result panel. Callers choose the mode before the window
 * loads: SetTargetPath with a folder selects the batch save, while an empty target path plus
 * SetSingleConvert selects the single conversion. The Loaded handler and the retry button both
 * call StartFunction. StartFunction resets state, switches to the saving view and does the work on
 * a background task. That task reaches the UI only through UpdateProgress, the timer and
 * ShowFinish, each marshalled with Execute.OnUIThread. After the run, IsAllFail and GetFailReason
 * expose the outcome.
 */
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.FormatConvert;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media.Animation;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// FormatConvertSaveDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FormatConvertSaveDialog : BaseWindow
    {
        ILog _logger = LogManager.GetLogger("FormatConvertSaveDialog");

        /// <summary>
        /// Destination folder for the batch save. When it is empty, StartFunction runs the single
        /// conversion instead.
        /// </summary>
        string _targetSavePath = string.Empty;

        /// <summary>
        /// Source file of the single conversion. A non-empty value makes ShowFinish and the view
        /// button use their single-file behaviour.
        /// </summary>
        string _singleConvertPath = string.Empty;

        string _singleConvertName = string.Empty;

        ConvertFunctionType _singleConvertType;

        /// <summary>
        /// Output path of the last single conversion. It is set whether or not the conversion
        /// succeeded, so the view button checks that the file exists.
        /// </summary>
        string _singleConvertFinalFile = string.Empty;

        /// <summary>
        /// Set by the stop button and polled once per file by the batch loop. The single conversion
        /// never reads it.
        /// </summary>
        bool _userStop = false;

        /// <summary>
        /// Set only by the batch save. It becomes true when the failure count reaches the number of
        /// files processed, including when the list is empty.
        /// </summary>
        bool _allFail = false;

        string _failReason = string.Empty;

        /// <summary>
        /// In the single conversion the timer counts this up in whole percent. In the batch save it
        /// holds the fraction done, from 0 to 1.
        /// </summary>
        double _progressValue = 0;

        public FormatConvertSaveDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            StartFunction();
        }

        private void Btn_success_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_success_view_Click(object sender, RoutedEventArgs e)
        {
            // Batch mode opens the destination folder. Single mode opens Explorer with the
            // converted file selected.
            if (string.IsNullOrWhiteSpace(_singleConvertPath))
            {
                if (string.IsNullOrWhiteSpace(_targetSavePath))
                    return;
                if (!Directory.Exists(_targetSavePath))
                    return;
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "explorer.exe",
                    Arguments = "\"" + (_targetSavePath ?? "") + "\"",
                    UseShellExecute = true
                });
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_singleConvertFinalFile))
                    return;
                if (!File.Exists(_singleConvertFinalFile))
                    return;
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + _singleConvertFinalFile + "\"");
                }
                catch(Exception ex)
                {
                    _logger.Info("Open single convert final file ex: " + ex.Message);
                }
            }
        }

        private void Btn_fail_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_stop_Click(object sender, RoutedEventArgs e)
        {
            _userStop = true;
        }

        void ShowSaving()
        {
            img_finish.Visibility = sp_finish.Visibility =
                btn_success_close.Visibility = btn_success_view.Visibility =
                btn_fail_close.Visibility = img_fail.Visibility = btn_retry.Visibility = Visibility.Collapsed;
            // An empty target path means a single conversion, so the converting text replaces the
            // saving text.
            txt_doing.Text = LanSer.GetString(string.IsNullOrWhiteSpace(_targetSavePath) ? "ICR_text1030_converting" : "ICR_text1030_savingnumber");
            gif_saving.Visibility = sp_saving.Visibility =
                btn_stop.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The view depends only on successNum: zero means everything failed, and then the success
        /// buttons are hidden. In single mode the title reads convert finish or convert fail, and a
        /// failure shows the retry button instead of the fail close button.
        /// </summary>
        void ShowFinish(int successNum, int failNum, string failReason)
        {
            // Stored before the UI dispatch, so GetFailReason reflects the latest run.
            _failReason = failReason;
            Execute.OnUIThread(() => 
            {
                bool allFailed = successNum == 0;
                img_finish.Visibility = sp_finish.Visibility = Visibility.Visible;
                btn_success_close.Visibility = btn_success_view.Visibility = allFailed ? Visibility.Collapsed : Visibility.Visible;
                btn_fail_close.Visibility = allFailed ? Visibility.Visible : Visibility.Collapsed;
                if (string.IsNullOrWhiteSpace(_singleConvertPath))
                {
                    string savesucc = LanSer.GetString("ICR_text1030_savesuccesscount");
                    string savefail = LanSer.GetString("ICR_text1030_savefailcount");
                    // Each count line is filled only when its count is positive. The fail format
                    // takes both the count and the reason text.
                    txt_success.Text = successNum > 0 ? string.Format(savesucc, successNum) : "";
                    txt_fail.Text = failNum > 0 ? string.Format(savefail, failNum, failReason) : "";
                }
                else
                {
                    txt_finishTitle.Text = LanSer.GetString(allFailed ? "ICR_text1030_convertfail" : "ICR_text1030_convertfinish");
                    txt_success.Visibility = txt_fail.Visibility = Visibility.Collapsed;
                    img_fail.Visibility = allFailed ? Visibility.Visible : Visibility.Collapsed;
                    img_finish.Visibility = allFailed ? Visibility.Collapsed : Visibility.Visible;
                    if (allFailed)
                    {
                        btn_fail_close.Visibility = Visibility.Collapsed;
                        btn_retry.Visibility = Visibility.Visible;
                    }
                }
                gif_saving.Visibility = sp_saving.Visibility =
                        btn_stop.Visibility = Visibility.Collapsed;
            });
        }

        void UpdateProgress(int current, int total)
        {
            Execute.OnUIThread(() =>
            {
                // For example, current 3 and total 10 show "(3/10)" and set the bar to 0.3. The
                // batch loop calls this only once it has a file, so total is at least 1.
                txt_numinfo.Text = string.Format("({0}/{1})", current, total);
                _progressValue = (double)current / total;
                SaveProgress.Value = _progressValue;
            });
        }

        public void SetTargetPath(string targetPath)
        {
            _targetSavePath = targetPath;
        }

        public void SetSingleConvert(string originFilePath, string originFileName, ConvertFunctionType cft)
        {
            _singleConvertPath = originFilePath;
            _singleConvertName = originFileName;
            _singleConvertType = cft;
        }

        public bool IsAllFail()
        {
            return _allFail;
        }

        public string GetFailReason()
        {
            return _failReason;
        }

        void StartFunction()
        {
            // Resetting these on every run lets a retry start again from zero progress with no
            // stop request pending.
            _userStop = false;
            _allFail = false;
            _progressValue = 0;
            ShowSaving();
            Task.Factory.StartNew(() =>
            {
                if (string.IsNullOrWhiteSpace(_targetSavePath))
                {
                    DateTime sttt = DateTime.Now;
                    
                    // The converters report no progress, so a one-second timer advances the bar by
                    // one percent per tick until the conversion returns. Each tick shows the value
                    // before incrementing it.
                    var v_OverallTimer = new Timer(1000);
                    // Hook up the Elapsed event for the timer. 
                    v_OverallTimer.Elapsed += ((x, y) =>
                    {
                        Execute.OnUIThread(() => 
                        {
                            txt_numinfo.Text = _progressValue.ToString("0") + "%";
                            SaveProgress.Value = _progressValue++;}
                        );
                    });
                    v_OverallTimer.AutoReset = true; // <-- (makes it work repeatedly)
                    v_OverallTimer.Enabled = true;
                    v_OverallTimer.Start();

                    // Output goes to a fixed subfolder on the root drive of the path from
                    // ICR_DiskSpaceHelper. The folder is created if needed, and the attributes
                    // from ICR_FilePathHelper are applied on every run.
                    string tempPath = Path.Combine(Path.GetPathRoot(ICR_DiskSpaceHelper.GetUltdataSavePath()), "Peldabex UltData", "MenuConvert");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    File.SetAttributes(tempPath, ICR_FilePathHelper.GetAttibuteByInt(2));

                    string format = string.Empty;
                    string targetFile = string.Empty;
                    string reason = string.Empty;
                    int ret = 0;

                    if (_singleConvertType == ConvertFunctionType.HeicToJpg)
                    {
                        format = ".jpg";
                        // The output name keeps the source file's stem and adds the new extension,
                        // with invalid characters replaced by "_". For example, "IMG_0001.HEIC"
                        // becomes "IMG_0001.jpg".
                        targetFile = Path.Combine(tempPath, ICR_FilePathHelper.ReplaceInvalidChars(Path.GetFileNameWithoutExtension(_singleConvertName) + format, "_"));
                        ret = DeviceManager.GetInstance().ConverterHeicPhoto(_singleConvertPath, targetFile, 100);
                        // Any nonzero return from the HEIC converter counts as a failure with the
                        // generic retry reason.
                        if (ret != 0)
                        {
                            reason = LanSer.GetString("ICR_text1030_convertfailretry");
                        }
                    }
                    else
                    {
                        format = ".pdf";
                        targetFile = Path.Combine(tempPath, ICR_FilePathHelper.ReplaceInvalidChars(Path.GetFileNameWithoutExtension(_singleConvertName) + format, "_"));
                        string stdOutput, errorOutput;
                        ret = CallCmdHelper.CallEpub2Pdf(_singleConvertPath, targetFile, out stdOutput, out errorOutput);
                        // Return codes 1 and 2 from the EPUB converter map to the read-failure and
                        // open-input-failure reasons. Any other nonzero value uses the generic
                        // retry reason.
                        switch (ret)
                        {
                            case 0:
                                break;
                            case 1:
                                reason = ICloudLanguageKeyHelper.GetString(LanSer, "ICR_text1030_readfilefail");
                                break;
                            case 2:
                                reason = ICloudLanguageKeyHelper.GetString(LanSer, "ICR_text1030_openinputfail");
                                break;
                            default:
                                reason = ICloudLanguageKeyHelper.GetString(LanSer, "ICR_text1030_convertfailretry");
                                break;
                        }
                    }

                    // The timer is stopped before the result is shown, so the bar stops advancing.
                    v_OverallTimer.Stop();
                    v_OverallTimer.Close();

                    _singleConvertFinalFile = targetFile;

                    bool success = ret == 0;

                    double useTime = (DateTime.Now - sttt).TotalSeconds;
                    CoreFunc cf = _singleConvertType == ConvertFunctionType.HeicToJpg ? CoreFunc.Tools_Convert_Heic : CoreFunc.Tools_Convert_Epub;
                    // Reports to analytics the elapsed whole seconds, Success or Fail, and the
                    // reason text, under the HEIC or EPUB function.
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(cf, null, 0, GACategory.FormatConversion_Right, GAction.Result_Conversion, new Dictionary<string, string>()
                    {
                        { "Label1", useTime.ToString("0") },
                        { "Label2", success ? "Success" : "Fail" },
                        { "Label3", reason }
                    }, null);
                    // A single file yields counts of 1 and 0 on success, or 0 and 1 on failure.
                    ShowFinish(success ? 1 : 0, success ? 0 : 1, reason);
                    return;
                }
                // successNum is incremented for every file that is not saved, so it ends as the
                // failure count passed to ShowFinish.
                int successNum = 0;
                int index = 1;
                int all = ConvertListVM.Instance.AllFiles.Count;
                string reasonText = "";
                List<string> reasonList = new List<string>();
                foreach (ConvertListDataStruct cldata in ConvertListVM.Instance.AllFiles)
                {
                    UpdateProgress(index++, all);
                    // Progress is updated before the stop check, so index has already moved past
                    // the current file. Stopping on the third file sets all to 2, the number of
                    // files finished before it.
                    if(_userStop) { all = index - 2; break; }
                    // A file whose conversion did not succeed, or whose converted output is
                    // missing, is counted as failed with the retry reason.
                    if(cldata.procedureType != ConvertProcedureType.ConvertSuccess)
                    {
                        reasonList.Add("ICR_text1030_savefailretry");
                        successNum++;
                        continue;
                    }
                    if(string.IsNullOrWhiteSpace(cldata.targetPath) || !File.Exists(cldata.targetPath))
                    {
                        reasonList.Add("ICR_text1030_savefailretry");
                        successNum++;
                        continue;
                    }
                    try
                    {
                        string fileName = Path.GetFileName(cldata.targetPath);
                        // Only the file name is kept, so when two sources share a converted name,
                        // the later one ends up in the folder.
                        string save = Path.Combine(_targetSavePath, fileName);
                        // Overwrites a file with the same name in the target folder.
                        File.Copy(cldata.targetPath, save, true);
                    }
                    catch (Exception ex)
                    {
                        // The exception type picks the reason key. Access denied maps to no
                        // permission. An IO error with Win32 code 39 or 112, the disk-full codes,
                        // maps to not enough space.
                        if (ex is UnauthorizedAccessException)
                        {
                            reasonList.Add("ICR_text1030_savefailnopermission");
                        }
                        else if (ex is IOException)
                        {
                            // The low 16 bits of the HRESULT carry the Win32 error code.
                            var res = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                            if (res == 39 || res == 112)
                            {
                                reasonList.Add("ICR_text1030_savefailspaceless");
                            }
                            else
                            {
                                reasonList.Add("ICR_text1030_savefailretry");
                            }
                        }
                        else
                        {
                            reasonList.Add("ICR_text1030_savefailretry");
                        }
                        successNum++;
                        _logger.Info("SaveAll ex: " + cldata.sourcePath + ", " + _targetSavePath + ", " + ex.ToString());
                    }
                }

                // For example, 5 files with 5 failures gives true. An empty list gives 0 >= 0,
                // which is also true.
                _allFail = successNum >= all;
                // Only distinct reason keys count. None gives empty text, one is translated as it
                // is, and several collapse into the generic retry reason.
                var list = reasonList.Distinct();
                if(list.Count() == 0)
                {
                    reasonText = "";
                }
                else if(list.Count() == 1)
                {
                    reasonText = ICloudLanguageKeyHelper.GetString(LanSer, list.First());
                }
                else
                {
                    reasonText = LanSer.GetString("ICR_text1030_savefailretry");
                }
                // all minus the failure count is the number saved. After a stop, only the files
                // reached before the stop are counted.
                ShowFinish(all - successNum, successNum, reasonText);

            }
            );
        }

        private void Btn_retry_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the same work with the stored mode and paths.
            StartFunction();
        }
    }
}
