/*
 * Turns a calendar DiskFile into a CalendarContent by parsing its Key as JSON. A wrong input or a
 * parse error gives a new empty CalendarContent.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 日历内容转换
    /// </summary>
    public class CalendarContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DiskFile file = value as DiskFile;
                // Only files scanned as calendar entries carry calendar JSON in Key, and a blank
                // Key is not parsed.
                if (file == null || file.ScanType != FileScanType.ICLOUD_CALENDAR_SCAN || string.IsNullOrWhiteSpace(file.Key))
                {
                    return new CalendarContent();
                }
                return SerializableHelper.JsonDerialize<CalendarContent>(file.Key);
            }
            catch (Exception)
            {
            }
            return new CalendarContent();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is one-way only: DoNothing leaves the source unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
