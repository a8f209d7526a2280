/*
 * Progress event arguments whose three values have no setter, so each stays zero unless a subclass
 * overrides it.
 */
using System;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 进度委托基类
    /// </summary>
    public class ProgressChangedEventArgsBase : System.EventArgs
    {
        public virtual int CurrentProgress { get; }
        public virtual int TotalProgress { get; }
        public virtual Double ProgressValue { get; }
    }
}
