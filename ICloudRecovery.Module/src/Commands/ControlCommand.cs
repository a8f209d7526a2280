/*
 * Six shared RoutedCommands (FastForward, BackOff, Paused, Continue, Stop, Play), each owned by
 * ControlCommand and created once when the class is first used. A RoutedCommand does nothing by
 * itself; what each one does depends on the CommandBinding that handles it in the visual tree.
 */
using System.Windows.Input;

namespace ICloudRecovery.Module.Commands
{
    public static class ControlCommand
    {
        public static RoutedCommand FastForward { get; } = new RoutedCommand("FastForward", typeof(ControlCommand));

        public static RoutedCommand BackOff { get; } = new RoutedCommand("BackOff", typeof(ControlCommand));

        public static RoutedCommand Paused { get; } = new RoutedCommand("Paused", typeof(ControlCommand));

        public static RoutedCommand Continue { get; } = new RoutedCommand("Continue", typeof(ControlCommand));

        public static RoutedCommand Stop { get; } = new RoutedCommand("Stop", typeof(ControlCommand));

        public static RoutedCommand Play { get; } = new RoutedCommand("Play", typeof(ControlCommand));
    }
}
