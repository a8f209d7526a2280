/*
 * Turns a contact DiskFile into a ContactBase by parsing its Key as JSON. A wrong input or a parse
 * error gives a new empty ContactBase.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 联系人内容转换
    /// </summary>
    public class ContactContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DiskFile file = value as DiskFile;
                // Only files scanned as contacts carry contact JSON in Key, and a blank Key is not
                // parsed.
                if (file == null || file.ScanType != FileScanType.ICLOUD_CONTACT_SCAN || string.IsNullOrWhiteSpace(file.Key))
                {
                    return new ContactBase();
                }
                return SerializableHelper.JsonDerialize<ContactBase>(file.Key);
            }
            catch (Exception)
            {
            }
            return new ContactBase();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is one-way only: DoNothing leaves the source unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
