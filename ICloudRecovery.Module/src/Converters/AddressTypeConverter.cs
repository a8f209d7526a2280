/*
 * Turns contact address data into display text for multi-value bindings. AddressTypeConverter maps
 * an address label to a localized caption through Components.LanSer, and its static
 * Convert(string) can also be called directly. AddressValuesConverter and AddressValuesConverter2
 * both read a key list from the first bound value and a ContactModel from the second. A contact
 * tagged "deleted" shows the first address's deleteStr; otherwise selected address keys are joined
 * in a fixed order. The second variant tolerates null models and keys, leaves out ZIP and joins
 * the parts with no separator, and none of the converters supports ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using AppService.Component;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.Converters
{
    public class AddressTypeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Null or empty labels become the localized "Other" caption here, whereas the static
        /// Convert would hand them back unchanged. Only values[0] is read, so the array needs at
        /// least one element.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == null)
            {
                return Components.LanSer.GetString("ICR_ListView_Address_Other");
            }
            // A non-null value must be a string, since any other type makes this cast throw
            // InvalidCastException.
            string value = (string)values[0];
            if (string.IsNullOrEmpty(value))
            {
                return Components.LanSer.GetString("ICR_ListView_Address_Other");
            }
            return Convert(value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Normalises the label by lowercasing it and removing spaces, then tests the branches in
        /// order and returns the first match. A label matches when it contains the tag in angle
        /// brackets or equals the bare word, so "&lt;Home&gt;" and "HOME" both give the Home
        /// caption. "Home Address" becomes "homeaddress", matches nothing and is returned
        /// unchanged.
        /// </summary>
        public static string Convert(string strType)
        {
            string _type = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
            if (_type.Contains("<home>") || _type.Equals("home"))
            {
                return Components.LanSer.GetString("ICR_ListView_Address_Home");
            }
            else if (_type.Contains("<work>") || _type.Equals("work"))
            {
                return Components.LanSer.GetString("ICR_ListView_Address_Work");
            }
            else if (_type.Contains("<school>") || _type.Equals("school"))
            {
                return Components.LanSer.GetString("ICR_ListView_Address_School");
            }
            else if (_type.Contains("<other>") || _type.Contains("default") || _type.Equals("other"))
            {
                return Components.LanSer.GetString("ICR_ListView_Address_Other");
            }

            // Unmatched input comes back in its original casing and spacing, and null or empty
            // input comes back as given because the empty _type matches no branch.
            return strType;
        }
    }

    public class AddressValuesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Data, tag and addresses are dereferenced without null checks, so a ContactModel in
            // the second slot needs those set.
            ContactModel model = values[1] as ContactModel;
            // The deleted case wins over the key list, and only the first address's deleteStr is
            // used. An empty deleteStr falls through to the normal key formatting.
            if (model != null && model.Data.tag.Equals("deleted") && model.Data.addresses.Count >= 1 && !string.IsNullOrEmpty(model.Data.addresses[0].deleteStr))
            {
                return model.Data.addresses[0].deleteStr;
            }

            if (values[0] != null)
            {
                // A null or non-list value in the first slot skips this block and yields an empty
                // string.
                List<StructContactKeys> keys = values[0] as List<StructContactKeys>;
                if (keys != null)
                {
                    StringBuilder strValues = new StringBuilder();

                    // Each part uses the first key with that exact, case-sensitive name, and every
                    // key needs a non-null keyName for Equals. Parts follow in the order Country,
                    // State, City, SubLocality, ZIP, Street, each ending in a newline, so keys
                    // Country=A and City=B give "A\nB\n". Missing keys are skipped.
                    StructContactKeys country = keys.FirstOrDefault(x => x.keyName.Equals("Country"));
                    if (country != null)
                    {
                        strValues.Append(country.keyValue);
                        strValues.Append("\n");
                    }

                    StructContactKeys state = keys.FirstOrDefault(x => x.keyName.Equals("State"));
                    if (state != null)
                    {
                        strValues.Append(state.keyValue);
                        strValues.Append("\n");
                    }

                    StructContactKeys city = keys.FirstOrDefault(x => x.keyName.Equals("City"));
                    if (city != null)
                    {
                        strValues.Append(city.keyValue);
                        strValues.Append("\n");
                    }

                    StructContactKeys subLocality = keys.FirstOrDefault(x => x.keyName.Equals("SubLocality"));
                    if (subLocality != null)
                    {
                        strValues.Append(subLocality.keyValue);
                        strValues.Append("\n");
                    }

                    StructContactKeys zipCode = keys.FirstOrDefault(x => x.keyName.Equals("ZIP"));
                    if (zipCode != null)
                    {
                        strValues.Append(zipCode.keyValue);
                        strValues.Append("\n");
                    }

                    StructContactKeys address = keys.FirstOrDefault(x => x.keyName.Equals("Street"));
                    if (address != null)
                    {
                        strValues.Append(address.keyValue);
                        strValues.Append("\n");
                    }

                    return strValues.ToString();
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Uses the same layout as AddressValuesConverter, but null-conditional checks let a missing
    /// model, Data, tag or address list pass without an exception, along with null key entries or
    /// key names.
    /// </summary>
    public class AddressValuesConverter2 : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ContactModel model = values[1] as ContactModel;

            if (model?.Data?.tag != null && model.Data.tag.Equals("deleted") && model?.Data?.addresses != null && model.Data.addresses.Count >= 1 && !string.IsNullOrEmpty(model.Data.addresses[0].deleteStr))
            {
                return model.Data.addresses[0].deleteStr;
            }
            else
            {
                if (values[0] != null)
                {
                    List<StructContactKeys> keys = values[0] as List<StructContactKeys>;
                    if (keys != null)
                    {
                        StringBuilder strValues = new StringBuilder();

                        // Parts are appended with no separator and ZIP is never read, so
                        // Country=A, City=B and Street=C give "ABC".
                        StructContactKeys country = keys.FirstOrDefault(x => x != null && x.keyName != null && x.keyName.Equals("Country"));
                        if (country != null)
                        {
                            strValues.Append(country.keyValue);
                        }

                        StructContactKeys state = keys.FirstOrDefault(x => x != null && x.keyName != null && x.keyName.Equals("State"));
                        if (state != null)
                        {
                            strValues.Append(state.keyValue);
                        }

                        StructContactKeys city = keys.FirstOrDefault(x => x != null && x.keyName != null && x.keyName.Equals("City"));
                        if (city != null)
                        {
                            strValues.Append(city.keyValue);
                        }

                        StructContactKeys subLocality = keys.FirstOrDefault(x => x != null && x.keyName != null && x.keyName.Equals("SubLocality"));
                        if (subLocality != null)
                        {
                            strValues.Append(subLocality.keyValue);
                        }

                        StructContactKeys address = keys.FirstOrDefault(x => x != null && x.keyName != null && x.keyName.Equals("Street"));
                        if (address != null)
                        {
                            strValues.Append(address.keyValue);
                        }

                        // An empty key list gives an empty string, the same result as the fallback
                        // below.
                        return strValues.ToString();
                    }
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
