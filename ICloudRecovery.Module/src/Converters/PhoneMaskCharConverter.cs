/*
 * Masks the middle of a value's text, keeping StartCharNumber leading and EndCharNumber trailing
 * characters; with the defaults 3 and 2, "13812345678" (length 11) becomes "138" plus six mask
 * characters plus "78".
 */
using System;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 电话号码掩码
    /// </summary>
    public class PhoneMaskCharConverter : IValueConverter
    {
        private char _maskChar = '•';
        private int _startCharNumber = 3;
        private int _endCharNumber = 2;
        public char MaskChar
        {
            get { return _maskChar; }
            set { _maskChar = value; }
        }
        public int StartCharNumber
        {
            get { return _startCharNumber; }
            set
            {
                _startCharNumber = value;
            }
        }
        public int EndCharNumber
        {
            get { return _endCharNumber; }
            set
            {
                _endCharNumber = value;
            }
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return Binding.DoNothing;
                var str = value.ToString();
                var length = str.Length;
                // Text not longer than the kept parts returns Binding.DoNothing, so the target
                // keeps its current value; negative counts make Substring throw, land in the catch
                // and give the same result.
                if ((StartCharNumber + EndCharNumber) >= length)
                    return Binding.DoNothing;
                var start = str.Substring(0, StartCharNumber);
                var end = str.Substring(length - EndCharNumber, EndCharNumber);
                // The mask fills exactly the characters between the kept prefix and suffix, so the
                // output has the input's length.
                var star = length - StartCharNumber - EndCharNumber;
                var maskStr = new string(MaskChar, star);
                return $"{start}{maskStr}{end}";
            }
            catch (Exception) { }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: edits on the target never flow back to the source.
            return Binding.DoNothing;
        }
    }
}
