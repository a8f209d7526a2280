/*
 * Produces the localized caption for a downloadable file, one string for each DownloadFileStatus
 * case handled here. Any other value, including null, gives an empty string.
 */
using System;
using System.Windows.Data;
using ICloudRecovery.Module.Enum;
using AppService.Component;

namespace ICloudRecovery.Module.Converters
{
    public class ImageSourceTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DownloadFileStatus status when status == DownloadFileStatus.NotDownload:
                    return Components.LanSer.GetString("ICR_ClickDownload");
                case DownloadFileStatus status when status == DownloadFileStatus.Downloading:
                    return Components.LanSer.GetString("ICR_Downloading");
                case DownloadFileStatus status when status == DownloadFileStatus.DownloadFailed:
                    return Components.LanSer.GetString("ICR_DownloadFailed");
                case DownloadFileStatus status when status == DownloadFileStatus.FileExpired:
                    return Components.LanSer.GetString("ICR_FileExpired");
                case DownloadFileStatus status when status == DownloadFileStatus.NetworkError:
                    return Components.LanSer.GetString("ICR_NetworkError");
                case DownloadFileStatus status when status == DownloadFileStatus.LackOfSpace:
                    // The resource string is a format whose single placeholder gets the first
                    // character of the application folder. A base directory of "D:\App\" gives
                    // "D", and a UNC base path gives a backslash.
                    return string.Format(Components.LanSer.GetString("ICR_LackOfSpace"), AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1));
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
