/*
 * Turns byte counts, seconds, milliseconds and plain numbers into display strings. The
 * ByteToString extension parses any object into a double and passes it to one of two private
 * formatters. Both formatters pick a unit either by 1024-based thresholds or from a fixed
 * SizeUnit, then apply an "F{digits}" format. Every formatter uses the shared _defNumFormat, so
 * the decimal mark is always "." with no grouping. Each public method catches its own exceptions
 * and returns a fallback ("", "0" or current-culture text) instead of throwing.
 */
using System;
using System.Globalization;


namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// #D1-2190
    ///  需要4位小数，不然存储视频数据的时候，转换不准确
    /// </summary>
    public static class SizeStringHelper
    {
        /// <summary>
        /// The product is computed in int and then widened to long. 1073741824 still fits below
        /// int.MaxValue, but a larger constant built the same way would overflow before it is
        /// widened.
        /// </summary>
        public const long GB = 1024 * 1024 * 1024;//定义GB的计算常量 
        public const long MB = 1024 * 1024;//定义MB的计算常量 
        public const long KB = 1024;//定义KB的计算常量 

        /// <summary>
        /// Fixed "." decimals and no grouping keep output the same under any culture, so 1234.5
        /// always prints as "1234.50".
        /// </summary>
        static readonly NumberFormatInfo _defNumFormat = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = "",
            CurrencyGroupSeparator = "",
            CurrencyDecimalSeparator = ".",
            PercentDecimalSeparator = ".",
            PercentGroupSeparator = "",
        };

        /// <summary>
        /// digits sets the number of decimals and unit picks the scale. showUnit chooses between
        /// the suffixed formatter and the bare-number formatter.
        /// </summary>
        public static string ByteToString(this object value, byte digits = 2, SizeUnit unit = SizeUnit.Auto, bool showUnit = false)
        {
            try
            {
                double temp;
                // Parsing uses the current culture, so the value's ToString must round-trip under
                // that culture. Null throws and is caught, giving an empty string.
                if (!double.TryParse(value.ToString(), out temp) || double.IsInfinity(temp) || double.IsNaN(temp))
                {
                    // Parse failure, infinity and NaN all give an empty string rather than "0".
                    return string.Empty;
                }

                // temp is a double, so with showUnit the call resolves to the private
                // ByteToString(double, byte, SizeUnit) overload and does not recurse into this
                // extension.
                return showUnit ? ByteToString(temp, digits, unit) : ByteToStringWithoutUnit(temp, digits, unit);
            }
            catch (Exception)
            { }
            return string.Empty;
        }

        //将文件大小转换为字符串
        static string ByteToString(double size, byte digits, SizeUnit unit)
        {
            string suffix = string.Empty;
            double amount = 0;

            // A SizeUnit value not listed in the cases leaves amount at 0 and suffix empty, so
            // with digits 2 the result is "0.00".
            switch (unit)
            {
                case SizeUnit.Auto:
                    // With units of 1024, 1536 bytes gives "1.50 KB" and 1073741824 gives "1.00
                    // GB".
                    if (size >= GB)  //如果当前byte的值>=1073741824(1024*1024*1024),
                    {
                        //求出值, GB为后缀 
                        suffix = " GB";
                        amount = size / GB;
                    }
                    else if (size >= MB)
                    {
                        suffix = " MB";
                        amount = size / MB;
                    }
                    else if (size >= KB)
                    {
                        suffix = " KB";
                        amount = size / KB;
                    }
                    else
                    {
                        // Any size below 1024 lands here, negatives included, so -2048 prints as
                        // "-2048 Byte" rather than being scaled.
                        amount = size;
                        suffix = " Byte";
                    }
                    break;
                case SizeUnit.GB:
                    suffix = " GB";
                    amount = size / GB;
                    break;
                case SizeUnit.MB:
                    suffix = " MB";
                    amount = size / MB;
                    break;
                case SizeUnit.KB:
                    suffix = " KB";
                    amount = size / KB;
                    break;
                case SizeUnit.Byte:
                    amount = size;
                    suffix = " Byte";
                    break;
            }
            // digits becomes the precision of a fixed-point format. For example, 2048 bytes with
            // digits 0 in Auto gives "F0" and "2 KB".
            string formatStr = string.Format("F{0}", digits);
            // Byte amounts print with no fixed decimals, e.g. "512 Byte", and use the current
            // culture rather than _defNumFormat.
            return suffix == " Byte" ? string.Format("{0}{1}", amount, suffix) : (amount.ToString(formatStr, _defNumFormat) + suffix);//组合成字符串返回 
        }

        /// <summary>
        /// Uses the same thresholds as the suffixed formatter but returns only the number. Unlike
        /// that formatter, byte amounts here use the fixed format, so 512 bytes with digits 2 gives
        /// "512.00", not "512".
        /// </summary>
        static string ByteToStringWithoutUnit(double size, byte digits, SizeUnit unit)
        {
            double amount = 0;

            // An unlisted SizeUnit leaves amount at 0 here too, giving "0.00" for digits 2.
            switch (unit)
            {
                case SizeUnit.Auto:
                    if (size >= GB)  //如果当前byte的值>=1073741824(1024*1024*1024),
                    {
                        amount = size / GB;
                    }
                    else if (size >= MB)
                    {
                        amount = size / MB;
                    }
                    else if (size >= KB)
                    {
                        amount = size / KB;
                    }
                    else
                    {
                        amount = size;
                    }
                    break;
                case SizeUnit.GB:
                    amount = size / GB;
                    break;
                case SizeUnit.MB:
                    amount = size / MB;
                    break;
                case SizeUnit.KB:
                    amount = size / KB;
                    break;
                case SizeUnit.Byte:
                    amount = size;
                    break;
            }
            string formatStr = string.Format("F{0}", digits);
            return amount.ToString(formatStr, _defNumFormat) ?? "";//组合成字符串返回 
        }

        /// <summary>
        /// Negative and fractional seconds pass straight through the division, so -1800 gives
        /// "-0.50".
        /// </summary>
        public static string SecondsToHour(double seconds, byte digits = 2)
        {
            try
            {
                // For example, 5400 seconds gives "1.50" hours.
                double hour = seconds / 3600;
                string formatStr = string.Format("F{0}", digits);
                return hour.ToString(formatStr, _defNumFormat);
            }
            catch (Exception)
            { }
            // Reached only when formatting throws, and then the text "0" carries no decimals
            // whatever digits was.
            return "0";
        }

        /// <summary>
        /// #D1-2807
        /// </summary>
        /// <returns></returns>
        public static string MillsecondsToSeconds(double millSeconds, byte digits = 2)
        {
            try
            {
                // For example, 1500 ms gives "1.50" seconds.
                double seconds = millSeconds / 1000;
                string formatStr = string.Format("F{0}", digits);
                return seconds.ToString(formatStr, _defNumFormat);
            }
            catch (Exception)
            { }
            // As in SecondsToHour, an exception gives a bare "0" regardless of digits.
            return "0";
        }

        public static string ToString(double value, byte digits = 2)
        {
            try
            {
                // Infinity and NaN are shown as "0" instead of the culture's text for them.
                if (double.IsInfinity(value) || double.IsNaN(value))
                {
                    return "0";
                }
                string formatStr = string.Format("F{0}", digits);
                return value.ToString(formatStr, _defNumFormat);
            }
            catch (Exception)
            { }
            return "0";
        }

        /// <summary>
        /// The default format of int.ToString uses no grouping, so _defNumFormat matters here only
        /// for the sign and digit symbols.
        /// </summary>
        public static string ToString(int value)
        {
            string formatted = string.Empty;
            try
            {
                formatted = value.ToString(_defNumFormat);
            }
            catch (Exception)
            { }
            // A formatted integer is never blank, so the fallback below runs only when the catch
            // left formatted empty.
            if (!string.IsNullOrWhiteSpace(formatted))
            {
                return formatted;
            }
            // This fallback formats with the current culture, not _defNumFormat.
            return string.Format("{0}", value);
        }

        /// <summary>
        /// Follows the same steps as the int overload: fixed format first, then current-culture
        /// text if that yields nothing.
        /// </summary>
        public static string ToString(uint value)
        {
            string formatted = string.Empty;
            try
            {
                formatted = value.ToString(_defNumFormat);
            }
            catch (Exception)
            { }
            if (!string.IsNullOrWhiteSpace(formatted))
            {
                return formatted;
            }
            return string.Format("{0}", value);
        }

        /// <summary>
        /// Same pattern as the int overload, for long values.
        /// </summary>
        public static string ToString(long value)
        {
            string formatted = string.Empty;
            try
            {
                formatted = value.ToString(_defNumFormat);
            }
            catch (Exception)
            { }
            if (!string.IsNullOrWhiteSpace(formatted))
            {
                return formatted;
            }
            return string.Format("{0}", value);
        }

        /// <summary>
        /// Same pattern again, for ulong values. The fallback at the end also uses the current
        /// culture.
        /// </summary>
        public static string ToString(ulong value)
        {
            string formatted = string.Empty;
            try
            {
                formatted = value.ToString(_defNumFormat);
            }
            catch (Exception)
            { }
            if (!string.IsNullOrWhiteSpace(formatted))
            {
                return formatted;
            }
            return string.Format("{0}", value);
        }
    }
}
