/*
 * Lets XAML route a button's Click to a bound ICommand through three attached properties.
 * EnableClick adds or removes the Click handler. ClickCommand and CommandParameter are read only
 * when a click happens, so they can be set before or after EnableClick and changed at any time.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ICloudRecovery.Module.Behaviours
{
    public static class ButtonBaseClickBehavior
    {
        public static readonly DependencyProperty EnableClickProperty =
            DependencyProperty.RegisterAttached("EnableClick", typeof(bool), typeof(ButtonBaseClickBehavior),
            new PropertyMetadata(false, OnIsEnableClickCallback));

        public static bool GetEnableClick(DependencyObject obj)
        {
            return (bool)(obj.GetValue(EnableClickProperty));
        }

        public static void SetEnableClick(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableClickProperty, value);
        }
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.RegisterAttached("ClickCommand", typeof(ICommand), typeof(ButtonBaseClickBehavior), new PropertyMetadata(null));

        public static ICommand GetClickCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClickCommandProperty);
        }

        public static void SetClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClickCommandProperty, value);
        }


        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ButtonBaseClickBehavior), new PropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }


        /// <summary>
        /// Runs only when EnableClick actually changes value; targets that are not ButtonBase are
        /// ignored without error.
        /// </summary>
        private static void OnIsEnableClickCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ButtonBase buttonBase))
            {
                return;
            }
            if (true == (bool)e.NewValue)
            {
                // Removing first keeps at most one subscription of this handler, so the command is
                // not executed twice per click.
                buttonBase.Click -= OnButtonClick;
                buttonBase.Click += OnButtonClick;
            }
            else
            {
                buttonBase.Click -= OnButtonClick;
            }
        }

        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is ButtonBase buttonBase))
            {
                return;
            }
            var command = GetClickCommand(buttonBase);
            if (command == null)
            {
                return;
            }
            // Passes whatever CommandParameter holds at click time, or null if none was set.
            command.Execute(GetCommandParameter(buttonBase));
            // Marking the event handled stops the routed Click from bubbling to ancestors'
            // ordinary Click handlers. When no command is set, the event is left unhandled.
            e.Handled = true;
        }
    }
}
