// Stand-in for the outside TS.Foundation library: the HTML exporter of recovered records. Writes plain
// HTML tables; rows (or fields, or lines) flagged as deleted are marked with class "deleted".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace TS.Foundation.Data.Contact
{
    public class ExportHtmlWrapper
    {
        /// <summary>One table: a header row, then the rows; deletedRows holds row indexes. 0 on success, -1 on failure.</summary>
        public int ExportMultiColumn(string htmlPath, string title, string subtitle, List<string> headers, List<List<string>> rows, List<int> deletedRows)
        {
            var html = Begin(title, subtitle);
            html.Append("<table><tr>");
            foreach (string header in headers)
            {
                html.Append("<th>").Append(Encode(header)).Append("</th>");
            }
            html.Append("</tr>\n");
            for (int i = 0; i < rows.Count; i++)
            {
                html.Append(deletedRows != null && deletedRows.Contains(i) ? "<tr class=\"deleted\">" : "<tr>");
                foreach (string cell in rows[i])
                {
                    html.Append("<td>").Append(Encode(cell)).Append("</td>");
                }
                html.Append("</tr>\n");
            }
            html.Append("</table>");
            return Save(htmlPath, html);
        }

        /// <summary>One block per contact, one line per field; delMasks[i][j] != 0 marks field j of contact i deleted.</summary>
        public int ExportContacts(string htmlPath, string title, string subtitle, List<List<string>> contacts, List<List<int>> delMasks)
        {
            return ExportBlocks(htmlPath, title, subtitle, contacts, delMasks);
        }

        /// <summary>One block per chat session, one line per message; chatFlags[i][j] != 0 marks message j deleted.</summary>
        public int ExportMessages(string htmlPath, string title, string subtitle, List<List<string>> chatSessions, List<List<int>> chatFlags)
        {
            return ExportBlocks(htmlPath, title, subtitle, chatSessions, chatFlags);
        }

        private static int ExportBlocks(string htmlPath, string title, string subtitle, List<List<string>> blocks, List<List<int>> flags)
        {
            var html = Begin(title, subtitle);
            for (int i = 0; i < blocks.Count; i++)
            {
                html.Append("<div class=\"block\">\n");
                for (int j = 0; j < blocks[i].Count; j++)
                {
                    bool deleted = flags != null && i < flags.Count && j < flags[i].Count && flags[i][j] != 0;
                    html.Append(deleted ? "<p class=\"deleted\">" : "<p>").Append(Encode(blocks[i][j])).Append("</p>\n");
                }
                html.Append("</div>\n");
            }
            return Save(htmlPath, html);
        }

        private static StringBuilder Begin(string title, string subtitle)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(Encode(title)).Append("</title>");
            html.Append("<style>.deleted{color:#d33}table{border-collapse:collapse}td,th{border:1px solid #ccc;padding:4px}</style></head><body>\n");
            html.Append("<h1>").Append(Encode(title)).Append("</h1>\n");
            if (!string.IsNullOrEmpty(subtitle))
            {
                html.Append("<h2>").Append(Encode(subtitle)).Append("</h2>\n");
            }
            return html;
        }

        private static int Save(string htmlPath, StringBuilder html)
        {
            try
            {
                html.Append("\n</body></html>\n");
                System.IO.File.WriteAllText(htmlPath, html.ToString(), Encoding.UTF8);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}

namespace TS.Foundation.Data.Contact
{
    /// <summary>Turns a contact field label such as "_$!&lt;Anniversary&gt;!$_" into its plain name.</summary>
    public class DateTypeConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string label = values != null && values.Length > 0 ? values[0]?.ToString() ?? string.Empty : string.Empty;
            if (label.StartsWith("_$!<") && label.EndsWith(">!$_"))
            {
                label = label.Substring(4, label.Length - 8);
            }
            return label;
        }
    }
}
