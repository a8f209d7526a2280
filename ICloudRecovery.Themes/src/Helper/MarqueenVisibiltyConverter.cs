using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Themes.Helper
{
    public class MarqueenVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                object u;
                // Any non-double value, including null, yields Collapsed, so the banner stays
                // hidden until a real width arrives.
                if ((u = value) is double)
                {
                    double v = (double) u;
                    // Same threshold as the stop converter: width 99 shows the banner, width 100
                    // collapses it.
                    if (v < 100)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding this with TwoWay mode throws.
            throw new NotImplementedException();
        }
    }
}
