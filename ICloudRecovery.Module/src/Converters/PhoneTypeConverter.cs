/*
 * Turns a raw phone-number label into a localized name. The label is lowercased, stripped of
 * spaces, and tested against a chain of keywords. Each keyword matches either as "<keyword>"
 * anywhere in the label or as the whole label. The multi-value Convert passes its first bound
 * value to the static one.
 */
using System;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class PhoneTypeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A first value that is not a string becomes null, and null comes back unchanged.
            return Convert(values[0] as string);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(string strType)
        {
            // Removing spaces lets "Home Fax" match as "homefax".
            string type = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");

            // The home check cannot swallow fax labels, because "<homefax>" does not contain
            // "<home>" and "homefax" is not "home", so the fax branches below are still reached.
            if (type.Contains("<home>") || type.Equals("home"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_Home");
            }
            else if (type.Contains("<work>") || type.Equals("work"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_Work");
            }
            else if (type.Contains("<school>") || type.Equals("school"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumbe_School");
            }
            else if (type.Contains("<iphone>") || type.Equals("iphone"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_iPhone");
            }
            else if (type.Contains("<mobile>") || type.Equals("mobile"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_MobilePhone");
            }
            else if (type.Contains("<main>") || type.Equals("main"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_MainPhone");
            }
            else if (type.Contains("<homefax>") || type.Equals("homefax"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_HomeFax");
            }
            else if (type.Contains("<workfax>") || type.Equals("workfax"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_WorkFax");
            }
            else if (type.Contains("<pager>") || type.Equals("pager"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_PagerPhone");
            }
            else if (type.Contains("<other>") || type.Contains("default") || type.Equals("other"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_PhoneNumber_Other");
            }

            // Unmatched labels come back in their original form, without the lowercasing or the
            // space removal.
            return strType;
        }
    }
}
