/*
 * Shows or hides an element from two bound values: a string that must be non-blank and a flag
 * whose text parses as a boolean. Parameter "0" shows the element when the flag is true, and "1"
 * shows it when the flag is false. Both hide it for a blank string or for any count other than two
 * values.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 多值转换Visibility
    /// </summary>
    public class MultiDataToVisibility : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is cast, not converted. A non-string parameter throws here, while a
            // null one reaches the default and hides the element.
            switch ((string)parameter)
            {
                case "0":
                    if (values.Length == 2)
                    {
                        string strDate = string.Empty;

                        // A first value that is not a string is treated as blank.
                        if (values[0] is string)
                            strDate = (string)values[0];

                        if (String.IsNullOrWhiteSpace(strDate))
                            return Visibility.Collapsed;
                        else
                        {
                            // The flag goes through ToString and bool.Parse ignores case, so a
                            // bool, "True" or "false" all parse. Any other text throws
                            // FormatException, and a null flag throws NullReferenceException.
                            if (bool.Parse(values[1].ToString()))
                                return Visibility.Visible;
                            else
                                return Visibility.Collapsed;
                        }
                    }
                    else
                        return Visibility.Collapsed;

                case "1":
                    if (values.Length == 2)
                    {
                        string strDate = string.Empty;

                        if (values[0] is string)
                            strDate = (string)values[0];

                        if (String.IsNullOrWhiteSpace(strDate))
                            return Visibility.Collapsed;
                        else
                        {
                            // Mirror of case "0": once the string is non-blank, the same inputs
                            // give the opposite visibility.
                            if (bool.Parse(values[1].ToString()))
                                return Visibility.Collapsed;
                            else
                                return Visibility.Visible;
                        }
                    }
                    else
                        return Visibility.Collapsed;

                default:
                    return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
