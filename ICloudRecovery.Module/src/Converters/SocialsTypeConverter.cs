/*
 * Turns the service label and the value of a contact's instant-messaging or social-profile entry
 * into display text. SocialsTypeConverter matches keywords in the label to localized service
 * names, and it uses the binding parameter only to choose between the messaging and social-profile
 * caption for Facebook. SocialsValuesConverter shows the username key of an entry, or shows the
 * stored deleteStr when the ContactModel in the second slot is tagged deleted.
 */
using AppService.Component;
using System;
using System.Windows.Data;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using System.Text;
using System.Linq;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.Converters
{
    public class SocialsTypeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToString lets a non-string label be matched, and null becomes an empty label that
            // falls to the Other caption.
            string strType = values[0]?.ToString();

            string pType = (string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower());
            // Matching is by substring on the lowercased label, and the first keyword found wins,
            // so a label containing both "msn" and "qq" gives the MSN caption. Spaces are not
            // removed, so "google talk" matches no branch and is returned as given.
            if (pType.Contains("skype"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_Skype");
            }
            else if (pType.Contains("msn"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_MSN");
            }
            else if (pType.Contains("googletalk"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_Google");
            }
            else if (pType.Contains("facebook"))
            {
                // The parameter must be non-null here because ToString is called on it. A
                // parameter other than "im" or "social" leaves the chain and returns the label
                // unchanged.
                if (parameter.ToString().Equals("im"))
                {
                    return Components.LanSer.GetString("ICR_ListView_InstantSocial_Facebook");
                }
                else if (parameter.ToString().Equals("social"))
                {
                    return Components.LanSer.GetString("ICR_ListView_PersonalSocial_Facebook");
                }
            }
            else if (pType.Contains("aim"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_AIM");
            }
            else if (pType.Contains("yahoo"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_Yahoo");
            }
            else if (pType.Contains("icq"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_ICQ");
            }
            else if (pType.Contains("jabber"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_Jabber");
            }
            else if (pType.Contains("qq"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_QQ");
            }
            else if (pType.Contains("gadugadu"))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_GaduGadu");
            }
            else if (pType.Contains("twitter"))
            {
                return Components.LanSer.GetString("ICR_ListView_PersonalSocial_Twitter");
            }
            else if (pType.Contains("flickr"))
            {
                return Components.LanSer.GetString("ICR_ListView_PersonalSocial_Flicker");
            }
            else if (pType.Contains("linkedin"))
            {
                return Components.LanSer.GetString("ICR_ListView_PersonalSocial_LinkedIn");
            }
            else if (pType.Contains("myspace"))
            {
                return Components.LanSer.GetString("ICR_ListView_PersonalSocial_MySpace");
            }
            else if (pType.Contains("sinaweibo"))
            {
                return Components.LanSer.GetString("ICR_ListView_PersonalSocial_Weibo");
            }
            else if (pType.Contains("other") || pType.Contains("default") || string.IsNullOrEmpty(pType))
            {
                return Components.LanSer.GetString("ICR_ListView_InstantSocial_Other");
            }

            // Unmatched labels are returned in their original casing.
            return strType;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SocialsValuesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The model is checked for null, but its Data and tag are not, so a ContactModel here
            // needs both set.
            ContactModel model = values[1] as ContactModel;
            // Deleted contacts show the stored deleteStr. This branch has no null check on the
            // address.
            if (model != null && model.Data.tag.Equals("deleted"))
            {
                StructContactAddress address = values[0] as StructContactAddress;
                return address.deleteStr;
            }
            else
            {
                if (values[0] != null)
                {
                    StructContactAddress socialAddressModel = values[0] as StructContactAddress;
                    if (socialAddressModel != null)
                    {
                        StructContactAddress addressModel = socialAddressModel;

                        if (addressModel != null)
                        {
                            // The keys list needs at least two entries. A null list, or one with a
                            // single key, gives an empty string even when that key is the
                            // username.
                            if ((addressModel.keys?.Count ?? 0) > 1)
                            {
                                StringBuilder strValues = new StringBuilder();

                                // The first key named exactly "username" supplies the text, and
                                // every key needs a non-null keyName. If there is no such key, an
                                // empty string is returned.
                                StructContactKeys username = addressModel.keys.FirstOrDefault(x => x.keyName.Equals("username"));
                                if (username != null)
                                {
                                    strValues.Append(username.keyValue);
                                }

                                return strValues.ToString();
                            }
                        }
                    }
                }
            }

            // Reached when the first value is null or not a StructContactAddress, or when the key
            // list is too short.
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
