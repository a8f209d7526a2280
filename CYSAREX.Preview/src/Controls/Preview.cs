/*
 * Provides a ListBox-based file preview in which each selection change starts a delayed switch.
 * The switch clears the shown content, waits Sleep milliseconds on a worker thread and abandons
 * itself if a newer switch began. It then checks the selected IPreview's extension and size, and
 * offers the item through the ContentChanging event before setting Content. Load state and error
 * are read-only dependency properties written through private keys, and final states, timeouts and
 * failed checks raise PreviewResult with milliseconds from a shared stopwatch. Every property
 * accessor goes through the Dispatcher so the worker thread can read and write them, and the
 * constructor wires the commands for previous, next, timeout, load result and the registration
 * prompt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Enums;
using CYSAREX.Preview.Commands;
using CYSAREX.Preview.EventArgs;
using CYSAREX.Preview.Interfaces;
using CYSAREX.Preview.Selectors.DataTemplateSelectors;
using ContentChangingEventArgs = CYSAREX.Preview.EventArgs.ContentChangingEventArgs;
using PreviewErrorType = CYSAREX.Preview.Enums.PreviewErrorType;
using PreviewResultEventArgs = CYSAREX.Preview.EventArgs.PreviewResultEventArgs;
using FileType = CYSAREX.Preview.Enums.FileType;
using FileSizeUnit = CYSAREX.Preview.Enums.FileSizeUnit;

namespace CYSAREX.Preview.Controls
{
    /// <summary>文件信息预览</summary>
    public class Preview : ListBox
    {
        #region 枚举 委托 路由事件

        /// <summary>选中更改事件处理程序</summary>
        public delegate void ContentChangingEventHandler(object sender, ContentChangingEventArgs e);

        /// <summary>返回事件</summary>
        public delegate void PreviewResultEventHandler(object sender, PreviewResultEventArgs e);

        /// <summary>选中更改事件</summary>
        public static RoutedEvent CheckedChangedEvent = EventManager.RegisterRoutedEvent("CheckedChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Preview));

        /// <summary>显示已注册事件</summary>
        public static RoutedEvent ShowRegisteredEvent = EventManager.RegisterRoutedEvent("ShowRegistered", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Preview));

        /// <summary>状态更改事件</summary>
        public static RoutedEvent StateChangedEvent = EventManager.RegisterRoutedEvent("StateChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Preview));

        /// <summary>选中更改事件</summary>
        public static RoutedEvent ContentChangingEvent = EventManager.RegisterRoutedEvent("ContentChanging", RoutingStrategy.Direct, typeof(ContentChangingEventHandler), typeof(Preview));

        /// <summary>返回事件</summary>
        public static RoutedEvent PreviewResultEvent = EventManager.RegisterRoutedEvent("PreviewResult", RoutingStrategy.Direct, typeof(PreviewResultEventHandler), typeof(Preview));

        /// <summary>选中更改事件</summary>
        public event RoutedEventHandler CheckedChanged
        {
            // Handlers are kept in the routed-event store under CheckedChangedEvent and fire when
            // Checked_Click raises it with the command parameter as source.
            add { AddHandler(CheckedChangedEvent, value); }
            remove { RemoveHandler(CheckedChangedEvent, value); }
        }

        /// <summary>显示已注册事件</summary>
        public event RoutedEventHandler ShowRegistered
        {
            // ShowRegistered_Click raises this event with this control as the event source.
            add { AddHandler(ShowRegisteredEvent, value); }
            remove { RemoveHandler(ShowRegisteredEvent, value); }
        }

        /// <summary>状态更改事件</summary>
        public event RoutedEventHandler StateChanged
        {
            // Raised by OnStateChanged on each actual change of State, before any PreviewResult
            // that the same change produces.
            add { AddHandler(StateChangedEvent, value); }
            remove { RemoveHandler(StateChangedEvent, value); }
        }

        /// <summary>选中更改事件</summary>
        public event ContentChangingEventHandler ContentChanging
        {
            // Handlers run before Content is set and can reject the item by marking the args as an
            // error, which OnContentChanging turns into an Error state.
            add { AddHandler(ContentChangingEvent, value); }
            remove { RemoveHandler(ContentChangingEvent, value); }
        }

        /// <summary>返回事件</summary>
        public event PreviewResultEventHandler PreviewResult
        {
            // Raised when State becomes Success or Error, by Timeout_Click and by a failed check
            // in Verify; each carries the stopwatch's elapsed milliseconds since the current
            // switch restarted it.
            add { AddHandler(PreviewResultEvent, value); }
            remove { RemoveHandler(PreviewResultEvent, value); }
        }

        #endregion

        /// <summary>时间花费</summary>
        private Stopwatch _take = Stopwatch.StartNew();

        /// <summary>切换序号</summary>
        private int _switchId;

        /// <summary>支持的文件类型</summary>
        private ConcurrentDictionary<FileType, List<string>> _fileTypes = new ConcurrentDictionary<FileType, List<string>>()
        {
            [FileType.Image] = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".ico", ".tif", ".tiff", ".gif", ".svg", ".wdp", ".arw", ".cr2", ".cr3", ".erf", ".nef", ".pef", ".orf", ".raw", ".srw", ".crw", ".raf", ".dng", ".mos", ".kdc", ".dcr", ".webp", ".psd", ".heic" },
            [FileType.Document] = new List<string> { ".doc", ".docx", ".docm", ".dotm", ".ppt", ".pptx", ".potm", ".pptm", ".xls", ".xlsx", ".xlsm", ".xltm", ".xml", ".csv", ".rtf", ".txt", ".pdf" }
        };

        #region 构造

        /// <summary>构造</summary>
        public Preview()
        {
            // Both selectors are handed this control through their _preview field at construction.
            ItemTemplateSelector = new PreviewListDataTemplateSelector { _preview = this };
            PreviewContentDataTemplateSelector = new PreviewContentDataTemplateSelector { _preview = this };
            // The commands live in dependency properties so they can be bound; each wraps a
            // private handler in the commands region.
            PrevCmd = new RelayCommand(Prev_Click);
            NextCmd = new RelayCommand(Next_Click);
            ShowRegisteredCmd = new RelayCommand(ShowRegistered_Click);
            TimeoutCmd = new RelayCommand(Timeout_Click);
            // LoadResultCmd takes a FileLoadedState parameter that LoadResult_Click writes into
            // State.
            LoadResultCmd = new RelayCommand<FileLoadedState>(LoadResult_Click);

            // Handles the library's Checked routed command when it reaches this control and turns
            // it into the CheckedChanged event.
            CommandBindings.Add(new CommandBinding(ControlCommand.Checked, Checked_Click));
        }

        /// <summary>单击选中</summary>
        private void Checked_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter becomes the event's Source, so handlers read the checked item
            // from e.Source rather than from the sender.
            RaiseEvent(new RoutedEventArgs(CheckedChangedEvent, e.Parameter));
        }

        #endregion

        #region 重写

        /// <summary>确定指定的项(第二个参数)是否是(第一个参数)的它自己的容器</summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are PreviewItem instances are displayed directly; anything else,
            // such as an IPreview data object, gets a container from GetContainerForItemOverride.
            return item is PreviewItem;
        }

        /// <summary>在项目模板（如果存在）内获取容器，该容器可用于显示指定数据项。</summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // ItemSize and ItemMargin are copied into the container when it is created, so
            // changing them later affects only containers generated afterwards.
            return new PreviewItem
            {
                Width = ItemSize.Width,
                Height = ItemSize.Height,
                Margin = ItemMargin
            };
        }

        /// <summary>当选定的项发生变化时调用。</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The base call runs first, so SelectedItem already reflects the new selection and
            // SelectionChanged handlers have run before the switch begins.
            base.OnSelectionChanged(e);
            // Every selection change, including clearing the selection to null, starts a new
            // switch; Prev_Click and Next_Click reach here by setting SelectedItem.
            Switch(SelectedItem);
        }

        /// <summary>在选中的实体或文件改变时</summary>
        protected virtual void OnContentChanging(object obj)
        {
            // Called on the worker thread started by Switch, after the item passed Verify and was
            // still the latest selection.
            var e = new ContentChangingEventArgs(ContentChangingEvent, obj);
            // Handlers run synchronously, so any IsError and Error they set on the args are
            // visible on the next line.
            RaiseEvent(e);
            if (e.IsError)
            {
                // A rejected item leaves Content null, as Switch cleared it; State is written
                // before Error, so StateChanged and PreviewResult handlers raised by this write
                // still see the previous Error value.
                SetValueV2(StatePropertyKey, FileLoadedState.Error);
                SetValueV2(ErrorPropertyKey, e.Error);
                return;
            }
            // Setting Content lets LoadResult_Click accept later load results, since it ignores
            // them while Content is null; State stays Unload until such a result arrives.
            Content = obj;
        }

        #endregion

        #region 方法

        /// <summary>是否支持该文件类型</summary>
        protected virtual bool IsSupport(FileType type, string path, string fileName)
        {
            //支持文件类型过滤
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                // Every type, including ones without an extension list, fails when the path is
                // blank or no file exists there.
                return false;
            }

            //图片或文档类型进行文件验证
            if (Equals(FileType.Image, type) || Equals(FileType.Document, type))
            {
                // The path was already checked above; the file name must also be non-empty here,
                // and Image and Document are the keys present in _fileTypes, so the lookups below
                // find a list.
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(fileName))
                {
                    return false;
                }
                // The path's extension is tried first, lowercased so ".JPG" matches ".jpg";
                // Path.GetExtension includes the leading dot, as the list entries do.
                var ext = Path.GetExtension(path).ToLower();
                if (!string.IsNullOrEmpty(ext) && _fileTypes[type].Contains(ext))
                {
                    return true;
                }
                // The file name is the fallback: a path "a.tmp" with file name "photo.JPG" fails
                // on ".tmp" but passes here on ".jpg".
                ext = Path.GetExtension(fileName).ToLower();
                if (!string.IsNullOrEmpty(ext) && _fileTypes[type].Contains(ext))
                {
                    return true;
                }
                // Neither extension is listed, so Verify reports the file as an unsupported
                // format.
                return false;
            }

            //默认返回true
            return true;
        }

        /// <summary>依赖属性静态注册</summary>
        private static DependencyProperty Register<T>(string key, T defaultValue, PropertyChangedCallback propertyChangedCallback = null, CoerceValueCallback coerceValueCallback = null)
        {
            // Picks the PropertyMetadata overload that matches the callbacks given; a coerce
            // callback takes effect only together with a change callback, because without one this
            // first branch returns.
            if (propertyChangedCallback == null)
            {
                return DependencyProperty.Register(key, typeof(T), typeof(Preview), new PropertyMetadata(defaultValue));
            }
            if (coerceValueCallback == null)
            {
                return DependencyProperty.Register(key, typeof(T), typeof(Preview), new PropertyMetadata(defaultValue, propertyChangedCallback));
            }
            return DependencyProperty.Register(key, typeof(T), typeof(Preview), new PropertyMetadata(defaultValue, propertyChangedCallback, coerceValueCallback));
        }

        /// <summary>线程安全的获取依赖属性</summary>
        protected object GetValueV2(DependencyProperty dp)
        {
            // Dispatcher.Invoke runs the read synchronously on the control's UI thread, inline
            // when already on it, so Switch's worker task can read properties; a background caller
            // blocks until the UI thread processes the call.
            object result = null;
            Dispatcher.Invoke(() => result = GetValue(dp));
            return result;
        }

        /// <summary>线程安全的更改依赖属性</summary>
        protected void SetValueV2(DependencyProperty dp, object value)
        {
            // Blocks the calling thread until the value is set on the UI thread, so
            // property-changed callbacks such as OnStateChanged run on the UI thread.
            Dispatcher.Invoke(() => SetValue(dp, value));
        }

        /// <summary>线程安全的更改依赖属性</summary>
        protected void SetValueV2(DependencyPropertyKey key, object value)
        {
            // Overload for the read-only State, Error and IsShowRegistered properties, whose
            // private keys are needed to write them.
            Dispatcher.Invoke(() => SetValue(key, value));
        }

        #endregion

        #region 属性

        #region Content

        /// <summary>实体或文件</summary>
        public static readonly DependencyProperty ContentProperty = Register<object>(
            nameof(Content),
            null);

        /// <summary>实体或文件</summary>
        public object Content
        {
            // Each getter and setter in this region routes through GetValueV2 or SetValueV2, so
            // every access from a background thread costs a synchronous Dispatcher round trip.
            get { return GetValueV2(ContentProperty); }
            set { SetValueV2(ContentProperty, value); }
        }

        #endregion

        #region Direction

        /// <summary>FlowDirection</summary>
        public static readonly DependencyProperty DirectionProperty = Register<FlowDirection>(
            nameof(Direction),
            FlowDirection.LeftToRight);

        /// <summary>FlowDirection</summary>
        public FlowDirection Direction
        {
            get { return (FlowDirection)GetValueV2(DirectionProperty); }
            set { SetValueV2(DirectionProperty, value); }
        }

        #endregion

        #region CornerRadius

        /// <summary>圆角</summary>
        public static readonly DependencyProperty CornerRadiusProperty = Register<CornerRadius>(
            nameof(CornerRadius),
            new CornerRadius());

        /// <summary>圆角</summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValueV2(CornerRadiusProperty); }
            set { SetValueV2(CornerRadiusProperty, value); }
        }

        #endregion

        #region Sleep

        /// <summary>休息时间</summary>
        public static readonly DependencyProperty SleepProperty = Register(
            nameof(Sleep),
            0);

        /// <summary>休息时间</summary>
        public int Sleep
        {
            // Milliseconds Switch waits before verifying a new selection; it is read once per
            // switch before the worker task starts, so a change takes effect at the next switch.
            get { return (int)GetValueV2(SleepProperty); }
            set { SetValueV2(SleepProperty, value); }
        }

        #endregion

        #region IsRegistered

        /// <summary>用户是否已经注册会员</summary>
        public static readonly DependencyProperty IsRegisteredProperty = Register(
            nameof(IsRegistered),
            false,
            OnIsRegisteredChanged);

        /// <summary>用户是否已经注册会员</summary>
        public bool IsRegistered
        {
            get { return (bool)GetValueV2(IsRegisteredProperty); }
            set { SetValueV2(IsRegisteredProperty, value); }
        }

        /// <summary>用户是否已经注册会员</summary>
        private static void OnIsRegisteredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // IsShowRegistered becomes the inverse of the new value: true hides the registration
            // prompt and false shows it; Verify and ShowRegistered_Click can set it again later.
            if (d is Preview && e.NewValue is bool)
            {
                var value = (bool)e.NewValue;
                (d as Preview)?.SetValueV2(IsShowRegisteredPropertyKey, !value);
            }
        }

        #endregion

        #region MaxPlayDuration

        /// <summary>视频试看时长(毫秒)</summary>
        public static readonly DependencyProperty MaxPlayDurationProperty = Register(
            nameof(MaxPlayDuration),
            0L);

        /// <summary>视频试看时长(毫秒)</summary>
        public long MaxPlayDuration
        {
            get { return (long)GetValueV2(MaxPlayDurationProperty); }
            set { SetValueV2(MaxPlayDurationProperty, value); }
        }

        #endregion

        #region IsShowRegistered

        /// <summary>是否显示已注册</summary>
        private static readonly DependencyPropertyKey IsShowRegisteredPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsShowRegistered), typeof(bool), typeof(Preview), new PropertyMetadata(false));

        /// <summary>是否显示已注册</summary>
        public static DependencyProperty IsShowRegisteredProperty = IsShowRegisteredPropertyKey.DependencyProperty;

        /// <summary>是否显示已注册</summary>
        public bool IsShowRegistered
        {
            // Written by OnIsRegisteredChanged, ShowRegistered_Click, Switch and Verify through
            // the private key.
            get { return (bool)GetValueV2(IsShowRegisteredProperty); }
        }

        #endregion

        #region PreviewListImageTemplate

        /// <summary>图片预览导航表</summary>
        public static readonly DependencyProperty PreviewListImageTemplateProperty = Register<DataTemplate>(
            nameof(PreviewListImageTemplate),
            null);

        /// <summary>图片预览导航表</summary>
        public DataTemplate PreviewListImageTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewListImageTemplateProperty); }
            set { SetValueV2(PreviewListImageTemplateProperty, value); }
        }

        #endregion

        #region PreviewListAudioTemplate

        /// <summary>音频预览导航表</summary>
        public static readonly DependencyProperty PreviewListAudioTemplateProperty = Register<DataTemplate>(
            nameof(PreviewListAudioTemplate),
            null);

        /// <summary>音频预览导航表</summary>
        public DataTemplate PreviewListAudioTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewListAudioTemplateProperty); }
            set { SetValueV2(PreviewListAudioTemplateProperty, value); }
        }

        #endregion

        #region PreviewListVideoTemplate

        /// <summary>视频预览导航表</summary>
        public static readonly DependencyProperty PreviewListVideoTemplateProperty = Register<DataTemplate>(
            nameof(PreviewListVideoTemplate),
            null);

        /// <summary>视频预览导航表</summary>
        public DataTemplate PreviewListVideoTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewListVideoTemplateProperty); }
            set { SetValueV2(PreviewListVideoTemplateProperty, value); }
        }

        #endregion

        #region PreviewListDocumentTemplate

        /// <summary>文档预览导航表</summary>
        public static readonly DependencyProperty PreviewListDocumentTemplateProperty = Register<DataTemplate>(
            nameof(PreviewListDocumentTemplate),
            null);

        /// <summary>文档预览导航表</summary>
        public DataTemplate PreviewListDocumentTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewListDocumentTemplateProperty); }
            set { SetValueV2(PreviewListDocumentTemplateProperty, value); }
        }

        #endregion

        #region ItemSize

        /// <summary>预览导航项大小</summary>
        public static readonly DependencyProperty ItemSizeProperty = Register<Size>(
            nameof(ItemSize),
            new Size());

        /// <summary>预览导航项大小</summary>
        public Size ItemSize
        {
            get { return (Size)GetValueV2(ItemSizeProperty); }
            set { SetValueV2(ItemSizeProperty, value); }
        }

        #endregion

        #region ItemMargin

        /// <summary>预览导航项外边距</summary>
        public static readonly DependencyProperty ItemMarginProperty = Register<Thickness>(
            nameof(ItemMargin),
            new Thickness());

        /// <summary>预览导航项外边距</summary>
        public Thickness ItemMargin
        {
            get { return (Thickness)GetValueV2(ItemMarginProperty); }
            set { SetValueV2(ItemMarginProperty, value); }
        }

        #endregion

        #region ItemCornerRadius

        /// <summary>预览导航项圆角</summary>
        public static readonly DependencyProperty ItemCornerRadiusProperty = Register<CornerRadius>(
            nameof(ItemCornerRadius),
            new CornerRadius());

        /// <summary>预览导航项圆角</summary>
        public CornerRadius ItemCornerRadius
        {
            get { return (CornerRadius)GetValueV2(ItemCornerRadiusProperty); }
            set { SetValueV2(ItemCornerRadiusProperty, value); }
        }

        #endregion

        #region 预览内容区

        #region PreviewContentDataTemplateSelector

        /// <summary>预览内容区数据模板</summary>
        public static readonly DependencyProperty PreviewContentDataTemplateSelectorProperty = Register<DataTemplateSelector>(
            nameof(PreviewContentDataTemplateSelector),
            null);

        /// <summary>预览内容区数据模板</summary>
        public DataTemplateSelector PreviewContentDataTemplateSelector
        {
            get { return (DataTemplateSelector)GetValueV2(PreviewContentDataTemplateSelectorProperty); }
            set { SetValueV2(PreviewContentDataTemplateSelectorProperty, value); }
        }

        #endregion

        #region PreviewContentImageTemplate

        /// <summary>图片预览区模板</summary>
        public static readonly DependencyProperty PreviewContentImageTemplateProperty = Register<DataTemplate>(
            nameof(PreviewContentImageTemplate),
            null);

        /// <summary>图片预览区</summary>
        public DataTemplate PreviewContentImageTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewContentImageTemplateProperty); }
            set { SetValueV2(PreviewContentImageTemplateProperty, value); }
        }

        #endregion

        #region PreviewContentAudioTemplate

        /// <summary>音频预览区模板</summary>
        public static readonly DependencyProperty PreviewContentAudioTemplateProperty = Register<DataTemplate>(
            nameof(PreviewContentAudioTemplate),
            null);

        /// <summary>音频预览区</summary>
        public DataTemplate PreviewContentAudioTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewContentAudioTemplateProperty); }
            set { SetValueV2(PreviewContentAudioTemplateProperty, value); }
        }

        #endregion

        #region PreviewContentVideoTemplate

        /// <summary>预览区视频模板</summary>
        public static readonly DependencyProperty PreviewContentVideoTemplateProperty = Register<DataTemplate>(
            nameof(PreviewContentVideoTemplate),
            null);

        /// <summary>预览区视频</summary>
        public DataTemplate PreviewContentVideoTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewContentVideoTemplateProperty); }
            set { SetValueV2(PreviewContentVideoTemplateProperty, value); }
        }

        #endregion

        #region PreviewContentDocumentTemplate

        /// <summary>预览区文档模板</summary>
        public static readonly DependencyProperty PreviewContentDocumentTemplateProperty = Register<DataTemplate>(
            nameof(PreviewContentDocumentTemplate),
            null);

        /// <summary>预览区文档</summary>
        public DataTemplate PreviewContentDocumentTemplate
        {
            get { return (DataTemplate)GetValueV2(PreviewContentDocumentTemplateProperty); }
            set { SetValueV2(PreviewContentDocumentTemplateProperty, value); }
        }

        #endregion

        #region LoadingTemplate

        /// <summary>加载模板</summary>
        public static readonly DependencyProperty LoadingTemplateProperty = Register<DataTemplate>(
            nameof(LoadingTemplate),
            null);

        /// <summary>加载模板</summary>
        public DataTemplate LoadingTemplate
        {
            get { return (DataTemplate)GetValueV2(LoadingTemplateProperty); }
            set { SetValueV2(LoadingTemplateProperty, value); }
        }

        #endregion

        #region FailTemplate

        /// <summary>读取失败模板</summary>
        public static readonly DependencyProperty FailTemplateProperty = Register<DataTemplate>(
            nameof(FailTemplate),
            null);

        /// <summary>读取失败模板</summary>
        public DataTemplate FailTemplate
        {
            get { return (DataTemplate)GetValueV2(FailTemplateProperty); }
            set { SetValueV2(FailTemplateProperty, value); }
        }

        #endregion

        #region TimeoutTemplate

        /// <summary>超时模板</summary>
        public static readonly DependencyProperty TimeoutTemplateProperty = Register<DataTemplate>(
            nameof(TimeoutTemplate),
            null);

        /// <summary>超时模板</summary>
        public DataTemplate TimeoutTemplate
        {
            get { return (DataTemplate)GetValueV2(TimeoutTemplateProperty); }
            set { SetValueV2(TimeoutTemplateProperty, value); }
        }

        #endregion

        #region MaxSizeTemplate

        /// <summary>文件超出最大大小模板</summary>
        public static readonly DependencyProperty MaxSizeTemplateProperty = Register<DataTemplate>(
            nameof(MaxSizeTemplate),
            null);

        /// <summary>文件超出最大大小模板</summary>
        public DataTemplate MaxSizeTemplate
        {
            get { return (DataTemplate)GetValueV2(MaxSizeTemplateProperty); }
            set { SetValueV2(MaxSizeTemplateProperty, value); }
        }

        #endregion

        #region UnsupportedFormatsTemplate

        /// <summary>不支持文件模板</summary>
        public static readonly DependencyProperty UnsupportedFormatsTemplateProperty = Register<DataTemplate>(
            nameof(UnsupportedFormatsTemplate),
            null);

        /// <summary>不支持文件模板</summary>
        public DataTemplate UnsupportedFormatsTemplate
        {
            get { return (DataTemplate)GetValueV2(UnsupportedFormatsTemplateProperty); }
            set { SetValueV2(UnsupportedFormatsTemplateProperty, value); }
        }

        #endregion

        #region PayTemplate

        /// <summary>付费文件模板</summary>
        public static readonly DependencyProperty PayTemplateProperty = Register<DataTemplate>(
            nameof(PayTemplate),
            null);

        /// <summary>付费文件模板</summary>
        public DataTemplate PayTemplate
        {
            get { return (DataTemplate)GetValueV2(PayTemplateProperty); }
            set { SetValueV2(PayTemplateProperty, value); }
        }

        #endregion

        #region State

        /// <summary>状态</summary>
        private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly(nameof(State), typeof(FileLoadedState), typeof(Preview), new PropertyMetadata(FileLoadedState.Unload, OnStateChanged));

        /// <summary>状态</summary>
        public static DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;

        /// <summary>状态</summary>
        public FileLoadedState State
        {
            // Starts at Unload, returns to Unload at each switch and becomes Error when a
            // ContentChanging handler rejects the item; other values arrive through LoadResultCmd.
            get { return (FileLoadedState)GetValueV2(StateProperty); }
        }

        /// <summary>状态更改</summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs on the UI thread, because State is only written through SetValueV2.
            if (d is Preview p)
            {
                // StateChanged fires for every real transition, including the reset to Unload at a
                // switch when the previous state differed.
                p.RaiseEvent(new RoutedEventArgs(StateChangedEvent));
                if (e.NewValue is FileLoadedState value)
                {
                    // Only the two final outcomes produce a result; other states stop here.
                    if (value == FileLoadedState.Success || value == FileLoadedState.Error)
                    {
                        if (p.SelectedItem is IPreview preview)
                        {
                            // The result reports PreviewErrorType.None whatever Error holds, with
                            // the time since the current switch restarted the stopwatch; a
                            // SelectedItem that is a PreviewItem container rather than an IPreview
                            // produces no result.
                            p.RaiseEvent(new PreviewResultEventArgs(PreviewResultEvent, preview, value, PreviewErrorType.None, p._take.ElapsedMilliseconds));
                        }
                    }
                }
            }
        }

        #endregion

        #region Error

        /// <summary>错误</summary>
        private static readonly DependencyPropertyKey ErrorPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Error), typeof(PreviewErrorType), typeof(Preview), new PropertyMetadata(PreviewErrorType.None));

        /// <summary>错误</summary>
        public static DependencyProperty ErrorProperty = ErrorPropertyKey.DependencyProperty;

        /// <summary>错误</summary>
        public PreviewErrorType Error
        {
            // Set by Verify, by Timeout_Click to Timeout, and by OnContentChanging to a handler's
            // error; Switch shows content only while it is None.
            get { return (PreviewErrorType)GetValueV2(ErrorProperty); }
        }

        #endregion

        #region ContentMargin

        /// <summary>预览区外边距</summary>
        public static readonly DependencyProperty ContentMarginProperty = Register<Thickness>(
            nameof(ContentMargin),
            new Thickness());

        /// <summary>预览区外边距</summary>
        public Thickness ContentMargin
        {
            get { return (Thickness)GetValueV2(ContentMarginProperty); }
            set { SetValueV2(ContentMarginProperty, value); }
        }

        #endregion

        #region ContentCornerRadius

        /// <summary>预览区圆角</summary>
        public static readonly DependencyProperty ContentCornerRadiusProperty = Register<CornerRadius>(
            nameof(ContentCornerRadius),
            new CornerRadius());

        /// <summary>预览区圆角</summary>
        public CornerRadius ContentCornerRadius
        {
            get { return (CornerRadius)GetValueV2(ContentCornerRadiusProperty); }
            set { SetValueV2(ContentCornerRadiusProperty, value); }
        }

        #endregion

        #region ContentBorderBrush

        /// <summary>预览区边框画笔</summary>
        public static readonly DependencyProperty ContentBorderBrushProperty = Register<Brush>(
            nameof(ContentBorderBrush),
            null);

        /// <summary>预览区边框画笔</summary>
        public Brush ContentBorderBrush
        {
            get { return (Brush)GetValueV2(ContentBorderBrushProperty); }
            set { SetValueV2(ContentBorderBrushProperty, value); }
        }

        #endregion

        #region ContentBorderThickness

        /// <summary>预览区边框宽度</summary>
        public static readonly DependencyProperty ContentBorderThicknessProperty = Register<Thickness>(
            nameof(ContentBorderThickness),
            new Thickness());

        /// <summary>预览区边框宽度</summary>
        public Thickness ContentBorderThickness
        {
            get { return (Thickness)GetValueV2(ContentBorderThicknessProperty); }
            set { SetValueV2(ContentBorderThicknessProperty, value); }
        }

        #endregion

        #region ContentBackground

        /// <summary>预览区背景画笔</summary>
        public static readonly DependencyProperty ContentBackgroundProperty = Register<Brush>(
            nameof(ContentBackground),
            null);

        /// <summary>预览区背景画笔</summary>
        public Brush ContentBackground
        {
            get { return (Brush)GetValueV2(ContentBackgroundProperty); }
            set { SetValueV2(ContentBackgroundProperty, value); }
        }

        #endregion

        #region Timeout

        /// <summary>超时时间</summary>
        public static readonly DependencyProperty TimeoutProperty = Register(
            nameof(Timeout),
            40);

        /// <summary>超时时间</summary>
        public int Timeout
        {
            get { return (int)GetValueV2(TimeoutProperty); }
            set { SetValueV2(TimeoutProperty, value); }
        }

        #endregion

        #region MaxSize

        /// <summary>最大文件大小</summary>
        public static readonly DependencyProperty MaxSizeProperty = Register(
            nameof(MaxSize),
            0);

        /// <summary>最大文件大小</summary>
        public int MaxSize
        {
            // Zero or negative means no size limit, since GetFileSize then returns 0 and Verify
            // skips the size check.
            get { return (int)GetValueV2(MaxSizeProperty); }
            set { SetValueV2(MaxSizeProperty, value); }
        }

        #endregion

        #region FileSizeUnit

        /// <summary>文件大小单位</summary>
        public static readonly DependencyProperty FileSizeUnitProperty = Register(
            nameof(FileSizeUnit),
            FileSizeUnit.MB);

        /// <summary>文件大小单位</summary>
        public FileSizeUnit FileSizeUnit
        {
            // Unit that GetFileSize applies to MaxSize; values other than KB, MB, GB and TB treat
            // MaxSize as a plain byte count.
            get { return (FileSizeUnit)GetValueV2(FileSizeUnitProperty); }
            set { SetValueV2(FileSizeUnitProperty, value); }
        }

        #endregion

        #region PrevCmd

        /// <summary>上一首命令</summary>
        public static readonly DependencyProperty PrevCmdProperty = Register<ICommand>(
            nameof(PrevCmd),
            null);

        /// <summary>上一首命令</summary>
        public ICommand PrevCmd
        {
            get { return (ICommand)GetValueV2(PrevCmdProperty); }
            set { SetValueV2(PrevCmdProperty, value); }
        }

        #endregion

        #region NextCmd

        /// <summary>下一首命令</summary>
        public static readonly DependencyProperty NextCmdProperty = Register<ICommand>(
            nameof(NextCmd),
            null);

        /// <summary>下一首命令</summary>
        public ICommand NextCmd
        {
            get { return (ICommand)GetValueV2(NextCmdProperty); }
            set { SetValueV2(NextCmdProperty, value); }
        }

        #endregion

        #region ShowRegisteredCmd

        /// <summary>点击已注册命令</summary>
        public static readonly DependencyProperty ShowRegisteredCmdProperty = Register<ICommand>(
            nameof(ShowRegisteredCmd),
            null);

        /// <summary>点击已注册命令</summary>
        public ICommand ShowRegisteredCmd
        {
            get { return (ICommand)GetValueV2(ShowRegisteredCmdProperty); }
            set { SetValueV2(ShowRegisteredCmdProperty, value); }
        }

        #endregion

        #region TimeoutCmd

        /// <summary>预览超时命令</summary>
        public static readonly DependencyProperty TimeoutCmdProperty = Register<ICommand>(
            nameof(TimeoutCmd),
            null);

        /// <summary>预览超时命令</summary>
        public ICommand TimeoutCmd
        {
            get { return (ICommand)GetValueV2(TimeoutCmdProperty); }
            set { SetValueV2(TimeoutCmdProperty, value); }
        }

        #endregion

        #region LoadResultCmd

        /// <summary>加载结果命令</summary>
        public static readonly DependencyProperty LoadResultCmdProperty = Register<ICommand>(
            nameof(LoadResultCmd),
            null);

        /// <summary>加载结果命令</summary>
        public ICommand LoadResultCmd
        {
            get { return (ICommand)GetValueV2(LoadResultCmdProperty); }
            set { SetValueV2(LoadResultCmdProperty, value); }
        }

        #endregion

        #endregion

        #endregion

        #region 命令

        /// <summary>预览上一首</summary>
        private void Prev_Click()
        {
            // IndexOf returns -1 when nothing is selected, so Prev does nothing then, as it does
            // on the first item.
            var index = Items.IndexOf(SelectedItem);
            if (index <= 0)
            {
                return;
            }
            index--;
            // Setting SelectedItem raises OnSelectionChanged, which starts a new switch for the
            // neighbouring item.
            SelectedItem = Items[index];
        }

        /// <summary>预览下一首</summary>
        private void Next_Click()
        {
            // With no selection IndexOf gives -1, so in a list of 3 items -1 is below the last
            // index 2 and the first item gets selected; an empty list returns here because -1
            // equals Count - 1.
            var index = Items.IndexOf(SelectedItem);
            if (index >= Items.Count - 1)
            {
                return;
            }
            index++;
            SelectedItem = Items[index];
        }

        /// <summary>已注册按钮单击</summary>
        private void ShowRegistered_Click()
        {
            // The event goes out before IsShowRegistered is set, so handlers still see its
            // previous value.
            RaiseEvent(new RoutedEventArgs(ShowRegisteredEvent, this));
            // Forces IsShowRegistered to true regardless of IsRegistered.
            SetValueV2(IsShowRegisteredPropertyKey, true);
        }

        /// <summary>预览超时</summary>
        private void Timeout_Click()
        {
            // Marks the current item as timed out but leaves State unchanged; the timeout is
            // reported through Error and the PreviewResult below.
            SetValueV2(ErrorPropertyKey, PreviewErrorType.Timeout);
            if (SelectedItem is IPreview preview)
            {
                // Unlike OnStateChanged, this result names the Timeout error; nothing is raised
                // when the selection is empty or a PreviewItem container.
                RaiseEvent(new PreviewResultEventArgs(PreviewResultEvent, preview, FileLoadedState.Error, PreviewErrorType.Timeout, _take.ElapsedMilliseconds));
            }
        }

        /// <summary>加载结果</summary>
        private void LoadResult_Click(FileLoadedState state)
        {
            // Results arriving while Content is null, such as during the delay after a switch or
            // after a rejected item, are dropped.
            if (Content != null)
            {
                SetValueV2(StatePropertyKey, state);
            }
        }

        #endregion

        #region 预览内容

        /// <summary>切换预览内容</summary>
        private void Switch(object obj)
        {
            //每次切换状态重置
            var sleep = Sleep;
            // Each switch takes a new id, and the worker compares it with _switchId so only the
            // most recent switch carries on; Interlocked keeps the increment atomic against
            // concurrent readers.
            var id = Interlocked.Increment(ref _switchId);
            // Clearing Content first removes the previous item and makes LoadResult_Click ignore
            // results until the new Content is set.
            Content = null;
            // Resetting to Unload raises StateChanged when the previous state was something else.
            SetValueV2(StatePropertyKey, FileLoadedState.Unload);
            {
                //时间计时器重置计数
                Task.Run(() =>
                {
                    // The stopwatch restarts on the worker thread, so its elapsed time covers this
                    // switch's delay, checks and content set-up; _take is shared by all switches,
                    // so a newer switch restarting it shortens what an older worker reads below.
                    _take.Restart();

                    //选中等待时间
                    Thread.Sleep(sleep);
                    // Two signs of a newer selection: a later Restart makes the elapsed time
                    // short, or the id has moved on. With Sleep 500, a second switch 300 ms later
                    // restarts the stopwatch, so the first worker wakes with about 200 ms elapsed,
                    // below 400, and quits. When Sleep is 0 the time threshold is -100 and never
                    // met, leaving only the id test.
                    if (_take.ElapsedMilliseconds < sleep - 100 || id != Volatile.Read(ref _switchId))
                    {
                        //说明选中内容再次切换
                        return;
                    }

                    //重置
                    SetValueV2(IsShowRegisteredPropertyKey, false);

                    // A selection is either a PreviewItem container whose DataContext holds the
                    // IPreview or the IPreview data object itself; any other object skips Verify,
                    // so Error keeps its earlier value.
                    if (obj is PreviewItem item)
                    {
                        if (item.DataContext is IPreview value1)
                        {
                            Verify(value1);
                        }
                    }
                    else
                    {
                        if (obj is IPreview value2)
                        {
                            Verify(value2);
                        }
                    }

                    //可以正常显示选中项
                    if (Equals(PreviewErrorType.None, Error) && id == Volatile.Read(ref _switchId))
                    {
                        // The id is checked again because Verify's Dispatcher calls take time in
                        // which a newer selection may start; only an item with no error that is
                        // still current reaches ContentChanging.
                        OnContentChanging(obj);
                    }
                });
            }
        }

        /// <summary>验证</summary>
        private void Verify(IPreview preview)
        {
            //验证文件是否支持
            if (!IsSupport(preview.Type, preview.Path, preview.FileName))
            {
                // Error is set before the result event, so PreviewResult handlers already see
                // UnsupportedFormats; State is left unchanged.
                SetValueV2(ErrorPropertyKey, PreviewErrorType.UnsupportedFormats);
                // RaiseEvent is marshalled to the UI thread because Verify runs on the worker
                // task.
                Dispatcher.Invoke(() => RaiseEvent(new PreviewResultEventArgs(PreviewResultEvent, preview, FileLoadedState.Error, PreviewErrorType.UnsupportedFormats, _take.ElapsedMilliseconds)));
                return;
            }

            //验证文件大小
            var fileSize = GetFileSize();
            // The size limit applies only to images and documents; other types skip it.
            if (Equals(FileType.Image, preview.Type) || Equals(FileType.Document, preview.Type))
            {
                // A limit of 0 means no limit. With MaxSize 5 in MB the limit is 5,242,880, so a
                // FileSize of 6,000,000 fails, while exactly 5,242,880 passes.
                if (fileSize > 0 && fileSize < preview.FileSize)
                {
                    SetValueV2(ErrorPropertyKey, PreviewErrorType.MaxSize);
                    Dispatcher.Invoke(() => RaiseEvent(new PreviewResultEventArgs(PreviewResultEvent, preview, FileLoadedState.Error, PreviewErrorType.MaxSize, _take.ElapsedMilliseconds)));
                    return;
                }
            }

            // Passing both checks clears any error left by the previous item, which Switch needs
            // before it will show content.
            SetValueV2(ErrorPropertyKey, PreviewErrorType.None);

            // Unregistered users get the registration prompt for every item that passes
            // verification; Switch set it to false just before Verify.
            if (!IsRegistered)
            {
                SetValueV2(IsShowRegisteredPropertyKey, true);
            }
        }

        /// <summary>获取文件大小</summary>
        private long GetFileSize()
        {
            // Returns the limit in bytes, with 0 standing for no limit so that Verify's fileSize >
            // 0 test skips the check.
            if (MaxSize <= 0)
            {
                return 0;
            }

            switch (FileSizeUnit)
            {
                case FileSizeUnit.KB:
                    // Casting to long before multiplying keeps large limits exact: MaxSize 3 in GB
                    // gives 3,221,225,472, beyond int's range.
                    return (long)MaxSize * 1024;
                case FileSizeUnit.MB:
                    return (long)MaxSize * 1024 * 1024;
                case FileSizeUnit.GB:
                    return (long)MaxSize * 1024 * 1024 * 1024;
                case FileSizeUnit.TB:
                    // A MaxSize above 8,388,607 in TB exceeds long's range, and in the default
                    // unchecked context the product wraps.
                    return (long)MaxSize * 1024 * 1024 * 1024 * 1024;
                default:
                    // Any other FileSizeUnit value uses MaxSize unchanged as a byte count.
                    return MaxSize;
            }
        }

        #endregion
    }
}
