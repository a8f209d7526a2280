/*
 * A modal WPF window that previews a list of IPreview items. The static Show builds it, falls back
 * to the first item when none is selected and blocks in ShowDialog. The constructor makes a
 * PreviewViewModel the DataContext and picks the recover button caption. The preview control's
 * events drive the rest: selection changes update the title and the position text kept in Uid, and
 * each finished load toggles a watermark, rewrites the button caption and sends analytics reports.
 * On close the view model is released, CheckedChanged subscribers are detached and the main view
 * model's occlusion flag, set on load, is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYSAREX.Preview.EventArgs;
using CYSAREX.Preview.Interfaces;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Enum;
using TS.ControlLibV2.Enums;
using AppService.Core;
using ICloudRecovery.Module.Helper;
using AppService.Component;
using System.IO;
using System.Windows.Media.Imaging;
using CYSAREX.Preview.Enums;
using ICloudRecovery.Module.ViewModels.FormatConvert;
using TS.MvvmLight.Messaging;
using log4net;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.Views.Manager.Photo
{
    /// <summary>
    /// PreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewWindow : Window
    {
        #region - Varaible / property -
        /// <summary>
        /// Taken once from the list passed in and used as the total in the position text, so it
        /// does not follow later changes to the list.
        /// </summary>
        private int _fileCount;
        private ILog _logger = LogManager.GetLogger("PreviewWindow");

        /// <summary>
        /// Raised from Preview_CheckedChanged after the messenger broadcast; every handler is
        /// removed again in Window_Closed.
        /// </summary>
        public event EventHandler<RoutedEventArgs> CheckedChanged;

        private AttachmentsModelVM _CurrentAttVm = new AttachmentsModelVM();

        private AppService.Component.ILanguageService lang =
            AppService.Core.IoC.Get<AppService.Component.ILanguageService>();

        #endregion

        #region - Constructor and Destructor -

        /// <summary>
        /// Cleared on the first selection change, so the initial scroll-into-view happens only once
        /// per window.
        /// </summary>
        private bool _isFirst = true;

        /// <summary>
        /// Turns preview error types into report labels. An error missing from this map gives an
        /// empty Label5 in the PhotoPre_Result report and "Unknown" in the iCloud Result_Preview
        /// report.
        /// </summary>
        private Dictionary<PreviewErrorType, string> _errorValeGa = new Dictionary<PreviewErrorType, string>()
        {
            { PreviewErrorType.Unknown, "Unknown"},
            { PreviewErrorType.MaxSize, "OverSize" },
            { PreviewErrorType.UnsupportedFormats, "Unsupported" },
            { PreviewErrorType.Timeout, "Timeout" },
        };

        /// <summary>
        /// Private, so windows are made only through Show. The files list must not be null because
        /// its Count is read. A null selectedItem throws inside the try, and the button keeps its
        /// caption from the markup.
        /// </summary>
        private PreviewWindow(List<IPreview> files, IPreview selectedItem, bool isiCloud = false)
        {
            this.InitializeComponent();

            this._fileCount = files.Count;
            // Routes the system close command to CloseWindow.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindow));
            // Owned by the main window, so the dialog stays in front of it.
            this.Owner = Application.Current.MainWindow;
            var vm = new PreviewViewModel(files, selectedItem, this, isiCloud);
            vm.SwitchCallBack += this.PreviewViewModel_SwitchCallBack;
            this.DataContext = vm;

            if (vm.File != null)
            {
                this.Title = string.Format(this.lang.GetString("PreviewTitle"), vm.File.FileName);
            }

            try
            {
                var isReg = vm.IsRegistered;
                bool isMyIphone = selectedItem is ICloudRecovery.Module.ViewModels.FormatConvert.ConvertListDataStruct;
                var isPhoto = selectedItem.Type == CYSAREX.Preview.Enums.FileType.Image;
                // The same caption rule as in Preview_PreviewResult. An unregistered
                // ConvertListDataStruct image gets "text1030_btn_removewrsave". Any other
                // ConvertListDataStruct gets "iCloud_Save". Everything else gets
                // "RecoverDevice_Analysis_RecoverPC".
                var isSavePhoto = isMyIphone && !isReg && isPhoto;
                this.btn_previewRecover.Content =
                    AppService.Component.Components.LanSer.GetString(
                        isSavePhoto ? "text1030_btn_removewrsave" : isMyIphone ? "iCloud_Save" : "RecoverDevice_Analysis_RecoverPC");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does not return until the dialog closes, then returns the closed window. With an empty
        /// list and no selection, selectedItem stays null and no Evernote logging happens.
        /// </summary>
        public static PreviewWindow Show(List<IPreview> files, IPreview selectedItem = null, bool isiCloud = false)
        {
            if (selectedItem == null)
            {
                selectedItem = files.FirstOrDefault();
            }

            PreviewWindow previewWindow = new PreviewWindow(files, selectedItem, isiCloud);
            if (selectedItem != null && selectedItem.Type == FileType.Evernote)
            {
                previewWindow.LogPreviewInput("Show.SelectedItem", selectedItem);
            }
            previewWindow.ShowDialog();

            return previewWindow;
        }

        private void PreviewViewModel_SwitchCallBack(object sender, IPreview e)
        {
        }

        /// <summary>
        /// Writes one diagnostic line for an item and never throws; any failure is logged as an
        /// error instead. The extension comes from Path and falls back to FileName only when Path
        /// has none. For example, Path "a/note" and FileName "n.enex" give FinalExt ".enex".
        /// </summary>
        private void LogPreviewInput(string stage, IPreview item)
        {
            try
            {
                if (item == null)
                {
                    this._logger.Info($"[PreviewDebug] Stage={stage}, Item=<null>");
                    return;
                }

                string path = item.Path;
                string fileName = item.FileName;
                // File.Exists runs only for a non-blank path; otherwise Exists is false.
                bool exists = !string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path);
                string pathExt = !string.IsNullOrWhiteSpace(path) ? Path.GetExtension(path) : string.Empty;
                string fileNameExt = string.Empty;
                if (string.IsNullOrWhiteSpace(pathExt) && !string.IsNullOrWhiteSpace(fileName))
                {
                    fileNameExt = Path.GetExtension(fileName);
                }
                string finalExt = !string.IsNullOrWhiteSpace(pathExt) ? pathExt : fileNameExt;

                this._logger.Info($"[PreviewDebug] Stage={stage}, Type={item.Type}, Path={path ?? "<null>"}, FileName={fileName ?? "<null>"}, Exists={exists}, FinalExt={finalExt ?? "<null>"}");
            }
            catch (Exception ex)
            {
                this._logger.Error($"[PreviewDebug] LogPreviewInput failed, Stage={stage}, Error={ex}");
            }
        }

        #endregion

        #region - Event handling methods -

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
            // Close raises Closed first, so Window_Closed has already run and collected once
            // before this second full collection.
            GC.Collect();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the reset in Window_Closed, so the flag is true only while this window
            // is open.
            MainViewModel.Instance.IsOcclusion = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MainViewModel.Instance.IsOcclusion = false;
            if (this.DataContext is PreviewViewModel vm)
            {
                vm.SwitchCallBack -= this.PreviewViewModel_SwitchCallBack;
                vm.Close();
            }
            if (this.CheckedChanged != null)
            {
                // Walks a snapshot of the invocation list and removes each handler, leaving the
                // event empty so the window no longer holds its subscribers.
                foreach (var temp1 in this.CheckedChanged.GetInvocationList())
                {
                    if (temp1 is EventHandler<RoutedEventArgs> temp2)
                    {
                        this.CheckedChanged -= temp2;
                    }
                }
            }
            GC.Collect();
        }

        private void Preview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UpdateLayout runs first so the item containers exist before ScrollIntoView is
            // called.
            if (this._isFirst)
            {
                this._isFirst = false;
                if (this.preview.SelectedItem != null)
                {
                    this.preview.UpdateLayout();
                    this.preview.ScrollIntoView(this.preview.SelectedItem);
                }
            }
            if (this.preview.SelectedItem is IPreview previewItem)
            {
                this.Title = string.Format(this.lang.GetString("PreviewTitle"), previewItem.FileName);
                // The position is one-based. SelectedIndex 2 with 10 files gives "(3/10)".
                this.Uid = $"({this.preview.SelectedIndex + 1}/{this._fileCount})";

                if (previewItem.Type == FileType.Evernote)
                {
                    this.LogPreviewInput("SelectionChanged", previewItem);
                }
            }
        }

        private void Preview_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Broadcasts true under the Checked token before passing the event on to this window's
            // subscribers.
            TS.MvvmLight.Messaging.Messenger.Default.Send(true, TypeCheckToken.Checked);
            this.CheckedChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles the end of each item's load. It sets the watermark and the button caption, then
        /// sends Show and Result reports. Any exception is logged and swallowed.
        /// </summary>
        private void Preview_PreviewResult(object sender, PreviewResultEventArgs e)
        {
            if (e == null)
                return;
            try
            {
                bool iscrack = false;
                var isMyIphone = e.Item is ConvertListDataStruct;
                var vm = this.DataContext as PreviewViewModel;
                if (vm != null)
                {
                    // Stays false without a view model. Otherwise it is true only for a successful
                    // load of an image from a ConvertListDataStruct while unregistered.
                    iscrack = (!vm.IsRegistered && object.Equals(e.State, FileLoadedState.Success)) && isMyIphone
                              && e.Item.Type ==
                              FileType.Image;
                }
                // The watermark is looked up by name in the preview's visual tree; if it is not
                // found, only the caption is updated.
                var img = VisualTreeHelperEx.GetChildObject<Image>(this.preview, "img_watermask");
                if (img != null)
                {
                    // The site, compared ignoring case, picks between two watermark images.
                    var site = AppService.Component.Components.AppConfig.Site.ToLower();
                    if ((site.Equals("galtanix", StringComparison.CurrentCultureIgnoreCase)) ||
                        (site.Equals("galtanixnet",StringComparison.CurrentCultureIgnoreCase)))
                    {
                        img.Source = new BitmapImage(new Uri(
                            "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/Watermark_GaltaNix.png",
                            UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        img.Source = new BitmapImage(new Uri(
                            "/ICloudRecovery.Module;component/Themes/Images/FormatConvert/Watermark_TS.png",
                            UriKind.RelativeOrAbsolute));
                    }
                    img.Visibility = iscrack ? Visibility.Visible : Visibility.Collapsed;
                }
                this.btn_previewRecover.Content =
                    AppService.Component.Components.LanSer.GetString(
                        iscrack ? "text1030_btn_removewrsave" : isMyIphone ? "iCloud_Save" : "RecoverDevice_Analysis_RecoverPC");

                var coreFunc = ICR_GAHelper.GetAllCoreFuncSource();
                // These iCloud, iTunes and app sources are all reported as Device_iPhone.
                if (CoreFunc.Device_iCloud == coreFunc || CoreFunc.Device_iTunes == coreFunc || CoreFunc.Device_APP_WhatsApp == coreFunc || CoreFunc.Device_APP_Line == coreFunc
                    || CoreFunc.Device_APP_Instagram == coreFunc || CoreFunc.Device_APP_KakaoTalk == coreFunc || CoreFunc.Device_APP_WeChat == coreFunc)
                {
                    coreFunc = CoreFunc.Device_iPhone;
                }
                // The Show report goes out only for non-paying users, while the Result report
                // further down is sent for every result.
                if (!iCloudMethodAction.IsPayUser)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, (int) GALevel.Depth_0,
                        GACategory.Preview, GAction.PhotoPre_Show, new Dictionary<string, string>() {
                        { "Label1", e.Item?.FileName},
                        { "Label2", e.Item?.Type.ToString()},
                        { "Label3", Path.GetExtension(e.Item?.FileName).TrimStart('.')}
                    }, onFinish: null);
                }

                if (vm != null)
                {
                    iCloudMethodAction.NotifyGa(
                        "iCloud_Preview",
                        "Show_Unlock",
                        null,
                        new Dictionary<string, string>()
                        {
                            { "Label1", iCloudMethodAction.NormalizeOptionalLabel(e.Item?.FileName) },
                            { "Label2", iCloudMethodAction.NormalizeOptionalLabel(e.Item?.Type.ToString()) },
                            { "Label3", iCloudMethodAction.NormalizeOptionalLabel(Path.GetExtension(e.Item?.FileName).TrimStart('.')) }
                        });
                }
                
                // When the item or its file name is null, GetExtension gives null and TrimStart
                // throws. The catch then logs the error and the rest of the reports are skipped.
                var lanel3 = Path.GetExtension(e.Item?.FileName).TrimStart('.');
                // Take is divided by 1000 and rounded to two places, so 1234 becomes "1.23".
                var lanel6 = $"{Math.Round(e.Take / 1000.0, 2).ToString()}";
                _logger.Info($"lanel3:{lanel3}——lanel6:{lanel6}");
                ICR_GAHelper.GetCurrentPreview(e.Item?.FileName, e.Item?.Type.ToString(), lanel3);

                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, (int) GALevel.Depth_0,
                    GACategory.Preview, GAction.PhotoPre_Result, new Dictionary<string, string>() {
                    { "Label1", e.Item?.FileName},
                    { "Label2", e.Item?.Type.ToString()},
                    { "Label3", Path.GetExtension(e.Item?.FileName).TrimStart('.')},
                    { "Label4", e.State.ToString()},
                    { "Label5", e.State == FileLoadedState.Success ? "" : this._errorValeGa.TryGetValue(e.Error, out var str) ? str: ""},
                    { "Label6", $"{Math.Round(e.Take / 1000.0, 2).ToString()}"}
                }, onFinish: null);

                // iCloud: Preview result GA (unified tracking)
                if (vm != null)
                {
                    // Label2 is the literal text "null" on success, and the mapped error or
                    // "Unknown" on failure.
                    iCloudMethodAction.NotifyGa(
                        "iCloud_Preview",
                        "Result_Preview",
                        null,
                        new Dictionary<string, string>()
                        {
                            { "Label1", e.State == FileLoadedState.Success ? "Success" : "Fail" },
                            { "Label2", e.State == FileLoadedState.Success ? "null" : (this._errorValeGa.TryGetValue(e.Error, out var errStr) ? errStr : "Unknown") }
                        });
                }
            }
            catch (Exception ex)
            {
                // Reporting failures are only logged, so they do not interrupt the preview.
                this._logger.Error($"sendGA Preview_PreviewResult:{ex}");
            }
        }

        private void Preview_ContentChanging(object sender, ContentChangingEventArgs e)
        {
        }

        /// <summary>
        /// Can be called from any thread because the work is marshalled to the UI thread. It acts
        /// only while the watermark is visible, then hides it and sets the button back to the plain
        /// recover caption.
        /// </summary>
        public void HideWaterMark()
        {
            Execute.OnUIThread(() =>
            {
                var img = VisualTreeHelperEx.GetChildObject<Image>(this.preview, "img_watermask");
                if (img != null && img.Visibility == Visibility.Visible)
                {
                    img.Visibility = Visibility.Collapsed;
                    this.btn_previewRecover.Content =
                        AppService.Component.Components.LanSer.GetString("RecoverDevice_Analysis_RecoverPC");
                }
            });
        }

        #endregion
    }
}
