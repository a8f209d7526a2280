/*
 * Hides an element for audio or video call messages whose text is one of the call markers
 * "start_call", "missed_call" or "end_call". Every other message, and any value that is not a
 * MsgModel, leaves it visible.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class CallTimeVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MsgModel msg)
            {
                string text = msg.Data.text;
                // The static object.Equals compares boxed enum values by value and strings by
                // content, so reference equality plays no part here.
                if (Equals(MsgType.Audio_Call, msg.MessageType) || Equals(MsgType.Video_Call, msg.MessageType))
                {
                    if (Equals("start_call", text) || Equals("missed_call", text) || Equals("end_call", text))
                    {
                        return Visibility.Collapsed;
                    }
                }

            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
