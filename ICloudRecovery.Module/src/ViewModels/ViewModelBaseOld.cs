/*
 * Abstract base that gives view models a PropertyChanged event and an empty, overridable Dispose.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TS.Common;

namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// ViewModel基类。
    /// </summary>
    public abstract class ViewModelBaseOld : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // leave a null delegate.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged == null)
                return;
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            propertyChanged(this, e);
        }
    }
}
