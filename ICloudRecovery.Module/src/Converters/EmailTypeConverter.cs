/*
 * Turns a raw email label into a localized name. The label is lowercased, its spaces are dropped,
 * and it is tested against a fixed chain of keywords. The multi-value Convert passes its first
 * bound value through the static one.
 */
using System;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class EmailTypeConverter : IMultiValueConverter
    {
        public static string Convert(string strType)
        {
            // Null or empty input becomes an empty string, so the checks below never see null; "
            // Work" becomes "work".
            string type = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");

            // The first matching branch wins, so a label containing both "<home>" and "<work>"
            // maps to the home string.
            if (type.Contains("<home>") || type.Equals("home"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_Email_Homepage");
            }
            else if (type.Contains("<work>") || type.Equals("work"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_Email_Work");
            }
            else if (type.Contains("<school>") || type.Equals("school"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_Email_SchoolTwo");
            }
            else if (type.Contains("icloud") || type.Equals("icloud"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_Email_iCloud");
            }
            else if (type.Contains("<other>") || type.Contains("default") || type.Equals("other"))
            {
                return AppService.Component.Components.LanSer.GetString("ICR_ListView_Email_School");
            }

            // An unmatched label is returned unchanged, in its original case and spacing, and null
            // stays null.
            return strType;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A first value that is not a string becomes null here and comes back as null.
            return Convert(values[0] as string);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
