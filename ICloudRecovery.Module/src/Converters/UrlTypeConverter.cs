/*
 * Maps a contact URL label such as home, work or homepage to a localized caption, both for
 * bindings through the multi-value Convert and for direct calls to the static one.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using AppService.Component;

namespace ICloudRecovery.Module.Converters
{
    public class UrlTypeConverter : IMultiValueConverter
    {
        public static string Convert(string strType)
        {
            // Labels are lowercased and stripped of spaces, then matched in order by bracketed tag
            // or exact word, so "Home Page" becomes "homepage" and gives the Homepage caption.
            string _type = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
            if (_type.Contains("<homepage>") || _type.Equals("homepage"))
            {
                return Components.LanSer.GetString("ICR_ListView_URL_Homepage");
            }
            else if (_type.Contains("<home>") || _type.Equals("home"))
            {
                return Components.LanSer.GetString("ICR_ListView_URL_JIATING");
            }
            else if (_type.Contains("<school>") || _type.Equals("school"))
            {
                return Components.LanSer.GetString("ICR_ListView_URL_School");
            }
            else if (_type.Contains("<work>") || _type.Equals("work"))
            {
                return Components.LanSer.GetString("ICR_ListView_URL_Work");
            }
            else if (_type.Contains("<other>") || _type.Contains("default") || _type.Equals("other"))
            {
                return Components.LanSer.GetString("ICR_ListView_URL_Other");
            }
            // Unmatched labels return unchanged. A null, empty or non-string first value also
            // comes back null or empty, since no branch matches an empty label.
            return strType;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(values[0] as string);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
