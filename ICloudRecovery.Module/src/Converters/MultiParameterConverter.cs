/*
 * Packs all bound values, plus optional constants from the converter parameter, into one
 * dictionary so that a single binding can pass several named arguments. Bound values are keyed
 * "context1", "context2" and so on in binding order. The parameter then adds or overwrites
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace ICloudRecovery.Module.Converters
{
    public class MultiParameterConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targettype, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                // The parameter is cast, so a non-string parameter throws InvalidCastException.
                string para = (string)parameter;
                if (!String.IsNullOrEmpty(para) || values != null)
                {
                    Dictionary<string, object> contextDic = new Dictionary<string, object>();

                    int i = 1;

                    foreach (Object o in values)
                    {
                        // Keys start at 1, so three values give context1, context2 and context3.
                        contextDic.Add("context" + i, o);
                        i++;
                    }

                    if (!String.IsNullOrEmpty(para))
                    {
                        // Each run of characters between '|' separators is one entry of the form
                        // name:value:type. For example, "mode:3:i|flag:true:b|label:abc:s" gives
                        // mode = 3, flag = true and label = "abc".
                        MatchCollection col = Regex.Matches(para, "[^\\|]+");
                        foreach (Match m in col)
                        {
                            // Segments that do not fit name:value:type are skipped, and a value
                            // cannot contain ':'.
                            Match tm = Regex.Match(m.Value, @"(?<name>[^:]+):(?<val>[^:]+):(?<type>[^\|]+)");
                            if (tm.Success)
                            {
                                switch (tm.Groups["type"].Value)
                                {
                                    case "i":
                                        // Indexer assignment overwrites, so an entry named
                                        // context1 replaces the first bound value. int.Parse and
                                        // bool.Parse throw on text that does not parse.
                                        contextDic[tm.Groups["name"].Value] = int.Parse(tm.Groups["val"].Value);
                                        break;
                                    case "b":
                                        contextDic[tm.Groups["name"].Value] = bool.Parse(tm.Groups["val"].Value);
                                        break;
                                    default:
                                        contextDic[tm.Groups["name"].Value] = tm.Groups["val"].Value;
                                        break;
                                }
                            }
                        }
                    }

                    return contextDic;
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
