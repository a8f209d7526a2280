/*
 * Turns a contact field value into display text for a WPF binding, with the converter parameter
 * choosing how the value is read. An IM list yields the first entry's user name. A street-address
 * list yields the first address as country, state, city, sub-locality, postal code and street. A
 * null value, a missing parameter or a thrown exception returns Binding.DoNothing, which leaves
 * the target unchanged, and ConvertBack does the same.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 联系人value的转换
    /// </summary>
    public class ContactValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An exception while reading the value is swallowed and ends in DoNothing rather than
            // an empty string, so the target keeps its previous text.
            try
            {
                // The field type comes from the converter parameter, not from the value; without a
                // ContactTitleType parameter the result is DoNothing.
                if(value!=null && parameter is ContactTitleType)
                {
                    ContactTitleType type = (ContactTitleType)parameter;
                    switch (type)
                    {
                        // Only the first IM entry's user name is shown.
                        case ContactTitleType.IM:
                            //IM
                            List<IMItem> listIM = value as List<IMItem>;
                            // A value of another type makes the as cast yield null, so it falls
                            // through to the empty-string result instead of throwing.
                            if (listIM != null && listIM.Count > 0)
                            {
                                return listIM[0].UserName;
                            }
                            break;
                        case ContactTitleType.Address:
                            //Street
                            List<StreetItem> listAddress = value as List<StreetItem>;
                            // Only the first address is shown, one non-blank part per line.
                            if (listAddress != null && listAddress.Count > 0)
                            {
                                // With Country "US", City "Austin", Street "Main St" and the rest
                                // blank, the result is "US", "Austin", "Main St", each followed by
                                // a line break, so the text ends with a trailing newline.
                                StringBuilder sb = new StringBuilder();
                                var si = listAddress[0];
                                if (!string.IsNullOrWhiteSpace(si.Country))
                                {
                                    sb.AppendLine(si.Country);
                                }
                                if (!string.IsNullOrWhiteSpace(si.State))
                                {
                                    sb.AppendLine(si.State);
                                }
                                if (!string.IsNullOrWhiteSpace(si.City))
                                {
                                    sb.AppendLine(si.City);
                                }
                                if (!string.IsNullOrWhiteSpace(si.SubLocality))
                                {
                                    sb.AppendLine(si.SubLocality);
                                }
                                if (!string.IsNullOrWhiteSpace(si.PostalCode))
                                {
                                    sb.AppendLine(si.PostalCode);
                                }
                                if (!string.IsNullOrWhiteSpace(si.Street))
                                {
                                    sb.AppendLine(si.Street);
                                }
                                return sb.ToString();
                            }
                            break;
                        // Every ContactTitleType other than IM and Address lands here and shows as
                        // an empty string.
                        default:
                            break;
                    }
                    // Supported values that are empty, and other field types, show an empty
                    // string.
                    return string.Empty;
                }
            }
            catch (Exception)
            {
            }
            return System.Windows.Data.Binding.DoNothing;
        }
        /// <summary>
        /// Returning DoNothing means edits in the view are never pushed back into the contact
        /// model.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
