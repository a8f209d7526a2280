/*
 * Turns a list of recovered contact wrappers into files. An instance writes the list as
 * Contacts.xml under a target folder, while the public static methods write XML, binary, vCard or
 * CSV output on their own. Process checks the list and the folder, creates the folder when it is
 * absent, hands the save to ExportToXML and maps each outcome to a negative error code. Around
 * that work it forwards start, success or failure, and completion events to the listener given to
 * Process, tagging each one with the processor's own type. The listener and the stop flag are
 * instance state that is reset at the start of each run. The static exporters use no instance
 * state and share only the FormatToFull and WriteCellToCSV helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using TS.Common;
using TS.Common.Helper;
using TS.Foundation.Data.Contact;

using ICloudRecovery.Service;
using ICloudRecovery.Service.Core;

namespace ICloudRecovery.Service.Processor.Contact
{
    /// <summary>
    /// Exports recovered contacts as Contacts.xml under a folder, and relays start, success,
    /// failure and completion to the listener passed to Process. The static exporters can be called
    /// without an instance.
    /// </summary>
    public class ContactExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Used here only for logging. Process calls WriteLog on it before any argument check, so a
        /// null context makes Process throw instead of returning an error code.
        /// </summary>
        private ApplicationContext objApplicationContext;

        /// <summary>
        /// The list and path are kept as given, not copied, so changes made to the list before
        /// Process runs are what gets exported.
        /// </summary>
        public ContactExportProcessor(ApplicationContext objApplicationContext, List<ContactInfoWrapper> contacts, string localPath)
        {
            this.objApplicationContext = objApplicationContext;
            this.Contacts = contacts;
            this.Path = localPath;

            // Fixed for the life of the instance. Type() returns it, and every forwarded event
            // carries it in place of the caller's object argument.
            TypeOfProcessor = Data.ProcessorType.LocalContactExporter;
            // These are the same values Initializer sets. They matter only for calls made before
            // the first run, when OnProgressCancelled returns false and events are dropped.
            Progressor = null;
            Interrupted = false;
        }
        /// <summary>
        /// Clears state left by an earlier run so the same instance can run Process again,
        /// including after Stop.
        /// </summary>
        private void Initializer()
        {
            // Process calls this on every run, so a flag set by an earlier Stop does not carry
            // over into the next export.
            Progressor = null;
            Interrupted = false;
        }

        #region Variables
        /// <summary>
        /// Only the constructor assigns this.
        /// </summary>
        private Data.ProcessorType TypeOfProcessor { get; set; }
        /// <summary>
        /// The outer listener for the current run. Every forwarding method checks it for null
        /// first, so with no listener, events are dropped without error.
        /// </summary>
        private IProgressor Progressor { get; set; }

        /// <summary>
        /// Stop sets this and OnProgressCancelled reads it. Initializer clears it at the start of
        /// each Process call.
        /// </summary>
        private bool Interrupted { get; set; }

        /// <summary>
        /// This is the caller's own list object. Process reports null as -1 and empty as -2, and
        /// Weight treats both as 0.
        /// </summary>
        private List<ContactInfoWrapper> Contacts { get; set; }
        /// <summary>
        /// A folder, not a file name. Process appends the fixed name Contacts.xml to it.
        /// </summary>
        private String Path { get; set; }
        #endregion

        #region IProcessor
        public Data.ProcessorType Type()
        {
            return TypeOfProcessor;
        }
        /// <summary>
        /// Weight is 1024 per contact and 0 for a null or empty list, e.g. 3 contacts give 3072.
        /// </summary>
        public UInt64 Weight()
        {
            // The count is cast to UInt64 before multiplying, so even int.MaxValue contacts times
            // 1024 fits without overflow.
            UInt64 weight = 0;

            if (Contacts != null && Contacts.Count > 0) weight = (UInt64)Contacts.Count * 1024UL;

            return weight;
        }
        /// <summary>
        /// Returns 0 on success, -1 for a null list, -2 for an empty list or a failed XML save, -3
        /// for an empty path and -4 when the folder cannot be created. Every return reports
        /// failure or success and then completion.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            // Stays 0 unless a check or the save sets a negative code. Later checks sit in else
            // branches or behind iError == 0, so the first failing step decides the code.
            int iError = 0;

            // Must run before the listener is stored, since it resets Progressor to null.
            Initializer();

            // Stored before OnProgressStarted so that the start event already reaches this
            // listener.
            Progressor = progressor;
            objApplicationContext.WriteLog("ContactExportProcessor : Contact Export Started.");
            // Start is reported before the arguments are checked, so listeners get a start event
            // even for a null or empty list.
            OnProgressStarted(TypeOfProcessor);

            //check the args of service parament
            if (Contacts == null)
            {
                // With a null list, no folder is checked or created and no file is written.
                iError = -1;
            }
            else if (Contacts.Count <= 0)
            {
                // Count cannot be negative for a List, so this branch is the empty-list case.
                iError = -2;
            }
            else
            {
                // An empty path goes through the same failure, completion and end-log calls as
                // every other error path.
                if (string.IsNullOrEmpty(Path)) iError = -3;
                else if (!Directory.Exists(Path))
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders on the path, so
                        // a nested target works in one call.
                        Directory.CreateDirectory(Path);
                    }
                    catch (Exception ex)
                    {
                        // Only logged; the existence check below decides whether the failure turns
                        // into error -4.
                        objApplicationContext.WriteLog("ContactExportProcessor : Directory Create Failed. {0}", ex.Message);
                    }
                    // Checked again instead of trusting the catch. The error code then reflects
                    // what is on disk after the attempt, whichever way the call ended.
                    if (!Directory.Exists(Path))
                    {
                        iError = -4;
                    }
                }
                // Still 0 here only when the path is non-empty and the folder existed or was just
                // created.
                if (iError == 0)
                {
                    // System.IO.Path is written out in full because inside this class the Path
                    // property hides the type name. The list is passed through unchanged, and
                    // ExportToXML's 0 or -2 becomes the result of Process.
                    iError = ExportToXML(System.IO.Path.Combine(Path, "Contacts.xml"), Contacts);
                }
            }

            if (iError != 0)
            {
                // The code is logged in decimal before the failure event. For example, an empty
                // path logs "Error Code : -3" and then sends -3 to the listener.
                objApplicationContext.WriteLog("ContactExportProcessor : Contact Export Failed. Error Code : {0:D}", iError);
                OnProgressFailured(iError, TypeOfProcessor);
            }
            else
            {
                // Sent only when every check passed and ExportToXML returned 0. The failure and
                // success events never both occur in one run.
                OnProgressSucceed(TypeOfProcessor);
            }

            // Completion follows both success and failure, so listeners can depend on it as the
            // last event.
            OnProgressCompleted(TypeOfProcessor);
            // Logged after OnProgressCompleted returns, so the end entry follows the listener's
            // handling of completion.
            objApplicationContext.WriteLog("ContactExportProcessor : Contact Export Ended.");

            // The same code that went out with the failure event, or 0 after a success event.
            return iError;
        }

        /// <summary>
        /// Only sets the flag that OnProgressCancelled reports.
        /// </summary>
        public void Stop()
        {
            // Process clears this flag when it starts, so calling Stop before Process has no
            // effect on that run.
            Interrupted = true;
        }
        #endregion

        #region IProgressor
        /// <summary>
        /// The argument is ignored; the listener always gets this processor's own type.
        /// </summary>
        public void OnProgressStarted(object obj)
        {
            // Without a listener this is a no-op, which is why Process can call it without
            // checking.
            if (Progressor != null)
            {
                Progressor.OnProgressStarted(TypeOfProcessor);
            }
        }
        /// <summary>
        /// Like the start event, obj is replaced by TypeOfProcessor before forwarding, so the
        /// listener can tell which processor finished.
        /// </summary>
        public void OnProgressCompleted(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressCompleted(TypeOfProcessor);
            }
        }
        /// <summary>
        /// Unlike the other forwarders, the progress value and args go to the listener unchanged,
        /// and no processor type is added.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressUpdated(dblProgress, args);
            }
        }
        /// <summary>
        /// obj is ignored here too; the listener receives TypeOfProcessor.
        /// </summary>
        public void OnProgressSucceed(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressSucceed(TypeOfProcessor);
            }
        }
        /// <summary>
        /// The error code passes through as given. Only the object argument is replaced by
        /// TypeOfProcessor.
        /// </summary>
        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }
        /// <summary>
        /// A local Stop wins; otherwise the outer listener decides. With no listener and no Stop,
        /// this is false.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool bRlt = Interrupted;
            if (!bRlt && Progressor != null)
            {
                // The listener is asked only when no local stop is set. For example, with
                // Interrupted false and a listener that returns true, the result is true.
                bRlt = Progressor.OnProgressCancelled();
            }
            return bRlt;
        }
        #endregion

        #region Localize Function

        /// <summary>
        /// Returns 0 on success and -2 if serialising or writing fails. A null list throws before
        /// the try block.
        /// </summary>
        public static int ExportToBinary(string localPath, List<ContactInfoWrapper> items)
        {
            // Both paths inside the try overwrite this start value, so a returning call gives only
            // 0 or -2.
            int iError = -1;

            // Serialises a fresh List holding the same items, so the serialised root is always a
            // List whatever subtype was passed.
            List<ContactInfoWrapper> contacts = new List<ContactInfoWrapper>();
            // Only the references are copied into the new list. The contact objects themselves are
            // shared with the caller's list.
            foreach (ContactInfoWrapper item in items)
            {
                contacts.Add(item);
            }

            FileStream fs = null;
            try
            {
                // Serialised before the file is opened, so a serialisation failure returns -2
                // without creating or truncating the target file.
                byte[] bytes = ObjSerializer.Object2Binary(contacts);

                // FileMode.Create truncates an existing file. FileShare.None keeps other handles
                // from opening it while it is written.
                fs = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
                // If the write fails partway, control goes to the catch, and the file keeps
                // whatever was written before the failure.
                fs.Write(bytes, 0, bytes.Length);
                
                iError = 0;
            }
            catch
            {
                // The exception detail is dropped; only the code reaches the caller.
                iError = -2;
            }
            // The stream is disposed on both paths because there is no finally block.
            if (fs != null) fs.Dispose();

            return iError;
        }

        /// <summary>
        /// Writes one vCard 3.0 block per contact with CRLF line ends. Returns 0, or -2 if the file
        /// cannot be opened or building or writing a card throws.
        /// </summary>
        public static int ExportToVCF(string localPath, List<ContactInfoWrapper> items)
        {
            // Every return gives 0 or -2. A null list throws at items.Count inside the try and so
            // also returns -2, unlike ExportToBinary, which throws for a null list.
            int iError = -1;

            FileStream _fileStream = null;
            StreamWriter _streamWriter = null;
            StringBuilder sb = null;
            String tmp = null;

            try
            {
                // The file is opened before any card is built, so a failure on a later contact
                // leaves a file that may hold the cards already written.
                _fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
                // StreamWriter(Stream) writes UTF-8 without a byte order mark, unlike the CSV
                // export, which passes Encoding.UTF8 explicitly.
                _streamWriter = new StreamWriter(_fileStream);

                for (int j = 0; j < items.Count; j++)
                {
                    // A fresh builder for each contact, so each card is written with one WriteLine
                    // call.
                    sb = new StringBuilder();
                    sb.Append("BEGIN:VCARD\r\n");
                    sb.Append("VERSION:3.0\r\n");

                    //处理 FirstName MiddleName LastName
                    sb.Append("FN:");
                    // FN joins prefix, first, last and suffix with single spaces, skipping empty
                    // parts; the middle name appears only in N.
                    tmp = FormatToFull(items[j].Prefix, items[j].FirstName, items[j].LastName, items[j].Suffix);
                    // FormatToFull returns null when all four parts are empty, which leaves a bare
                    // "FN:" line that is still written.
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        sb.Append(tmp);
                    }
                    sb.Append("\r\n");

                    // N always keeps all five semicolon-separated slots, in the order last, first,
                    // middle, prefix, suffix, even when they are empty.
                    sb.Append("N:");
                    // Example: last name L, first name F, prefix P, and no middle name or suffix
                    // give "N:L;F;;P;".
                    if (!string.IsNullOrEmpty(items[j].LastName))
                    {
                        sb.Append(items[j].LastName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[j].FirstName))
                    {
                        sb.Append(items[j].FirstName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[j].MiddleName))
                    {
                        sb.Append(items[j].MiddleName);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[j].Prefix))
                    {
                        sb.Append(items[j].Prefix);
                    }
                    sb.Append(";");
                    if (!string.IsNullOrEmpty(items[j].Suffix))
                    {
                        sb.Append(items[j].Suffix);
                    }
                    sb.Append("\r\n");

                    //Nick Name
                    if (!string.IsNullOrEmpty(items[j].NickName))
                    {
                        // The nickname, like the other text fields here except the note, is
                        // written as is without escaping.
                        sb.Append("NICKNAME:");
                        sb.Append(items[j].NickName);
                        sb.Append("\r\n");
                    }

                    //Birthday
                    if (!string.IsNullOrEmpty(items[j].Birthday))
                    {
                        // The BDAY line is written even when the value fails the check below,
                        // which leaves an empty value.
                        sb.Append("BDAY;VALUE=DATE:");                        
                        // Values shorter than 10 characters keep only the empty BDAY line. Longer
                        // values, such as a date followed by a time, are cut to their first 10
                        // characters before the check.
                        if (items[j].Birthday.Length >= 10)
                        {
                            tmp = items[j].Birthday.Substring(0, 10);
                            // The pattern has no anchors, but on exactly 10 characters it can
                            // match only a full yyyy-MM-dd shape such as 2001-04-09.
                            if (System.Text.RegularExpressions.Regex.IsMatch(tmp, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                sb.Append(tmp);
                            }
                        }
                        sb.Append("\r\n");
                    }

                    //处理公司
                    if (!string.IsNullOrEmpty(items[j].Company) || !string.IsNullOrEmpty(items[j].Department))
                    {
                        // Written when either part exists. A missing company still leaves the
                        // leading separator, so a department D on its own gives "ORG:;D".
                        sb.Append("ORG:");
                        if (!string.IsNullOrEmpty(items[j].Company))
                        {
                            sb.Append(items[j].Company);
                        }
                        sb.Append(";");
                        if (!string.IsNullOrEmpty(items[j].Department))
                        {
                            sb.Append(items[j].Department);
                        }
                        sb.Append("\r\n");
                    }

                    //处理职位
                    if (!string.IsNullOrEmpty(items[j].Job))
                    {
                        // TITLE is taken from the Job field, and the CSV export puts the same
                        // value in its Organization 1 - Title column.
                        sb.Append("TITLE:");
                        sb.Append(items[j].Job);
                        sb.Append("\r\n");
                    }

                    //Note
                    if (!string.IsNullOrEmpty(items[j].Note))
                    {
                        sb.Append("NOTE:");
                        // Backslashes are escaped first so the backslashes added for newlines are
                        // not doubled. Carriage returns stay as they are.
                        tmp = items[j].Note.Replace("\\", "\\\\");
                        tmp = tmp.Replace("\n", "\\n");
                        // Example: a note with one backslash and one LF is written with two
                        // backslashes and the two characters \n in their place, keeping the whole
                        // note on one line.
                        sb.Append(tmp);
                        sb.Append("\r\n");
                    }

                    // Groups the ADR, X-ABDATE and X-ABRELATEDNAMES lines with their X-ABLABEL
                    // lines. It is reset before addresses and keeps counting through dates and
                    // relations so the ITEMn numbers stay unique in a card.
                    int itemIndex = 0;

                    //处理Phone
                    if (items[j].PhoneNumbers != null && items[j].PhoneNumbers.Count > 0)
                    {
                        // Each phone number becomes one TEL line with an upper-cased type. With no
                        // type the line starts "TEL;:" and then the number; with no number it ends
                        // at the colon.
                        foreach (PhoneNumberInfoWrapper m in items[j].PhoneNumbers)
                        {
                            sb.Append("TEL;");
                            if (!string.IsNullOrEmpty(m.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(m.Type.ToUpper());
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(m.Number))
                            {
                                sb.Append(m.Number);
                            }
                            sb.Append("\r\n");
                        }
                    }

                    //处理Email
                    if (items[j].Emails != null && items[j].Emails.Count > 0)
                    {
                        // EMAIL and URL keep the type's original case, unlike TEL, IMPP and ADR,
                        // which upper-case it.
                        foreach (EmailInfoWrapper m in items[j].Emails)
                        {
                            sb.Append("EMAIL;");
                            if (!string.IsNullOrEmpty(m.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(m.Type);
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(m.Email))
                            {
                                sb.Append(m.Email);
                            }
                            sb.Append("\r\n");
                        }
                    }

                    //URL
                    if (items[j].Urls != null && items[j].Urls.Count > 0)
                    {
                        // URL lines follow the same shape as EMAIL lines: an optional TYPE
                        // parameter, then a colon, then the value.
                        foreach (UrlInfoWrapper m in items[j].Urls)
                        {
                            sb.Append("URL;");
                            if (!string.IsNullOrEmpty(m.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(m.Type);
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(m.Url))
                            {
                                sb.Append(m.Url);
                            }
                            sb.Append("\r\n");
                        }
                    }

                    //IM
                    if (items[j].IMs != null && items[j].IMs.Count > 0)
                    {
                        // The separator after TYPE is always written, so an IM with only a user
                        // gives "IMPP;;:" followed by the user, and one with a service adds
                        // X-SERVICE-TYPE before the colon.
                        foreach (IMInfoWrapper m in items[j].IMs)
                        {
                            sb.Append("IMPP;");
                            if (!string.IsNullOrEmpty(m.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(m.Type.ToUpper());
                            }
                            sb.Append(";");
                            if (!string.IsNullOrEmpty(m.Service))
                            {
                                sb.Append("X-SERVICE-TYPE=");
                                sb.Append(m.Service);
                            }
                            sb.Append(":");
                            if (!string.IsNullOrEmpty(m.User))
                            {
                                sb.Append(m.User);
                            }
                            sb.Append("\r\n");
                        }
                    }

                    //Address
                    itemIndex = 0;
                    // Example: two addresses, one date with a value, one empty date and one
                    // relation give ITEM1 and ITEM2 for the addresses, ITEM3 for the date and
                    // ITEM4 for the relation.
                    if (items[j].Addresses != null && items[j].Addresses.Count > 0)
                    {
                        foreach (AddressInfoWrapper m in items[j].Addresses)
                        {
                            itemIndex++;
                            // The counter is increased before use, so numbering starts at ITEM1.
                            sb.AppendFormat("ITEM{0:D}.ADR;", itemIndex);

                            // With no type, the line reads "ITEMn.ADR;:" followed by the
                            // components, because the colon below is appended either way.
                            if (!string.IsNullOrEmpty(m.Type))
                            {
                                sb.Append("TYPE=");
                                sb.Append(m.Type.ToUpper());
                            }
                            // The two leading empty slots are PO box and extended address, so the
                            // street lands in the third ADR component.
                            sb.Append(":;;");
                            // The five remaining slots are street, city, state, postal code and
                            // country. Their separators are always written, even when a value is
                            // empty, so the component positions stay fixed.
                            if (!string.IsNullOrEmpty(m.Street))
                            {                                
                                sb.Append(m.Street);
                            }
                            sb.Append(";");
                            if (!string.IsNullOrEmpty(m.City))
                            {
                                sb.Append(m.City);
                            }
                            sb.Append(";");
                            if (!string.IsNullOrEmpty(m.State))
                            {
                                sb.Append(m.State);
                            }
                            sb.Append(";");
                            if (!string.IsNullOrEmpty(m.PostalCode))
                            {
                                sb.Append(m.PostalCode);
                            }
                            sb.Append(";");
                            if (!string.IsNullOrEmpty(m.Country))
                            {
                                sb.Append(m.Country);
                            }
                            sb.Append("\r\n");
                        }
                    }

                    //Date
                    if (items[j].Dates != null && items[j].Dates.Count > 0)
                    {
                        foreach (DateInfoWrapper m in items[j].Dates)
                        {
                            // Dates and relations with no value are skipped completely and use no
                            // ITEM number.
                            if (!string.IsNullOrEmpty(m.Date))
                            {
                                itemIndex++;

                                sb.AppendFormat("ITEM{0:D}.X-ABDATE:",itemIndex);
                                // This is the same 10-character check as BDAY. A value that fails
                                // it still uses its ITEM number and leaves an empty X-ABDATE line.
                                if (m.Date.Length >= 10)
                                {
                                    tmp = m.Date.Substring(0, 10);
                                    if (System.Text.RegularExpressions.Regex.IsMatch(tmp, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                                    {
                                        sb.Append(tmp);
                                    }
                                }
                                sb.Append("\r\n");

                                // The label reuses the date's ITEM number so the two lines form
                                // one group. For example, type T on ITEM3 gives
                                // "ITEM3.X-ABLABEL:_$!<T>!$_".
                                if (!string.IsNullOrEmpty(m.Type))
                                {
                                    sb.AppendFormat("ITEM{0:D}.X-ABLABEL:",itemIndex);
                                    sb.AppendFormat("_$!<{0}>!$_",m.Type);
                                    sb.Append("\r\n");                                    
                                }

                            }
                        }
                    }


                    //Relate
                    if (items[j].Relateds != null && items[j].Relateds.Count > 0)
                    {
                        foreach (RelatedInfoWrapper m in items[j].Relateds)
                        {
                            if (!string.IsNullOrEmpty(m.Related))
                            {
                                itemIndex++;

                                // The related name is written as is, with no format check like the
                                // one used for dates.
                                sb.AppendFormat("ITEM{0:D}.X-ABRELATEDNAMES:", itemIndex);
                                sb.Append(m.Related);
                                sb.Append("\r\n");
                                                                
                                // Labelled the same way as dates, sharing the relation's ITEM
                                // number.
                                if (!string.IsNullOrEmpty(m.Type))
                                {
                                    sb.AppendFormat("ITEM{0:D}.X-ABLABEL:", itemIndex);
                                    sb.AppendFormat("_$!<{0}>!$_", m.Type);
                                    sb.Append("\r\n");                                    
                                }
                            }
                        }
                    }

                    //Head Shot
                    if (items[j].Headshot != null && items[j].Headshot.Length > 0)
                    {
                        // Written only for a non-empty byte array. The JPEG type is fixed, the
                        // bytes are not inspected, and the whole Base64 text goes on a single
                        // line.
                        sb.Append("PHOTO;TYPE=");
                        sb.Append("JPEG");
                        sb.Append(";ENCODING=BASE64:");
                        sb.Append(Convert.ToBase64String(items[j].Headshot));
                        sb.Append("\r\n");
                    }

                    // No CRLF is added here. WriteLine appends the writer's line terminator after
                    // END:VCARD, which also separates one card from the next.
                    sb.Append("END:VCARD");

                    // If one card fails to write, the error is passed on to the outer handler,
                    // so the export returns -2.
                    try
                    {
                        _streamWriter.WriteLine(sb.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }

                // Reached only after every card was written without an exception.
                iError = 0;
            }
            catch
            {
                iError = -2;
            }

            // The writer is disposed first so its buffer is flushed into the stream before the
            // stream closes.
            if (_streamWriter != null) _streamWriter.Dispose();            
            if (_fileStream != null) _fileStream.Dispose();

            return iError;
        }

        /// <summary>
        /// Writes a header row and then one row per contact. Repeated groups get as many column
        /// sets as the largest count among all contacts, and shorter contacts are padded with empty
        /// cells.
        /// </summary>
        public static int ExportToCSV(string localPath, List<ContactInfoWrapper> items)
        {
            // A returning call gives 0 or -2. A null list throws in the counting loop below, which
            // runs before the try.
            int iError = -1;

            // Each maximum is the largest entry count for that group among all contacts. It sets
            // how many numbered column sets the header and every row get.
            int phoneMost = 0;
            int emailMost = 0;
            int addressMost = 0;
            int websiteMost = 0;
            int dateMost = 0;
            int imMost = 0;
            int relatedMost = 0;

            // This pass must finish before the header is built, because the number of columns
            // depends on these maxima.
            foreach (ContactInfoWrapper contact in items)
            {
                // A null group counts as zero and never raises a maximum.
                if (contact.PhoneNumbers != null && contact.PhoneNumbers.Count > phoneMost)
                    phoneMost = contact.PhoneNumbers.Count;
                if (contact.Emails != null && contact.Emails.Count > emailMost)
                    emailMost = contact.Emails.Count;
                if (contact.Addresses != null && contact.Addresses.Count > addressMost)
                    addressMost = contact.Addresses.Count;
                if (contact.Urls != null && contact.Urls.Count > websiteMost)
                    websiteMost = contact.Urls.Count;
                if (contact.Dates != null && contact.Dates.Count > dateMost)
                    dateMost = contact.Dates.Count;
                if (contact.IMs != null && contact.IMs.Count > imMost)
                    imMost = contact.IMs.Count;
                if (contact.Relateds != null && contact.Relateds.Count > relatedMost)
                    relatedMost = contact.Relateds.Count;
            }
            
            FileStream _fileStream = null;
            StreamWriter _streamWriter = null;
            StringBuilder sb = null;

            try
            {
                // Opened only after the counting pass, so a null contact list fails before any
                // file is created or truncated.
                _fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
                // Written as UTF-8, which adds a byte order mark at the start of the file.
                _streamWriter = new StreamWriter(_fileStream, System.Text.Encoding.UTF8);

                // The header is built in one builder. Every header cell is followed by a comma, so
                // the line ends with a trailing comma, just as each row does.
                sb = new StringBuilder();

                /**Name Section**/

                //Name
                sb.Append("Name");
                sb.Append(",");

                //First Name
                sb.Append("Given Name");
                sb.Append(",");

                //middle Name
                sb.Append("Additional Name");
                sb.Append(",");

                //Last Name
                sb.Append("Family Name");
                sb.Append(",");

                //First Name Yomi
                sb.Append("Given Name Yomi");
                sb.Append(",");

                //middle Name Yomi
                sb.Append("Additional Name Yomi");
                sb.Append(",");

                //Last Name Yomi
                sb.Append("Family Name Yomi");
                sb.Append(",");

                //Prefix
                sb.Append("Name Prefix");
                sb.Append(",");

                //Suffix
                sb.Append("Name Suffix");
                sb.Append(",");

                /**NickName and Birthday Section**/

                //Nick Name
                sb.Append("Nickname");
                sb.Append(",");

                //Birthday
                sb.Append("Birthday");
                sb.Append(",");

                //Note
                sb.Append("Notes");
                sb.Append(",");

                // Group Membership closes the fixed columns: nine name columns, then Nickname,
                // Birthday, Notes and this one, 13 in all.
                sb.Append("Group Membership");
                sb.Append(",");

                //Email
                for (int i = 0; i < emailMost; i++)
                {
                    // Column sets are numbered from 1. The group order in the header (emails,
                    // phones, addresses, organization, websites, events, IMs, relations) must
                    // match the order in which rows are written.
                    sb.Append(string.Format("E-mail {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("E-mail {0:D} - Value", i + 1));
                    sb.Append(",");
                }


                //Phone
                for (int i = 0; i < phoneMost; i++)
                {
                    sb.Append(string.Format("Phone {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Phone {0:D} - Value", i + 1));
                    sb.Append(",");
                }

                //Address
                for (int i = 0; i < addressMost; i++)
                {
                    // Six columns for each address, matching the six commas used to pad a missing
                    // address in a row.
                    sb.Append(string.Format("Address {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Address {0:D} - Street", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Address {0:D} - City", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Address {0:D} - Region", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Address {0:D} - Postal Code", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Address {0:D} - Country", i + 1));
                    sb.Append(",");
                }

                // Organization is a single fixed set of three columns, not a repeated group.
                // Example: emailMost 2 and phoneMost 1, with every other maximum 0, give 13 + 4 +
                // 2 + 3 = 22 columns.
                sb.Append("Organization 1 - Name");
                sb.Append(",");
                sb.Append("Organization 1 - Title");
                sb.Append(",");
                sb.Append("Organization 1 - Department");
                sb.Append(",");

                //Website
                for (int i = 0; i < websiteMost; i++)
                {
                    sb.Append(string.Format("Website {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Website {0:D} - Value", i + 1));
                    sb.Append(",");
                }

                //Date
                for (int i = 0; i < dateMost; i++)
                {
                    sb.Append(string.Format("Event {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Event {0:D} - Value", i + 1));
                    sb.Append(",");
                }

                //IM
                for (int i = 0; i < imMost; i++)
                {
                    // Three columns for each IM, matching the three commas used to pad a missing
                    // IM.
                    sb.Append(string.Format("IM {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("IM {0:D} - Service", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("IM {0:D} - Value", i + 1));
                    sb.Append(",");
                }

                //Relation
                for (int i = 0; i < relatedMost; i++)
                {
                    sb.Append(string.Format("Relation {0:D} - Type", i + 1));
                    sb.Append(",");
                    sb.Append(string.Format("Relation {0:D} - Value", i + 1));
                    sb.Append(",");
                }

                //Write
                _streamWriter.WriteLine(sb.ToString());

                // One row per contact, in list order. An empty list still produces the header
                // line, with only the fixed columns.
                for (int i = 0; i < items.Count; i++)
                {
                    sb = new StringBuilder();


                    //Name
                    //處理Name
                    string name = FormatToFull(items[i].FirstName, items[i].MiddleName, items[i].LastName);
                    // The Name cell joins first, middle and last name only, unlike the vCard FN,
                    // which joins prefix, first, last and suffix.
                    if (!string.IsNullOrEmpty(name))
                    {
                        sb.Append(WriteCellToCSV(name));
                    }
                    sb.Append(",");

                    //First
                    if (!string.IsNullOrEmpty(items[i].FirstName))
                    {
                        sb.Append(WriteCellToCSV(items[i].FirstName));
                    }
                    // An empty value still leaves its separator, so every row has the same number
                    // of cells as the header.
                    sb.Append(",");

                    //Middle
                    if (!string.IsNullOrEmpty(items[i].MiddleName))
                    {
                        sb.Append(WriteCellToCSV(items[i].MiddleName));
                    }
                    sb.Append(",");

                    //Last
                    if (!string.IsNullOrEmpty(items[i].LastName))
                    {
                        sb.Append(WriteCellToCSV(items[i].LastName));
                    }
                    sb.Append(",");

                    //First
                    if (!string.IsNullOrEmpty(items[i].FirstNameYomi))
                    {
                        sb.Append(WriteCellToCSV(items[i].FirstNameYomi));
                    }
                    sb.Append(",");

                    //Middle
                    if (!string.IsNullOrEmpty(items[i].MiddleNameYomi))
                    {
                        sb.Append(WriteCellToCSV(items[i].MiddleNameYomi));
                    }
                    sb.Append(",");

                    //Last
                    if (!string.IsNullOrEmpty(items[i].LastNameYomi))
                    {
                        sb.Append(WriteCellToCSV(items[i].LastNameYomi));
                    }
                    sb.Append(",");

                    //Prefix
                    if (!string.IsNullOrEmpty(items[i].Prefix))
                    {
                        sb.Append(WriteCellToCSV(items[i].Prefix));
                    }
                    sb.Append(",");

                    //Suffix
                    if (!string.IsNullOrEmpty(items[i].Suffix))
                    {
                        sb.Append(WriteCellToCSV(items[i].Suffix));
                    }
                    sb.Append(",");


                    //NickName
                    if (!string.IsNullOrEmpty(items[i].NickName))
                    {
                        sb.Append(WriteCellToCSV(items[i].NickName));
                    }
                    sb.Append(",");


                    //Birthday
                    if (!string.IsNullOrEmpty(items[i].Birthday))
                    {
                        // A birthday that is too short or not in yyyy-MM-dd form leaves an empty
                        // cell. The separator below keeps the column in place.
                        if (items[i].Birthday.Length >= 10)
                        {
                            // Reuses the name variable as scratch space after the Name column has
                            // already been written.
                            name = items[i].Birthday.Substring(0, 10);
                            if (System.Text.RegularExpressions.Regex.IsMatch(name, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                sb.Append(WriteCellToCSV(name));
                            }
                        }
                    }
                    sb.Append(",");

                    //Note
                    if (!string.IsNullOrEmpty(items[i].Note))
                    {
                        sb.Append(WriteCellToCSV(items[i].Note));
                    }
                    sb.Append(",");

                    // Every row gets this fixed group value.
                    sb.Append("* My Contacts,");
                    // item is shared between the fill loop and the padding loop of each group.
                    // Padding continues from where filling stopped, so together they always reach
                    // the group's maximum.
                    int item = 0;
                    int itemCount = 0;

                    //Email
                    item = 0;
                    // A null group gives a count of 0, so the row gets padding only for that
                    // group.
                    itemCount = items[i].Emails == null ? 0 : items[i].Emails.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].Emails[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].Emails[item].Type));
                        }
                        sb.Append(",");
                        if (!string.IsNullOrEmpty(items[i].Emails[item].Email))
                        {
                            sb.Append(WriteCellToCSV(items[i].Emails[item].Email));
                        }
                        sb.Append(",");
                    }
                    // Pads missing entries, e.g. with emailMost 3 and one email, two more ",,"
                    // pairs keep later columns aligned. The padding width must match each group's
                    // column count: 2, 6 for addresses, 3 for IMs.
                    for (; item < emailMost; item++)
                    {
                        sb.Append(",,");
                    }

                    //Phone
                    item = 0;
                    itemCount = items[i].PhoneNumbers == null ? 0 : items[i].PhoneNumbers.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].PhoneNumbers[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].PhoneNumbers[item].Type));
                        }
                        sb.Append(",");
                        if (!string.IsNullOrEmpty(items[i].PhoneNumbers[item].Number))
                        {
                            sb.Append(WriteCellToCSV(items[i].PhoneNumbers[item].Number));
                        }
                        sb.Append(",");
                    }
                    for (; item < phoneMost; item++)
                    {
                        sb.Append(",,");
                    }


                    //Address
                    item = 0;
                    itemCount = items[i].Addresses == null ? 0 : items[i].Addresses.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].Addresses[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].Type));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Addresses[item].Street))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].Street));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Addresses[item].City))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].City));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Addresses[item].State))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].State));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Addresses[item].PostalCode))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].PostalCode));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Addresses[item].Country))
                        {
                            sb.Append(WriteCellToCSV(items[i].Addresses[item].Country));
                        }
                        sb.Append(",");
                    }
                    for (; item < addressMost; item++)
                    {
                        // Six commas, one for each address column.
                        sb.Append(",,,,,,");
                    }


                    //Company
                    if (!string.IsNullOrEmpty(items[i].Company))
                    {
                        sb.Append(WriteCellToCSV(items[i].Company));
                    }
                    sb.Append(",");

                    //Job
                    if (!string.IsNullOrEmpty(items[i].Job))
                    {
                        sb.Append(WriteCellToCSV(items[i].Job));
                    }
                    sb.Append(",");

                    //Department
                    if (!string.IsNullOrEmpty(items[i].Department))
                    {
                        sb.Append(WriteCellToCSV(items[i].Department));
                    }
                    // Department is the last of the three fixed organization cells. They are
                    // written as company, job title, department, in the header's order, and are
                    // always written even when empty.
                    sb.Append(",");


                    //URL
                    item = 0;
                    itemCount = items[i].Urls == null ? 0 : items[i].Urls.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].Urls[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].Urls[item].Type));
                        }
                        sb.Append(",");
                        if (!string.IsNullOrEmpty(items[i].Urls[item].Url))
                        {
                            sb.Append(WriteCellToCSV(items[i].Urls[item].Url));
                        }
                        sb.Append(",");
                    }
                    for (; item < websiteMost; item++)
                    {
                        sb.Append(",,");
                    }

                    //Date
                    item = 0;
                    // Unlike the vCard export, an entry with an empty or invalid date still fills
                    // a column set, so later entries keep their numbered columns.
                    itemCount = items[i].Dates == null ? 0 : items[i].Dates.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].Dates[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].Dates[item].Type));
                        }
                        sb.Append(",");

                        // The date passes through the same 10-character yyyy-MM-dd check as the
                        // birthday, and only then is it escaped into the cell.
                        if (!string.IsNullOrEmpty(items[i].Dates[item].Date) && items[i].Dates[item].Date.Length >= 10)
                        {
                            name = items[i].Dates[item].Date.Substring(0, 10);
                            if (System.Text.RegularExpressions.Regex.IsMatch(name, "[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                sb.Append(WriteCellToCSV(name));
                            }
                        }
                        sb.Append(",");
                    }
                    for (; item < dateMost; item++)
                    {
                        sb.Append(",,");
                    }


                    //IM
                    item = 0;
                    itemCount = items[i].IMs == null ? 0 : items[i].IMs.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].IMs[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].IMs[item].Type));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].IMs[item].Service))
                        {
                            sb.Append(WriteCellToCSV(items[i].IMs[item].Service));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].IMs[item].User))
                        {
                            sb.Append(WriteCellToCSV(items[i].IMs[item].User));
                        }
                        sb.Append(",");
                    }
                    for (; item < imMost; item++)
                    {
                        // Three commas for each missing IM, matching its Type, Service and Value
                        // columns.
                        sb.Append(",,,");
                    }

                    //Relate: type+value
                    item = 0;
                    itemCount = items[i].Relateds == null ? 0 : items[i].Relateds.Count;
                    for (; item < itemCount; item++)
                    {
                        if (!string.IsNullOrEmpty(items[i].Relateds[item].Type))
                        {
                            sb.Append(WriteCellToCSV(items[i].Relateds[item].Type));
                        }
                        sb.Append(",");

                        if (!string.IsNullOrEmpty(items[i].Relateds[item].Related))
                        {
                            sb.Append(WriteCellToCSV(items[i].Relateds[item].Related));
                        }
                        sb.Append(",");
                    }
                    for (; item < relatedMost; item++)
                    {
                        sb.Append(",,");
                    }



                    // The row is rethrown on failure, so one failed write stops the export and the
                    // method returns -2.
                    try
                    {
                        _streamWriter.WriteLine(sb.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }

                // Reached only when the header and every row were written.
                iError = 0;
            }
            catch
            {
                iError = -2;
            }

            // The writer is disposed before the stream, as in the vCard export, so buffered rows
            // are flushed into the file before it closes.
            if (_streamWriter != null) _streamWriter.Dispose();
            if (_fileStream != null) _fileStream.Dispose();

            return iError;
        }

        /// <summary>
        /// Returns 0 on success and -2 on any save failure; the exception detail is dropped.
        /// </summary>
        public static int ExportToXML(string localPath, List<ContactInfoWrapper> items)
        {
            // The start value is always overwritten, so only 0 or -2 is returned; Process passes
            // either one through as its own result.
            int iError = -1;

            // The list goes to ObjSerializer.SaveXml as the caller's own object, and any exception
            // from that call becomes -2.
            try
            {
                //Save
                ObjSerializer.SaveXml(localPath, items);

                iError = 0;
            }
            catch
            {
                //Save Failed.
                iError = -2;
            }

            return iError;
        }
        #endregion

        #region Common Function
        /// <summary>
        /// Escapes a CSV cell: text with quotes is wrapped and has its quotes doubled, text with a
        /// comma or LF is wrapped, and anything else is returned unchanged. Null or empty input
        /// gives null.
        /// </summary>
        public static string WriteCellToCSV(string src)
        {
            string dst = null;
            if ( !string.IsNullOrEmpty(src) )
            {
                // Quotes are checked first, so a value with both quotes and commas is wrapped once
                // with its quotes doubled. For example, a"b,c becomes "a""b,c".
                if (src.Contains("\""))
                {
                    dst = string.Format("\"{0}\"", src.Replace("\"", "\"\""));
                }
                else if (src.Contains(",") || src.Contains("\n")) 
                {
                    // For example, a,b becomes "a,b", so the comma stays inside one cell.
                    dst = string.Format("\"{0}\"", src);
                }
                else
                {
                    dst = src;
                }
            }
            // Callers only pass non-empty values. A null result would add nothing anyway, since
            // StringBuilder.Append ignores a null string.
            return dst;
        }
        /// <summary>
        /// Joins the non-empty ToString values with single spaces, e.g. ("A", null, "", "B") gives
        /// "A B". Returns null when there is nothing to join.
        /// </summary>
        public static string FormatToFull(params object[] args)
        {
            string rlt = null;
            // A call with no arguments passes an empty array, and a null array can be passed
            // directly; both return null.
            if ( args != null && args.Length > 0 )
            {
                foreach (object obj in args)
                {
                    // ToString is called once for the test and again for the append. A value whose
                    // ToString is empty is skipped just like null.
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        if (string.IsNullOrEmpty(rlt))
                        {
                            rlt = obj.ToString();
                        }
                        else
                        {
                            rlt = rlt + " " + obj.ToString();
                        }
                    }
                }
            }
            return rlt;
        }
        #endregion
    }
}
