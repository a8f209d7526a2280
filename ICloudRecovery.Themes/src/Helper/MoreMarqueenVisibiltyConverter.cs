using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Themes.Helper
{
    public class MoreMarqueenVisibiltyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                // Expects the width first and the state second; a non-double in slot 0, such as
                // DependencyProperty.UnsetValue before the binding resolves, collapses the banner.
                if (!(values[0] is double))
                {
                    return Visibility.Collapsed;
                }
                double viewActualWidth = (double) values[0];
                // A null state is treated as "None", which does not suppress the banner.
                string errorMessageState = values[1] != null ? values[1].ToString() : "None";
                var viewWidth = viewActualWidth;

                // A failure state always hides the banner, whatever the width; width is only
                // checked otherwise.
                if (errorMessageState == "Failed" || errorMessageState == "NetworkFailed")
                {
                    return Visibility.Collapsed;
                }
                else if (viewWidth < 100)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
