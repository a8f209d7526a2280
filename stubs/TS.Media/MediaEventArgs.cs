// Stand-in for the media library's player events and states (TS.Media: FilterState, MediaOpenedEventArgs, MediaPositionEventArgs).
using System;

namespace TS.Media
{
    public enum FilterState
    {
        Stop,
        Pause,
        Play
    }

    public class MediaOpenedEventArgs : EventArgs
    {
        public MediaOpenedEventArgs(bool isSucceed, Exception error)
        {
            IsSucceed = isSucceed;
            Error = error;
        }

        public bool IsSucceed { get; }

        public Exception Error { get; }
    }

    public class MediaPositionEventArgs : EventArgs
    {
        public MediaPositionEventArgs(double position)
        {
            Position = position;
        }

        /// <summary>Milliseconds.</summary>
        public double Position { get; }
    }
}
