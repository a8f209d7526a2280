/*
 * Attached properties that hook mouse and load events onto WPF controls when set to true and
 * unhook them when set back to false. One set swallows double-clicks, and another runs the
 * attached Command with CommandParameter on a double-click. A third keeps a row item's IsVisiable
 * flag in step with its DataGridRow or ListBoxItem through Loaded and Unloaded, and remembers the
 * item in the attached Tag. The last makes a ToggleButton flip and run its Command on the first
 * press only. The double-click handler and the toggle-press handler both read Command and
 * CommandParameter.
 */
using ICloudRecovery.Module.Model.iCloud;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ICloudRecovery.Module.Behaviours
{
    /// <summary>
    /// Attached properties for list rows and toggle buttons: suppress double-clicks, run a command
    /// on double-click, and track whether a row's DiskBaseWrapper is on screen.
    /// </summary>
    public static class ControlDoubleClickBehavior
    {
        /// <summary>
        /// Defaults to false, so nothing is hooked until a true value arrives; the callback then
        /// attaches a static handler, which keeps no per-control state.
        /// </summary>
        public static readonly DependencyProperty DisableDoubleClickProperty =
            DependencyProperty.RegisterAttached("DisableDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnDisableDoubleClickCallback));

        public static bool GetDisableDoubleClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableDoubleClickProperty);
        }

        public static void SetDisableDoubleClick(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableDoubleClickProperty, value);
        }

        private static void OnDisableDoubleClickCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // A non-Control target still stores the value, but no handler is attached.
            if (!(obj is Control control))
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // Removing before adding keeps one subscription when the property is set to true
                // again.
                control.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
                control.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
            else
            {
                // Removing a handler that was never added does nothing, so setting false first is
                // harmless.
                control.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }
        }

        /// <summary>
        /// Shared by DisableDoubleClick and DisableToggleDoubleClick; because it is one delegate,
        /// setting either property to false on the same control removes the suppression for both.
        /// </summary>
        private static void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunneling event handled keeps later handlers that do not ask for handled
            // events from reacting to it.
            e.Handled = true;
        }

        /// <summary>
        /// Attached under this class, so it is separate from FrameworkElement.Tag; written on
        /// attach and on every load, and read on unload.
        /// </summary>
        public static readonly DependencyProperty TagProperty =
          DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));

        public static object GetTag(DependencyObject obj)
        {
            return obj.GetValue(TagProperty);
        }

        public static void SetTag(DependencyObject obj, object value)
        {
            obj.SetValue(TagProperty, value);
        }

        /// <summary>
        /// Only DataGridRow and ListBoxItem are handled. The row's data is stored in the attached
        /// Tag so Unloaded can still reach the old item after a virtualised container's DataContext
        /// changes.
        /// </summary>
        public static readonly DependencyProperty EnableVisiableProperty =
                DependencyProperty.RegisterAttached("EnableVisiable", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnEnableVisiableCallback));

        public static bool GetEnableVisiable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableVisiableProperty);
        }

        public static void SetEnableVisiable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableVisiableProperty, value);
        }

        public static readonly DependencyProperty EnableDoubleClickProperty = DependencyProperty.RegisterAttached("EnableDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnEnableDoubleClickCallback));
        /// <summary>
        /// Read by both the double-click handler and the toggle-press handler; CanExecute is never
        /// consulted before Execute.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));
        /// <summary>
        /// Passed to Execute as is, so an unset parameter reaches the command as null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));

        public static bool GetEnableDoubleClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableDoubleClickProperty);
        }

        public static void SetEnableDoubleClick(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableDoubleClickProperty, value);
        }

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnEnableVisiableCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Control control))
            {
                return;
            }
            try
            {
                if ((bool)e.NewValue)
                {
                    // Other Controls set to true get no handlers, though setting false on them
                    // still runs the unsubscribe branch.
                    if (control is DataGridRow || control is ListBoxItem)
                    {
                        if (control.DataContext is DiskBaseWrapper model)
                        {
                            // If the property is applied before the row is shown, this records
                            // false until OnLoaded reads IsVisible again.
                            model.IsVisiable = control.IsVisible;
                        }
                        // Stored even when the DataContext is not a DiskBaseWrapper; OnUnloaded
                        // then finds no model and changes nothing.
                        SetTag(control, control.DataContext);
                        // Unsubscribe then subscribe so repeated true values do not stack
                        // handlers.
                        control.Loaded -= OnLoaded;
                        control.Unloaded -= OnUnloaded;
                        control.Loaded += OnLoaded;
                        control.Unloaded += OnUnloaded;
                    }
                }
                else
                {
                    // Runs for any Control, not only rows, and only detaches the visibility
                    // handlers.
                    control.Loaded -= OnLoaded;
                    control.Unloaded -= OnUnloaded;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Attaches OnMouseDoubleClick, which executes the attached Command; the same
        /// remove-then-add order keeps a single subscription.
        /// </summary>
        private static void OnEnableDoubleClickCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Control control))
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                control.MouseDoubleClick -= OnMouseDoubleClick;
                control.MouseDoubleClick += OnMouseDoubleClick;
            }
            else
            {
                control.MouseDoubleClick -= OnMouseDoubleClick;
            }
        }

        /// <summary>
        /// Re-reads visibility on every load, because virtualised rows are loaded again when they
        /// are reused.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Control control))
                {
                    return;
                }
                if (control.DataContext is DiskBaseWrapper model)
                {
                    model.IsVisiable = control.IsVisible;
                }
                // Refreshing Tag here makes it name the item the container now shows: a row reused
                // from item A for item B loads with B, so the next unload hides B and leaves A
                // alone.
                SetTag(control, control.DataContext);
            }
            catch { }
        }

        /// <summary>
        /// Keeps all handlers, including double-click, so a reused container works again on load.
        /// The item stored in Tag, not the current DataContext, is marked hidden.
        /// </summary>
        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Control control))
                {
                    return;
                }
                // Tag is not cleared after hiding, so it keeps the old item until the next load
                // overwrites it.
                if ((GetTag(control) as DiskBaseWrapper) is DiskBaseWrapper model)
                {
                    model.IsVisiable = false;
                }
            }
            catch { }
        }

        private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Control control))
            {
                return;
            }
            // A missing command is skipped, but the double-click is still marked handled.
            GetCommand(control)?.Execute(GetCommandParameter(control));
            // Handling the bubbling event keeps parent controls, such as the list around the row,
            // from reacting to the same double-click.
            e.Handled = true;
        }

        public static readonly DependencyProperty DisableToggleDoubleClickProperty =
            DependencyProperty.RegisterAttached("DisableToggleDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnDisableToggleDoubleClickCallback));

        public static bool GetDisableToggleDoubleClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableToggleDoubleClickProperty);
        }

        public static void SetDisableToggleDoubleClick(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableToggleDoubleClickProperty, value);
        }

        /// <summary>
        /// Only applies to ToggleButton; the toggle happens on the press, and the double-click is
        /// swallowed so a fast second click cannot toggle again.
        /// </summary>
        private static void OnDisableToggleDoubleClickCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Any other control type is ignored even though the attached value is stored.
            if (!(obj is ToggleButton control))
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // Both handlers are removed before being added so that repeated true values leave
                // one subscription each.
                control.PreviewMouseDown -= OnPreviewMouseDown;
                control.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
                control.PreviewMouseDown += OnPreviewMouseDown;
                control.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
            else
            {
                control.PreviewMouseDown -= OnPreviewMouseDown;
                control.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }
        }
        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Right and middle button presses pass through untouched and keep their default
            // behaviour.
            if (!(sender is ToggleButton control) || e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            // Example: a fast double press arrives as ClickCount 1 then ClickCount 2; the first
            // flips the state and runs the command, the second is only swallowed, so the state
            // changes once.
            if (e.ClickCount > 1)
            {
                e.Handled = true;
                return;
            }
            // Flips the check state by hand because handling the press stops the button's own
            // click. A null IsChecked stays null.
            control.IsChecked = !control.IsChecked;
            // Runs after IsChecked is updated, so the command sees the new state; it also runs
            // when IsChecked stayed null.
            GetCommand(control)?.Execute(GetCommandParameter(control));
            e.Handled = true;
        }
    }
}
