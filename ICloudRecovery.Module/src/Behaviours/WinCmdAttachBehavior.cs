/*
 * Binds the close, minimize and maximize system commands on the attached Window to the matching
 * SystemCommands helpers. Any element inside the window that raises one of these commands, such as
 * a title bar button, then closes, minimizes, or maximizes and restores the window.
 */
using System.Windows;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class WinCmdAttachBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow));
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow));
        }

        protected override void OnDetaching()
        {
            // Clear empties the window's entire CommandBindings collection, not only the three
            // bindings added in OnAttached.
            AssociatedObject.CommandBindings.Clear();
        }

        private static void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(sender as Window);
        }

        private static void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(sender as Window);
        }

        private static void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // The maximize command toggles: a maximized window is restored, and a window in any
            // other state is maximized.
            if ((sender as Window).WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(sender as Window);
            }
            else
            {
                SystemCommands.MaximizeWindow(sender as Window);
            }
        }
    }
}
