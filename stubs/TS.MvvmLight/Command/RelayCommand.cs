// Stand-in for TS.MvvmLight.Command (a fork of MVVM Light): the commands hand on to MvvmLightLibs' WPF RelayCommand.
using System;

namespace TS.MvvmLight.Command
{
    public class RelayCommand : GalaSoft.MvvmLight.CommandWpf.RelayCommand
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null, bool keepTargetAlive = false)
            : base(execute, canExecute, keepTargetAlive)
        {
        }
    }

    public class RelayCommand<T> : GalaSoft.MvvmLight.CommandWpf.RelayCommand<T>
    {
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null, bool keepTargetAlive = false)
            : base(execute, canExecute, keepTargetAlive)
        {
        }
    }

    public class DelegateCommand : RelayCommand
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }

    public class DelegateCommand<T> : RelayCommand<T>
    {
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}
