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
    /// <summary>
    /// Message Box for OK Button.
    /// </summary>
    public class OkMessageDialogCustom : MessageDialog
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public OkMessageDialogCustom()
            : base()
        {
            MessageDialogStyleHelper.Apply(this, "ICR_OkMessageDialogCustomStyle");
        }

        private Button okButton;

        /// <summary>
        /// Gets a Button
        /// </summary>
        public Button Okbutton
        {
            get
            {
                if (okButton == null)
                {
                    // Lazily created once; the resource caption is overwritten by the ShowMessage
                    // overloads.
                    okButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_ok").ToString(), true, false, MessageBoxResult.OK);
                }
                return okButton;
            }
        }

        /// <summary>
        /// Gets the list of the Buttons
        /// </summary>
        protected static IEnumerable<Button> GetButtons(OkMessageDialogCustom owner, MessageBoxButton button)
        {
            // Always a single OK button, regardless of the button argument.
            yield return owner.Okbutton;
        }

        /// <summary>
        /// When applying a template, Call the Function
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

        }

        /// <summary>
        /// Sets the style to Buttons
        /// </summary>
        protected override void SetButtonStyle(MessageBoxButton button)
        {
            if (button == MessageBoxButton.OK)
            {
                Okbutton.Style = Application.Current.TryFindResource("ICR_messageDialog_okButtonStyle") as Style;
            }
        }

        /// <summary>
        /// Determines the Dialog Icon
        /// </summary>
        protected override void SetIcon(MessageBoxImage image)
        {
            // Unlike the login dialog, Exclamation uses the red colour here. Values without a case
            // leave the icon unset.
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
                    SetIconColor(new SolidColorBrush(Color.FromRgb(249, 71, 71)));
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
        /// <param name="txtButton">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="outDialog">Out the MessageDialog</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage(string text, string title, string txtButton, MessageBoxImage image, out OkMessageDialogCustom outDialog, Window owner = null)
        {
            OkMessageDialogCustom temp = new OkMessageDialogCustom
            {
                Title = title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }
            };
            if (owner != null)//确定是否有所有者
            {
                temp.Owner = owner;
            }
            temp.SetIcon(image);
            temp.SetButtonStyle(MessageBoxButton.OK);
            temp.Buttons = GetButtons(temp, MessageBoxButton.OK);
            foreach (Button button in temp.Buttons)
            {
                button.Content = txtButton;
            }
            if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
            {
                temp.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                temp.FlowDirection = FlowDirection.LeftToRight;
            }
            // Assigned before showing, unlike the login dialog, so the caller holds the instance
            // even if ShowDialog throws.
            outDialog = temp;
            temp.ShowDialog();
            
            return temp == null ? MessageBoxResult.None : temp.MessageBoxResult;
        }

        /// <summary>
        /// Builds its own content grid; the title appears both as the window Title and as a bold
        /// first row.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, string txtButton, MessageBoxImage image, Window owner = null)
        {
            OkMessageDialogCustom temp = new OkMessageDialogCustom();
            temp.Title = title;
            bool hasTitle = !string.IsNullOrEmpty(title);
            Grid content = new Grid();
            content.VerticalAlignment = VerticalAlignment.Center;
            // Always has at least one row; a second row is added only when a title exists.
            content.RowDefinitions.Add(new RowDefinition());
            if (hasTitle)
            {
                content.RowDefinitions.Add(new RowDefinition());
                TextBlock titleText = new TextBlock()
                {
                    Text = title,
                    TextWrapping = TextWrapping.Wrap,
                    FontWeight = FontWeights.Bold,
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, 17, 17, 17))
                };
                Grid.SetRow(titleText, 0);
                content.Children.Add(titleText);
            }
            TextBlock contentText = new TextBlock()
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromArgb(255, 85, 87, 90)),
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Without a title the message moves up to row 0, leaving no empty row above it.
            Grid.SetRow(contentText, hasTitle ? 1 : 0);
            content.Children.Add(contentText);
            temp.Content = content;
            if (owner != null)//确定是否有所有者
            {
                temp.Owner = owner;
            }
            temp.SetIcon(image);
            temp.SetButtonStyle(MessageBoxButton.OK);
            temp.Buttons = GetButtons(temp, MessageBoxButton.OK);
            foreach (Button button in temp.Buttons)
            {
                button.Content = txtButton;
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
            
            return temp == null ? MessageBoxResult.None : temp.MessageBoxResult;
        }

        /// <summary>
        /// Message box in Custom Styles with Custom Button Text
        /// </summary>
        /// <param name="text">Message Text</param>
        /// <param name="title">Message Title</param>
        /// <param name="txtButton">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage_BBCode(string text, string title, string txtButton, MessageBoxImage image, Window owner = null)
        {
            OkMessageDialogCustom temp = new OkMessageDialogCustom
            {
                Title = title,
                Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap }
            };
            if (owner != null)//确定是否有所有者
            {
                temp.Owner = owner;
            }
            temp.SetIcon(image);
            temp.SetButtonStyle(MessageBoxButton.OK);
            temp.Buttons = GetButtons(temp, MessageBoxButton.OK);
            foreach (Button button in temp.Buttons)
            {
                button.Content = txtButton;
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
            
            return temp == null ? MessageBoxResult.None : temp.MessageBoxResult;
        }
    }
}
