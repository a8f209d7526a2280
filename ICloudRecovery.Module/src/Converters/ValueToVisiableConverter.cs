/*
 * Shows an element only when the bound value equals the converter parameter, and collapses it
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 转换Visiable
    /// </summary>
    public class ValueToVisiableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A missing value or parameter, and any conversion error caught below, default to
                // Visible.
                if (value == null || parameter == null)
                    return Visibility.Visible;
                if (value.GetType() == parameter.GetType())
                {
                    return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // A parameter of another type, such as the XAML string "2" for an int value 2,
                    // is converted to the value's type with invariant culture before comparing,
                    // giving Visible.
                    return value.Equals(System.Convert.ChangeType(parameter, value.GetType(),System.Globalization.CultureInfo.InvariantCulture)) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception) { }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
