/*
 * Chooses the icon for a backup option or an IM type. WhatsApp, KakaoTalk and WeChat backup
 * options get a packed PNG path string. Every other value of either enum gets a drawing image from
 * the application resources, found by a key built from the value's name. Any other input yields an
 * empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BackupOptionType = TS.Foundation.Data.Backup.BackupOptionType;
using System.Windows;
using System.Windows.Media;
using System.Resources;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Converters
{
  public class AppIconConverter : IValueConverter
  {
    private const string WhatsAppIcon = "/ICloudRecovery.Module;component/Themes/Images/WhatsApp.png";
    private const string KakatTalkIcon = "/ICloudRecovery.Module;component/Themes/Images/KakatTalk.png";
    private const string WeChatIcon= "/ICloudRecovery.Module;component/Themes/Images/WeChat.png";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is BackupOptionType) {
        var option = (BackupOptionType)value;
        switch (option) {
          case BackupOptionType.BacApp_WhatsApp:
            return WhatsAppIcon;
          case BackupOptionType.BacApp_Kakaotalk:
            return KakatTalkIcon;
          case BackupOptionType.BacApp_Wechat:
            return WeChatIcon;
          default:
            // For example, BacApp_Line looks up the key BacApp_LineDrawingImage. FindResource
            // throws if no resource has that key.
            return App.Current.FindResource($"{value}DrawingImage");
        }
      }
      else if (value is IMType) {
        // 为兼容旧代码
        var type = (IMType)value;
        // For an IM type only WhatsApp gets a PNG path. Other IM types follow the same
        // resource-key pattern as backup options.
        if (type == IMType.WhatsApp) {
          return WhatsAppIcon;
        }
        return App.Current.FindResource($"{value}DrawingImage");
      }
      else {
        // Null and values of any other type end here.
        return "";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
