// Stand-in for the UI library's message dialog (TS.UI.Controls.MessageDialog): a window showing an
// icon, the content and a row of buttons; a button made by CreateCloseDialogButton closes the
// dialog with its result.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TS.UI.Controls
{
    public class MessageDialog : ModernWindow
    {
        private static readonly RoutedCommand CloseCommand = new RoutedCommand("CloseDialog", typeof(MessageDialog));

        static MessageDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageDialog), new FrameworkPropertyMetadata(typeof(MessageDialog)));
        }

        public MessageDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            CommandBindings.Add(new CommandBinding(CloseCommand, (s, e) =>
            {
                MessageBoxResult = (MessageBoxResult)e.Parameter;
                Close();
            }));
        }

        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(nameof(Buttons), typeof(IEnumerable<Button>), typeof(MessageDialog));

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public static readonly DependencyProperty IconDataProperty = DependencyProperty.Register(nameof(IconData), typeof(Geometry), typeof(MessageDialog));

        public Geometry IconData
        {
            get { return (Geometry)GetValue(IconDataProperty); }
            set { SetValue(IconDataProperty, value); }
        }

        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(nameof(IconColor), typeof(Brush), typeof(MessageDialog));

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        /// <summary>The result of the button that closed the dialog; None when closed otherwise.</summary>
        public MessageBoxResult MessageBoxResult { get; private set; }

        protected void SetIconColor(Brush brush)
        {
            IconColor = brush;
        }

        protected virtual void SetButtonStyle(MessageBoxButton button)
        {
        }

        protected virtual void SetIcon(MessageBoxImage image)
        {
        }

        /// <summary>The result travels as the button's CommandParameter.</summary>
        protected Button CreateCloseDialogButton(object content, bool isDefault, bool isCancel, MessageBoxResult result)
        {
            return new Button
            {
                Content = content,
                IsDefault = isDefault,
                IsCancel = isCancel,
                Command = CloseCommand,
                CommandParameter = result
            };
        }
    }
}
