/*
 * Formats a millisecond count as a TimeSpan string, using the converter parameter as a custom
 * format or "mm\:ss" when none is given. NaN, infinite, zero and negative inputs become zero, and
 * values above TimeSpan.MaxValue are clamped. Any conversion or formatting exception also yields
 * the zero duration in the chosen format.
 */
using System;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double num = System.Convert.ToDouble(value);
                if (double.IsNaN(num) || double.IsInfinity(num) || double.IsNegativeInfinity(num) || double.IsPositiveInfinity(num) || num <= 0) 
                {
                    num = 0;
                }  
                TimeSpan timeSpan;
                var maxValue = TimeSpan.MaxValue;
                if (maxValue.TotalMilliseconds < num)
                {
                    maxValue = TimeSpan.MaxValue;
                    num = maxValue.TotalMilliseconds;
                }
                timeSpan = TimeSpan.FromMilliseconds(num);
                // The default "mm\:ss" shows only the minutes component, so 3,725,000 ms (1 h 2
                // min 5 s) is shown as "02:05".
                string format = string.IsNullOrEmpty(parameter?.ToString()) ? @"mm\:ss" : parameter.ToString();
                return timeSpan.ToString(format);
            }
            catch
            {
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(0);
                string format = string.IsNullOrEmpty(parameter?.ToString()) ? @"mm\:ss" : parameter.ToString();
                return timeSpan.ToString(format);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
