/*
 * Builds and shows a modal two-button message dialog whose button captions are supplied by the
 * caller, and returns which button closed it. Each ShowMessage overload creates a dialog, sets its
 * icon and button styles, attaches the two buttons through GetButtons, relabels them by their
 * result value, and picks the text direction from the current UI culture before showing the
 * dialog. The two buttons are created lazily and cached per dialog instance, so the styling step,
 * GetButtons and the relabelling loop all operate on the same two Button objects.
 */
namespace ICloudRecovery.Themes.Controls
{
    using AppService.Component;
    using AppService.Core;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using TS.UI.Controls;
    using MessageBoxButton = TS.UI.Controls.MessageBoxButton;
    using MessageBoxResult = TS.UI.Controls.MessageBoxResult;

    public class RegisterMessageDialogCustom : MessageDialog
    {
        /// <summary>
        /// Backing fields for the lazily created buttons; null until the matching property is first
        /// read.
        /// </summary>
        private Button buyButton;
        private Button registerButton;

        public RegisterMessageDialogCustom()
        {
            MessageDialogStyleHelper.Apply(this, "ICR_RegisterMessageDialogCustomStyle");
        }

        /// <summary>
        /// The first read creates a dialog-closing button captioned from the ICR_btn_yes resource
        /// with result Yes; later reads return that same instance. FindResource throws if the key
        /// is missing.
        /// </summary>
        public Button BuyButton
        {
            get
            {
                if (this.buyButton == null)
                {
                    this.buyButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_yes").ToString(), true, false, MessageBoxResult.Yes);
                }
                return this.buyButton;
            }
        }

        /// <summary>
        /// Same lazy pattern as BuyButton, but captioned from ICR_btn_no and closing with result
        /// No.
        /// </summary>
        public Button RegisterButton
        {
            get
            {
                if (this.registerButton == null)
                {
                    this.registerButton = base.CreateCloseDialogButton(Application.Current.FindResource("ICR_btn_no").ToString(), true, false, MessageBoxResult.No);
                }
                return this.registerButton;
            }
        }

        /// <summary>
        /// Lazy iterator yielding the Yes-result button, then the No-result button. Enumerating it
        /// again re-reads the cached properties, so no duplicate buttons are created.
        /// </summary>
        protected static IEnumerable<Button> GetButtons(RegisterMessageDialogCustom owner, MessageBoxButton button)
        {
            yield return owner.BuyButton;
            yield return owner.RegisterButton;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Restyles only for YesNo; any other value leaves both styles unchanged. TryFindResource
        /// returns null for a missing key, so the matching Style is then cleared rather than an
        /// exception being thrown.
        /// </summary>
        protected override void SetButtonStyle(MessageBoxButton button)
        {
            if (button == MessageBoxButton.YesNo)
            {
                this.BuyButton.Style = Application.Current.TryFindResource("ICR_messageDialog_noButtonStyle") as Style;
                this.RegisterButton.Style = Application.Current.TryFindResource("ICR_messageDialog_buyButtonStyle") as Style;
            }
        }

        /// <summary>
        /// Maps the image to an icon geometry and brush. Hand uses its own brush, and the other
        /// four cases share one. A value that matches no case leaves the previous icon and colour
        /// in place. The PathGeometry cast throws if a resource has another type.
        /// </summary>
        protected override void SetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.None:
                    {
                        base.IconData = (PathGeometry)Application.Current.FindResource("ICR_icon_OK");
                        base.SetIconColor(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x16, 0x95, 0xf7)));
                        break;
                    }
                case MessageBoxImage.Hand:
                    {
                        base.IconData = (PathGeometry)Application.Current.FindResource("ICR_icon_Error");
                        base.SetIconColor(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xf9, 0x47, 0x47)));
                        break;
                    }
                case MessageBoxImage.Question:
                    {
                        base.IconData = (PathGeometry)Application.Current.FindResource("ICR_icon_Question");
                        base.SetIconColor(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x16, 0x95, 0xf7)));
                        break;
                    }
                case MessageBoxImage.Exclamation:
                    {
                        base.IconData = (PathGeometry)Application.Current.FindResource("ICR_icon_Information");
                        base.SetIconColor(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x16, 0x95, 0xf7)));
                        break;
                    }
                case MessageBoxImage.Asterisk:
                    {
                        base.IconData = (PathGeometry)Application.Current.FindResource("ICR_icon_OK");
                        base.SetIconColor(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x16, 0x95, 0xf7)));
                        break;
                    }
            }
        }

        /// <summary>
        /// Blocks until the dialog closes, then also hands back the closed dialog through outDialog
        /// so the caller can inspect it.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, string txt1Button, string txt2Button, MessageBoxImage image, out RegisterMessageDialogCustom outDialog, Window owner = null)
        {
            RegisterMessageDialogCustom dialog = new RegisterMessageDialogCustom
            {
                Title = title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }
            };
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            dialog.SetIcon(image);
            dialog.SetButtonStyle(MessageBoxButton.YesNo);
            dialog.Buttons = GetButtons(dialog, MessageBoxButton.YesNo);
            // The loop assumes each CommandParameter holds a MessageBoxResult; the cast throws
            // otherwise. Yes gets txt1Button and anything else gets txt2Button. For example,
            // BuyButton (Yes) shows txt1Button in place of its resource caption.
            foreach (Button button in dialog.Buttons)
            {
                if (((MessageBoxResult) button.CommandParameter) == MessageBoxResult.Yes)
                {
                    button.Content = txt1Button;
                }
                else
                {
                    button.Content = txt2Button;
                }
            }
            // Only the exact culture name "ar-AE" switches to right-to-left; every other culture,
            // including other Arabic ones such as "ar-SA", gets left-to-right. It is set before
            // ShowDialog so the first layout already uses it.
            if (IoC.Get<ILanguageService>().CurrentInfo.Culture.Name == "ar-AE")
            {
                dialog.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                dialog.FlowDirection = FlowDirection.LeftToRight;
            }
            // ShowDialog does not return until the window closes, so MessageBoxResult is read only
            // after the user has chosen.
            dialog.ShowDialog();
            outDialog = dialog;
            if (dialog != null)
            {
                return dialog.MessageBoxResult;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Same sequence as the overload above, but without returning the dialog instance.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, string txt1Button, string txt2Button, MessageBoxImage image, Window owner = null)
        {
            RegisterMessageDialogCustom dialog = new RegisterMessageDialogCustom
            {
                Title = title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }
            };
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            dialog.SetIcon(image);
            dialog.SetButtonStyle(MessageBoxButton.YesNo);
            dialog.Buttons = GetButtons(dialog, MessageBoxButton.YesNo);
            foreach (Button button in dialog.Buttons)
            {
                if (((MessageBoxResult) button.CommandParameter) == MessageBoxResult.Yes)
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
                dialog.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                dialog.FlowDirection = FlowDirection.LeftToRight;
            }
            dialog.ShowDialog();
            if (dialog != null)
            {
                return dialog.MessageBoxResult;
            }
            return MessageBoxResult.None;
        }
    }
}
