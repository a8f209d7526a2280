using System;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Timestamp转换成可读的datetime的转换器
    /// </summary>
    public class TimestampConverter : IValueConverter
    {

        /// <summary>
        /// Convert the timestamp to a date
        /// </summary>
        /// <param name="value">Should be a <c>long</c> representing the timestamp</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>The date, or null if the value is not convertable.</returns>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            try
            {
                // A value that is not a long reaches the helper as a null long?. A null value
                // returns null, and any exception also gives null.
                return value != null ? ICloudDataHelper.TimestampToDataTime(value as long?) : default(DateTime?);
            }
            catch (Exception){ }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Read-only binding; edits are never written back.
            return Binding.DoNothing;
        }
    }
}
