/*
 * Code-behind for the SMS message view, bound to the shared MessageVM.Instance. A double click on
 * a message whose type carries media opens the preview window. The window gets every media message
 * currently in the list and starts at the clicked one. Once the list's panel has loaded, the
 * message list is scrolled to its bottom. UseTheScrollViewerScrolling re-raises wheel previews
 * from an element as bubbling MouseWheel events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.Views.Manager.Photo;
using static ICloudRecovery.Module.Helper.ICR_RegisterLimitHelper;
using System.IO;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Base;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using LangService = AppService.Component.ILanguageService;
using System.Windows.Input;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Views.Manager.Message
{
    /// <summary>
    /// 短信
    /// </summary>
    public partial class MessageView
    {
        private LangService LanService;
        //存在必要内容的集合
        private List<MessageContentType> _types = new List<MessageContentType>() { MessageContentType.Image, MessageContentType.Audio, MessageContentType.Video, MessageContentType.File, MessageContentType.Location };
        public MessageView()
        {
            InitializeComponent();
            this.DataContext = MessageVM.Instance;
        }

        #region 鼠标滚动
        /// <summary>  
        /// 记得调用此方法传送一个FrameWorkElement对象来打开滚动：  
        /// 如有一个ScrollViewer控件  
        /// svForPlat.PreviewMouseWheel += new MouseWheelEventHandler(OnSvScrolling)  
        /// </summary>  
        /// <param name="fElement"></param>  
        /// <returns></returns>  
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            // Each call attaches another anonymous handler, which cannot be removed later because
            // no reference to it is kept.
            fElement.PreviewMouseWheel += (sender, e) =>
            {
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice
                        , e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                fElement.RaiseEvent(eventArg);
            };
        }
        #endregion

        #region 预览图片
        private void Ct_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handler runs on every click, so the ClickCount check lets only the second click
            // of a double click go on.
            if (e.ClickCount < 2)
            {
                return;
            }
            // The clicked element is expected to be a Border whose DataContext is the
            // MessageModel.
            var SelectMsg = (sender as Border).DataContext as MessageModel;
            if (_types.Contains(SelectMsg.MsgType))
            {
                // Only the items currently in the list are used, in list order, so the preview can
                // page through them.
                var msgs = list.Items.Cast<MessageModel>().Where(x => _types.Contains(x.MsgType)).ToList();
                List<IPreview> previews = new List<IPreview>();
                foreach (var msg in msgs)
                {
                    PreviewBase imgPreview = new PreviewBase() { PreviewImage = msg.Content };
                    // Path, file name and size are filled only for attachments carried as
                    // StructSMSItemMedia. Other messages get just the preview image from Content.
                    if (msg.Data is StructSMSItemMedia smsItemMedia)
                    {
                        imgPreview.Path = smsItemMedia.media_backup_path;
                        imgPreview.FileName = smsItemMedia.transfer_name;
                        imgPreview.FileSize = smsItemMedia.total_bytes;
                    }
                    // Location messages preview as images. File and any other type in _types fall
                    // through to Document.
                    switch (msg.MsgType)
                    {
                        case MessageContentType.Image:
                        case MessageContentType.Location:
                            imgPreview.Type = FileType.Image;
                            break;
                        case MessageContentType.Audio:
                            imgPreview.Type = FileType.Audio;
                            break;
                        case MessageContentType.Video:
                            imgPreview.Type = FileType.Video;
                            break;
                        default:
                            imgPreview.Type = FileType.Document;
                            break;
                    }
                    previews.Add(imgPreview);
                }
                // The start item is the preview whose Path equals the clicked message's Content.
                // If none matches, null is passed as the start item.
                PreviewWindow.Show(previews, previews.FirstOrDefault(x => x.Path == SelectMsg.Content), false);
            }
        }
        #endregion

        /// <summary>
        /// 通告ScrollViewer已经加载完成
        /// </summary>
        private void VirtualizingStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            //虽然已加载但是不可操作
            (sender as Panel).Dispatcher.InvokeAsync(() =>
            {
                // InvokeAsync queues the lookup behind the dispatcher's current work, so the
                // ScrollViewer inside list can be found and scrolled once it is ready.
                var scrollView = VisualTreeHelperEx.GetChildObject<ScrollViewer>(list);
                scrollView?.ScrollToBottom();
            });
        }
    }
}
