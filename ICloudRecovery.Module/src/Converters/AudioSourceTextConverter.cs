/*
 * Maps a download status to the localized caption for the voice-message download button.
 * ConvertBack performs no conversion.
 */
using AppService.Component;
using ICloudRecovery.Module.Enum;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 返回下载语音按钮文本
    /// </summary>
    public class AudioSourceTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable-enum cast gives null for a null value or for any other type, and then
            // the empty string below is returned.
            var status = value as DownloadFileStatus?;
            if(status.HasValue)
            {
                switch (status)
                {
                    case DownloadFileStatus.NotDownload:
                        return Components.LanSer.GetString("ICR_ClickDownload");

                    case DownloadFileStatus.Downloading:
                        return Components.LanSer.GetString("ICR_Downloading");

                    case DownloadFileStatus.DownloadFailed:
                        return Components.LanSer.GetString("ICR_DownloadFailed");

                    case DownloadFileStatus.FileExpired:
                        return Components.LanSer.GetString("ICR_FileExpired");

                    case DownloadFileStatus.NetworkError:
                        return Components.LanSer.GetString("ICR_NetworkError");

                    case DownloadFileStatus.LackOfSpace:
                        // The format argument is the first character of the application's base
                        // directory, for example C for C:\App\, so the lack-of-space message can
                        // name it.
                        return string.Format(Components.LanSer.GetString("ICR_LackOfSpace"), AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1));
                }
            }
            // Statuses not listed in the switch also fall through to the empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
