/*
 * Picks the prompt shown beside an audio item from its download status. It gives a
 * click-to-download text before download, a retry text after a failure, and an empty string
 * otherwise.
 */
using AppService.Core;
using ICloudRecovery.Module.Enum;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
  public class AudioHighlightTextConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is DownloadFileStatus) {
        switch ((DownloadFileStatus)value) {
          case DownloadFileStatus.NotDownload:
            return AppService.Component.Components.LanSer.GetString("ICR_ClickDownload");
          // DownloadFailed, NetworkError and LackOfSpace all share the one retry text. Any status
          // without a case, such as a finished download, gets no prompt.
          case DownloadFileStatus.DownloadFailed:
          case DownloadFileStatus.NetworkError:
          case DownloadFileStatus.LackOfSpace:
            return AppService.Component.Components.LanSer.GetString("ICR_PleaseTryAgain");
        }
      }
      return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
