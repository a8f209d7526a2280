/*
 * Attached property that, when set to true, lays an element out right-to-left if the current
 * language's culture name starts with "ar" (case ignored) and left-to-right otherwise; "ar-SA"
 * gives RightToLeft and "en-US" gives LeftToRight. The direction is computed once per change to
 * true, so a later language switch is not picked up, and setting the property back to false leaves
 * FlowDirection as it is. A target that is not a FrameworkElement fails the cast and the exception
 * is swallowed.
 */
using AppService.Component;
using AppService.Core;
using System;
using System.Windows;

namespace ICloudRecovery.Module.Behaviours
{
    /// <summary>
    /// 阿拉伯语支持
    /// </summary>
    public static class ArabAttachBehavior
    {
        public static readonly DependencyProperty AttachArabProperty =
            DependencyProperty.RegisterAttached("AttachArab", typeof(bool), typeof(ArabAttachBehavior),
            new PropertyMetadata(false, OnAttachArabCallback));

        public static bool GetAttachArab(DependencyObject obj)
        {
            return (bool)(obj.GetValue(AttachArabProperty));
        }

        public static void SetAttachArab(DependencyObject obj, bool value)
        {
            obj.SetValue(AttachArabProperty, value);
        }

        private static void OnAttachArabCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(obj))
                {
                    return;
                }

                if (true == (bool)e.NewValue)
                {
                    ((FrameworkElement)obj).FlowDirection = IoC.Get<ILanguageService>().CurrentInfo.Culture.Name.StartsWith("ar", StringComparison.OrdinalIgnoreCase) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
