/*
 * Defines the event data for download progress, with counters exposed through the base class
 * overrides. It also defines the event data for a change in the status of one downloaded or cached
 * URL.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using System;

namespace ICloudRecovery.Module.CustomizeEventArgs
{
  public class DownloadProgressChangedEventArgs : ProgressChangedEventArgsBase
  {
    /// <summary>
    /// The counters are internal so code in this assembly can fill them in before the event is
    /// raised.
    /// </summary>
    internal int _currentProgress = 0;
    internal int _totalProgress = 0;
    internal int _failProgress = 0;

    public override int CurrentProgress
    {
      get { return _currentProgress; }
    }

    public override int FailProgress
    {
      get { return _failProgress; }
    }

    public override int TotalProgress
    {
      get { return _totalProgress; }
    }

    public override double ProgressValue
    {
      get
      {
        // Gives current over total as a percentage, so 3 of 12 gives 25.0. Once current reaches
        // total, or when total is 0, it reports 100 and skips the division.
        if (_currentProgress < _totalProgress)
          return (_currentProgress * 100.0) / _totalProgress;
        else
          return 100;
      }
    }

    public long FileSize { get; set; }
  }

  public class DownloadChangedEventArgs : EventArgs
  {
    /// <summary>
    /// 下载或缓存的url
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// 资源的状态
    /// </summary>
    public DownloadFileStatus Status { get; set; }
  }
}
