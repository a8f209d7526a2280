// Stand-in for the media library's player control (TS.Media.MediaElement): hands playback on to
// System.Windows.Controls.MediaElement; times are in milliseconds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TS.Media
{
    public class MediaElement : ContentControl, IDisposable
    {
        private readonly System.Windows.Controls.MediaElement _player = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual
        };
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;

        public event RoutedEventHandler MediaCompleted;

        public event EventHandler<MediaPositionEventArgs> MediaPosition;

        public MediaElement()
        {
            Content = _player;
            _player.MediaOpened += (s, e) => MediaOpened?.Invoke(this, new MediaOpenedEventArgs(true, null));
            _player.MediaFailed += (s, e) =>
            {
                _timer.Stop();
                MediaOpened?.Invoke(this, new MediaOpenedEventArgs(false, e.ErrorException));
            };
            _player.MediaEnded += (s, e) =>
            {
                _timer.Stop();
                PlayState = FilterState.Stop;
                MediaCompleted?.Invoke(this, e);
            };
            _timer.Tick += (s, e) => MediaPosition?.Invoke(this, new MediaPositionEventArgs(Position));
        }

        public FilterState PlayState { get; set; } = FilterState.Stop;

        /// <summary>Set while the position is moved by hand.</summary>
        public bool IsPosDraging { get; set; }

        public Uri Source
        {
            get { return _player.Source; }
            set { _player.Source = value; }
        }

        public double NaturalDuration => _player.NaturalDuration.HasTimeSpan ? _player.NaturalDuration.TimeSpan.TotalMilliseconds : 0d;

        public double Position
        {
            get { return _player.Position.TotalMilliseconds; }
            set { _player.Position = TimeSpan.FromMilliseconds(value); }
        }

        public double Rate
        {
            get { return _player.SpeedRatio; }
            set { _player.SpeedRatio = value; }
        }

        public double Volume
        {
            get { return _player.Volume; }
            set { _player.Volume = value; }
        }

        public void Play()
        {
            _player.Play();
            PlayState = FilterState.Play;
            _timer.Start();
        }

        public void Pause()
        {
            _player.Pause();
            PlayState = FilterState.Pause;
            _timer.Stop();
        }

        public void Stop()
        {
            _player.Stop();
            PlayState = FilterState.Stop;
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer.Stop();
            _player.Close();
        }
    }
}
