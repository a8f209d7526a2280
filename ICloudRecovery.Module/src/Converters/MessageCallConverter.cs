/*
 * Builds the label text for a call message. A message with a non-empty duration gets the duration
 * label. Without a duration, the message type (audio or video) and the marker text ("start_call",
 * "missed_call" or "end_call") pick a started, missed or ended label. Any other message, type or
 * marker also falls back to the duration label.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class MessageCallConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MsgModel msg)
            {
                // The duration is checked first, so a recorded duration wins over the marker text
                // and a call with both shows only the duration label.
                if (string.IsNullOrEmpty(msg.Data.duration))
                {
                    string text = msg.Data.text;
                    if (Equals(MsgType.Audio_Call, msg.MessageType))
                    {
                        switch (text)
                        {
                            case "start_call":
                                // These are the same three markers for which
                                // CallTimeVisibleConverter collapses its element.
                                return App.GetLang("ICR_ListView_Messages_VoiceCall");
                            case "missed_call":
                                return App.GetLang("ICR_MissedVoiceCall");
                            case "end_call":
                                return App.GetLang("ICR_VoiceCallEnd");
                        }
                    }
                    else if (Equals(MsgType.Video_Call, msg.MessageType))
                    {
                        switch (text)
                        {
                            case "start_call":
                                return App.GetLang("ICR_ListView_Messages_VideoCall");
                            case "missed_call":
                                return App.GetLang("ICR_MissedVideoCall");
                            case "end_call":
                                return App.GetLang("ICR_VideoCallEnd");
                        }
                    }
                } 
                else
                {
                    return App.GetLang("ListView_CallHistory_Duration");
                }
                
            }

            return App.GetLang("ListView_CallHistory_Duration");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
