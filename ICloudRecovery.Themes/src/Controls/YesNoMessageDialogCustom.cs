using AppService.Component;
using AppService.Core;
using System;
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
    /// Message Box for YesNo.
    /// </summary>
    public class YesNoMessageDialogCustom : MessageDialog
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public YesNoMessageDialogCustom()
            : base()
        {
            MessageDialogStyleHelper.Apply(this, "ICR_YesNoMessageDialogCustomStyle");
        }

        private Button buyButton;
        /// <summary>
        /// Gets the buy Button
        /// </summary>
        public Button BuyButton
        {
            get
            {
                if (buyButton == null)
                {
                    // The "buy" button carries the Yes result and the "register" button carries
                    // No; the text-assignment loop tells them apart by that result.
                    buyButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_yes").ToString(), true, false, MessageBoxResult.Yes);
                }
                return buyButton;
            }
        }

        private Button registerButton;
        /// <summary>
        /// Gets the register Button
        /// </summary>
        public Button RegisterButton
        {
            get
            {
                if (registerButton == null)
                {
                    registerButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_no").ToString(), true, false, MessageBoxResult.No);
                }
                return registerButton;
            }
        }

        /// <summary>
        /// Gets the list of the Buttons
        /// </summary>
        protected static IEnumerable<Button> GetButtons(YesNoMessageDialogCustom owner, MessageBoxButton button)
        {
            // The order sets the button order: Yes first, then No.
            yield return owner.BuyButton;
            yield return owner.RegisterButton;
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
            // Only the YesNo kind is styled; any other value leaves both buttons unstyled.
            if (button == MessageBoxButton.YesNo)
            {
                BuyButton.Style = Application.Current.TryFindResource("ICR_messageDialog_okButtonStyle") as Style;
                RegisterButton.Style = Application.Current.TryFindResource("ICR_messageDialog_noButtonStyle") as Style;
            }
        }

        /// <summary>
        /// Determines the Dialog Icon
        /// </summary>
        protected override void SetIcon(MessageBoxImage image)
        {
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
                    // Question, Exclamation and Asterisk take the accent brush from resources; a
                    // missing key throws, which ShowMessage turns into No.
                    SetIconColor((SolidColorBrush)Application.Current.FindResource("iCloudPurchase_AccentcolorBrush"));
                    break;

                case MessageBoxImage.Exclamation:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_Information");
                    SetIconColor((SolidColorBrush)Application.Current.FindResource("iCloudPurchase_AccentcolorBrush"));
                    break;

                case MessageBoxImage.Asterisk:
                    IconData = (System.Windows.Media.PathGeometry)Application.Current.FindResource("ICR_icon_OK");
                    SetIconColor((SolidColorBrush)Application.Current.FindResource("iCloudPurchase_AccentcolorBrush"));
                    break;
            }
        }


        /// <summary>
        /// Holds only the dialog currently shown so that CloseDialog can reach it; the finally
        /// blocks clear it. A second concurrent call overwrites it.
        /// </summary>
        private static YesNoMessageDialogCustom _dialog;
        /// <summary>
        /// Message box in Custom Styles with Custom Button Text
        /// </summary>
        /// <param name="text">Message Text</param>
        /// <param name="title">Message Title</param>
        /// <param name="txt1Button">Custom Button text</param>
        /// <param name="txt2Button">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage(string text, string title, string txt1Button,string txt2Button, MessageBoxImage image, Window owner = null)
        {
            try
            {
                YesNoMessageDialogCustom temp = new YesNoMessageDialogCustom { Title = title };
                _dialog = temp;
                Grid content = new Grid();
                content.RowDefinitions.Add(new RowDefinition());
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

                // The title row stays in the grid but collapses when the title is empty.
                titleText.Visibility = string.IsNullOrEmpty(titleText.Text) ? Visibility.Collapsed : Visibility.Visible;

                TextBlock contentText = new TextBlock()
                {
                    Text = text,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, 85, 87, 90)),
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Grid.SetRow(contentText, 1);
                content.Children.Add(contentText);

                contentText.Visibility = string.IsNullOrEmpty(contentText.Text) ? Visibility.Collapsed : Visibility.Visible;

                _dialog.Content = content;
                if (owner != null)//确定是否有所有者
                {
                    _dialog.Owner = owner;
                }
                _dialog.SetIcon(image);
                _dialog.SetButtonStyle(MessageBoxButton.YesNo);
                _dialog.Buttons = GetButtons(_dialog, MessageBoxButton.YesNo);
                foreach (Button button in _dialog.Buttons)
                {
                    // Relies on CreateCloseDialogButton storing the result in CommandParameter;
                    // any button not marked Yes gets the second caption.
                    if ((MessageBoxResult)button.CommandParameter == MessageBoxResult.Yes)
                    {
                        button.Content = txt1Button;
                    }
                    else
                    {
                        button.Content = txt2Button;
                    }
                }
                if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
                {
                    _dialog.FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    _dialog.FlowDirection = FlowDirection.LeftToRight;
                }
                _dialog.ShowDialog();
                // CloseDialog only calls Close and does not clear the field, so this normally
                // reads the shown dialog's result.
                return _dialog == null ? MessageBoxResult.None : _dialog.MessageBoxResult;
            }
            catch (Exception)
            {
                // Any exception while building or showing counts as a No answer, so callers see a
                // decline and not an error.
                return MessageBoxResult.No;
            }
            finally
            {
                // Cleared even on an exception, so a later CloseDialog does not close a stale
                // dialog.
                _dialog = null;
            }
        }

        /// <summary>
        /// Message box in Custom Styles with Custom Button Text
        /// </summary>
        /// <param name="text">Message Text</param>
        /// <param name="title">Message Title</param>
        /// <param name="txt1Button">Custom Button text</param>
        /// <param name="txt2Button">Custom Button text</param>
        /// <param name="image">MessageBox Image</param>
        /// <param name="owner">MessageBoxOwner</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult ShowMessage_BBCode(string text, string title, string txt1Button, string txt2Button, MessageBoxImage image, Window owner = null)
        {
            try
            {
                YesNoMessageDialogCustom temp = new YesNoMessageDialogCustom
                {
                    Title = title,
                    Content = new BBCodeBlock { BBCode = text, TextWrapping = TextWrapping.Wrap }
                };
                _dialog = temp;
                if (owner != null)//确定是否有所有者
                {
                    _dialog.Owner = owner;
                }
                _dialog.SetIcon(image);
                _dialog.SetButtonStyle(MessageBoxButton.YesNo);
                _dialog.Buttons = GetButtons(_dialog, MessageBoxButton.YesNo);
                foreach (Button button in _dialog.Buttons)
                {
                    if ((MessageBoxResult)button.CommandParameter == MessageBoxResult.Yes)
                    {
                        button.Content = txt1Button;
                    }
                    else
                    {
                        button.Content = txt2Button;
                    }
                }
                if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
                {
                    _dialog.FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    _dialog.FlowDirection = FlowDirection.LeftToRight;
                }
                _dialog.ShowDialog();
                return _dialog == null ? MessageBoxResult.None : _dialog.MessageBoxResult;
            }
            catch (Exception)
            {
                return MessageBoxResult.No;
            }
            finally
            {
                _dialog = null;
            }
        }

        /// <summary>
        /// Closes the dialog currently shown from elsewhere, for example on an external event. It
        /// does nothing when none is open, and errors from Close are ignored.
        /// </summary>
        public static void CloseDialog()
        {
            try
            {
                _dialog?.Close();
            }
            catch { }
        }
    }
}
