/*
 * Keeps the first StartCharNumber characters of a value's text and replaces the rest with
 * MaskChar; with the defaults 4 and '*', "abcdef1234" becomes "abcd******".
 */
using System;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 字符串掩码
    /// </summary>
    public class StringMaskCharConverter : IValueConverter
    {
        private char _maskChar = '*';
        private int _startCharNumber = 4;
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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return value;
                var str = value.ToString();
                var length = str.Length;
                // Null, too-short text or an exception (for example a negative StartCharNumber in
                // Substring) returns the original value unchanged, unlike the phone mask, which
                // returns Binding.DoNothing.
                if (StartCharNumber >= length)
                    return value;
                var start = str.Substring(0, StartCharNumber);
                // Every character after the kept prefix is masked, so the result keeps the input's
                // length.
                var star = length - StartCharNumber;
                var maskStr = new string(MaskChar, star);
                return $"{start}{maskStr}";
            }
            catch (Exception) { }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
