/*
 * Shows a chat element for one message direction. Parameter "Send" makes SendText, SendFile and
 * DataPull messages visible, and "Recv" makes RecvText and RecvFile visible. Every other type, any
 * other parameter text, a non-MessageType value or a non-string parameter gives Collapsed.
 */
using ICloudRecovery.Module.Converters;
using System;
using System.Windows;
using System.Windows.Data;
using TS.Foundation.Data.Message;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// MessageType与Visibility之间的转换器
    /// </summary>
    public class MessageTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// 转换
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility result = Visibility.Collapsed;
            // The type checks come first, so a null value or a null parameter also ends here as
            // Collapsed.
            if (!(value is MessageType) || !(parameter is string))
            {
                return result;
            }
            var type = (MessageType)value;
            // Parameter matching is exact and case-sensitive, so "send" falls to the default case
            // and stays Collapsed.
            switch (parameter as string)
            {
                case "Send":
                    // DataPull counts as outgoing, so it appears on the send side only.
                    if (MessageType.SendText == type || MessageType.SendFile == type || MessageType.DataPull == type)
                    {
                        result = Visibility.Visible;
                    }
                    break;
                case "Recv":
                    if (MessageType.RecvText == type || MessageType.RecvFile == type)
                    {
                        result = Visibility.Visible;
                    }
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// 转换回去
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
