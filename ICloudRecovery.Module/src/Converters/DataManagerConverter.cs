/*
 * Decides whether a section is shown. It is Visible only when value[1] is not the text
 * "FromiCloud" and the DataModel collection in value[0] holds at least one item whose
 * DataCategoryType name matches a '|'-separated parameter token. Every other case, including a
 * null values array or a value[0] that is not the expected collection, gives Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;

namespace ICloudRecovery.Module.Converters
{
    public class DataManagerConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return Visibility.Collapsed;
            }

            // The mode in value[1] is checked before the collection, so "FromiCloud" hides the
            // section even when matching items exist.
            if (value[1].ToString().Equals("FromiCloud"))
            {
                return Visibility.Collapsed;
            }
            if (!(value[0] is TS.ControlLibV2.Extends.BindableCollection<DataModel> values))
            {
                return Visibility.Collapsed;
            }
            var list = new TS.ControlLibV2.Extends.BindableCollection<DataModel> ();
            var args = string.IsNullOrEmpty(parameter?.ToString()) ? new List<string>() : parameter.ToString().Split('|').ToList();
            // The enum's ToString name is compared exactly to each token. An item is added once
            // per matching token, but only whether the list ends up empty affects the result.
            foreach (DataModel item in values)
            {
                foreach (var arg in args)
                {
                    if (item.DataCategoryType.ToString() == arg)
                        list.Add(item);
                }
            }
            if (list.Count == 0)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
