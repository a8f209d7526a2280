/*
 * Renders one chat message bound to a MsgModel, exposing its text, image paths and colours as
 * string and double dependency properties for the XAML to bind. Construction loads the XAML and
 * then makes sure the shared WPF asset dictionary is merged. A left-button press on a border opens
 * the message's Tag as a web link, but only after the registration check passes and only for http
 * or https addresses. A double click on a media message gathers the image, audio, video and file
 * messages from the surrounding list and opens the preview window with the clicked one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ICloudRecovery.Module.Helper;
using AppService;
using System.Windows.Interop;
using AppService.Component;
using System.Diagnostics;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// MsgCtl.xaml 的交互逻辑
    /// </summary>
    public partial class MsgCtl : UserControl
    {
        ILanguageService LanService;
        /// <summary>
        /// The four previewable media types; the double-click handler filters sibling messages
        /// through this list, so a type added here also joins the preview list.
        /// </summary>
        List<MsgType> _fileType = new List<MsgType>() { MsgType.Image, MsgType.Audio, MsgType.Video, MsgType.File };
        public MsgCtl()
        {
            InitializeComponent();
            InitResource();
        }
        void InitResource()
        {
            // Dictionaries without a Source are skipped, and a match only needs the Source path to
            // contain the WPFAssets Assets.xaml component path, so the helper is called only while
            // no such dictionary is present.
            if (!App.Current.Resources.MergedDictionaries.Any(x => x.Source != null && x.Source.OriginalString.Contains("/WPFAssets;component/Assets.xaml")))
            {
                iCloudPurchaseInitHelper.EnsureDictionaryLoaded("pack://application:,,,/WPFAssets;component/Assets.xaml");
            }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// This string Content hides the Content inherited from UserControl and is backed by its
        /// own ContentProperty, so code holding a MsgCtl reference reads and writes this value, not
        /// the control's displayed child.
        /// </summary>
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        public string BackBrush
        {
            get { return (string)GetValue(BackBrushProperty); }
            set { SetValue(BackBrushProperty, value); }
        }
        public string ForeBrush
        {
            get { return (string)GetValue(ForeBrushProperty); }
            set { SetValue(ForeBrushProperty, value); }
        }
        public double MaxContentWidth
        {
            get { return (double)GetValue(MaxContentWidthProperty); }
            set { SetValue(MaxContentWidthProperty, value); }
        }
        public string BorderColorBrush
        {
            get { return (string)GetValue(BorderColorBrushProperty); }
            set { SetValue(BorderColorBrushProperty, value); }
        }
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }
        public string ImgPath
        {
            get { return (string)GetValue(ImgPathProperty); }
            set { SetValue(ImgPathProperty, value); }
        }
        public string FailedImgPath
        {
            get { return (string)GetValue(FailedImgPathProperty); }
            set { SetValue(FailedImgPathProperty, value); }
        }
        public string NotifyMsgBackBrush
        {
            get { return (string)GetValue(NotifyMsgBackBrushProperty); }

            set { SetValue(NotifyMsgBackBrushProperty, value); }
        }

        public string NotifyMsgForeBrush
        {
            get { return (string)GetValue(NotifyMsgForeBrushProperty); }
            set { SetValue(NotifyMsgForeBrushProperty, value); }
        }
        public double NotifyMsgFontSize
        {
            get { return (double)GetValue(NotifyMsgFontSizeProperty); }
            set { SetValue(NotifyMsgFontSizeProperty, value); }
        }
        public double NotifyMsgMaxWidth
        {
            get { return (double)GetValue(NotifyMsgMaxWidthProperty); }
            set { SetValue(NotifyMsgMaxWidthProperty, value); }
        }
        public string NotifyMsgBorderBrush
        {
            get { return (string)GetValue(NotifyMsgBorderBrushProperty); }
            set { SetValue(NotifyMsgBorderBrushProperty, value); }
        }

        /// <summary>
        /// Registered as Title, the same name as the wrapper. The wrapper goes through
        /// TitleProperty, so both reach the same value.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register("Title", typeof(string), typeof(MsgCtl));

        public static readonly DependencyProperty ContentProperty =
          DependencyProperty.Register("Content", typeof(string), typeof(MsgCtl));

        /// <summary>
        /// Each brush-like property is a plain string whose default applies whenever the XAML or
        /// caller leaves it unset.
        /// </summary>
        public static readonly DependencyProperty BackBrushProperty =
          DependencyProperty.Register("BackBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#FFC5C5C5"));
        public static readonly DependencyProperty ForeBrushProperty =
         DependencyProperty.Register("ForeBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#FF333333"));
        /// <summary>
        /// Defaults are written as double literals (300d, 13d, 12.0, 300.0) because WPF checks that
        /// a metadata default matches the registered type; an int literal would make registration
        /// throw when the class is first initialised.
        /// </summary>
        public static readonly DependencyProperty MaxContentWidthProperty =
         DependencyProperty.Register("MaxContentWidth", typeof(double), typeof(MsgCtl), new PropertyMetadata(300d));
        public static readonly DependencyProperty BorderColorBrushProperty =
         DependencyProperty.Register("BorderColorBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#FFFFFF"));
        public static readonly DependencyProperty TextFontSizeProperty =
         DependencyProperty.Register("TextFontSize", typeof(double), typeof(MsgCtl), new PropertyMetadata(13d));
        public static readonly DependencyProperty ImgPathProperty =
         DependencyProperty.Register("ImgPath", typeof(string), typeof(MsgCtl), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty FailedImgPathProperty =
        DependencyProperty.Register("FailedImgPath", typeof(string), typeof(MsgCtl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty NotifyMsgBackBrushProperty =
              DependencyProperty.Register("NotifyMsgBackBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#EEEEEE"));
        public static readonly DependencyProperty NotifyMsgForeBrushProperty =
       DependencyProperty.Register("NotifyMsgForeBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#999999"));
        public static readonly DependencyProperty NotifyMsgFontSizeProperty =
        DependencyProperty.Register("NotifyMsgFontSize", typeof(double), typeof(MsgCtl), new PropertyMetadata(12.0));
        public static readonly DependencyProperty NotifyMsgMaxWidthProperty =
         DependencyProperty.Register("NotifyMsgMaxWidth", typeof(double), typeof(MsgCtl), new PropertyMetadata(300.0));
        public static readonly DependencyProperty NotifyMsgBorderBrushProperty =
         DependencyProperty.Register("NotifyMsgBorderBrush", typeof(string), typeof(MsgCtl), new PropertyMetadata("#FF4A4A4A"));

        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //打开接受或拒绝文件传输链接
            var model = (sender as Border).DataContext as MsgModel;
            // The check runs on the iTunesBackupUUID held by the DataSelectVM singleton; when it
            // returns false the click is ignored and no link is opened.
            if (!ICR_RegisterLimitHelper.isRegDeviceLimit(ViewModels.RecoverFromDevice.DataSelectVM.Instance.iTunesBackupUUID))
            {
                return;
            }
            try
            {
                Uri link;
                // The Tag must parse as an absolute URI with an http or https scheme; a null or
                // relative Tag fails to parse and returns, and a plain file path parses with the
                // file scheme and is rejected.
                if (!Uri.TryCreate(model.Tag, UriKind.Absolute, out link)
                    || (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }
                // Any exception from starting the link is caught and dropped, so a failed launch
                // leaves the UI unchanged.
                Process.Start(link.AbsoluteUri);
            }
            catch (Exception ex)
            {
            }
        }

        private void Control_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var control = sender as Control;
            var model = control.DataContext as MsgModel;
            // Text and other non-media messages ignore the double click.
            if (model.MessageType != MsgType.Image && model.MessageType != MsgType.Audio && model.MessageType != MsgType.Video && model.MessageType != MsgType.File)
            {
                return;
            }

            // Siblings come from the ItemsControl found by GetParentObject, in item order,
            // filtered through _fileType; for example items [text, image A, text, video B] give
            // the list [A, B].
            var model_list = control.GetParentObject<ItemsControl>().Items.Cast<MsgModel>().Where(x => _fileType.Contains(x.MessageType));
            var list = new List<CYSAREX.Preview.Interfaces.IPreview>();
            foreach (var item in model_list)
            {
                list.Add(item);
            }
            var current = sender as FrameworkElement;
            if (current != null)
            {
                // The clicked message is read again as IPreview and passed with the list, so Show
                // gets the whole media set plus the clicked entry, B in the example above; if the
                // cast fails no window opens.
                var current_model = current.DataContext as CYSAREX.Preview.Interfaces.IPreview;
                if (current_model != null)
                {
                    var currentWin = Views.Manager.Photo.PreviewWindow.Show(list, current_model, false);
                }
            }
        }

        private void CurrentCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
