using System.Windows;

namespace ICloudRecovery.Themes.Helper
{
    public class CornerRadiusHelper
    {
        /// <summary>
        /// Attached property read by styles to round corners on any element; the default is zero on
        /// every corner, so unset elements stay square.
        /// </summary>
        public static readonly DependencyProperty ExCornerRadiusProperty = DependencyProperty.RegisterAttached("ExCornerRadius", typeof(CornerRadius), typeof(CornerRadiusHelper), new PropertyMetadata(new CornerRadius(0)));

        public static CornerRadius GetExCornerRadius(DependencyObject obj)
        {
            return (CornerRadius) obj.GetValue(ExCornerRadiusProperty);
        }

        public static void SetExCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(ExCornerRadiusProperty, value);
        }
    }
}
