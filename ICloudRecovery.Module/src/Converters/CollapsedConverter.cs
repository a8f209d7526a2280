/*
 * Maps a bound value to Visibility by hiding it when its trimmed text equals one of the
 * '|'-separated tokens in the converter parameter. An empty value is hidden only when no parameter
 * is given, and stays visible otherwise. ConvertBack returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class CollapsedConverter : IValueConverter
    {
        /// <summary>
        /// Convert 数据转Visibility
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var data = value?.ToString()?.Trim();
            if (string.IsNullOrEmpty(data))
            {
                if (string.IsNullOrEmpty(parameter?.ToString()))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            // Matching is exact and case-sensitive; e.g. parameter "0|None" with value " None "
            // gives Collapsed, while value "5" gives Visible.
            var args = string.IsNullOrEmpty(parameter?.ToString()) ? new List<string>() : parameter.ToString().Split('|').ToList();
            return args.Contains(data) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
