// Stand-in for the control library's message box (TS.ControlLibV2.Controls.MessageBox): a small
// window with the text and the buttons asked for, captioned with the texts given.
using System.Windows;
using System.Windows.Controls;

namespace TS.ControlLibV2.Controls
{
    public class MessageBox : Window
    {
        private static string _styleKey;
        private static string _yesButtonStyleKey;
        private static string _noButtonStyleKey;

        private MessageBoxResult _result = MessageBoxResult.None;

        /// <summary>Sets the resource keys of the window style and the two button styles used from now on.</summary>
        public static void Init(string styleKey, string yesButtonStyleKey, string noButtonStyleKey)
        {
            _styleKey = styleKey;
            _yesButtonStyleKey = yesButtonStyleKey;
            _noButtonStyleKey = noButtonStyleKey;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon = MessageBoxImage.None, string okText = null, string yesText = null, string noText = null)
        {
            return Show(owner, out _, messageBoxText, caption, button, icon, yesText ?? okText, noText);
        }

        /// <summary>outText is the caption of the button that closed the box.</summary>
        public static MessageBoxResult Show(Window owner, out string outText, string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon, string yesText, string noText)
        {
            var box = new MessageBox { Owner = owner, Title = caption ?? string.Empty };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
            Button yes;
            Button no = null;
            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                yes = box.AddButton(buttons, yesText ?? "Yes", MessageBoxResult.Yes, _yesButtonStyleKey);
                no = box.AddButton(buttons, noText ?? "No", MessageBoxResult.No, _noButtonStyleKey);
            }
            else
            {
                yes = box.AddButton(buttons, yesText ?? "OK", MessageBoxResult.OK, _yesButtonStyleKey);
                if (button == MessageBoxButton.OKCancel)
                {
                    no = box.AddButton(buttons, noText ?? "Cancel", MessageBoxResult.Cancel, _noButtonStyleKey);
                }
            }
            var panel = new DockPanel { Margin = new Thickness(20) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new TextBlock { Text = messageBoxText, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 });
            box.Content = panel;
            box.ShowDialog();
            outText = box._result == MessageBoxResult.None ? null : (box._result == MessageBoxResult.Yes || box._result == MessageBoxResult.OK ? yes : no)?.Content as string;
            return box._result;
        }

        private MessageBox()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (_styleKey != null && Application.Current?.TryFindResource(_styleKey) is Style style)
            {
                Style = style;
            }
        }

        private Button AddButton(Panel panel, string text, MessageBoxResult result, string styleKey)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            if (styleKey != null && Application.Current?.TryFindResource(styleKey) is Style style)
            {
                button.Style = style;
            }
            button.Click += (s, e) =>
            {
                _result = result;
                Close();
            };
            panel.Children.Add(button);
            return button;
        }
    }
}
