// Stand-in for the control library's typed command (TS.ControlLibV2.Commands.DoubleCommand<T>).
using System;
using System.Windows.Input;

namespace TS.ControlLibV2.Commands
{
    public class DoubleCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DoubleCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}
