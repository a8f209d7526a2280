/*
 * Parses a note DiskFile's Key as a JSON list of NoteLabelField. Files that are not note scans,
 * blank keys and parse errors all give a new empty list.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 笔记的key转换器
    /// </summary>
    public class NoteContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DiskFile file = value as DiskFile;
                // Only files scanned as notes carry a label list in Key, and a blank Key is not
                // parsed.
                if (file == null || file.ScanType != FileScanType.ICLOUD_NOTE_SCAN || string.IsNullOrWhiteSpace(file.Key))
                {
                    return new List<NoteLabelField>();
                }
                return SerializableHelper.JsonDerialize<List<NoteLabelField>>(file.Key);
            }
            catch (Exception)
            {
            }
            return new List<NoteLabelField>();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is one-way only: DoNothing leaves the source unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
