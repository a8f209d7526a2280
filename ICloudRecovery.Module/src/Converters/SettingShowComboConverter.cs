/*
 * Shows a settings combo area when at least one DataTypeCombo in the bound ObservableCollection
 * has combo_show set to Visible. It collapses the area when none do, which includes an empty
 * collection. Any other input type, or an exception while counting, returns the input value
 * unchanged rather than a Visibility.
 */
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class SettingShowComboConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is ObservableCollection<DataTypeCombo> values)
                {
                    // Only Visible counts, so combos set to Hidden are treated the same as
                    // Collapsed.
                    var vv = values.Count(x => x.combo_show == Visibility.Visible);
                    return vv > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch { }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
