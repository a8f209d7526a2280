using AppService.Component;
using ICloudRecovery.Module.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Shows the text of a language key held by a bound property, such as DataTypeCombo.combo_title.
    /// </summary>
    public class LanguageKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ICloudLanguageKeyHelper.GetString(Components.LanSer, value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
