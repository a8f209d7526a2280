/*
 * Turns a messaging-app backup option into its display name. The name is read from the language
 * service by string key, so the text follows the current UI language. The conversion is one-way,
 * and ConvertBack returns null.
 */
using AppService.Core;
using System;
using System.Globalization;
using System.Windows.Data;
using BackupOptionType = TS.Foundation.Data.Backup.BackupOptionType;

namespace ICloudRecovery.Module.Converters
{
  public class AppNameConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is BackupOptionType) {
        // Six app options have names. KakaoTalk and WeChat use keys outside the
        // ICR_RecoverDevice_DataSelect_ pattern that the other four share.
        switch ((BackupOptionType)value) {
          case BackupOptionType.BacApp_WhatsApp:
            return AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_WhatsApp");
          case BackupOptionType.BacApp_Line:
            return AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Line");
          case BackupOptionType.BacApp_Instagram:
            return AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Instagram");
          case BackupOptionType.BacApp_Kakaotalk:
            return AppService.Component.Components.LanSer.GetString("ICR_kakaotalk");
          case BackupOptionType.BacApp_Kik:
            return AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Kik");
          case BackupOptionType.BacApp_Wechat:
            return AppService.Component.Components.LanSer.GetString("ICR_SocialApp_Wechat");
        }
      }
      // Options without a case, and values that are not a BackupOptionType, including null, fall
      // through to an empty string.
      return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
