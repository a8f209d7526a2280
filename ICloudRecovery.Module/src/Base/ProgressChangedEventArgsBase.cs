/*
 * Progress event arguments whose values all read 0 unless a subclass overrides them.
 */
using System;

namespace ICloudRecovery.Module.Base
{
    public class ProgressChangedEventArgsBase : EventArgs
    {
        public virtual int CurrentProgress { get; }
        public virtual int FailProgress { get; }
        public virtual int TotalProgress { get; }
        public virtual double ProgressValue { get; }

        /// <summary>
        /// 42.5 formats as "42.50%", using the current culture's decimal separator.
        /// </summary>
        public virtual string ProgressText { get { return this.ProgressValue.ToString("0.00") + "%"; } }
    }
}
