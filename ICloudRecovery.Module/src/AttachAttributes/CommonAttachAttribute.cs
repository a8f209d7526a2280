/*
 * Attached brush properties that styles or templates can read from any element for its hover and
 * pressed backgrounds. The class only stores the values; nothing here applies them.
 */
using System.Windows.Media;
using System.Windows;

namespace ICloudRecovery.Module.AttachAttributes
{
    public class CommonAttachAttribute
    {
        /// <summary>
        /// These are WPF brushes, from the System.Windows.Media using at the top of
        /// this file.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.RegisterAttached("HoverBackground", typeof(Brush), typeof(CommonAttachAttribute), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to null, meaning no hover brush has been set, so a template reading it must
        /// cope with null.
        /// </summary>
        public static void SetHoverBackground(DependencyObject dp, Brush value)
        {
            dp.SetValue(HoverBackgroundProperty, value);
        }
        public static Brush GetHoverBackground(DependencyObject dp)
        {
            return (Brush)dp.GetValue(HoverBackgroundProperty);
        }

        /// <summary>
        /// Stores the brush for the pressed state in the same way as HoverBackground, also
        /// defaulting to null.
        /// </summary>
        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.RegisterAttached("PressedBackground", typeof(Brush), typeof(CommonAttachAttribute), new PropertyMetadata(null));
        public static void SetPressedBackground(DependencyObject dp, Brush value)
        {
            dp.SetValue(PressedBackgroundProperty, value);
        }
        public static Brush GetPressedBackground(DependencyObject dp)
        {
            return (Brush)dp.GetValue(PressedBackgroundProperty);
        }
    }
}
