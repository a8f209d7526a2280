/*
 * Turns a contact field's raw label into display text as a multi-value binding converter. Convert
 * picks one of seven label tables by the ContactTitleType in values[1], then resolves the raw
 * label in values[2]. IM and Profile labels are resolved by a substring search of the IM table.
 * All other labels go through GetDicString, which tries an exact key, then a bracketed key, then
 * the default key, and finally the text inside angle brackets. Table values are resource keys read
 * through ICloudLanguageKeyHelper.GetString with Components.LanSer. IsExist makes the same table
 * choice but accepts only an exact key.
 */
using AppService.Component;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class ContactTitleConverter : IMultiValueConverter
    {
        /// <summary>
        /// 所有的类型枚举词典，用来判断传过来的label是否是需要判断的类型
        /// </summary>
        private readonly Dictionary<string, string> _emailDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<home>","ICR_ListView_Email_Homepage"},{ "ICR_home","ICR_ListView_Email_Homepage"},{ "<work>","ICR_ListView_Email_Work"},{ "work","ICR_ListView_Email_Work"},
            { "<school>","ICR_ListView_Email_SchoolTwo"},{ "school","ICR_ListView_Email_SchoolTwo"},{ "<icloud>","ICR_ListView_Email_iCloud"},   { "icloud","ICR_ListView_Email_iCloud"},
            { "<other>","ICR_ListView_Email_School"},{ "other","ICR_ListView_Email_School"},{ "default","ICR_ListView_Email_School"}
        };
        /// <summary>
        /// Phone labels. Like every table here, it compares keys ignoring case, holds both
        /// bracketed and bare forms, and maps other and default to the same fallback text. Home fax
        /// and work fax also match when written with a space.
        /// </summary>
        private readonly Dictionary<string, string> _phoneDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<home>","ICR_ListView_PhoneNumber_Home"},{ "ICR_home","ICR_ListView_PhoneNumber_Home"},{ "<work>","ICR_ListView_PhoneNumber_Work"},{ "work","ICR_ListView_PhoneNumber_Work"},
            { "<school>","ICR_ListView_PhoneNumbe_School"},{ "school","ICR_ListView_PhoneNumbe_School"},{ "<iphone>","ICR_ListView_PhoneNumber_iPhone"},{ "iphone","ICR_ListView_PhoneNumber_iPhone"},
            { "<mobile>","ICR_ListView_PhoneNumber_MobilePhone"},{ "mobile","ICR_ListView_PhoneNumber_MobilePhone"},

            { "<main>","ICR_ListView_PhoneNumber_MainPhone"},{ "main","ICR_ListView_PhoneNumber_MainPhone"},{ "<homefax>","ICR_ListView_PhoneNumber_HomeFax"},{ "homefax","ICR_ListView_PhoneNumber_HomeFax"},
            { "home fax","ICR_ListView_PhoneNumber_HomeFax"},{ "<workfax>","ICR_ListView_PhoneNumber_WorkFax"},{ "workfax","ICR_ListView_PhoneNumber_WorkFax"},
            { "work fax","ICR_ListView_PhoneNumber_WorkFax"},{ "<pager>","ICR_ListView_PhoneNumber_PagerPhone"},{ "pager","ICR_ListView_PhoneNumber_PagerPhone"},
            { "<other>","ICR_ListView_PhoneNumber_Other"},{ "other","ICR_ListView_PhoneNumber_Other"},{ "default","ICR_ListView_PhoneNumber_Other"}
        };
        /// <summary>
        /// Relationship labels for related contacts, where other and default share the fallback
        /// text.
        /// </summary>
        private readonly Dictionary<string, string> _relateDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<parent>","ICR_ListView_Contactperson_Parent"},{ "parent","ICR_ListView_Contactperson_Parent"},{ "<brother>","ICR_ListView_Contactperson_Brother"},{ "brother","ICR_ListView_Contactperson_Brother"},
            { "<mother>","ICR_ListView_Contactperson_Mother"},{ "mother","ICR_ListView_Contactperson_Mother"},{ "<father>","ICR_ListView_Contactperson_Father"},{ "father","ICR_ListView_Contactperson_Father"},
            { "<sister","ICR_ListView_Contactperson_Sister"},{ "sister","ICR_ListView_Contactperson_Sister"},{ "<elderbrother>","ICR_ListView_Contactperson_ElderBrother"},{ "elderbrother","ICR_ListView_Contactperson_ElderBrother"},
            { "<eldersister>","ICR_ListView_Contactperson_ElderSister"},{ "eldersister","ICR_ListView_Contactperson_ElderSister"},{ "<youngerbrother>","ICR_ListView_Contactperson_YoungerBrother"},{ "youngerbrother","ICR_ListView_Contactperson_YoungerBrother"},
            { "<youngersister>","ICR_ListView_Contactperson_YoungerSister"},{ "youngersister","ICR_ListView_Contactperson_YoungerSister"},{ "<husband>","ICR_ListView_Contactperson_Husband"},{ "husband","ICR_ListView_Contactperson_Husband"},
            { "<wife>","ICR_ListView_Contactperson_Wife"},{ "wife","ICR_ListView_Contactperson_Wife"},
            { "<colleague>","ICR_ListView_Contactperson_Colleague"},{ "colleague","ICR_ListView_Contactperson_Colleague"},{ "<son>","ICR_ListView_Contactperson_Son"},{ "son","ICR_ListView_Contactperson_Son"},
            { "<daughter>","ICR_ListView_Contactperson_Daughter"},{ "daughter","ICR_ListView_Contactperson_Daughter"},{ "<child>","ICR_ListView_Contactperson_Child"},  { "child","ICR_ListView_Contactperson_Child"},
            { "<friend>","ICR_ListView_Contactperson_Friend"},{ "friend","ICR_ListView_Contactperson_Friend"},{ "<spouse>","ICR_ListView_Contactperson_Spouse"},{ "spouse","ICR_ListView_Contactperson_Spouse"},
            { "<partner>","ICR_ListView_Contactperson_Partner"},{ "partner","ICR_ListView_Contactperson_Partner"},{ "<assistant>","ICR_ListView_Contactperson_Assistant"},{ "assistant","ICR_ListView_Contactperson_Assistant"},
            { "<manager>","ICR_ListView_Contactperson_Manager"},{ "manager","ICR_ListView_Contactperson_Manager"},{ "<other>","ICR_ListView_Contactperson_Other"},{ "other","ICR_ListView_Contactperson_Other"},
            { "default","ICR_ListView_Contactperson_Other"}
        };
        /// <summary>
        /// URL labels, in which homepage and &lt;home&gt; map to different resource keys.
        /// </summary>
        private readonly Dictionary<string, string> _urlDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<homepage>","ICR_ListView_URL_Homepage"},{ "homepage","ICR_ListView_URL_Homepage"},{ "<home>","ICR_ListView_URL_JIATING"},{ "ICR_home","ICR_ListView_URL_JIATING"},{ "<school>","ICR_ListView_URL_School"},
            { "school","ICR_ListView_URL_School"},{ "<work>","ICR_ListView_URL_Work"},{ "work","ICR_ListView_URL_Work"},{ "<other>","ICR_ListView_URL_Other"},{ "other","ICR_ListView_URL_Other"},{ "default","ICR_ListView_URL_Other"}
        };
        /// <summary>
        /// Date labels: only anniversary is named, and every other label falls to other.
        /// </summary>
        private readonly Dictionary<string, string> _dateDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<anniversary>","ICR_ListView_Anniversary_Anniversary"},{ "anniversary","ICR_ListView_Anniversary_Anniversary"},{ "<other>","ICR_ListView_Anniversary_Other"},{ "other","ICR_ListView_Anniversary_Other"},{ "default","ICR_ListView_Anniversary_Other"}
        };
        /// <summary>
        /// Instant-message and social profile services. There are no bracketed keys because Convert
        /// searches this table by substring rather than through GetDicString. facebookmsg is read
        /// directly when a Facebook label is shown as a Profile.
        /// </summary>
        private readonly Dictionary<string, string> _imDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "skype","ICR_ListView_InstantSocial_Skype"},{ "msn","ICR_ListView_InstantSocial_MSN"},{ "googletalk","ICR_ListView_InstantSocial_Google"},{ "facebook","ICR_ListView_PersonalSocial_Facebook"},
            { "facebookmsg","ICR_ListView_InstantSocial_Facebook"},{ "aim","ICR_ListView_InstantSocial_AIM"},{ "yahoo","ICR_ListView_InstantSocial_Yahoo"},
            { "icq","ICR_ListView_InstantSocial_ICQ"},{ "jabber","ICR_ListView_InstantSocial_Jabber"},{ "qq","ICR_ListView_InstantSocial_QQ"},
            { "gadugadu","ICR_ListView_InstantSocial_GaduGadu"},{ "twitter","ICR_ListView_PersonalSocial_Twitter"},
            { "flickr","ICR_ListView_PersonalSocial_Flicker"},{ "linkedin","ICR_ListView_PersonalSocial_LinkedIn"},{ "myspace","ICR_ListView_PersonalSocial_MySpace"},{ "sinaweibo","ICR_ListView_PersonalSocial_Weibo"},
            { "other","ICR_ListView_PersonalSocial_Other"},{ "default","ICR_ListView_PersonalSocial_Other"}

        };
        /// <summary>
        /// Postal address labels, with the same shape as the email table.
        /// </summary>
        private readonly Dictionary<string, string> _addressDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "<home>","ICR_ListView_Address_Home"},{ "ICR_home","ICR_ListView_Address_Home"},{ "<school>","ICR_ListView_Address_School"},
            { "school","ICR_ListView_Address_School"},{ "<work>","ICR_ListView_Address_Work"},{ "work","ICR_ListView_Address_Work"},{ "<other>","ICR_ListView_Address_Other"},{ "other","ICR_ListView_Address_Other"},{ "default","ICR_ListView_Address_Other"}
        };
        /// <summary>
        /// Expects exactly three values with a ContactTitleType at index 1, and values[0] is not
        /// read. Any other input, or any exception inside, yields Binding.DoNothing, so the target
        /// keeps its current value.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //1:标签类型 ContactTitleType
            //2:真实的strType类型ContactField.strType
            try
            {
                if (values != null && values.Length == 3 && values[1] is ContactTitleType)
                {
                    ContactTitleType type = (ContactTitleType)values[1];
                    // A null label becomes null here, and the whitespace checks below then route
                    // it to the other text.
                    string strType = values[2]?.ToString();
                    Dictionary<string, string> dic = null;
                    // The switch only chooses the table. Enum values not listed leave dic null, so
                    // the lookups after the switch throw and the catch returns Binding.DoNothing.
                    switch (type)
                    {
                        case ContactTitleType.Email:
                            dic = _emailDic;
                            break;
                        case ContactTitleType.Phone:
                            dic = _phoneDic;
                            break;
                        case ContactTitleType.Relate:
                            dic = _relateDic;
                            break;
                        case ContactTitleType.Url:
                            dic = _urlDic;
                            break;
                        case ContactTitleType.Date:
                            dic = _dateDic;
                            break;
                        case ContactTitleType.Address:
                            dic = _addressDic;
                            break;
                        case ContactTitleType.IM:
                        case ContactTitleType.Profile:
                            dic = _imDic;
                            // An empty or whitespace label shows the generic other text.
                            if (string.IsNullOrWhiteSpace(strType))
                            {
                                return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic["other"]);
                            }
                            // This is a substring search, not an exact match: a label such as
                            // x-SKYPE-account contains skype and shows the Skype text. The first
                            // key, in the dictionary's enumeration order, found in the label wins,
                            // and other and default can match as well.
                            string key = dic.Keys.FirstOrDefault(p => strType.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);
                            if (!string.IsNullOrEmpty(key))
                            {
                                // A Facebook label shown as a Profile entry uses the facebookmsg
                                // text instead of the facebook text.
                                if (key == "facebook" && type == ContactTitleType.Profile)
                                {
                                    return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic["facebookmsg"]);
                                }
                                else
                                {
                                    return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic[key]);
                                }
                            }
                            return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic["other"]);
                        default:
                            break;
                    }
                    // For the remaining types, an empty label also shows the table's other text.
                    if (string.IsNullOrWhiteSpace(strType))
                    {
                        return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic["other"]);
                    }
                    // Trailing full-width colons, ASCII colons and spaces are removed from
                    // whatever GetDicString returns, so Home： becomes Home.
                    return GetDicString(dic, strType).TrimEnd('：', ':', ' ');
                }
            }
            catch (Exception)
            {
            }
            return System.Windows.Data.Binding.DoNothing;
        }
        /// <summary>
        /// 获取词典值
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="strType"></param>
        /// <returns></returns>
        private static string GetDicString(Dictionary<string, string> dic, string strType)
        {
            // A whole-label match comes first; the table's comparer ignores case, so WORK finds
            // work.
            if (dic.ContainsKey(strType))
            {
                return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic[strType]);
            }
            //先进行精确判断
            string reKey = dic.Keys.FirstOrDefault(p => p.StartsWith("<") && strType.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrEmpty(reKey))
            {
                return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic[reKey]);
            }
            string def = "default";
            // default is used only when the label itself contains that word, and tables without a
            // default key skip this step.
            if (dic.ContainsKey(def) && strType.IndexOf(def, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ICloudLanguageKeyHelper.GetString(Components.LanSer, dic[def]);
            }
            //最后进行模糊判断
            if (strType.Contains("<") && strType.Contains(">"))
            {
                // Returns the text between the first < and the last >. For a<Gym>b, IndexOf gives
                // 1 and LastIndexOf gives 5, so Substring(2, 3) returns Gym. If the last > comes
                // before the first <, the length is negative and Substring throws, which Convert
                // turns into Binding.DoNothing.
                return strType.Substring(strType.IndexOf("<") + 1, strType.LastIndexOf(">") - 1 - strType.IndexOf("<"));
            }
            // A label that matches nothing is shown as it stands.
            return strType;
        }
        /// <summary>
        /// This extra single-value overload sits outside IMultiValueConverter and also leaves the
        /// source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
        /// <summary>
        /// Produces no source values, so values are never written back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
        /// <summary>
        /// 判断label是否是某类型的值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="labelType"></param>
        /// <returns></returns>
        public bool IsExist(ContactTitleType type, string labelType)
        {
            Dictionary<string, string> dic = null;
            switch (type)
            {
                case ContactTitleType.Email:
                    dic = _emailDic;
                    break;
                case ContactTitleType.Phone:
                    dic = _phoneDic;
                    break;
                case ContactTitleType.Relate:
                    dic = _relateDic;
                    break;
                case ContactTitleType.Url:
                    dic = _urlDic;
                    break;
                case ContactTitleType.Date:
                    dic = _dateDic;
                    break;
                case ContactTitleType.Address:
                    dic = _addressDic;
                    break;
                case ContactTitleType.IM:
                case ContactTitleType.Profile:
                    dic = _imDic;
                    break;
                default:
                    break;
            }
            return labelType != null && dic != null && dic.ContainsKey(labelType);
        }
    }
}
