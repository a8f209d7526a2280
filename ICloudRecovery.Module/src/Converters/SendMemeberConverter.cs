/*
 * Builds the comma-separated participant line shown for a conversation. SendMemeberConverter
 * formats the members of an SMS ChatModel. IMSendMemeberConverter does the same for the members of
 * an instant-messaging ChatVM, falling back to the session's own name and id when it has no
 * members. Each participant appears as a name with the id or number in parentheses, or as
 * whichever of the two exists, or as a localized Unknown text.
 */
using AppService.Component;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.Converters
{
    public class SendMemeberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value must be a ChatModel with non-null Data, since model is
                // dereferenced without a check.
                ChatModel model = value as ChatModel;
                StringBuilder strValue = new StringBuilder();
                // Null members give the Unknown text below, but an empty list gives an empty
                // string because the loop appends nothing.
                if (model.Data.members != null)
                {
                    foreach (StructSMSMember member in model.Data.members)
                    {
                        // C# concatenation treats a null first or last as empty, and Trim drops
                        // the joining space when one part is missing, so first "A" with last null
                        // gives "A".
                        string full_name = (member.first + " " + member.last).Trim();
                        if (!string.IsNullOrWhiteSpace(full_name) && !string.IsNullOrWhiteSpace(member.phone_number))
                        {
                            strValue.Append(full_name + "(" + member.phone_number + ")");
                            strValue.Append(",");
                        }
                        else if (!string.IsNullOrWhiteSpace(full_name))
                        {
                            strValue.Append(full_name);
                            strValue.Append(",");
                        }
                        else if (!string.IsNullOrWhiteSpace(member.phone_number))
                        {
                            strValue.Append(member.phone_number);
                            strValue.Append(",");
                        }
                        else
                        {
                            strValue.Append(Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown"));
                            strValue.Append(",");
                        }
                    }

                    // Every entry ends with a comma, and TrimEnd removes the last one, along with
                    // any commas the final name or number itself ends with. Members ("A", "", "1")
                    // and ("", "", "") give "A(1)," followed by the Unknown text.
                    return strValue.ToString().TrimEnd(',');
                }
            }
            return Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class IMSendMemeberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                ViewModels.Manager.WeChat.ChatVM model = value as ViewModels.Manager.WeChat.ChatVM;
                StringBuilder strValue = new StringBuilder();
                // A null or empty member list skips the loop and describes the session itself from
                // Data.name and Data.id instead.
                if (model.Data.members?.Count > 0)
                {
                    foreach (StructSessionMember member in model.Data.members)
                    {
                        if (!string.IsNullOrWhiteSpace(member.strName) && !string.IsNullOrWhiteSpace(member.strId))
                        {
                            strValue.Append(member.strName + "(" + member.strId + ")");
                            strValue.Append(",");
                        }
                        else if (!string.IsNullOrWhiteSpace(member.strName))
                        {
                            strValue.Append(member.strName);
                            strValue.Append(",");
                        }
                        else if (!string.IsNullOrWhiteSpace(member.strId))
                        {
                            strValue.Append(member.strId);
                            strValue.Append(",");
                        }
                        else
                        {
                            // For Instagram sessions, a member with neither name nor id is shown
                            // by the session's Data.id rather than the Unknown text.
                            if (Enum.IMType.Instagram.Equals(model.ImType))
                            {
                                strValue.Append(model.Data.id);
                            }
                            else
                            {
                                strValue.Append(Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown"));
                            }
                            strValue.Append(",");
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(model.Data.name) && !string.IsNullOrWhiteSpace(model.Data.id))
                {
                    strValue.Append(model.Data.name + "(" + model.Data.id + ")");
                }
                else if (!string.IsNullOrWhiteSpace(model.Data.name))
                {
                    strValue.Append(model.Data.name);
                }
                else if (!string.IsNullOrWhiteSpace(model.Data.id))
                {
                    strValue.Append(model.Data.id);
                }
                else
                {
                    strValue.Append(Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown"));
                }
                // The single-value branches add no separator, so TrimEnd matters only after the
                // member loop, apart from stripping commas that a name or id ends with.
                return strValue.ToString().TrimEnd(',');
            }
            return Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
