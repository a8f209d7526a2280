/*
 * Turns a DownloadFileStatus into a localized label through the LanSer language service, looking
 * up one resource key per state. The four failure states (failed, expired, network error and lack
 * of space) all share the same failed text. Any other value, including null or an object that is
 * not a DownloadFileStatus, falls back to the waiting text.
 */
using ICloudRecovery.Module.Enum;
using System;
using System.Text;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class DownloadFileStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DownloadFileStatus.NotDownload:

                    return AppService.Component.Components.LanSer.GetString("ICR_WaitDownload");

                case DownloadFileStatus.Downloading:

                    return AppService.Component.Components.LanSer.GetString("ICR_Downloading");

                case DownloadFileStatus.DownloadSuccess:

                    return AppService.Component.Components.LanSer.GetString("ICR_DownloadFinish");

                // Grouping these cases gives distinct error causes one label, so the text alone
                // does not tell them apart.
                case DownloadFileStatus.DownloadFailed:
                case DownloadFileStatus.FileExpired:
                case DownloadFileStatus.NetworkError:
                case DownloadFileStatus.LackOfSpace:
                    {
                        return AppService.Component.Components.LanSer.GetString("ICR_DownloadFailed");
                    }
            }
            return AppService.Component.Components.LanSer.GetString("ICR_WaitDownload");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
