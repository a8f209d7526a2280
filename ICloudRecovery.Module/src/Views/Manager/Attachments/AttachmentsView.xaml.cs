/*
 * Code-behind for the attachment category list. It fills each category's localized TypeName when
 * the view loads, and again whenever the language service raises LanguageChangedEvent. Clicks on a
 * category are read as single or double the same way as in AppDataTypeView. After 200 ms a single
 * click toggles the category's selection through AttachmentsVM.SelectOrUnSelectCommand, while a
 * second press within that window runs SwitchToDataDisplayCommand instead and suppresses the
 * toggle. Unloaded removes the language subscription and both lifecycle handlers, and it reads
 * _languageSer, which only Loaded assigns.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// AttachmentsView.xaml 的交互逻辑
    /// </summary>
    public partial class AttachmentsView : UserControl
    {
        private ILanguageService _languageSer;
        /// <summary>
        /// i counts presses inside the 200 ms window; hasDoubleClick lets the first press's timer
        /// know that a double click already acted.
        /// </summary>
        int i = 0; bool hasDoubleClick = false;
        public AttachmentsView() {
            this.InitializeComponent();
            this.Loaded -= AttachmentsView_Loaded;
            this.Loaded += AttachmentsView_Loaded;
            this.Unloaded -= AppDataTypeView_Unloaded;
            this.Unloaded += AppDataTypeView_Unloaded;
        }
        private void AttachmentsView_Loaded(object sender, RoutedEventArgs e)
        {
            this._languageSer = IoC.Get<ILanguageService>();
            if (this._languageSer != null)
            {
                // Removing the handler before adding it keeps a single subscription if Loaded runs
                // again.
                this._languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                this._languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
            // Items?.Count > 0 is false both when Items is null and when it is empty, so an empty
            // list does no work.
            if (ic.Items?.Count > 0)
            {
                var objects = ic.ItemsSource;
                foreach (var item in objects)
                {
                    // Every ItemsSource entry is expected to be an AttachmentsModelVM; any other
                    // type gives null here.
                    var data = item as AttachmentsModelVM;
                    switch (data.AttType)
                    {
                        case AttachmentsType.Photos:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Photos");
                            break;
                        case AttachmentsType.Videos:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Videos");
                            break;
                        case AttachmentsType.Audios:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Audios");
                            break;
                        case AttachmentsType.Documents:
                            // The Documents category takes its label from the key
                            // ListView_Document_Phone, not from a Documents key.
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Phone");
                            break;
                        case AttachmentsType.Others:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Others");
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the Loaded labeling so the names follow the newly chosen language. The strings
        /// come from Components.LanSer, while the event itself comes from the IoC service.
        /// </summary>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if (ic.Items?.Count > 0)
            {
                var objects = ic.ItemsSource;
                foreach (var item in objects)
                {
                    var data = item as AttachmentsModelVM;
                    switch (data.AttType)
                    {
                        case AttachmentsType.Photos:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Photos");
                            break;
                        case AttachmentsType.Videos:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Videos");
                            break;
                        case AttachmentsType.Audios:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Audios");
                            break;
                        case AttachmentsType.Documents:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Phone");
                            break;
                        case AttachmentsType.Others:
                            data.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Others");
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Loaded is detached too, so if this instance is loaded again its labels are not refreshed
        /// and no language subscription is made.
        /// </summary>
        private void AppDataTypeView_Unloaded(object sender, RoutedEventArgs e) {
            this.Loaded -= AttachmentsView_Loaded;
            this.Unloaded -= AppDataTypeView_Unloaded;
            this._languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        /// <summary>
        /// 鼠标点击事件判断双击与单击
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as Grid;
            var appMediaVM = this.DataContext as AttachmentsVM;
            var appDataVm = grid.DataContext as AttachmentsModelVM;
            // The item of the latest press is stored so that the timer tick can toggle that item.
            currentVM = appDataVm;
            i++;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            // The tick resets i before SelectFileDirectory runs and clears hasDoubleClick only
            // afterwards, so the flag is still set when the selection check reads it.
            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;//计时器停止
                i = 0;
                SelectFileDirectory();
                hasDoubleClick = false;
            };
            timer.IsEnabled = true;//计时器启动
            // Example: the first press makes i 1 and starts its timer. A second press within 200
            // ms makes i 2, stops the new timer and opens the category. The first timer's tick
            // then finds hasDoubleClick true and skips the toggle.
            if (i % 2 == 0)
            {
                timer.IsEnabled = false;//计时器停止
                i = 0;
                hasDoubleClick = true;
                appMediaVM.SwitchToDataDisplayCommand.Execute(appDataVm);
            }
        }
        /// <summary>
        /// Item of the latest press, read by SelectFileDirectory when the timer ticks.
        /// </summary>
        AttachmentsModelVM currentVM;
        /// <summary>
        /// 选择文件目录
        /// </summary>
        private void SelectFileDirectory()
        {
            // When a double click has already opened the category, the pending tick does nothing
            // here.
            if (!hasDoubleClick)
            {
                var statusGrid = this.DataContext as AttachmentsVM;
                statusGrid.SelectOrUnSelectCommand.Execute(currentVM);
            }
        }
    }
}
