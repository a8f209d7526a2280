using DeviceProcessor.Bases;
using System;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 解析进度信息委托
    /// </summary>
    public class AnalysisProgressChangedEventArgs : ProgressChangedEventArgsBase
    {
        internal int _currentProgress;
        internal int _totalProgress;

        /// <summary>
        /// Gets the current progress.
        /// </summary>
        /// <value>The current progress.</value>
        public override int CurrentProgress => _currentProgress;

        /// <summary>
        /// Gets the total progress.
        /// </summary>
        /// <value>The total progress.</value>
        public override int TotalProgress => _totalProgress;

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        /// <value>The progress value.</value>
        public override Double ProgressValue
        {
            get
            {
                // When current is at or above total, the value is 100. This also covers a total of
                // 0 and avoids dividing by zero. Example: 3 of 12 gives 25.0.
                if (_currentProgress < _totalProgress)
                {
                    return _currentProgress * 100.0 / _totalProgress;
                }
                return 100;
            }
        }
    }
}
