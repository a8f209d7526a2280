// Stand-in for the control library's typed command (TS.ControlLibV2.Commands.DoubleCommand<T>): a RelayCommand<T>.
using System;

namespace TS.ControlLibV2.Commands
{
    public class DoubleCommand<T> : RelayCommand<T>
    {
        public DoubleCommand(Action<T> execute) : base(execute)
        {
        }
    }
}
