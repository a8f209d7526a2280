// Stand-in for the UI library's commands (TS.UI.Presentations.CommandBase / RelayCommand).
using System;
using System.Windows.Input;

namespace TS.UI.Presentations
{
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                OnExecute(parameter);
            }
        }

        protected abstract void OnExecute(object parameter);
    }

    public class RelayCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        protected override void OnExecute(object parameter) => _execute(parameter);
    }
}
