/*
 * Filters a BindableCollection of DataModel items to those whose DataCategoryType appears among
 * the '|'-separated category names in the converter parameter. Each token is parsed into a
 * DataCategory with the ToEnum extension, and the result is a new collection. Any other input
 * yields null.
 */
using DeviceProcessor.Extends;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class DataCategroyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TS.ControlLibV2.Extends.BindableCollection<DataModel> values)
            {
                // With no parameter the category list is empty, so the result is an empty
                // collection, not the full source.
                var args = string.IsNullOrEmpty(parameter?.ToString()) ? new List<DataCategory>() : parameter.ToString().Split('|').Select(x => x.ToEnum<DataCategory>()).ToList();
                return new TS.ControlLibV2.Extends.BindableCollection<DataModel>(values.Where(x => args.Contains(x.DataCategoryType)));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
