using AppService.Component;
using AppService.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TS.UI.Controls;
using MessageBoxButton = TS.UI.Controls.MessageBoxButton;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;

namespace ICloudRecovery.Themes.Controls
{
    internal static class MessageDialogStyleHelper
    {
        /// <summary>
        /// Leaves the default style in place when the key is missing or no application exists,
        /// instead of throwing.
        /// </summary>
        public static void Apply(FrameworkElement dialog, string styleKey)
        {
            if (Application.Current?.TryFindResource(styleKey) is Style style)
            {
                dialog.Style = style;
            }
        }
    }

    /// <summary>
    /// Message Box for Login.
    /// </summary>
    public class LoginMessageDialog : MessageDialog
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public LoginMessageDialog()
            : base()
        {
            MessageDialogStyleHelper.Apply(this, "ICR_LoginMessageDialogStyle");
        }

        private Button loginButton;

        /// <summary>
        /// Gets a Button
        /// </summary>
        public Button LoginButton
        {
            get
            {
                if (loginButton == null)
                {
                    // Created once and reused, so the style and caption set later apply to the
                    // same instance that GetButtons yields. The caption from "ICR_btn_ok" is
                    // replaced by ShowMessage.
                    loginButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_ok").ToString(), true, false, MessageBoxResult.OK);
                }
                return loginButton;
            }
        }

        /// <summary>
        /// Gets the list of the Buttons
        /// </summary>
        protected static IEnumerable<Button> GetButtons(LoginMessageDialog owner, MessageBoxButton button)
        {
            // Yields the OK button whatever button kind is passed.
            yield return owner.LoginButton;
        }

        /// <summary>
        /// Sets the style to Buttons
        /// </summary>
        protected override void SetButtonStyle(MessageBoxButton button)
        {
            // Only the OK kind gets a style; any other value leaves the button unstyled.
            if (button == MessageBoxButton.OK)
            {
                LoginButton.Style = Application.Current.TryFindResource("ICR_messageDialog_okButtonStyle") as Style;
            }
        }

        /// <summary>
        /// Determines the Dialog Icon
        /// </summary>
        protected override void SetIcon(MessageBoxImage image)
        {
            // Enum values without a case, such as Hand or Stop, leave the icon unset. Only Error
            // is drawn in red; every other case is blue.
            switch (image)
            {
                case MessageBoxImage.None:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_OK");
                    SetIconColor(new SolidColorBrush(Color.FromRgb(22, 149, 247)));
                    break;

                case MessageBoxImage.Error:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_Error");
                    SetIconColor(new SolidColorBrush(Color.FromRgb(249, 71, 71)));
                    break;

                case MessageBoxImage.Question:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_Question");
                    SetIconColor(new SolidColorBrush(Color.FromRgb(22, 149, 247)));
                    break;

                case MessageBoxImage.Exclamation:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_Information");
                    SetIconColor(new SolidColorBrush(Color.FromRgb(22, 149, 247)));
                    break;

                case MessageBoxImage.Asterisk:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_OK");
                    SetIconColor(new SolidColorBrush(Color.FromRgb(22, 149, 247)));
                    break;
            }
        }

        /// <summary>
        /// Message box in Custom Styles with Custom Button Text
        /// </summary>
        /// <param name="text">Message Text</param>
        /// <param name="title">Message Title</param>
        /// <param name="loginButton">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage(string text, string title, string loginButton, MessageBoxImage image, Window owner = null)
        {
            LoginMessageDialog temp = new LoginMessageDialog { Title = title, Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap } };
            if (owner != null)//确定是否有所有者
            {
                temp.Owner = owner;
            }
            // The icon and button style are set before Buttons, and both rely on the lazy button
            // property, so the styled button is the one shown.
            temp.SetIcon(image);
            temp.SetButtonStyle(MessageBoxButton.OK);
            temp.Buttons = GetButtons(temp, MessageBoxButton.OK);
            // The caption argument overrides the resource text on every yielded button.
            foreach (Button button in temp.Buttons)
            {
                button.Content = loginButton;
            }
            // Only the exact culture name "ar-AE" switches to right-to-left; other Arabic cultures
            // stay left-to-right.
            if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
            {
                temp.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                temp.FlowDirection = FlowDirection.LeftToRight;
            }
            temp.ShowDialog();
            
            // temp is never null at this point, so this returns whatever result the dialog
            // recorded when it closed.
            return temp == null ? MessageBoxResult.None : temp.MessageBoxResult;
        }


        /// <summary>
        /// Message box in Custom Styles with Custom Button Text
        /// </summary>
        /// <param name="text">Message Text</param>
        /// <param name="title">Message Title</param>
        /// <param name="loginButton">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="outDialog">Out the MessageDialog</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage(string text, string title, string loginButton, MessageBoxImage image, out LoginMessageDialog outDialog, Window owner = null)
        {
            LoginMessageDialog temp = new LoginMessageDialog { Title = title, Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap } };
            if (owner != null)//确定是否有所有者
            {
                temp.Owner = owner;
            }
            temp.SetIcon(image);
            temp.SetButtonStyle(MessageBoxButton.OK);
            temp.Buttons = GetButtons(temp, MessageBoxButton.OK);
            foreach (Button button in temp.Buttons)
            {
                button.Content = loginButton;
            }
            if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
            {
                temp.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                temp.FlowDirection = FlowDirection.LeftToRight;
            }
            temp.ShowDialog();
            // Assigned only after the dialog closes; if ShowDialog throws, the out value is never
            // set.
            outDialog = temp;
            return temp == null ? MessageBoxResult.None : temp.MessageBoxResult;
        }
    }
}
