/*
 * Translates a contact's related-name label, a relationship such as mother or manager, into a
 * localized caption for display. It works either through the static Convert(string) or as a
 * multi-value binding that reads only the first value. Known relationships map to fixed resource
 * keys, unknown bracketed labels are unwrapped, and anything else is returned as given.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using AppService.Component;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.Converters
{
    public class RelateNameTypeConverter : IMultiValueConverter
    {
        /// <summary>
        /// The label is lowercased with spaces removed, then the branches are tried in order and
        /// the first match wins. A branch matches if the label contains the word in angle brackets
        /// or equals the bare word, so "Elder Brother" becomes "elderbrother" and gives the
        /// ElderBrother caption.
        /// </summary>
        public static string Convert(string strType)
        {
            string _type = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
            if (_type.Contains("<parent>") || _type.Equals("parent"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Parent");
            }
            else if (_type.Contains("<brother>") || _type.Equals("brother"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Brother");
            }
            else if (_type.Contains("<mother>") || _type.Equals("mother"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Mother");
            }
            else if (_type.Contains("<father>") || _type.Equals("father"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Father");
            }
            else if (_type.Contains("<sister") || _type.Equals("sister"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Sister");
            }
            else if (_type.Contains("<elderbrother>") || _type.Equals("elderbrother"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_ElderBrother");
            }
            else if (_type.Contains("<eldersister>") || _type.Equals("eldersister"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_ElderSister");
            }
            else if (_type.Contains("<youngerbrother>") || _type.Equals("youngerbrother"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_YoungerBrother");
            }
            else if (_type.Contains("<youngersister>") || _type.Equals("youngersister"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_YoungerSister");
            }
            else if (_type.Contains("<husband>") || _type.Equals("husband"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Husband");
            }
            else if (_type.Contains("<wife>") || _type.Equals("wife"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Wife");
            }
            else if (_type.Contains("<colleague>") || _type.Equals("colleague"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Colleague");
            }
            else if (_type.Contains("<son>") || _type.Equals("son"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Son");
            }
            else if (_type.Contains("<daughter>") || _type.Equals("daughter"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Daughter");
            }
            else if (_type.Contains("<child>") || _type.Equals("child"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Child");
            }
            else if (_type.Contains("<friend>") || _type.Equals("friend"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Friend");
            }
            else if (_type.Contains("<spouse>") || _type.Equals("spouse"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Spouse");
            }
            else if (_type.Contains("<partner>") || _type.Equals("partner"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Partner");
            }
            else if (_type.Contains("<assistant>") || _type.Equals("assistant"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Assistant");
            }
            else if (_type.Contains("<manager>") || _type.Equals("manager"))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Manager");
            }
            else if (_type.Contains("<other>") || _type.Contains("default") || _type.Equals("other") || string.IsNullOrEmpty(_type))
            {
                return Components.LanSer.GetString("ICR_ListView_Contactperson_Other");
            }
            else if (_type.Contains("<") && _type.Contains(">"))
            {
                return _type.Substring(_type.IndexOf("<") + 1, _type.LastIndexOf(">") - 1 - _type.IndexOf("<"));
            }
            // Only labels with neither a known word nor brackets reach this point, and they keep
            // their original casing and spaces.
            return strType;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string first value becomes null through the as cast, so it also yields
            // the Other caption.
            return Convert(values[0] as string);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
