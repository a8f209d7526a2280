/*
 * Multi-binding converter that formats the bound values with a format string taken from the last
 * value; for values {"Tom", 3, "{0} has {1}"} it returns "Tom has 3".
 */
using System;
using System.Linq;
using System.Windows.Data;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 格式转换
    /// </summary>
    public class FormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                             System.Globalization.CultureInfo culture)
        {
            try
            {
                // At least one argument plus the format is required; a null first or last value,
                // or a bad format caught below, leaves the target unchanged.
                if (values == null || values.Length < 2 || values[0] == null || values[1] == null || values[values.Length - 1] == null)
                    return Binding.DoNothing;
                return string.Format(values[values.Length - 1].ToString(), values.Take(values.Length - 1).ToArray());
            }
            catch (Exception) { }
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
