// Stand-in for the control library's animated GIF image (TS.ControlLibV2.Controls.GifImage): steps
// through the frames of its GIF source while not paused.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TS.ControlLibV2.Controls
{
    public class GifImage : Image
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private IList<BitmapFrame> _frames;
        private int _index;

        public GifImage()
        {
            _timer.Tick += (s, e) => Source = _frames[_index = (_index + 1) % _frames.Count];
        }

        public static readonly DependencyProperty IsPauseProperty = DependencyProperty.Register(nameof(IsPause), typeof(bool), typeof(GifImage),
            new PropertyMetadata(true, (d, e) => ((GifImage)d).OnIsPauseChanged((bool)e.NewValue)));

        public bool IsPause
        {
            get { return (bool)GetValue(IsPauseProperty); }
            set { SetValue(IsPauseProperty, value); }
        }

        private void OnIsPauseChanged(bool pause)
        {
            if (_frames == null && Source is BitmapFrame frame && frame.Decoder != null)
            {
                _frames = frame.Decoder.Frames;
            }
            if (!pause && _frames != null && _frames.Count > 1)
            {
                _timer.Start();
            }
            else
            {
                _timer.Stop();
            }
        }
    }
}
