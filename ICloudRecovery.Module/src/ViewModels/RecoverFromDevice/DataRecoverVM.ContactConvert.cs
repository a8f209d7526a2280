/*
 * Turns one analysed contact record into a contact wrapper with its fields typed and labelled.
 * ConvertContactStruct copies the single-value fields and the photo, then picks one of two mappers
 * for the multi-value fields based on the app-wide recovery mode: iCloud data goes through
 * ConvertContactStructByiCloud and everything else through ConvertContactStructByDeviceOriTunes.
 * The two mappers walk the same lists in the same order (emails, phones, urls, related names,
 * dates, addresses, IMs, socials), and each entry becomes a wrapper with a Type and a Label. The
 * device mapper reads labels wrapped in "_$!" and "!$_" markers and strips them. The iCloud mapper
 * gets plain label names, checks them with the IsSystemLabelType_* helpers, and wraps a few of
 * them back into marker form itself. Both mappers collect IM and social entries into the single
 * IMs list.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Service.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TS.Foundation.Data.Contact;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 从设备恢复
    /// </summary>
    internal partial class DataRecoverVM : ViewModelBase, IProgressor
    {
        /// <summary>
        /// Builds the wrapper for one analysed contact: the name, work, note and photo fields
        /// here, the multi-value fields through the iCloud or the device/backup mapping below.
        /// </summary>
        private TS.Foundation.Data.Contact.ContactInfoWrapper ConvertContactStruct(UltDataLibs.DataAnalysis.StructContactData data)
        {
            // Every text field falls back to "" when the analysed value is null, so later steps
            // never see null in the name, work, note or birthday fields.
            var wrap = new TS.Foundation.Data.Contact.ContactInfoWrapper();
            wrap.Prefix = data.Prefix ?? "";
            wrap.FirstName = data.First ?? "";
            wrap.MiddleName = data.Middle ?? "";
            wrap.LastName = data.Last ?? "";
            wrap.Suffix = data.Suffix ?? "";
            wrap.FirstNameYomi = data.FirstPhonetic ?? "";
            wrap.MiddleNameYomi = data.MiddlePhonetic ?? "";
            wrap.LastNameYomi = data.LastPhonetic ?? "";
            wrap.NickName = data.Nickname ?? "";
            wrap.Company = data.Organization ?? "";
            wrap.Department = data.Department ?? "";
            wrap.Job = data.JobTitle ?? "";
            wrap.Note = data.Note ?? "";
            wrap.Birthday = data.birthday ?? "";
            // The photo is taken as the exports take it: the full image, else the thumbnail.
            var photo = !string.IsNullOrEmpty(data.image_path) && System.IO.File.Exists(data.image_path) ? data.image_path : data.thumb_path;
            // The existence check runs again because the thumbnail fallback is chosen without
            // being checked. If neither file exists, Headshot is not assigned.
            if (!string.IsNullOrEmpty(photo) && System.IO.File.Exists(photo)) wrap.Headshot = System.IO.File.ReadAllBytes(photo);
            // The mode is read from the shared main view model when the call is made, not passed
            // in, so a contact converts differently depending on the mode that is set at that
            // moment.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                ConvertContactStructByiCloud(wrap, data);
            else
                ConvertContactStructByDeviceOriTunes(wrap, data);
            return wrap;
        }

        /// <summary>
        /// Maps the multi-value fields of a device or backup contact, where labels come wrapped in
        /// "_$!" and "!$_" markers. Each list on the wrapper is created only when the matching
        /// source list is non-null and non-empty. Otherwise the wrapper's list is left as it was.
        /// </summary>
        private void ConvertContactStructByDeviceOriTunes(TS.Foundation.Data.Contact.ContactInfoWrapper wrap, UltDataLibs.DataAnalysis.StructContactData data)
        {
            #region emails
            // A null list and an empty list both skip the whole block, because the
            // null-conditional Count compares as false against 0.
            if (data.emails?.Count > 0)
            {
                wrap.Emails = new List<TS.Foundation.Data.Contact.EmailInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem email in data.emails)
                {
                    TS.Foundation.Data.Contact.EmailInfoWrapper wrapper = new TS.Foundation.Data.Contact.EmailInfoWrapper();
                    // A label counts as system-defined only when it carries both markers and the
                    // entry is not deleted. A deleted entry with a marked label therefore falls to
                    // the else branch and keeps its raw, still-wrapped label with type "other".
                    if (email.label_name.Contains("_$!") && email.is_deleted == 0 && email.label_name.Contains("!$_"))
                    {
                        int tmpCount = email.label_name.Length;
                        // Drops the first four and last four characters. For example,
                        // "_$!<Work>!$_" (12 characters) gives Substring(4, 4), which is "Work".
                        // Types are compared and stored in lower case, so this becomes type
                        // "work".
                        string name = email.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        // A school email keeps its full marked label and is stored as type
                        // "other". Every other system label becomes the type, with an empty label.
                        if (name.ToLower() == "school")
                        {
                            wrapper.Label = email.label_name;
                            wrapper.Type = "other";
                            wrapper.Email = email.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Email = email.values;
                        }
                    }
                    else
                    {
                        // Custom labels and deleted entries are kept as type "other", and the raw
                        // label text is carried as the label.
                        wrapper.Type = "other";
                        wrapper.Label = email.label_name;
                        wrapper.Email = email.values;
                    }

                    wrap.Emails.Add(wrapper);
                }
            }
            #endregion emails

            #region phones
            if (data.phones?.Count > 0)
            {
                wrap.PhoneNumbers = new List<TS.Foundation.Data.Contact.PhoneNumberInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem phone in data.phones)
                {
                    TS.Foundation.Data.Contact.PhoneNumberInfoWrapper wrapper = new TS.Foundation.Data.Contact.PhoneNumberInfoWrapper();
                    // The same marker and deletion test as for emails decides between a typed
                    // entry and a custom "other" entry.
                    if (phone.label_name.Contains("_$!") && phone.is_deleted == 0 && phone.label_name.Contains("!$_"))
                    {
                        int tmpCount = phone.label_name.Length;
                        string name = phone.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        // Phone types are the stripped names in lower case, with three exceptions.
                        // School keeps its marked label as "other", and the run-together fax names
                        // are split into the spaced forms "work fax" and "home fax". For example,
                        // "_$!<WorkFax>!$_" becomes type "work fax".
                        if (name.ToLower() == "school")
                        {
                            wrapper.Label = phone.label_name;
                            wrapper.Type = "other";
                            wrapper.Number = phone.values;
                        }
                        else if (name.ToLower() == "workfax")
                        {
                            wrapper.Type = "work fax";
                            wrapper.Label = label;
                            wrapper.Number = phone.values;
                        }
                        else if (name.ToLower() == "homefax")
                        {
                            wrapper.Type = "home fax";
                            wrapper.Label = label;
                            wrapper.Number = phone.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Number = phone.values;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = phone.label_name;
                        wrapper.Number = phone.values;
                    }

                    wrap.PhoneNumbers.Add(wrapper);
                }
            }
            #endregion phones

            #region urls
            if (data.urls?.Count > 0)
            {
                wrap.Urls = new List<TS.Foundation.Data.Contact.UrlInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem url in data.urls)
                {
                    TS.Foundation.Data.Contact.UrlInfoWrapper wrapper = new TS.Foundation.Data.Contact.UrlInfoWrapper();
                    if (url.label_name.Contains("_$!") && url.is_deleted == 0 && url.label_name.Contains("!$_"))
                    {
                        int tmpCount = url.label_name.Length;
                        string name = url.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        // Both school and homepage URLs keep their full marked label with type
                        // "other". Any other system name becomes the type.
                        if (name.ToLower() == "school" || name.ToLower() == "homepage")
                        {
                            wrapper.Label = url.label_name;
                            wrapper.Type = "other";
                            wrapper.Url = url.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Url = url.values;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = url.label_name;
                        wrapper.Url = url.values;
                    }

                    wrap.Urls.Add(wrapper);
                }
            }
            #endregion 

            #region relatenames
            if (data.relatenames?.Count > 0)
            {
                wrap.Relateds = new List<RelatedInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem relate in data.relatenames)
                {
                    TS.Foundation.Data.Contact.RelatedInfoWrapper wrapper = new TS.Foundation.Data.Contact.RelatedInfoWrapper();
                    // Related names never get a specific type. A marked, non-deleted entry keeps
                    // its marked label with type "Other" (capital O), and a custom or deleted
                    // entry keeps its raw label with lower-case "other". The stripped name is
                    // computed but not used here.
                    if (relate.label_name.Contains("_$!") && relate.is_deleted == 0 && relate.label_name.Contains("!$_"))
                    {
                        int tmpCount = relate.label_name.Length;
                        string name = relate.label_name.Substring(4, tmpCount - 8);

                        wrapper.Label = relate.label_name;
                        wrapper.Type = "Other";
                        wrapper.Related = relate.values;
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = relate.label_name;
                        wrapper.Related = relate.values;
                    }

                    wrap.Relateds.Add(wrapper);
                }
            }
            #endregion

            #region dates
            if (data.dates?.Count > 0)
            {
                wrap.Dates = new List<DateInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem date in data.dates)
                {
                    TS.Foundation.Data.Contact.DateInfoWrapper wrapper = new TS.Foundation.Data.Contact.DateInfoWrapper();
                    if (date.label_name.Contains("_$!") && date.is_deleted == 0 && date.label_name.Contains("!$_"))
                    {
                        int tmpCount = date.label_name.Length;
                        string name = date.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        // A stripped date name becomes the type. Only when that name is "other"
                        // does the full marked label stay on the wrapper; otherwise the label is
                        // empty.
                        wrapper.Type = name.ToLower();
                        wrapper.Label = wrapper.Type.Equals("other") ? date.label_name : label;
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = date.label_name;
                    }
                    string ww = string.Empty;
                    // A five-character value gets a year prefix only when restoring to a device.
                    // For example, "12-25" becomes "1604-12-25 20:00:00". Any other value just has
                    // " 20:00:00" appended, so "2001-12-25" becomes "2001-12-25 20:00:00".
                    if (date.values.Length == 5 && RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        ww = "1604-" + date.values + " 20:00:00";
                    }
                    else
                    {
                        ww = date.values + " 20:00:00";
                    }
                    wrapper.Date = ww;

                    wrap.Dates.Add(wrapper);
                }
            }
            #endregion dates

            #region addresses
            if (data.addresses?.Count > 0)
            {
                wrap.Addresses = new List<AddressInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactAddress address in data.addresses)
                {
                    TS.Foundation.Data.Contact.AddressInfoWrapper wrapper = new TS.Foundation.Data.Contact.AddressInfoWrapper();
                    // Deletion is checked first for addresses, separately from the marker test, so
                    // a live address is typed by its label and a deleted one is handled by the
                    // branch below.
                    if (address.is_deleted == 0)
                    {
                        if (address.label_name.Contains("_$!") && address.label_name.Contains("!$_"))
                        {
                            int tmpCount = address.label_name.Length;
                            string name = address.label_name.Substring(4, tmpCount - 8);
                            string label = "";

                            // School and other addresses keep the full marked label with type
                            // "other". Other system names such as home or work become the type,
                            // with an empty label.
                            if (name.ToLower() == "school" || name.ToLower() == "other")
                            {
                                wrapper.Type = "other";
                                wrapper.Label = address.label_name;
                            }
                            else
                            {
                                wrapper.Type = name.ToLower();
                                wrapper.Label = label;
                            }
                        }
                        else
                        {
                            wrapper.Type = "other";
                            wrapper.Label = address.label_name;
                        }
                    }
                    else if (address.is_deleted == 1)
                    {
                        // A deleted address (is_deleted == 1) is added with only its deleted text
                        // as the street, and its keys are skipped. A value other than 0 or 1 takes
                        // neither branch, so that address keeps the wrapper's default type and
                        // label but still gets its keys read below.
                        wrapper.Type = "other";
                        wrapper.Label = "other";
                        wrapper.Street = address.deleteStr;
                        wrap.Addresses.Add(wrapper);
                        continue;
                    }

                    // Each address part is looked up by key name, and a missing key gives "". If a
                    // key name repeats, FirstOrDefault takes the first match.
                    var keyvalue9 = address.keys.FirstOrDefault(x => x.keyName == "CountryCode");
                    wrapper.CountryCode = keyvalue9 == null ? "" : keyvalue9.keyValue;

                    var keyvalue8 = address.keys.FirstOrDefault(x => x.keyName == "ZIP");
                    wrapper.PostalCode = keyvalue8 == null ? "" : keyvalue8.keyValue;

                    var keyvalue7 = address.keys.FirstOrDefault(x => x.keyName == "Country");
                    wrapper.Country = keyvalue7 == null ? "" : keyvalue7.keyValue;

                    var keyvalue6 = address.keys.FirstOrDefault(x => x.keyName == "State");
                    wrapper.State = keyvalue6 == null ? "" : keyvalue6.keyValue;

                    var keyvalue5 = address.keys.FirstOrDefault(x => x.keyName == "City");
                    wrapper.City = keyvalue5 == null ? "" : keyvalue5.keyValue;

                    var keyvalue4 = address.keys.FirstOrDefault(x => x.keyName == "SubLocality");
                    // The sub-locality is appended to the city on a new line. For example, City
                    // "Springfield" with SubLocality "Downtown" gives "Springfield\nDowntown". If
                    // only SubLocality exists, the result is "\nDowntown".
                    wrapper.City = wrapper.City + (keyvalue4 == null ? "" : "\n" + keyvalue4.keyValue);

                    var keyvalue3 = address.keys.FirstOrDefault(x => x.keyName == "Street");
                    wrapper.Street = keyvalue3 == null ? "" : keyvalue3.keyValue;

                    wrap.Addresses.Add(wrapper);
                }
            }
            #endregion addresses

            #region ims
            if (data.ims?.Count > 0)
            {
                // The list is created only if it is still null, because the socials block below
                // appends to this same IMs list.
                if (wrap.IMs == null)
                {
                    wrap.IMs = new List<IMInfoWrapper>();
                }

                foreach (UltDataLibs.DataAnalysis.StructContactAddress ims in data.ims)
                {
                    TS.Foundation.Data.Contact.IMInfoWrapper wrapper = new TS.Foundation.Data.Contact.IMInfoWrapper();
                    // A marked, non-deleted IM gets its stripped name as the type and an empty
                    // label, then its service and username are read by the shared code after the
                    // if/else.
                    if (ims.label_name.Contains("_$!") && ims.is_deleted == 0 && ims.label_name.Contains("!$_"))
                    {
                        int tmpCount = ims.label_name.Length;
                        string name = ims.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        wrapper.Type = name.ToLower();
                        wrapper.Label = label;

                    }
                    else
                    {
                        // Custom or deleted IMs take type "Other" and keep their raw label. The
                        // service is lowercased on this path only and the entry is added here, so
                        // `continue` skips the shared lookup below, which keeps the service's
                        // original case.
                        wrapper.Type = "Other";
                        wrapper.Label = ims.label_name;
                        var keyvalue2 = ims.keys.FirstOrDefault(x => x.keyName == "service");
                        wrapper.Service = keyvalue2 == null ? "" : keyvalue2.keyValue.ToLower();

                        var keyvalue1 = ims.keys.FirstOrDefault(x => x.keyName == "username");
                        wrapper.User = keyvalue1 == null ? "" : keyvalue1.keyValue;

                        wrap.IMs.Add(wrapper);
                        continue;
                    }

                    // This is reached only for marked, non-deleted IMs, and the service is stored
                    // exactly as found.
                    var keyvalue = ims.keys.FirstOrDefault(x => x.keyName == "service");
                    wrapper.Service = keyvalue == null ? "" : keyvalue.keyValue;

                    var keyvalue0 = ims.keys.FirstOrDefault(x => x.keyName == "username");
                    wrapper.User = keyvalue0 == null ? "" : keyvalue0.keyValue;

                    wrap.IMs.Add(wrapper);
                }
            }
            #endregion

            #region socials
            if (data.socials?.Count > 0)
            {
                // Socials are appended after the IMs in the same list. The list is created only if
                // no IM block has made it yet.
                if (wrap.IMs == null)
                {
                    wrap.IMs = new List<IMInfoWrapper>();
                }

                foreach (UltDataLibs.DataAnalysis.StructContactAddress social in data.socials)
                {
                    TS.Foundation.Data.Contact.IMInfoWrapper wrapper = new TS.Foundation.Data.Contact.IMInfoWrapper();
                    if (social.label_name.Contains("_$!") && social.is_deleted == 0 && social.label_name.Contains("!$_"))
                    {
                        int tmpCount = social.label_name.Length;
                        string name = social.label_name.Substring(4, tmpCount - 8);
                        string label = "";

                        // A marked, non-deleted social gets its stripped name as the type and an
                        // empty label, then its service and username from the keys below.
                        wrapper.Type = name.ToLower();
                        wrapper.Label = label;
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = social.label_name;
                        // A deleted social has no usable keys. It is stored with an empty service
                        // and the deleted text as the user, and then skipped. A custom-labelled
                        // live social falls through to the key lookup with type "other".
                        if (social.is_deleted != 0)
                        {
                            wrapper.Service = "";
                            wrapper.User = social.deleteStr;
                            wrap.IMs.Add(wrapper);
                            continue;
                        }
                    }

                    // Reached by marked socials and by live custom ones. The service keeps its
                    // original case here.
                    var keyvalue = social.keys.FirstOrDefault(x => x.keyName == "service");
                    wrapper.Service = keyvalue == null ? "" : keyvalue.keyValue;

                    var keyvalue0 = social.keys.FirstOrDefault(x => x.keyName == "username");
                    wrapper.User = keyvalue0 == null ? "" : keyvalue0.keyValue;

                    wrap.IMs.Add(wrapper);
                }
            }
            #endregion
        }

        /// <summary>
        /// Maps the multi-value fields of an iCloud contact, where labels arrive as plain names
        /// rather than marked strings. Whether a name is one of the built-in types is decided by
        /// the IsSystemLabelType_* helpers. For some names, this method wraps them back into marked
        /// form itself.
        /// </summary>
        private void ConvertContactStructByiCloud(TS.Foundation.Data.Contact.ContactInfoWrapper wrap, UltDataLibs.DataAnalysis.StructContactData data)
        {
            #region emails
            if (data.emails?.Count > 0)
            {
                wrap.Emails = new List<TS.Foundation.Data.Contact.EmailInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem email in data.emails)
                {
                    TS.Foundation.Data.Contact.EmailInfoWrapper wrapper = new TS.Foundation.Data.Contact.EmailInfoWrapper();
                    // The raw label is used as the name without stripping. Comparisons are made on
                    // its lower-case form, so "School" and "school" are treated the same.
                    if (IsSystemLabelType_emails(email.label_name))
                    {
                        string name = email.label_name;
                        string label = "";

                        if (name.ToLower() == "school")
                        {
                            // A school email is stored as type "other" with the marked label
                            // "_$!<School>!$_". That is the same shape the device path keeps for
                            // school entries.
                            wrapper.Label = "_$!<School>!$_";
                            wrapper.Type = "other";
                            wrapper.Email = email.values;
                        }
                        else if (name.ToLower() == "icloud")
                        {
                            // An iCloud-labelled email has no typed slot, so it is kept as "other"
                            // with the label "ICR_iCloud".
                            wrapper.Type = "other";
                            wrapper.Label = "ICR_iCloud";
                            wrapper.Email = email.values;
                        }
                        else if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            // An empty name, "other" or "default" all collapse to type "other"
                            // with the marked "_$!<Other>!$_" label. Any other system name becomes
                            // the lower-case type with an empty label.
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                            wrapper.Email = email.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Email = email.values;
                        }
                    }
                    else
                    {
                        // Names the helper does not accept are kept verbatim as a custom "other"
                        // label.
                        wrapper.Type = "other";
                        wrapper.Label = email.label_name;
                        wrapper.Email = email.values;
                    }

                    wrap.Emails.Add(wrapper);
                }
            }
            #endregion emails

            #region phones
            if (data.phones?.Count > 0)
            {
                wrap.PhoneNumbers = new List<TS.Foundation.Data.Contact.PhoneNumberInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem phone in data.phones)
                {
                    TS.Foundation.Data.Contact.PhoneNumberInfoWrapper wrapper = new TS.Foundation.Data.Contact.PhoneNumberInfoWrapper();
                    if (IsSystemLabelType_phones(phone.label_name))
                    {
                        string name = phone.label_name;
                        string label = "";

                        if (name.ToLower() == "school")
                        {
                            // Phones mirror the email mapping: school and empty/other/default
                            // become "other" with a marked label. An "iphone" name becomes type
                            // "other" with the plain label "iPhone", and any other system name
                            // becomes the type.
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<School>!$_";
                            wrapper.Number = phone.values;
                        }
                        else if (name.ToLower() == "iphone")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "iPhone";
                            wrapper.Number = phone.values;
                        }
                        else if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                            wrapper.Number = phone.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Number = phone.values;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = phone.label_name;
                        wrapper.Number = phone.values;
                    }

                    wrap.PhoneNumbers.Add(wrapper);
                }
            }
            #endregion phones

            #region urls
            if (data.urls?.Count > 0)
            {
                wrap.Urls = new List<TS.Foundation.Data.Contact.UrlInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem url in data.urls)
                {
                    TS.Foundation.Data.Contact.UrlInfoWrapper wrapper = new TS.Foundation.Data.Contact.UrlInfoWrapper();
                    if (IsSystemLabelType_urls(url.label_name))
                    {
                        string name = url.label_name;
                        string label = "";

                        if (name.ToLower() == "school")
                        {
                            // School and homepage URLs are both rewritten to marked labels with
                            // type "other". For example, "homepage" becomes label
                            // "_$!<HomePage>!$_".
                            wrapper.Label = "_$!<School>!$_";
                            wrapper.Type = "other";
                            wrapper.Url = url.values;
                        }
                        else if (name.ToLower() == "homepage")
                        {
                            wrapper.Label = "_$!<HomePage>!$_";
                            wrapper.Type = "other";
                            wrapper.Url = url.values;
                        }
                        else if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                            wrapper.Url = url.values;
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                            wrapper.Url = url.values;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = url.label_name;
                        wrapper.Url = url.values;
                    }

                    wrap.Urls.Add(wrapper);
                }
            }
            #endregion 

            #region relatenames
            if (data.relatenames?.Count > 0)
            {
                wrap.Relateds = new List<RelatedInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem relate in data.relatenames)
                {
                    TS.Foundation.Data.Contact.RelatedInfoWrapper wrapper = new TS.Foundation.Data.Contact.RelatedInfoWrapper();
                    // Related names split three ways. Empty, "other" or "default" become the
                    // marked Other label. Any other system name keeps type "Other" and takes its
                    // label from GetContactRelateNameLabelInDevice. Names the helper rejects stay
                    // as raw custom labels.
                    if (IsSystemLabelType_relatenames(relate.label_name))
                    {
                        string name = relate.label_name;

                        if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                        }
                        else
                        {
                            wrapper.Type = "Other";
                            wrapper.Label = GetContactRelateNameLabelInDevice(name);
                        }

                        wrapper.Related = relate.values;
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = relate.label_name;
                        wrapper.Related = relate.values;
                    }

                    wrap.Relateds.Add(wrapper);
                }
            }
            #endregion

            #region dates
            if (data.dates?.Count > 0)
            {
                wrap.Dates = new List<DateInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactItem date in data.dates)
                {
                    TS.Foundation.Data.Contact.DateInfoWrapper wrapper = new TS.Foundation.Data.Contact.DateInfoWrapper();
                    if (IsSystemLabelType_dates(date.label_name))
                    {
                        string name = date.label_name;
                        string label = "";

                        // Empty, "other" and "default" date names get the marked Other label. Any
                        // other system name becomes the lower-case type with an empty label.
                        if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = date.label_name;
                    }

                    string ww = string.Empty;
                    // Dates use the same rule as the device path. A five-character value gets the
                    // year prefix only when restoring to a device, and " 20:00:00" is always
                    // appended.
                    if (date.values.Length == 5 && RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        ww = "1604-" + date.values + " 20:00:00";
                    }
                    else
                    {
                        ww = date.values + " 20:00:00";
                    }

                    wrapper.Date = ww;

                    wrap.Dates.Add(wrapper);
                }
            }
            #endregion dates

            #region addresses
            if (data.addresses?.Count > 0)
            {
                wrap.Addresses = new List<AddressInfoWrapper>();
                foreach (UltDataLibs.DataAnalysis.StructContactAddress address in data.addresses)
                {
                    TS.Foundation.Data.Contact.AddressInfoWrapper wrapper = new TS.Foundation.Data.Contact.AddressInfoWrapper();

                    // Unlike the device path, iCloud addresses have no deleted-entry branch. Every
                    // address is typed by its label and then filled from its keys.
                    if (IsSystemLabelType_addresses(address.label_name))
                    {
                        string name = address.label_name;
                        string label = "";

                        // School becomes type "other" with "_$!<School>!$_". Empty, "other" and
                        // "default" become "_$!<Other>!$_", and any other system name becomes the
                        // type.
                        if (name.ToLower() == "school")
                        {
                            wrapper.Label = "_$!<School>!$_";
                            wrapper.Type = "other";
                        }
                        else if (string.IsNullOrEmpty(name) || name.ToLower() == "other" || name.ToLower() == "default")
                        {
                            wrapper.Type = "other";
                            wrapper.Label = "_$!<Other>!$_";
                        }
                        else
                        {
                            wrapper.Type = name.ToLower();
                            wrapper.Label = label;
                        }
                    }
                    else
                    {
                        wrapper.Type = "other";
                        wrapper.Label = address.label_name;
                    }

                    // The key lookup matches the device path: a missing key gives "", and the
                    // sub-locality is joined to the city with a newline.
                    var keyvalue9 = address.keys.FirstOrDefault(x => x.keyName == "CountryCode");
                    wrapper.CountryCode = keyvalue9 == null ? "" : keyvalue9.keyValue;

                    var keyvalue8 = address.keys.FirstOrDefault(x => x.keyName == "ZIP");
                    wrapper.PostalCode = keyvalue8 == null ? "" : keyvalue8.keyValue;

                    var keyvalue7 = address.keys.FirstOrDefault(x => x.keyName == "Country");
                    wrapper.Country = keyvalue7 == null ? "" : keyvalue7.keyValue;

                    var keyvalue6 = address.keys.FirstOrDefault(x => x.keyName == "State");
                    wrapper.State = keyvalue6 == null ? "" : keyvalue6.keyValue;

                    var keyvalue5 = address.keys.FirstOrDefault(x => x.keyName == "City");
                    wrapper.City = keyvalue5 == null ? "" : keyvalue5.keyValue;

                    var keyvalue4 = address.keys.FirstOrDefault(x => x.keyName == "SubLocality");
                    wrapper.City = wrapper.City + (keyvalue4 == null ? "" : "\n" + keyvalue4.keyValue);

                    var keyvalue3 = address.keys.FirstOrDefault(x => x.keyName == "Street");
                    wrapper.Street = keyvalue3 == null ? "" : keyvalue3.keyValue;

                    wrap.Addresses.Add(wrapper);
                }
            }
            #endregion addresses

            #region ims
            if (data.ims?.Count > 0)
            {
                if (wrap.IMs == null)
                {
                    wrap.IMs = new List<IMInfoWrapper>();
                }

                foreach (UltDataLibs.DataAnalysis.StructContactAddress ims in data.ims)
                {
                    TS.Foundation.Data.Contact.IMInfoWrapper wrapper = new TS.Foundation.Data.Contact.IMInfoWrapper();
                    // iCloud IMs are not typed. Every entry gets type "Other" with its raw label,
                    // and the service is lowercased.
                    wrapper.Type = "Other";
                    wrapper.Label = ims.label_name;
                    var keyvalue1 = ims.keys.FirstOrDefault(x => x.keyName == "service");
                    wrapper.Service = keyvalue1 == null ? "" : keyvalue1.keyValue.ToLower();

                    var keyvalue0 = ims.keys.FirstOrDefault(x => x.keyName == "username");
                    wrapper.User = keyvalue0 == null ? "" : keyvalue0.keyValue;

                    wrap.IMs.Add(wrapper);
                }
            }
            #endregion

            #region socials
            if (data.socials?.Count > 0)
            {
                if (wrap.IMs == null)
                {
                    wrap.IMs = new List<IMInfoWrapper>();
                }

                foreach (UltDataLibs.DataAnalysis.StructContactAddress social in data.socials)
                {
                    TS.Foundation.Data.Contact.IMInfoWrapper wrapper = new TS.Foundation.Data.Contact.IMInfoWrapper();
                    // Socials are added to the same IMs list after the IMs, each with type "Other"
                    // and its raw label. Unlike the IM service, the social service keeps its
                    // original case.
                    wrapper.Type = "Other";
                    wrapper.Label = social.label_name;
                    var keyvalue1 = social.keys.FirstOrDefault(x => x.keyName == "service");
                    wrapper.Service = keyvalue1 == null ? "" : keyvalue1.keyValue;
                    var keyvalue0 = social.keys.FirstOrDefault(x => x.keyName == "username");
                    wrapper.User = keyvalue0 == null ? "" : keyvalue0.keyValue;

                    wrap.IMs.Add(wrapper);
                }
            }
            #endregion
        }
    }
}
