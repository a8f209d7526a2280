/*
 * Turns recovered iCloud data into export files: HTML tables, a CSV contact sheet, and one vCard
 * 3.0 file per contact. Every public method builds its text in the single static StringBuilder
 * through the private Add helpers. It then writes the text with File.WriteAllText and returns 0,
 * or swallows any exception and returns -1. The HTML helpers must run in document order:
 * AddBeginText, AddHeadText, AddBodyTitle, then each table's begin, rows and end, and finally
 * AddEndText. The CSV and vCard exports take parallel lists, where entry i of titles goes with
 * entry i of contactInfos.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ICloudRecovery.Module.Model.iCloud;

namespace ICloudRecovery.Module.Helper
{
    public static class HtmlHelper
    {
        #region html
        /// <summary>
        /// Shared buffer for every output format. Each public method clears it before building and
        /// again in its finally block, so text from a failed or finished export never leaks into
        /// the next one. Because it is static and has no lock, exports must run one at a time.
        /// </summary>
        private static StringBuilder _htmlStr = new StringBuilder();

        /// <summary>
        /// Opens the document. The matching &lt;/html&gt; and the &lt;/body&gt; come from
        /// AddEndText, and &lt;body&gt; itself is written by AddBodyTitle, so all three must run
        /// for well-formed output.
        /// </summary>
        private static void AddBeginText()
        {
            _htmlStr.AppendLine("<!DOCTYPE html>");
            _htmlStr.AppendLine("<html>");
        }
        /// <summary>
        /// Closes the &lt;body&gt; opened in AddBodyTitle and then &lt;html&gt;. The last tag is
        /// written with Append, so the file ends without a trailing newline.
        /// </summary>
        private static void AddEndText()
        {
            _htmlStr.AppendLine("</body>");
            _htmlStr.Append("</html>");
        }
        /// <summary>
        /// Writes the head with a UTF-8 meta tag, which matches the Encoding.UTF8 used when the
        /// file is saved. The title is HTML-encoded so characters such as &lt; or &amp; display
        /// literally. isContact picks the contact-card style set instead of the plain table style.
        /// </summary>
        private static void AddHeadText(string strTitle,
            bool isContact)
        {
            _htmlStr.AppendLine("<head>");
            _htmlStr.AppendLine(@"<meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8""/>");
            _htmlStr.AppendLine("<title>" + WebUtility.HtmlEncode(strTitle) + "</title>");
            if (isContact)
            {
                AddStyleTextEx();
            }
            else
            {
                AddStyleText();
            }
            _htmlStr.AppendLine("</head>");
        }
        /// <summary>
        /// Plain style set for the multi-column table export: a grey cell background with padding,
        /// and a red class that AddTD uses for highlighted cells.
        /// </summary>
        private static void AddStyleText()
        {
            _htmlStr.AppendLine("<style>");
            _htmlStr.AppendLine("body{ font-family:Arial, Helvetica, sans-serif;}");
            _htmlStr.AppendLine("td{padding:10px; background-color:#f7f7f7;}");
            _htmlStr.AppendLine("	.red{ color: red;}");
            _htmlStr.AppendLine("</style>");
        }
        /// <summary>
        /// Contact-card style set. Tables get a fixed 570px width, centred with auto margins, and
        /// header cells get a 30px font so the name from the second AddBeginTable overload stands
        /// out.
        /// </summary>
        private static void AddStyleTextEx()
        {
            _htmlStr.AppendLine("<style>");
            _htmlStr.AppendLine("body{ font-family:Arial, Helvetica, sans-serif;}");
            _htmlStr.AppendLine("table" + @"{font-family:Arial;font-size:14px;color:#4D4D4D; margin:30px auto; display:block; width:570px;}");
            _htmlStr.AppendLine("td{padding:10px; background-color:#f7f7f7;}" + @"th{ font-size:30px;}");
            _htmlStr.AppendLine("	.red{ color: red;}");
            _htmlStr.AppendLine("</style>");
        }

        /// <summary>
        /// Opens &lt;body&gt; and writes the HTML-encoded title and subtitle as centred paragraphs.
        /// The break-all word styles let long unbroken strings wrap instead of widening the page.
        /// </summary>
        private static void AddBodyTitle(string strTitle, string strSubTitle)
        {
            _htmlStr.AppendLine("<body>");
            _htmlStr.AppendLine(@"<p align=""center"" style=""word-break:break-all;word-wrap:break-word""><font style=""font-size:40px;font-family:Arial;color:#4D4D4D;"">" + WebUtility.HtmlEncode(strTitle) + "</font></p>");
            _htmlStr.AppendLine(@"<p align=""center"" style=""word-break:break-all;word-wrap:break-word""><font style=""font-size:20px;font-family:Arial;color:#4D4D4D;"">" + WebUtility.HtmlEncode(strSubTitle) + "</font></p>");
        }

        /// <summary>
        /// Starts a table with a grey header row holding one 140px-wide cell per title. The caller
        /// then adds rows with AddData, whose cell counts should match, and closes the table with
        /// AddEndTable.
        /// </summary>
        private static void AddBeginTable(List<string> titles)
        {
            _htmlStr.AppendLine(@"<table align=""center"" border=""0"" cellspacing=""4"" cellpadding=""0"" style="" font-family:Arial;word-break:break-all;word-wrap:break-word;font-size:14px;color:#4D4D4D;"">");
            _htmlStr.AppendLine(@"<tr bgcolor=""#e5e5e5"">");
            for (int i = 0; i < titles.Count; i++)
            {
                _htmlStr.AppendLine(@"<th width=""140""  style=""padding:10px;"">" + WebUtility.HtmlEncode(titles[i]) + "</th>");
            }
            _htmlStr.AppendLine(@"</tr>");
        }
        /// <summary>
        /// Starts a contact-card table whose header row shows a 160x160 picture next to the name.
        /// The image src is the relative path Image/ plus the given name, so a browser resolves it
        /// against the folder that holds the saved HTML file. The path is HTML-encoded so a quote
        /// in it cannot end the attribute early.
        /// </summary>
        private static void AddBeginTable(string imagePath,
            string strName)
        {
            _htmlStr.AppendLine(@"<table  border=""0"" cellspacing=""4"" cellpadding=""0"">");
            _htmlStr.AppendLine(@"<tr bgcolor=""#e5e5e5"">");
            _htmlStr.AppendLine(@"<th width=""160"" height=""100""><img src=""Image/" + WebUtility.HtmlEncode(imagePath) + @""" width=""160"" height=""160"" align=""middle""></th>" + "\n");
            _htmlStr.AppendLine(@"<th width=""400"" >" + WebUtility.HtmlEncode(strName) + @"</th>" + "\n");
            _htmlStr.AppendLine(@"</tr>");
        }
        /// <summary>
        /// Closes the table opened by either AddBeginTable overload; it must come before the next
        /// table begins or before AddEndText.
        /// </summary>
        private static void AddEndTable()
        {
            _htmlStr.AppendLine(@"</table>");
        }
        /// <summary>
        /// Writes one table row with one cell per string, in list order. An empty list gives an
        /// empty &lt;tr&gt;&lt;/tr&gt;.
        /// </summary>
        private static void AddData(List<string> datas,
            bool bDelete)
        {
            _htmlStr.AppendLine(@"<tr>");
            for (int i = 0; i < datas.Count; i++)
            {
                AddTD(datas[i], bDelete);
            }
            _htmlStr.AppendLine(@"</tr>");
        }

        /// <summary>
        /// Writes a two-cell row, with Item1 in the first cell and Item2 in the second.
        /// </summary>
        private static void AddData(Tuple<string, string> data,
            bool bDelete)
        {
            _htmlStr.AppendLine(@"<tr>");
            AddTD(data.Item1, bDelete);
            AddTD(data.Item2, bDelete);
            _htmlStr.AppendLine(@"</tr>");
        }

        /// <summary>
        /// Writes one HTML-encoded cell. When bDelete is true, the text is wrapped in a span with
        /// the red class defined in both style sets. A null value ends up as an empty cell.
        /// </summary>
        private static void AddTD(string str,
            bool bDelete)
        {
            _htmlStr.AppendLine(
                (bDelete ? @"<td><span class=""red"">" : @"<td>") +
                WebUtility.HtmlEncode(str) +
                (bDelete ? @"</span></td>" : @"</td>"));

        }
       
        /// <summary>
        /// Builds one contact-card table per entry of titles: Item1 is an image path passed through
        /// ICR_PathHelper.GetFileName, and Item2 is the name shown beside it. Each table is
        /// followed by the rows of datas at the same index. datas must have at least as many
        /// entries as titles; otherwise the index throws and, like any other failure, the method
        /// returns -1 without writing the file.
        /// </summary>
        public static int Save(string filePath,
            string strTitle,
            string strSubTitle,
            List<Tuple<string, string>> titles,
            List<List<Tuple<string, string>>> datas)
        {
            try
            {
                // Start from an empty buffer so the file holds only this document.
                _htmlStr.Clear();
                AddBeginText();
                AddHeadText(strTitle, true);
                AddBodyTitle(strTitle, strSubTitle);
                for (int i = 0; i < titles.Count; i++)
                {
                    AddBeginTable(ICR_PathHelper.GetFileName(titles[i].Item1), titles[i].Item2);
                    foreach (Tuple<string, string> str in datas[i])
                    {
                        AddData(str, false);
                    }
                    AddEndTable();
                }
                AddEndText();
                // The file is written only after the whole document is built, so an exception in
                // any helper leaves no new file. With Encoding.UTF8, File.WriteAllText also emits
                // a byte order mark.
                File.WriteAllText(filePath, _htmlStr.ToString(), Encoding.UTF8);
                return 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and failure alike, so the static buffer does not keep the
                // document's text until the next export.
                _htmlStr.Clear();
            }
            return -1;
        }
        /// <summary>
        /// Builds a single table with the plain style set: a header row from titles, then one row
        /// per inner list of datas. Returns 0 once the file is written, or -1 on any exception,
        /// which is discarded.
        /// </summary>
        public static int Save(string filePath,
            string strTitle,
            string strSubTitle,
            List<string> titles,
            List<List<string>> datas)
        {
            try
            {
                _htmlStr.Clear();
                AddBeginText();
                AddHeadText(strTitle, false);
                AddBodyTitle(strTitle, strSubTitle);
                AddBeginTable(titles);
                foreach (List<string> data in datas)
                {
                    AddData(data, false);
                }
                AddEndTable();
                AddEndText();
                File.WriteAllText(filePath, _htmlStr.ToString(), Encoding.UTF8);
                return 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                _htmlStr.Clear();
            }
            return -1;
        }
        /// <summary>
        /// Writes contacts to a CSV file whose columns follow a fixed naming scheme, such as Name,
        /// Given Name, and Phone 1 - Type. attrMaxLengths, indexed by Catgory values, sets how many
        /// numbered column groups each repeated field gets. Each count must be at least the longest
        /// matching list of any contact: setting a cell whose column does not exist throws, and the
        /// export then returns -1. The DataTable only holds the grid of cells; the file text is
        /// assembled by hand afterwards.
        /// </summary>
        public static int SaveToCSV(string filePath,
            List<string> titles,
            int[] attrMaxLengths,
            List<ContactBase> contactInfos)
        {
            try
            {
                _htmlStr.Clear();

                DataTable dt = new DataTable();
                dt.Columns.Add("Name");
                dt.Columns.Add("Given Name");
                dt.Columns.Add("Additional Name");
                dt.Columns.Add("Family Name");
                dt.Columns.Add("Given Name Yomi");
                dt.Columns.Add("Additional Name Yomi");
                dt.Columns.Add("Family Name Yomi");
                dt.Columns.Add("Name Prefix");
                dt.Columns.Add("Name Suffix");
                dt.Columns.Add("Nickname");
                dt.Columns.Add("Group Membership");
                dt.Columns.Add("Organization 1 - Name");
                dt.Columns.Add("Organization 1 - Title");
                dt.Columns.Add("Organization 1 - Department");
                // One Type/Value pair per phone slot. For example, attrMaxLengths[PHONE] = 2 adds
                // Phone 1 - Type, Phone 1 - Value, Phone 2 - Type and Phone 2 - Value; a value of
                // 0 adds none.
                for (int i = 0; i < attrMaxLengths[(int)Catgory.PHONE]; i++)
                {
                    dt.Columns.Add(string.Format("Phone {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("Phone {0} - Value", i + 1));
                }
                for (int i = 0; i < attrMaxLengths[(int)Catgory.EMAIL]; i++)
                {
                    dt.Columns.Add(string.Format("E-mail {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("E-mail {0} - Value", i + 1));
                }
                for (int i = 0; i < attrMaxLengths[(int)Catgory.URL]; i++)
                {
                    dt.Columns.Add(string.Format("Website {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("Website {0} - Value", i + 1));
                }
                // Each address slot takes six columns, so three address slots add eighteen
                // columns.
                for (int i = 0; i < attrMaxLengths[(int)Catgory.ADR]; i++)
                {
                    dt.Columns.Add(string.Format("Address {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("Address {0} - Street", i + 1));
                    dt.Columns.Add(string.Format("Address {0} - City", i + 1));
                    dt.Columns.Add(string.Format("Address {0} - Region", i + 1));
                    dt.Columns.Add(string.Format("Address {0} - Postal Code", i + 1));
                    dt.Columns.Add(string.Format("Address {0} - Country", i + 1));
                }
                // Birthday is a single fixed column placed between the address and event groups,
                // so moving this line changes the column order of the file.
                dt.Columns.Add("Birthday");
                for (int i = 0; i < attrMaxLengths[(int)Catgory.ANNIVERSARY]; i++)
                {
                    dt.Columns.Add(string.Format("Event {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("Event {0} - Value", i + 1));
                }
                for (int i = 0; i < attrMaxLengths[(int)Catgory.RELATED]; i++)
                {
                    dt.Columns.Add(string.Format("Relation {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("Relation {0} - Value", i + 1));
                }
                // Each IM slot has three columns; the Lable column is filled with a copy of the
                // type cell further down.
                for (int i = 0; i < attrMaxLengths[(int)Catgory.IMPP]; i++)
                {
                    dt.Columns.Add(string.Format("IM {0} - Type", i + 1));
                    dt.Columns.Add(string.Format("IM {0} - Lable", i + 1));
                    dt.Columns.Add(string.Format("IM {0} - Value", i + 1));
                }
                dt.Columns.Add("Notes");
                // Rows are driven by titles.Count, and contactInfos is read at the same index, so
                // it needs at least that many entries. titles[idx] becomes the Name cell.
                for (int idx = 0; idx < titles.Count; idx++)
                {
                    ContactBase info = contactInfos[idx];
                    DataRow row = dt.NewRow();
                    // The row joins the table before its cells are set; the later assignments
                    // still apply because they go to the same row object.
                    dt.Rows.Add(row);
                    row[0] = WriteCellToCSV(titles[idx]);
                    row[1] = WriteCellToCSV(info.FirstName);
                    row[2] = WriteCellToCSV(info.MiddleName);
                    row[3] = WriteCellToCSV(info.LastName);
                    row[4] = WriteCellToCSV(info.PhoneticFirstName);
                    // Additional Name Yomi is always left empty; only the first and last phonetic
                    // names are exported.
                    row[5] = string.Empty;
                    row[6] = WriteCellToCSV(info.PhoneticLastName);
                    row[7] = WriteCellToCSV(info.Prefix);
                    row[8] = WriteCellToCSV(info.Suffix);
                    row[9] = WriteCellToCSV(info.NickName);
                    // Every contact is put in the same group. The value is written without
                    // WriteCellToCSV, since it contains no comma or quote.
                    row[10] = "* My Contacts";//Fixed string
                    row[11] = WriteCellToCSV(info.CompanyName);
                    row[12] = WriteCellToCSV(info.JobTitle);
                    row[13] = WriteCellToCSV(info.Department);
                    // For each repeated field, the list position picks the numbered columns: the
                    // phone at index 0 fills Phone 1 - Type and Phone 1 - Value. Labels are
                    // lower-cased, and a null label gives an empty cell because WriteCellToCSV
                    // returns empty for null.
                    if (info.Phones != null)
                    {
                        for (int i = 0; i < info.Phones.Count; i++)
                        {
                            row[string.Format("Phone {0} - Type", (i + 1))] =WriteCellToCSV(info.Phones[i].Label?.ToLowerInvariant());
                            row[string.Format("Phone {0} - Value", (i + 1))] = WriteCellToCSV(info.Phones[i].Field);
                        }
                    }
                    if (info.EmailAddresses != null)
                    {
                        for (int i = 0; i < info.EmailAddresses.Count; i++)
                        {
                            row[string.Format("E-mail {0} - Type", (i + 1))] = WriteCellToCSV(info.EmailAddresses[i].Label?.ToLowerInvariant());
                            row[string.Format("E-mail {0} - Value", (i + 1))] = WriteCellToCSV(info.EmailAddresses[i].Field);
                        }

                    }
                    if (info.Urls != null)
                    {
                        for (int i = 0; i < info.Urls.Count; i++)
                        {
                            row[string.Format("Website {0} - Type", (i + 1))] = WriteCellToCSV(info.Urls[i].Label?.ToLowerInvariant());
                            row[string.Format("Website {0} - Value", (i + 1))] = WriteCellToCSV(info.Urls[i].Field);
                        }
                    }
                    if (info.StreetAddresses != null)
                    {
                        for (int i = 0; i < info.StreetAddresses.Count; i++)
                        {
                            row[string.Format("Address {0} - Type", (i + 1))] = WriteCellToCSV(info.StreetAddresses[i].Label?.ToLowerInvariant());
                            // Only the first StreetItem of each address is exported. An address
                            // with no items keeps its Type cell but leaves its five part columns
                            // empty.
                            if (info.StreetAddresses[i].Field != null
                                && info.StreetAddresses[i].Field.Count > 0
                                && info.StreetAddresses[i].Field[0] != null)
                            {
                                StreetItem item = info.StreetAddresses[i].Field[0];
                                row[string.Format("Address {0} - Street", (i + 1))] = WriteCellToCSV(item.Street);
                                row[string.Format("Address {0} - City", (i + 1))] = WriteCellToCSV(item.City);
                                row[string.Format("Address {0} - Region", (i + 1))] = WriteCellToCSV(item.State);
                                row[string.Format("Address {0} - Postal Code", (i + 1))] = WriteCellToCSV(item.PostalCode);
                                row[string.Format("Address {0} - Country", (i + 1))] = WriteCellToCSV(item.Country);
                            }
                        }
                    }
                    //Write the birthday, the format should be yyyy-MM-dd because of opening csv with excel
                    if (!string.IsNullOrEmpty(info.Birthday))
                    {
                        // Only the first ten characters are kept and checked against the
                        // year-month-day pattern, so "1990-05-17T00:00:00" becomes "1990-05-17". A
                        // five-character "05-17" is kept as month-day. Any other length or shape
                        // leaves the cell empty.
                        if (info.Birthday.Length >= 10)
                        {
                            string birthday = info.Birthday.Substring(0, 10);
                            if (Regex.IsMatch(birthday, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                row["Birthday"] = WriteCellToCSV(birthday);
                            }
                        }
                        else if (info.Birthday.Length == 5)
                        {
                            string birthday = info.Birthday.Substring(0, 5);
                            if (Regex.IsMatch(birthday, "[0-9]{2}-[0-9]{2}"))
                            {
                                row["Birthday"] =WriteCellToCSV(birthday);
                            }
                        }
                    }
                    if (info.Dates != null)
                    {
                        for (int i = 0;
                            i < info.Dates.Count;
                            i++)
                        {
                            row[string.Format("Event {0} - Type", (i + 1))] =
                                WriteCellToCSV(info.Dates[i].Label?.ToLowerInvariant());
                            // An empty date still keeps its Type cell; only the Value is skipped.
                            if (string.IsNullOrEmpty(info.Dates[i].Field)) continue;
                            //warn: The csv column width of iCloud is string length limited 
                            //e.g. can write 06-26 or 1923-06-26, but not 1923-06-26 20:00:00
                            string date = info.Dates[i].Field.Replace(" 20:00:00", "");
                            // The length test uses the text with " 20:00:00" removed, but the
                            // value is cut from the original field. For "1923-06-26 20:00:00", the
                            // trimmed text is ten long and the first ten characters, "1923-06-26",
                            // are kept. For "06-26 20:00:00", the trimmed length is five and
                            // "06-26" is kept.
                            if (date.Length >= 10)
                            {
                                date = info.Dates[i].Field.Substring(0, 10);
                                if (Regex.IsMatch(date, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                                {
                                    row[string.Format("Event {0} - Value", (i + 1))] = WriteCellToCSV(date);
                                }
                            }
                            else if (date.Length == 5)
                            {
                                date = info.Dates[i].Field.Substring(0, 5);
                                if (Regex.IsMatch(date, "[0-9]{2}-[0-9]{2}"))
                                {
                                    row[string.Format("Event {0} - Value", (i + 1))] = WriteCellToCSV(date);
                                }
                            }

                        }
                    }
                    if (info.RelatedNames != null)
                    {
                        for (int i = 0; i < info.RelatedNames.Count; i++)
                        {
                            row[string.Format("Relation {0} - Type", (i + 1))] =WriteCellToCSV(info.RelatedNames[i].Label?.ToLowerInvariant());
                            row[string.Format("Relation {0} - Value", (i + 1))] = WriteCellToCSV(info.RelatedNames[i].Field);

                        }
                    }
                    if (info.IMs != null)
                    {
                        for (int i = 0; i < info.IMs.Count; i++)
                        {
                            row[string.Format("IM {0} - Type", (i + 1))] = WriteCellToCSV(info.IMs[i].Label?.ToLowerInvariant());
                            // The Lable cell gets the same already-escaped text as the Type cell,
                            // so both columns show the lower-cased label.
                            row[string.Format("IM {0} - Lable", (i + 1))] = row[string.Format("IM {0} - Type", (i + 1))];
                            // The Value stays empty unless the first IM item has a user name.
                            if (info.IMs[i].Field != null
                                && info.IMs[i].Field.Count > 0
                                && !string.IsNullOrEmpty(info.IMs[i].Field[0].UserName))
                            {
                                row[string.Format("IM {0} - Value", (i + 1))] = WriteCellToCSV(info.IMs[i].Field[0].UserName);
                            }
                        }
                    }
                    if (info.Profiles != null)
                    {
                        // IM columns are sized from the IMPP count, so profiles are written into
                        // the slots after the last IM, one slot per profile; with no IMs and one
                        // profile this is column "IM 1".
                        int last = info.IMs != null ? info.IMs.Count : 0;
                        // Profile i lands in IM slot last + i + 1. With two IMs, the first profile
                        // fills IM 3 - Type, IM 3 - Lable and IM 3 - Value, and its Value holds
                        // the profile's User.
                        for (int i = 0; i < info.Profiles.Count; i++)
                        {
                            row[string.Format("IM {0} - Type", (last + i + 1))] =WriteCellToCSV(info.Profiles[i].Label?.ToLowerInvariant());
                            row[string.Format("IM {0} - Lable", (last + i + 1))] = row[string.Format("IM {0} - Type", (last + i + 1))];
                            row[string.Format("IM {0} - Value", (last + i + 1))] = WriteCellToCSV(info.Profiles[i].User);
                        }
                    }
                    // Notes go through WriteCellToCSV, so a note with line breaks is quoted and
                    // stays in one cell.
                    row["Notes"] = WriteCellToCSV(info.Notes);
                }

                // The header line lists the column names in creation order, each followed by a
                // comma, so the line ends with a comma. The names are written without escaping.
                foreach (DataColumn dc in dt.Columns)
                {
                    _htmlStr.Append(dc.ColumnName);
                    _htmlStr.Append(",");
                }
                _htmlStr.AppendLine();
                //Then write every cell to memory
                foreach (DataRow row in dt.Rows)
                {
                    // Cells are written by index in column order. Cells that were never set hold
                    // DBNull, whose text is empty, so every row has the same number of commas as
                    // the header.
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        _htmlStr.Append(row[i]);
                        _htmlStr.Append(",");
                    }
                    _htmlStr.AppendLine();
                }
                // Written with Encoding.UTF8, so the file starts with a byte order mark.
                File.WriteAllText(filePath, _htmlStr.ToString(), Encoding.UTF8);
                return 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                _htmlStr.Clear();
            }
            return -1;
        }

        /// <summary>
        /// Escapes one value by CSV quoting rules. Null or empty gives an empty cell. A value with
        /// a double quote has each quote doubled and is wrapped in quotes, so He said "hi" becomes
        /// "He said ""hi""". A value with a comma or a line feed is wrapped without other change,
        /// and anything else is returned as is. The quote branch comes first because it also covers
        /// commas and line feeds in the same value.
        /// </summary>
        private static string WriteCellToCSV(string src)
        {
            //double quotes will be replaced with two double quotes
            if (string.IsNullOrEmpty(src))
            {
                return string.Empty;
            }
            if (src.Contains("\""))
            {
                return "\"" + src.Replace("\"", "\"\"") + "\"";
            }
            else if (src.Contains(",")
                || src.Contains("\n"))
            {
                return "\"" + src + "\"";
            }
            return src;
        }

        /// <summary>
        /// Writes one vCard 3.0 file per contact into a ContactsVcf folder under rootDir, creating
        /// the folder if it is missing. titles[idx].Item1 is an optional photo path, and Item2 is
        /// the display name used for FN and the file name. Files are written one by one, so a
        /// failure partway through, such as an unreadable photo, returns -1 and leaves the cards
        /// already written in place.
        /// </summary>
        public static int SaveToVCF(string rootDir,
            List<Tuple<string, string>> titles,
            List<ContactBase> contactInfos)
        {
            try
            {
                rootDir = Path.Combine(rootDir, "ContactsVcf");
                if (!Directory.Exists(rootDir))
                {
                    Directory.CreateDirectory(rootDir);
                }
                for (int idx = 0; idx < titles.Count; idx++)
                {
                    // Each card starts from an empty buffer, since the buffer is reused across
                    // loop iterations.
                    _htmlStr.Clear();
                    ContactBase info = contactInfos[idx];
                    string nickName = titles[idx].Item2;
                    if (string.IsNullOrEmpty(nickName))
                    {
                        //since vcf file use nickname as file name, and it cannot be empty
                        //so we use the first valid of phone, email, or fixed string
                        nickName = info.Phones?.Where(p => !string.IsNullOrEmpty(p.Field)).FirstOrDefault()?.Field;
                        if (string.IsNullOrEmpty(nickName))
                        {
                            nickName = info.EmailAddresses?.Where(p => !string.IsNullOrEmpty(p.Field)).FirstOrDefault()?.Field;
                        }
                        if (string.IsNullOrEmpty(nickName))
                        {
                            // The last fallback is a text fetched by key through LanSer.GetString.
                            nickName = AppService.Component.Components.LanSer.GetString("ICR_ListView_CallHistory_NoName");
                        }
                    }

                    #region head

                    // The FN line takes nickName as it stands, with no escaping.
                    _htmlStr.AppendLine("BEGIN:VCARD");
                    _htmlStr.AppendLine("VERSION:3.0");
                    _htmlStr.Append("FN:");
                    _htmlStr.AppendLine(nickName);
                    // N holds five semicolon-separated components in the order
                    // family;given;additional;prefix;suffix, with empty slots kept. A contact with
                    // only the first name Ann gives N:;Ann;;;.
                    _htmlStr.Append("N:");
                    if (!string.IsNullOrEmpty(info.LastName))
                    {
                        _htmlStr.Append(info.LastName);
                    }
                    _htmlStr.Append(";");
                    if (!string.IsNullOrEmpty(info.FirstName))
                    {
                        _htmlStr.Append(info.FirstName);
                    }
                    _htmlStr.Append(";");
                    if (!string.IsNullOrEmpty(info.MiddleName))
                    {
                        _htmlStr.Append(info.MiddleName);
                    }
                    _htmlStr.Append(";");
                    if (!string.IsNullOrEmpty(info.Prefix))
                    {
                        _htmlStr.Append(info.Prefix);
                    }
                    _htmlStr.Append(";");
                    if (!string.IsNullOrEmpty(info.Suffix))
                    {
                        _htmlStr.Append(info.Suffix);
                    }
                    _htmlStr.Append("\r\n");
                    // NICKNAME is written only when the contact has its own nickname; it is
                    // separate from the FN fallback chain above.
                    if (!string.IsNullOrEmpty(info.NickName))
                    {
                        _htmlStr.Append("NICKNAME:");
                        _htmlStr.AppendLine(info.NickName);
                    }
                    // Uses the same date rules as the CSV, except that a five-character month-day
                    // is given the year 1604: "05-17" becomes BDAY;VALUE=DATE:1604-05-17. A
                    // birthday that fits neither pattern still writes the BDAY line, with an empty
                    // value.
                    if (!string.IsNullOrEmpty(info.Birthday))
                    {
                        _htmlStr.Append("BDAY;VALUE=DATE:");
                        if (info.Birthday.Length >= 10)
                        {
                            string birthday = info.Birthday.Substring(0, 10);
                            if (Regex.IsMatch(birthday, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                _htmlStr.Append(birthday);
                            }
                        }
                        else if (info.Birthday.Length == 5)
                        {
                            string birthday = info.Birthday.Substring(0, 5);
                            if (Regex.IsMatch(birthday, "[0-9]{2}-[0-9]{2}"))
                            {
                                _htmlStr.Append("1604-" + birthday);
                            }
                        }
                        _htmlStr.Append("\r\n");
                    }
                    // ORG is written when either company or department exists, as
                    // company;department, so a department alone gives ORG:;Sales.
                    if (!string.IsNullOrEmpty(info.CompanyName)
                        || !string.IsNullOrEmpty(info.Department))
                    {
                        _htmlStr.Append("ORG:");
                        if (!string.IsNullOrEmpty(info.CompanyName))
                        {
                            _htmlStr.Append(info.CompanyName);
                        }
                        _htmlStr.Append(";");
                        if (!string.IsNullOrEmpty(info.Department))
                        {
                            _htmlStr.Append(info.Department);
                        }
                        _htmlStr.Append("\r\n");
                    }
                    if (!string.IsNullOrEmpty(info.JobTitle))
                    {
                        _htmlStr.Append("TITLE:");
                        _htmlStr.AppendLine(info.JobTitle);
                    }
                    // Backslashes are doubled before line feeds become the two characters \n. In
                    // the other order, the backslash of each new escape would be doubled too, and
                    // a stored line break would come out as \\n.
                    if (!string.IsNullOrEmpty(info.Notes))
                    {
                        _htmlStr.Append("NOTE:");
                        _htmlStr.AppendLine(info.Notes.Replace("\\", "\\\\")
                            .Replace("\n", "\\n"));
                    }
                    #endregion

                    #region phone

                    // Each phone gives TEL; followed by an optional lower-cased TYPE parameter:
                    // label "MOBILE" with number 555 gives TEL;TYPE=mobile:555, and no label gives
                    // TEL;:555.
                    if (info.Phones != null)
                    {
                        for (int i = 0; i < info.Phones.Count; i++)
                        {
                            _htmlStr.Append("TEL;");
                            if (!string.IsNullOrEmpty(info.Phones[i].Label))
                            {
                                _htmlStr.Append("TYPE=");
                                _htmlStr.Append(info.Phones[i].Label.ToLowerInvariant());
                            }
                            _htmlStr.Append(":");
                            if (!string.IsNullOrEmpty(info.Phones[i].Field))
                            {
                                _htmlStr.Append(info.Phones[i].Field);
                            }
                            _htmlStr.Append("\r\n");
                        }
                    }

                    #endregion

                    // Emails and web addresses below follow the phone pattern, using the EMAIL and
                    // URL property names.
                    if (info.EmailAddresses != null)
                    {
                        for (int i = 0; i < info.EmailAddresses.Count; i++)
                        {
                            _htmlStr.Append("EMAIL;");
                            if (!string.IsNullOrEmpty(info.EmailAddresses[i].Label))
                            {
                                _htmlStr.Append("TYPE=");
                                _htmlStr.Append(info.EmailAddresses[i].Label.ToLowerInvariant());
                            }
                            _htmlStr.Append(":");
                            if (!string.IsNullOrEmpty(info.EmailAddresses[i].Field))
                            {
                                _htmlStr.Append(info.EmailAddresses[i].Field);
                            }
                            _htmlStr.Append("\r\n");
                        }
                    }
                    if (info.Urls != null)
                    {
                        for (int i = 0; i < info.Urls.Count; i++)
                        {
                            _htmlStr.Append("URL;");
                            if (!string.IsNullOrEmpty(info.Urls[i].Label))
                            {
                                _htmlStr.Append("TYPE=");
                                _htmlStr.Append(info.Urls[i].Label.ToLowerInvariant());
                            }
                            _htmlStr.Append(":");
                            if (!string.IsNullOrEmpty(info.Urls[i].Field))
                            {
                                _htmlStr.Append(info.Urls[i].Field);
                            }
                            _htmlStr.Append("\r\n");
                        }
                    }
                    // count numbers the itemN groups across IMs, addresses, dates and related
                    // names, in that order, so the extra lines of one entry share its prefix. With
                    // one IM and two addresses, the groups are item1, item2 and item3. Dates and
                    // related names write the prefix in upper case as ITEMn.
                    int count = 0;//Since item1 ~ item 5 must exist when IM print, so we save count for print order.

                    #region Profiles

                    // Each IM takes a new group number even when it has no items. The line is
                    // itemN.IMPP;X-SERVICE-TYPE=, then the label and a colon when a label exists,
                    // then the lower-cased service and a colon, then the user name. Label "Skype",
                    // service "SKYPE" and user "ann" give
                    // item1.IMPP;X-SERVICE-TYPE=Skype:skype:ann.
                    if (info.IMs!=null)
                    {
                        for (int i = 0;
                            i < info.IMs.Count;
                            i++)
                        {
                            count++;
                            _htmlStr.Append(string.Format("item{0}.", count));
                            _htmlStr.Append("IMPP;X-SERVICE-TYPE=");
                            if (!string.IsNullOrEmpty(info.IMs[i].Label))
                            {
                                _htmlStr.Append(info.IMs[i].Label);
                                _htmlStr.Append(":");
                            }
                            if (info.IMs[i].Field != null
                                && info.IMs[i].Field.Count > 0
                                && info.IMs[i].Field[0] != null)
                            {
                                IMItem item = info.IMs[i].Field[0];
                                if (!string.IsNullOrEmpty(item.IMService))
                                {
                                    _htmlStr.Append(item.IMService.ToLowerInvariant());
                                    _htmlStr.Append(":");
                                }
                                if (!string.IsNullOrEmpty(item.UserName))
                                {
                                    _htmlStr.Append(item.UserName);
                                }
                                // After the IMPP line, a second line with the same group follows.
                                // It holds X-ABLabel: with no value when a service is set, and
                                // only the group prefix when no service is set.
                                _htmlStr.Append("\r\n");
                                _htmlStr.Append(string.Format("item{0}.", count));
                                if (!string.IsNullOrEmpty(item.IMService))
                                {
                                    _htmlStr.Append("X-ABLabel:");
                                }
                                _htmlStr.Append("\r\n");
                            }
                            else
                            {
                                // An IM with no items ends its IMPP line right after the
                                // service-type text.
                                _htmlStr.Append("\r\n");
                            }
                        }
                    }

                    #endregion

                    #region Street Addresses

                    // Each address takes the next group number and an ADR line whose value starts
                    // with ":;;", the empty post-office-box and extended-address parts. AddAddress
                    // then adds street;city;region;postal code;country, which completes the seven
                    // ADR parts.
                    if (info.StreetAddresses != null)
                    {
                        for (int i = 0;
                            i < info.StreetAddresses.Count;
                            i++)
                        {
                            count++;
                            _htmlStr.Append(string.Format("item{0}.ADR", count));
                            // Only the first StreetItem is used. FirstOrDefault gives null for an
                            // empty list, and AddAddress then writes nothing after ":;;".
                            StreetItem item = info.StreetAddresses[i].Field?.FirstOrDefault();
                            if (!string.IsNullOrEmpty(info.StreetAddresses[i].Label))
                            {
                                //write label in a new line
                                if (info.StreetAddresses[i].Label.Equals("other",
                                    StringComparison.OrdinalIgnoreCase))
                                {
                                    // The label "other" is not written as a TYPE parameter.
                                    // Instead, a separate itemN.X-ABLabel line carries it as
                                    // _$!<Other>!$_.
                                    _htmlStr.Append(":;;");
                                    AddAddress(item);
                                    _htmlStr.Append("\r\n");
                                    _htmlStr.Append(string.Format("item{0}.X-ABLabel:", count));
                                    string temp = info.StreetAddresses[i].Label.ToLowerInvariant();
                                    // Capitalizes the first letter: "OTHER" is lower-cased to
                                    // "other" and becomes "Other".
                                    temp = temp.Substring(0, 1).ToUpper() + temp.Substring(1);
                                    _htmlStr.Append("_$!<" + temp + ">!$_");
                                }
                                else
                                {
                                    // Any other label becomes an upper-cased TYPE parameter, so
                                    // "home" gives itemN.ADR;TYPE=HOME:;; followed by the parts.
                                    _htmlStr.Append(";TYPE=");
                                    _htmlStr.Append(info.StreetAddresses[i].Label.ToUpper());
                                    _htmlStr.Append(":;;");
                                    AddAddress(item);
                                }
                            }
                            else
                            {
                                _htmlStr.Append(":;;");
                                AddAddress(item);
                            }
                            // An address with no label gets its parts with no TYPE parameter.
                            _htmlStr.Append("\r\n");
                            // Every address is followed by an X-ABADR line in its group, holding
                            // the first item's CountryCode. Appending null adds nothing, so
                            // without an item the line is empty after the colon.
                            _htmlStr.Append(string.Format("item{0}.X-ABADR:", count));
                            _htmlStr.Append(item?.CountryCode);
                            _htmlStr.Append("\r\n");
                        }
                    }

                    #endregion

                    #region Dates

                    // Only dates with a value take a group number. The value gets the same
                    // trimming and pattern checks as BDAY, including the year 1604 for
                    // five-character dates. A date that matches neither pattern leaves
                    // ITEMn.X-ABDATE: empty.
                    if (info.Dates != null)
                    {
                        for (int i = 0;
                            i < info.Dates.Count;
                            i++)
                        {
                            if (!string.IsNullOrEmpty(info.Dates[i].Field))
                            {
                                count++;
                                _htmlStr.Append(string.Format("ITEM{0}.X-ABDATE:", count));
                                string date = info.Dates[i].Field.Replace(" 20:00:00", "");
                                if (date.Length >= 10)
                                {
                                    string specDate = date.Substring(0, 10);
                                    if (Regex.IsMatch(specDate, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                                    {
                                        _htmlStr.Append(specDate);
                                    }
                                }
                                else if (date.Length == 5)
                                {
                                    string specDate = date.Substring(0, 5);
                                    if (Regex.IsMatch(specDate, "[0-9]{2}-[0-9]{2}"))
                                    {
                                        _htmlStr.Append("1604-" + specDate);
                                    }
                                }
                                _htmlStr.Append("\r\n");
                                // The label line is written only for a non-empty label,
                                // capitalized and wrapped, so "anniversary" becomes
                                // ITEMn.X-ABLABEL:_$!<Anniversary>!$_.
                                string temp = info.Dates[i].Label?.ToLowerInvariant();
                                if (!string.IsNullOrEmpty(temp)
                                    && temp.Length >= 1)
                                {
                                    _htmlStr.Append(string.Format("ITEM{0}.X-ABLABEL:", count));
                                    temp = temp.Substring(0, 1).ToUpper() + temp.Substring(1);
                                    _htmlStr.Append("_$!<" + temp + ">!$_");
                                    _htmlStr.Append("\r\n");
                                }
                            }

                        }
                    }

                    #endregion

                    #region Related Names
                    // Related names follow the dates pattern: only non-empty names take a group
                    // number, the name is written as is, and a label such as "mother" becomes
                    // ITEMn.X-ABLABEL:_$!<Mother>!$_.
                    if (info.RelatedNames != null)
                    {
                        for (int i = 0;
                            i < info.RelatedNames.Count;
                            i++)
                        {
                            if (!string.IsNullOrEmpty(info.RelatedNames[i].Field))
                            {
                                count++;
                                _htmlStr.Append(string.Format("ITEM{0}.X-ABRELATEDNAMES:", count));
                                _htmlStr.Append(info.RelatedNames[i].Field);
                                _htmlStr.Append("\r\n");
                                string temp = info.RelatedNames[i].Label?.ToLowerInvariant();
                                if (!string.IsNullOrEmpty(temp))
                                {
                                    _htmlStr.Append(string.Format("ITEM{0}.X-ABLABEL:", count));
                                    temp = temp.Substring(0, 1).ToUpper() + temp.Substring(1);
                                    _htmlStr.Append("_$!<" + temp + ">!$_");
                                    _htmlStr.Append("\r\n");
                                }
                            }
                        }
                    }
                    #endregion

                    #region Photo

                    // Item1 is a file path. When it is set, the whole file is read and written as
                    // base64 on one line as a JPEG photo. A missing or unreadable file throws,
                    // which ends the export with -1.
                    string photo = titles[idx].Item1;
                    if (!string.IsNullOrEmpty(photo))
                    {
                        _htmlStr.Append("PHOTO;ENCODING=b;TYPE=JPEG:");
                        _htmlStr.Append(Convert.ToBase64String(File.ReadAllBytes(photo)));
                        _htmlStr.Append("\r\n");
                    }
                    #endregion

                    #region End
                    // The card ends with END:VCARD and no line break. The path comes from
                    // ICR_DiskSpaceHelper.GetUniqueFilePath, given the folder, the display name
                    // and the .vcf extension. UTF8Encoding(false) writes no byte order mark,
                    // unlike the HTML and CSV files.
                    _htmlStr.Append("END:VCARD");
                    File.WriteAllText(ICR_DiskSpaceHelper.GetUniqueFilePath(rootDir, nickName, ".vcf"),
                        _htmlStr.ToString(),
                        new UTF8Encoding(false));
                    #endregion

                }
                return 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                _htmlStr.Clear();
            }
            return -1;
        }

        /// <summary>
        /// Writes the five address parts after the ADR prefix, as street;city;region;postal
        /// code;country. The four separators are always written so empty parts keep their
        /// positions: a city of Oslo alone gives ;Oslo;;;. Line feeds in street, city, region and
        /// country become \n escapes, while the postal code is written as is. A null item writes
        /// nothing.
        /// </summary>
        private static void AddAddress(StreetItem obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(obj.Street))
            {
                _htmlStr.Append(obj.Street.Replace("\n", "\\n"));
            }
            _htmlStr.Append(";");
            if (!string.IsNullOrEmpty(obj.City))
            {
                _htmlStr.Append(obj.City.Replace("\n", "\\n"));
            }
            _htmlStr.Append(";");
            if (!string.IsNullOrEmpty(obj.State))
            {
                _htmlStr.Append(obj.State.Replace("\n", "\\n"));
            }
            _htmlStr.Append(";");
            if (!string.IsNullOrEmpty(obj.PostalCode))
            {
                _htmlStr.Append(obj.PostalCode);
            }
            _htmlStr.Append(";");
            if (!string.IsNullOrEmpty(obj.Country))
            {
                _htmlStr.Append(obj.Country.Replace("\n", "\\n"));
            }
        }
        #endregion
    }
}
