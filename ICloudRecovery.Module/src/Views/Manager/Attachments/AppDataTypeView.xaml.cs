/*
 * Code-behind for a page that shows one kind of app data. The constructor picks the AppDataItems
 * entry of the shared AttachmentsVM whose media type matches the selected attachment type, and
 * makes it the DataContext. A left mouse press on an item grid is then read as a single or a
 * double click, using a 200 ms DispatcherTimer together with the shared counter i, the flag
 * hasDoubleClick and currentVM. A single click toggles the item's selection through
 * SelectFileDirectory, and a double click opens the item through SwitchToDataDisplayCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System.Linq;
using ICloudRecovery.Module.Helper;
using System.Windows.Threading;
using System;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// AppDataTypeView.xaml 的交互逻辑  ,应用数据展示页面
    /// </summary>
    public partial class AppDataTypeView : UserControl
    {
        /// <summary>
        /// i counts the presses in the current click window; hasDoubleClick tells a pending timer
        /// tick that a double click has already handled the press.
        /// </summary>
        int i = 0; bool hasDoubleClick = false;
        public AppDataTypeView()
        {
            this.InitializeComponent();
            switch (AttachmentsVM.Instance.SelectedAttType)
            {
                case SelectedAttachType.AppPhoto:
                    // FirstOrDefault gives null when no entry has the matching media type, which
                    // leaves a null DataContext.
                    var appPhotoVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);
                    this.DataContext = appPhotoVM;
                    break;
                case SelectedAttachType.AppVideo:
                    var appVideoVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);
                    this.DataContext = appVideoVM;
                    break;
                case SelectedAttachType.AppAudio:
                    var appAudioVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);
                    this.DataContext = appAudioVM;
                    break;
                case SelectedAttachType.AppDocument:
                    var appDocVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);
                    this.DataContext = appDocVM;
                    break;
                case SelectedAttachType.iCloud:
                    var appiCloudDocVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                    this.DataContext = appiCloudDocVM;
                    break;
                // For KakaoTalk and any unlisted type, DataContext is not set here, so it stays
                // whatever WPF inherits from the parent element.
                case SelectedAttachType.KakaoTalk:
                    break;
                default:
                    break;
            }
           
        }
        /// <summary>
        /// 鼠标点击事件判断双击与单击
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            /* Grid等状态视图 */
            var grid = sender as Grid;
            // The handler expects the page DataContext to be an AppMediaFilesVM, while the pressed
            // grid carries its own AppDataVM.
            var appMediaVM = this.DataContext as AppMediaFilesVM;//父层viewModel绑定
            var appDataVm = grid.DataContext as AppDataVM; //子页面状态绑定
            currentVM = appDataVm;
            i++;
            // Each press creates its own timer, so the timer from a first press still ticks after
            // a double click.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;//计时器停止
                SelectFileDirectory();
                i = 0;
                hasDoubleClick = false;
            };
            timer.IsEnabled = true;//计时器启动
            // Example: the first press makes i 1 and starts timer A. A second press within 200 ms
            // makes i 2, stops its own timer, sets hasDoubleClick and opens the item. When A then
            // ticks, the toggle is skipped and the state resets to 0 and false.
            if (i % 2 == 0)
            {
                timer.IsEnabled = false;//计时器停止
                i = 0;
                hasDoubleClick = true;
                appMediaVM.SwitchToDataDisplayCommand.Execute(appDataVm);
            }
        }
        AppDataVM currentVM;

        /// <summary>
        /// 选择文件目录
        /// </summary>
        private void SelectFileDirectory()
        {
            // This check means a double click never also toggles the selection.
            if (!hasDoubleClick)
            {
                var statusGrid = this.DataContext as AppMediaFilesVM;
                statusGrid.SelectOrUnSelectCommand.Execute(currentVM);
            }
        }
    }
}
