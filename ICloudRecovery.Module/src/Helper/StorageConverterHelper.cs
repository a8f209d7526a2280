/*
 * Turns byte counts into short readable size strings for WPF bindings and direct callers. Convert
 * parses the bound value's text as an unsigned count and hands it to the unsigned
 * FromSizeToStorage. Both overloads pick the largest binary unit (1024-based) that the size
 * strictly exceeds and print two decimals with invariant culture. The signed overload also maps -1
 * to a placeholder dash string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Helper
{
    public class StorageConverterHelper : IValueConverter
    {
        private const Double UNIT_GB = 1073741824.0;
        private const Double UNIT_MB = 1048576.0;
        private const Double UNIT_KB = 1024.0;

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            UInt64 tempSize = 0;
            // If parsing fails (for example, negative or non-numeric text), tempSize stays 0 and
            // the result is "0 Byte".
            UInt64.TryParse(value.ToString(), out tempSize);

            return FromSizeToStorage(tempSize);
        }

        /// <summary>
        /// The binding is one-way only.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) => throw new NotSupportedException();

        public String FromSizeToStorage(UInt64 tempSize)
        {
            String tempStr = null;

            // The comparisons are strict, so exactly 1024 bytes prints "1024 Byte". 1536 bytes
            // gives 1.50 KB, and 1073741825 bytes gives 1.00 GB.
            if (tempSize > UNIT_GB)
            {
                tempStr = Math.Round(tempSize / UNIT_GB, 2).ToString("F2", CultureInfo.InvariantCulture) + " GB";
            }
            else if (tempSize > UNIT_MB)
            {
                tempStr = Math.Round(tempSize / UNIT_MB, 2).ToString("F2", CultureInfo.InvariantCulture) + " MB";
            }
            else if (tempSize > UNIT_KB)
            {
                tempStr = Math.Round(tempSize / UNIT_KB, 2).ToString("F2", CultureInfo.InvariantCulture) + " KB";
            }
            else
            {
                tempStr = tempSize.ToString() + " Byte";
            }

            return tempStr;
        }

         public String FromSizeToStorage(Int64 tempSize)
         {
             String tempStr = null;

            // Negative values fail every unit test, so -1 reaches the placeholder branch and other
            // negatives print as "n Byte".
            if (tempSize > UNIT_GB)
            {
                tempStr = Math.Round(tempSize / UNIT_GB, 2).ToString("F2", CultureInfo.InvariantCulture) + " GB";
            }
            else if (tempSize > UNIT_MB)
            {
                tempStr = Math.Round(tempSize / UNIT_MB, 2).ToString("F2", CultureInfo.InvariantCulture) + " MB";
            }
            else if (tempSize > UNIT_KB)
            {
                tempStr = Math.Round(tempSize / UNIT_KB, 2).ToString("F2", CultureInfo.InvariantCulture) + " KB";
            }
            else if(tempSize == -1)
            {
                tempStr = "---";
            }
            else
            {
                tempStr = tempSize.ToString() + " Byte";
            }

            return tempStr;
        }

    }
}
