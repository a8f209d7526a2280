/*
 * Wraps a TS.Media MediaElement in a templated control with an optional position slider, volume
 * slider and GifImage, and turns the ControlCommand routed commands into play, pause, stop and
 * seek actions. When IsRegistered is false, every path that can move playback checks
 * MaxPlayDuration: position reports, slider changes, slider release and the seek commands. At the
 * cap it pauses, pins and disables the slider, raises ShowRegistered and executes
 * ShowRegisteredCmd. Loading goes through Play(string), called from OnApplyTemplate and from
 * Source changes. It checks the size limit, sets State (which forwards to LoadResultCmd) and, when
 * unregistered, starts a background timeout watcher whose result is dropped if a newer load has
 * begun.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Enums;
using TS.Media;
using CYSAREX.Preview.Commands;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Utils;
using MediaElement = TS.Media.MediaElement;

namespace CYSAREX.Preview.Controls
{
    /// <summary>
    /// 视频播放控件
    /// </summary>
    [TemplatePart(Name = ElementMedia, Type = typeof(MediaElement))]
    [TemplatePart(Name = ElementSliderPosition, Type = typeof(Slider))]
    [TemplatePart(Name = ElementSliderVolume, Type = typeof(Slider))]
    [TemplatePart(Name = ElementGifImage, Type = typeof(GifImage))]
    public class Video : Control
    {
        /// <summary>
        /// 提示注册事件
        /// </summary>
        public static RoutedEvent ShowRegisteredEvent;

        #region 模板常量
        /// <summary>视频库</summary>
        private const string ElementMedia = "PART_Media";
        /// <summary>进度条</summary>
        private const string ElementSliderPosition = "PART_SliderPosition";
        /// <summary>音量条</summary>
        private const string ElementSliderVolume = "PART_SliderVolume";
        /// <summary>动图预览</summary>
        private const string ElementGifImage = "PART_GifImage";
        #endregion


        /// <summary>
        /// Template parts stay null when the template lacks them; _sliderPosition and _gif are
        /// null-checked in most uses, and the slider handlers are only attached when the slider
        /// exists.
        /// </summary>
        private MediaElement _media;
        private Slider _sliderPosition;
        private Slider _sliderVolume;
        private GifImage _gif;
        /// <summary>是否加载完成</summary>
        private bool _isFinish;
        /// <summary>判断是否超时的线程</summary>
        private Task _task;
        /// <summary>当前加载序号</summary>
        private int _loadVersion;

        /// <summary>注册路由事件</summary>
        static Video()
        {
            // Direct routing means the event reaches only handlers attached to this Video
            // instance; it does not bubble to parents.
            ShowRegisteredEvent = EventManager.RegisterRoutedEvent(nameof(ShowRegistered), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(Video));
            // Points the default style key at Video so the theme style for this type supplies the
            // template and its PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Video), new FrameworkPropertyMetadata(typeof(Video)));
        }

        /// <summary>
        /// 添加此事件挂载到你需要显示会员标签的控件上，在未注册时播放达到最大时长时触发此事件
        /// </summary>
        public event RoutedEventHandler ShowRegistered
        {
            // Handlers are stored in the routed event system, so RaiseEvent(ShowRegisteredEvent)
            // reaches them.
            add { AddHandler(ShowRegisteredEvent, value); }
            remove { RemoveHandler(ShowRegisteredEvent, value); }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public Video()
        {
            // The bindings sit on the control, so these commands run here when they are raised
            // from inside its template or targeted at it. The Stop binding calls _media.Stop
            // directly and leaves the gif pause state unchanged.
            CommandBindings.Add(new CommandBinding(ControlCommand.FastForward, FastForward_Click));
            CommandBindings.Add(new CommandBinding(ControlCommand.BackOff, BackOff_Click));
            CommandBindings.Add(new CommandBinding(ControlCommand.Paused, Paused_Click));
            CommandBindings.Add(new CommandBinding(ControlCommand.Stop, (s, e) => { _media.Stop(); }));
            CommandBindings.Add(new CommandBinding(ControlCommand.Play, Play_Click));
        }

        #region 事件

        /// <summary>
        /// While paused, it resumes, or reloads Source from the start if an unregistered user has
        /// hit the cap. While stopped, it reloads Source. While playing, it does nothing.
        /// </summary>
        private void Play_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (FilterState.Pause.Equals(_media.PlayState))
            {
                //播放到最大时长
                if (!IsRegistered && _sliderPosition?.Value >= MaxPlayDuration)
                    Play(Source);
                else
                    Play();
            }
            else if (FilterState.Stop.Equals(_media.PlayState))
                Play(Source);
        }

        /// <summary>
        /// Acts as a toggle: playing pauses, stopped reloads Source, and any other state resumes,
        /// with the same cap rule as Play_Click.
        /// </summary>
        private void Paused_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (FilterState.Play.Equals(_media.PlayState)) Pause();
            else if (FilterState.Stop.Equals(_media.PlayState)) Play(Source);//重新播放
            else
            {
                //播放到最大时长
                if (!IsRegistered && _sliderPosition?.Value >= MaxPlayDuration)
                    Play(Source);
                else
                    Play();
            }
        }

        /// <summary>
        /// e.Parameter is converted to double and scaled by 1000 before being added to Position, so
        /// it must be numeric or the conversion throws.
        /// </summary>
        private void FastForward_Click(object sender, ExecutedRoutedEventArgs e)  //快进
        {
            // Example: Position 10000 and parameter 5 give time 15000.
            double time = _media.Position + Convert.ToDouble(e.Parameter) * 1000;
            // Registered users can seek up to NaturalDuration; when Position is already at the
            // end, nothing happens.
            if (IsRegistered)
            {
                if (_media.Position < _media.NaturalDuration)
                {
                    // Continuing the example, with NaturalDuration 12000 the target 15000 is
                    // clamped to 12000.
                    if (_media.NaturalDuration < time) time = _media.NaturalDuration;
                    Pause();
                    // IsPosDraging stays true around the write so Media_MediaPosition does not
                    // push positions into the slider mid-seek. The pause before and play after
                    // bracket the jump.
                    _media.IsPosDraging = true;
                    _media.Position = time;
                    _media.IsPosDraging = false;
                    Play();
                }
            }
            else
            {
                //播放到最大时长
                if (!IsRegistered && _sliderPosition?.Value >= MaxPlayDuration)
                    Play(Source);
                else
                {
                    // If the slider has already reached the cap, the branch above reloads Source
                    // instead of seeking.
                    Pause();
                    _media.IsPosDraging = true;
                    // The cap is applied before the duration clamp. Example: MaxPlayDuration
                    // 30000, Position 28000, parameter 5 gives 33000, capped to 30000. The next
                    // position report then trips the cap in Media_MediaPosition.
                    if (time > MaxPlayDuration) time = MaxPlayDuration;
                    if (time > _media.NaturalDuration) time = _media.NaturalDuration;
                    _media.Position = time;
                    _media.IsPosDraging = false;
                    Play();
                }
            }
        }
        /// <summary>
        /// Rewinds by e.Parameter times 1000 and resumes; at the cap it reloads Source instead.
        /// </summary>
        private void BackOff_Click(object sender, ExecutedRoutedEventArgs e)   //快退
        {
            //播放到最大时长
            if (!IsRegistered && _sliderPosition?.Value >= MaxPlayDuration)
                Play(Source);
            else
            {
                Pause();
                _media.IsPosDraging = true;
                double time = _media.Position - Convert.ToDouble(e.Parameter) * 1000;
                // Clamps at the start. Example: Position 3000 and parameter 5 give -2000, which
                // becomes 0.
                if (time < 0d) time = 0d;
                _media.Position = time;
                _media.IsPosDraging = false;
                Play();
            }
        }

        /// <summary>释放资源</summary>
        ~Video()
        {
            // Finalizers run off the UI thread, so disposal is marshalled to the application
            // dispatcher. When no Application exists, nothing is disposed.
            var ap = Application.Current;
            if (ap == null) return;
            ap.Dispatcher.Invoke(() =>
            {
                if (_media != null) _media.Dispose();
            });
        }

        /// <summary>模板应用触发</summary>
        public override void OnApplyTemplate()
        {
            // Wires handlers for whichever parts exist, then loads Source. OnSourceChanged skips
            // while _media is null, so a Source set before the template was applied is played
            // here.
            base.OnApplyTemplate();
            _media = this.GetTemplateChild(ElementMedia) as MediaElement;
            if (_media != null)
            {
                _media.MediaOpened += Media_MediaOpened;
                _media.MediaCompleted += Media_MediaCompleted;
                _media.MediaPosition += Media_MediaPosition;
            }
            _sliderPosition = this.GetTemplateChild(ElementSliderPosition) as Slider;
            if (_sliderPosition != null)
            {
                _sliderPosition.PreviewMouseLeftButtonDown += SliderPosition_MouseLeftButtonDown;
                _sliderPosition.PreviewMouseLeftButtonUp += SliderPosition_MouseLeftButtonUp;
                _sliderPosition.ValueChanged += SliderPosition_ValueChanged;
            }
            _sliderVolume = this.GetTemplateChild(ElementSliderVolume) as Slider;
            if (_sliderVolume != null)
            {
                _sliderVolume.ValueChanged += SliderVolume_ValueChanged;
                // Seeds the volume slider from the media. The assignment fires
                // SliderVolume_ValueChanged, which writes the same value back.
                _sliderVolume.Value = _media.Volume;
            }
            _gif = this.GetTemplateChild(ElementGifImage) as GifImage;
            Play(Source);
        }

        /// <summary>滑动条改变音量触发</summary>
        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider values go straight to _media.Volume, so the template slider's range defines
            // the volume range.
            _media.Volume = e.NewValue;
        }

        /// <summary>滑动条改变播放进度触发</summary>
        private void SliderPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //播放到最大时长
            if (!IsRegistered && e.NewValue >= MaxPlayDuration)
            {
                // This handler fires both for user drags and for the slider updates made in
                // Media_MediaPosition. At the cap it forces the media back to MaxPlayDuration,
                // pauses, notifies and locks the slider.
                _media.Position = MaxPlayDuration;
                _media.IsPosDraging = false;
                Pause();
                RaiseEvent(new RoutedEventArgs(ShowRegisteredEvent, this));
                this.ShowRegisteredCmd?.Execute(null);
                _sliderPosition.IsEnabled = false;
                _sliderPosition.Value = MaxPlayDuration;
            }
            else
            {
                // While paused, the media position follows the slider directly, with no play or
                // pause cycle.
                if (FilterState.Pause.Equals(_media.PlayState))
                    _media.Position = e.NewValue;
                else if (FilterState.Stop.Equals(_media.PlayState))
                {
                    // While stopped, Play then Pause brings the media into the paused state.
                    // IsPosDraging is marked so the slider release commits the position.
                    Play();
                    Pause();
                    _media.IsPosDraging = true;
                }
                else if (!IsWithinRange(_media.Position, e.NewValue, 200))
                {
                    Pause();
                    _media.IsPosDraging = true;
                    _media.Position = e.NewValue;
                    _media.IsPosDraging = false;
                    Play();
                }
            }
        }

        /// <summary>
        /// The comparison is inclusive: 1000 and 1200 with range 200 count as within range.
        /// </summary>
        private bool IsWithinRange(double value1, double value2, double range)
            => Math.Abs(value1 - value2) <= range;

        /// <summary>鼠标在滑动条上松开时触发</summary>
        private void SliderPosition_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Commits the dragged value on release. Past the cap, the slider is pulled back to
            // MaxPlayDuration and playback stays paused. Otherwise Play is called whether or not
            // playback was running before the press.
            if (!IsRegistered && _sliderPosition.Value >= MaxPlayDuration)
            {
                _sliderPosition.Value = MaxPlayDuration;
                _media.Position = _sliderPosition.Value;
                _media.IsPosDraging = false;
                Pause();
            }
            else
            {
                _media.Position = _sliderPosition.Value;
                _media.IsPosDraging = false;
                Play();
            }
        }

        /// <summary>鼠标在滑动条上按下时触发</summary>
        private void SliderPosition_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the Preview event so this runs before the slider handles the press. Pausing and
            // flagging the drag stop position reports from moving the thumb under the mouse.
            if (FilterState.Play.Equals(_media.PlayState))
            {
                Pause();
                _media.IsPosDraging = true;
            }
        }

        /// <summary>视频播放时触发</summary>
        private void Media_MediaPosition(object sender, MediaPositionEventArgs e)
        {
            // Any position report counts as a completed load, which ends the timeout watcher's
            // wait.
            _isFinish = true;

            //播放到最大时长
            if (!IsRegistered && e.Position >= MaxPlayDuration)
            {
                // Reaching the cap during playback pauses, pins and disables the slider, then
                // raises ShowRegistered and executes ShowRegisteredCmd.
                Pause();
                if (_sliderPosition != null)
                {
                    _sliderPosition.Value = MaxPlayDuration;
                    _sliderPosition.IsEnabled = false;
                }
                RaiseEvent(new RoutedEventArgs(ShowRegisteredEvent, this));
                this.ShowRegisteredCmd?.Execute(null);
            }
            else
            {
                // The slider follows playback only while playing and not dragging, so user drags
                // are not overwritten.
                if (_sliderPosition != null && !_media.IsPosDraging && FilterState.Play.Equals(_media.PlayState))
                    _sliderPosition.Value = e.Position;
            }
        }

        /// <summary>视频播放完成时触发</summary>
        private void Media_MediaCompleted(object sender, RoutedEventArgs e)
        {
            // Only the gif is paused on completion; the media's play state is left to the media
            // element.
            if (_gif != null) _gif.IsPause = true;
        }

        /// <summary>视频加载完成触发</summary>
        private void Media_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
            // The rate is reset to normal for every opened file.
            _media.Rate = 1d;
            // A load counts as successful only when it succeeded and reports a positive duration.
            // Otherwise State becomes Failed, the media is set to Stop and e.Error is logged.
            if (e.IsSucceed && _media.NaturalDuration > 0d)
            {
                _isFinish = true;
                SetValue(StatePropertyKey, FileLoadedState.Succeeded);
                // The slider's Maximum is set to NaturalDuration, so slider values, Position and
                // MaxPlayDuration share one unit.
                if (_sliderPosition != null) _sliderPosition.Maximum = _media.NaturalDuration;
            }
            else
            {
                if (_gif != null) _gif.IsPause = true;
                SetValue(StatePropertyKey, FileLoadedState.Failed);
                _media.PlayState = FilterState.Stop;
                LogUtil.Error(e.Error.Message, e.Error);
            }
        }

        #endregion

        #region 构造依赖属性

        /// <summary>注册依赖属性</summary>
        private static DependencyProperty Register<T>(string key, T defaultValue, PropertyChangedCallback propertyChangedCallback = null, CoerceValueCallback coerceValueCallback = null)
        {
            // Chooses the PropertyMetadata overload from the callbacks given. A coerce callback is
            // used only when a change callback is also supplied.
            if (propertyChangedCallback == null)
                return DependencyProperty.Register(key, typeof(T), typeof(Video), new PropertyMetadata(defaultValue));
            if (coerceValueCallback == null)
                return DependencyProperty.Register(key, typeof(T), typeof(Video), new PropertyMetadata(defaultValue, propertyChangedCallback));
            return DependencyProperty.Register(key, typeof(T), typeof(Video), new PropertyMetadata(defaultValue, propertyChangedCallback, coerceValueCallback));
        }

        #region 边角大小
        /// <summary>边角大小依赖属性</summary>
        public static readonly DependencyProperty CornerRadiusProperty = Register<CornerRadius>(nameof(CornerRadius), default(CornerRadius));
        /// <summary>边角大小</summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        #endregion

        #region 视频源路径
        /// <summary>视频源路径依赖属性</summary>
        public static readonly DependencyProperty SourceProperty = Register(nameof(Source), null as string, OnSourceChanged);
        /// <summary>视频源路径</summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>视频源路径改变时播放新视频</summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Ignored until the template has supplied _media; OnApplyTemplate loads Source
            // afterwards.
            if (d is Video video && video._media != null) video.Play(e.NewValue?.ToString());
        }

        /// <summary>
        /// Order matters: wait for the old watcher, bump the version, reset the slider, validate,
        /// set the source, then start playback and a new watcher.
        /// </summary>
        private void Play(string path)
        {
            // Blocks until the previous timeout watcher finishes, which can take up to Timeout
            // seconds.
            if (_task != null) _task.Wait();
            // The captured version lets a late timeout from this load tell that a newer load has
            // replaced it.
            var loadVersion = ++_loadVersion;
            if (_sliderPosition != null)
            {
                _sliderPosition.Value = 0d;
                _sliderPosition.IsEnabled = true;
            }
            // A null or empty path sets Failed without touching the media.
            if (string.IsNullOrEmpty(path))
            {
                SetValue(StatePropertyKey, FileLoadedState.Failed);
                return;
            }
            if (_media == null) return;
            SetValue(StatePropertyKey, FileLoadedState.Waiting);
            var maxSize = GetFileSize();
            long fileSize = 0;
            // If FileInfo throws, fileSize stays 0 and the size check below passes.
            try { fileSize = new FileInfo(path).Length; }
            catch { }
            // A maxSize of 0 means no limit. Example: MaxSize 100 with unit MB allows 104857600
            // bytes, so a 200000000-byte file sets Failed.
            if (maxSize > 0 && maxSize < fileSize)
            {
                SetValue(StatePropertyKey, FileLoadedState.Failed);
                return;
            }
            _media.Source = new Uri(path, UriKind.Absolute);
            // Only a media that is not already playing gets its position reset and playback
            // started. A playing media just receives the new Source, and no watcher is started.
            if (_media.PlayState != FilterState.Play)
            {
                _media.IsPosDraging = false;
                _media.Position = 0d;
                this.Play();
                // Cleared after Play so that a later position report or successful open can set it
                // again.
                _isFinish = false;
                if (!IsRegistered)
                {
                    // Timeout is read on the UI thread, because dependency properties cannot be
                    // read from the pool thread.
                    var timeout = Timeout;
                    _task = Task.Run(() =>
                     {
                         // Polls once per second. With the default Timeout of 40, it checks at
                         // most 40 times, about 40 seconds.
                         for (var i = 0; i < timeout; i++)
                         {
                             Thread.Sleep(1000);
                             if (_isFinish) break;
                         }
                         if (!_isFinish)
                             Dispatcher.BeginInvoke(new Action(() =>
                             {
                                 // Runs back on the dispatcher and drops the result if another
                                 // Play(path) has started since this one.
                                 if (loadVersion != _loadVersion) return;
                                 SetValue(StatePropertyKey, FileLoadedState.Failed);
                                 TimeoutCmd?.Execute(null);
                             }));
                     });
                }
            }
        }

        private long GetFileSize()
        {
            // Returns 0, meaning no limit, when MaxSize is zero or negative.
            if (MaxSize <= 0) return 0;
            switch (FileSizeUnit)
            {
                // Casting to long before multiplying keeps the product out of int range. Example:
                // 500 MB is 500 × 1024 × 1024 = 524288000 bytes. Unit B falls to the default and
                // returns MaxSize as bytes.
                case FileSizeUnit.KB: return (long)MaxSize * 1024;
                case FileSizeUnit.MB: return (long)MaxSize * 1024 * 1024;
                case FileSizeUnit.GB: return (long)MaxSize * 1024 * 1024 * 1024;
                case FileSizeUnit.TB: return (long)MaxSize * 1024 * 1024 * 1024 * 1024;
                default: return MaxSize;
            }
        }
        #endregion

        #region 加载状态
        /// <summary>状态只读属性键</summary>
        private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly(nameof(State), typeof(FileLoadedState), typeof(Video), new PropertyMetadata(FileLoadedState.Waiting, OnStateChanged));
        /// <summary>状态依赖属性</summary>
        public static DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;
        /// <summary>状态</summary>
        public FileLoadedState State
        {
            get { return (FileLoadedState)GetValue(StateProperty); }
        }

        /// <summary>状态改变时执行加载结果命令</summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // LoadResultCmd receives the new FileLoadedState as its parameter.
            if (d is Video control)
                control.LoadResultCmd?.Execute(e.NewValue);
        }
        #endregion

        #region 注册状态
        /// <summary>注册状态</summary>
        public static readonly DependencyProperty IsRegisteredProperty = Register(nameof(IsRegistered), true, OnIsRegisteredChanged);
        /// <summary>注册状态</summary>
        public bool IsRegistered
        {
            get { return (bool)GetValue(IsRegisteredProperty); }
            set { SetValue(IsRegisteredProperty, value); }
        }

        /// <summary>注册状态改变</summary>
        private static void OnIsRegisteredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Turning registration on re-enables a slider locked at the cap. Turning it off does
            // not disable the slider.
            if (d is Video control && e.NewValue is bool b && b && control._sliderPosition != null)
                control._sliderPosition.IsEnabled = true;
        }
        #endregion

        #region 最大播放时长

        /// <summary>最大播放时长依赖属性</summary>
        public static readonly DependencyProperty MaxPlayDurationProperty = Register<long>(nameof(MaxPlayDuration), 0);
        /// <summary>最大播放时长</summary>
        public long MaxPlayDuration
        {
            get { return (long)GetValue(MaxPlayDurationProperty); }
            set { SetValue(MaxPlayDurationProperty, value); }
        }

        #endregion

        #region 提示注册命令

        /// <summary>提示注册命令依赖属性</summary>
        public static readonly DependencyProperty ShowRegisteredCmdProperty = Register<ICommand>(nameof(ShowRegisteredCmd), null);
        /// <summary>提示注册命令</summary>
        public ICommand ShowRegisteredCmd
        {
            get { return (ICommand)GetValue(ShowRegisteredCmdProperty); }
            set { SetValue(ShowRegisteredCmdProperty, value); }
        }

        #endregion

        #region 超时命令

        /// <summary>超时命令依赖属性</summary>
        public static readonly DependencyProperty TimeoutCmdProperty = Register<ICommand>(nameof(TimeoutCmd), null);
        /// <summary>超时命令</summary>
        public ICommand TimeoutCmd
        {
            get { return (ICommand)GetValue(TimeoutCmdProperty); }
            set { SetValue(TimeoutCmdProperty, value); }
        }

        #endregion

        #region 加载结果命令

        /// <summary>加载结果命令依赖属性</summary>
        public static readonly DependencyProperty LoadResultCmdProperty = Register<ICommand>(nameof(LoadResultCmd), null);
        /// <summary>加载结果命令</summary>
        public ICommand LoadResultCmd
        {
            get { return (ICommand)GetValue(LoadResultCmdProperty); }
            set { SetValue(LoadResultCmdProperty, value); }
        }

        #endregion

        #region 加载超时状态
        /// <summary>加载超时依赖属性</summary>
        public static readonly DependencyProperty TimeoutProperty = Register(nameof(Timeout), 40);
        /// <summary>超时，单位：秒</summary>
        public int Timeout
        {
            get { return (int)GetValue(TimeoutProperty); }
            set { SetValue(TimeoutProperty, value); }
        }
        #endregion

        #region 指定文件大小

        /// <summary>指定文件大小限制</summary>
        public static readonly DependencyProperty MaxSizeProperty = Register(nameof(MaxSize), 0);
        /// <summary>指定文件大小限制</summary>
        public int MaxSize
        {
            get { return (int)GetValue(MaxSizeProperty); }
            set { SetValue(MaxSizeProperty, value); }
        }

        /// <summary>文件大小单位依赖属性</summary>
        public static readonly DependencyProperty FileSizeUnitProperty = Register(nameof(FileSizeUnit), FileSizeUnit.MB);
        /// <summary>文件大小单位，配合MaxSize属性一起使用</summary>
        public FileSizeUnit FileSizeUnit
        {
            get { return (FileSizeUnit)GetValue(FileSizeUnitProperty); }
            set { SetValue(FileSizeUnitProperty, value); }
        }
        #endregion

        #endregion

        /// <summary>
        /// Play and Pause keep the gif's animation in step with the media state.
        /// </summary>
        private void Play()
        {
            _media.Play();
            if (_gif != null) _gif.IsPause = false;
        }

        private void Pause()
        {
            _media.Pause();
            if (_gif != null) _gif.IsPause = true;
        }
    }
}
