using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Themes.Helper
{
    public class MarqueenStopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                object u;
                // Only a boxed double counts; an int, string or null width falls through to
                // "stop", so the banner never runs on an unexpected type.
                if ((u = value) is double)
                {
                    double v = (double) u;
                    // Width 99.9 gives "continue" and exactly 100 gives "stop"; the threshold must
                    // match the one in the visibility converters so the banner never scrolls while
                    // hidden.
                    if (v < 100)
                    {
                        return "continue";
                    }
                    else
                    {
                        return "stop";
                    }
                }
            }
            return "stop";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding this with TwoWay mode throws.
            throw new NotImplementedException();
        }
    }
}
