/*
 * Turns a number of milliseconds into a TimeSpan string for display, one way only. The format
 * comes from the converter parameter, with mm\:ss as the default. Bad, non-positive or non-numeric
 * input shows as zero time instead of throwing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CYSAREX.Preview.Converters
{
    /// <summary>
    /// Duration时间转化
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var duration = System.Convert.ToDouble(value);

                // NaN, both infinities, zero and negatives all become 0, so the display never goes
                // below 00:00.
                if (double.IsNaN(duration)
                    || double.IsInfinity(duration)
                    || double.IsNegativeInfinity(duration)
                    || double.IsPositiveInfinity(duration)
                    || duration <= 0)
                {
                    duration = 0;
                }

                // TimeSpan.FromMilliseconds throws above this limit, so larger values are clamped
                // to the maximum.
                if (TimeSpan.MaxValue.TotalMilliseconds < duration)
                {
                    duration = TimeSpan.MaxValue.TotalMilliseconds;
                }

                var ts = TimeSpan.FromMilliseconds(duration);
                // Example: 83,500 ms gives "01:23". With mm\:ss the hours are dropped, so
                // 3,725,000 ms (1 h 2 min 5 s) gives "02:05".
                var format = string.IsNullOrEmpty(parameter?.ToString()) ? @"mm\:ss" : parameter.ToString();
                return ts.ToString(format);
            }
            catch
            {
                var ts = TimeSpan.FromMilliseconds(0);
                var format = string.IsNullOrEmpty(parameter?.ToString()) ? @"mm\:ss" : parameter.ToString();
                return ts.ToString(format);
            }
        }

        /// <summary>
        /// Returning null means nothing is written back from the target to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
