/*
 * Writes a list of contact wrappers to one UTF-8 CSV file named Contacts.csv in a given directory,
 * and reports progress and failure to an outer progressor. Process checks the input, creates the
 * directory if it is missing, then calls ExportToCSV. ExportToCSV first scans every contact for
 * the largest count of each repeated field, so the header and every row have the same number of
 * columns. It then writes one row per contact, escaping each value through
 * ContactExportProcessor.WriteCellToCSV and padding short lists with empty cells. The class is
 * also its own IProgressor: it scales progress by a step weight before passing it on, and combines
 * its own stop flag with the outer cancel query.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TS.Foundation.Data;
using TS.Foundation.Data.Contact;
using log4net;
using log4net.Config;

using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Processor;
using ICloudRecovery.Service.Processor.Contact;
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Processor.Export
{
    /// <summary>
    /// One instance can run Process more than once, because each call resets the per-run state
    /// first. Stop only sets a flag, which the row loop in ExportToCSV checks before each contact.
    /// </summary>
    public class LocalContactExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Step picks which weight OnProgressUpdated applies to a progress fraction. Both the
        /// constructor and Initializer set it to Format.
        /// </summary>
        private enum WorkStep
        {
            Format,
            Export,
        }

        /// <summary>
        /// These are the share of the outer progress range each step may report. In the Format
        /// step, 40 of 100 contacts gives 0.4 * 0.85 = 0.34, and a full run peaks at 0.85.
        /// </summary>
        private const double FORMAT_WEIGHT = 0.85;
        private const double EXPORT_WEIGHT = 0.10;

        #region " Constructor & Distructor "
        /// <summary>
        /// This context is used only for WriteLog, when directory creation fails, a row write fails
        /// or the export as a whole fails.
        /// </summary>
        private ApplicationContext _AppContext = null;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="objAppContext"></param>
        /// <param name="contacts"></param>
        /// <param name="localPath"></param>
        public LocalContactExportProcessor(ApplicationContext objAppContext, List<ContactInfoWrapper> contacts, string localPath)
        {
            // The list reference and path are stored as given. Any change the caller makes to the
            // list before Process runs shows up in the export. Nothing is checked here; Process
            // does the checks and returns an error code.
            this._AppContext = objAppContext;
            Contacts = contacts;
            ExportPath = localPath;
            
            TypeOfProcessor = ProcessorType.LocalContactExporter;
            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }

        /// <summary>
        /// Process calls this first, so a flag set by an earlier Stop does not cancel a new run. It
        /// also clears Progressor, which Process then sets, so the order of those two calls
        /// matters.
        /// </summary>
        private void Initializer()
        {
            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }
        #endregion " Constructor & Distructor "

        #region " Properties "
        /// <summary>
        /// This is fixed to LocalContactExporter in the constructor. It is sent as the identifying
        /// object on every outer progress callback.
        /// </summary>
        private ProcessorType TypeOfProcessor
        {
            get;
            set;
        }
        /// <summary>
        /// This is the outer receiver of progress events. It may be null, in which case every
        /// OnProgress method returns without doing anything.
        /// </summary>
        private IProgressor Progressor
        {
            get;
            set;
        }
        /// <summary>
        /// Stop sets this, and OnProgressCancelled reads it. Only Initializer clears it again.
        /// </summary>
        private bool Interrupted
        {
            get;
            set;
        }
        private WorkStep Step
        {
            get;
            set;
        }
        /// <summary>
        /// This is the base offset added to every scaled progress value before it is passed on. It
        /// is reset to 0 for each run.
        /// </summary>
        private double ValueProcessed
        {
            get;
            set;
        }
        private List<ContactInfoWrapper> Contacts
        {
            get;
            set;
        }
        private string ExportPath
        {
            get;
            set;
        }
        #endregion

        #region IProcessor 成员

        /// <summary>
        /// Returns the processor type fixed at construction.
        /// </summary>
        public ProcessorType Type()
        {
            return this.TypeOfProcessor;
        }

        /// <summary>
        /// The weight is 1024 units per contact, and 0 for a null or empty list. The count is cast
        /// to ulong before the multiply, so 250 contacts gives 256000. ExportToCSV reports this
        /// value as TotalSpace.
        /// </summary>
        public ulong Weight()
        {
            ulong weight = 0;

            if (this.Contacts != null && this.Contacts.Count > 0)
            {
                weight = ((ulong)this.Contacts.Count) * (1 << 10);
            }

            return weight;
        }

        /// <summary>
        /// Return codes are 0 for success, -1 for a null list, -2 for an empty list, -3 for a null
        /// or empty path, -4 when the directory still does not exist after trying to create it, and
        /// -5 from ExportToCSV when the export fails. A run stopped partway still returns 0.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            int iRet = 0;
            // Initializer clears Progressor, so it has to run before the outer progressor is
            // stored. Otherwise no events would reach it.
            Initializer();
            this.Progressor = progressor;

            // Started is reported before any check, so the outer progressor sees a start event
            // even for input that fails at once.
            OnProgressStarted(null);
            if (null == Contacts)
            {
                iRet = -1;
            }
            else if (Contacts.Count <= 0)
            {
                iRet = -2;
            }
            else if (string.IsNullOrEmpty(ExportPath))
            {
                iRet = -3;
            }
            else
            {
                // An exception from creating the directory is only logged. The check that follows
                // turns any failed creation into -4.
                if (!Directory.Exists(ExportPath))
                {
                    try
                    {
                        Directory.CreateDirectory(ExportPath);
                    }
                    catch (Exception e)
                    {
                        _AppContext.WriteLog("Local Contact Export Processor : Directory Create Failed. {0}", e.Message);
                    }
                }

                if (!Directory.Exists(ExportPath))
                {
                    iRet = -4;
                }
                else
                {
                    iRet = ExportToCSV(Contacts, ExportPath);
                }
            }

            // On failure the outer progressor gets Failured first and then Completed. Completed is
            // sent on every path, including success and a stopped run.
            if (iRet != 0)
            {
                OnProgressFailured(iRet, null);
            }
            OnProgressCompleted(null);

            // The result code is logged through log4net on every path, whether the run succeeded
            // or failed.
            LogManager.GetLogger("LocalContactExportProcessor").Info(string.Format("ExportToCSV Result:{0}", iRet));
            return iRet;
        }

        /// <summary>
        /// This takes effect only at the next per-contact check in ExportToCSV. The header and any
        /// rows already written stay in the file.
        /// </summary>
        public void Stop()
        {
            this.Interrupted = true;
        }
        #endregion

        #region IProgressor 成员

        /// <summary>
        /// The obj argument is ignored. The processor type is sent in its place.
        /// </summary>
        public void OnProgressStarted(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressStarted(TypeOfProcessor);
            }
        }

        public void OnProgressCompleted(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressCompleted(TypeOfProcessor);
            }
        }

        /// <summary>
        /// The incoming fraction is scaled by the current step's weight and capped at that weight,
        /// then ValueProcessed is added. In the Format step, 0.5 becomes 0.425. An input above 1.0,
        /// such as 1.2, is capped to 0.85.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
                return;


            switch (Step)
            {
                case WorkStep.Format:
                    dblProgress *= FORMAT_WEIGHT;
                    if (dblProgress > FORMAT_WEIGHT)
                        dblProgress = FORMAT_WEIGHT;
                    break;
                case WorkStep.Export:
                    dblProgress *= EXPORT_WEIGHT;
                    if (dblProgress > EXPORT_WEIGHT)
                        dblProgress = EXPORT_WEIGHT;
                    break;
            }

            Progressor.OnProgressUpdated(ValueProcessed + dblProgress, args);
        }

        /// <summary>
        /// Nothing is passed on to the outer progressor here.
        /// </summary>
        public void OnProgressSucceed(object obj)
        {
        }

        /// <summary>
        /// The error code is passed on with the processor type; obj is ignored.
        /// </summary>
        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }

        /// <summary>
        /// The local Stop flag is checked first. The outer progressor is asked only when that flag
        /// is not set, and the result is true if either side wants to cancel.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool bRet = Interrupted;
            if (!bRet && (Progressor != null))
                bRet = Progressor.OnProgressCancelled();

            return bRet;
        }

        #endregion

        #region " Export To CSV "
        /// <summary>
        /// Export
        /// </summary>
        /// <param name="contacts"></param>
        /// <param name="localPath"></param>
        /// <returns></returns>
        private int ExportToCSV(List<ContactInfoWrapper> contacts, string localPath)
        {
            // Returns 0 when every contact was written or the run was stopped, and -5 when any
            // exception is raised after the max-count scan.
            int iRet = 0;
            int iMaxEmailCount = 0;
            int iMaxPhoneCount = 0;
            int iMaxAddressCount = 0;
            int iMaxURLCount = 0;
            int iMaxDateCount = 0;
            int iMaxIMCount = 0;
            int iMaxRelatedCount = 0;

            // This first pass finds the largest count of each repeated field, treating a null list
            // as 0. With two contacts holding 1 and 3 emails, iMaxEmailCount is 3. The header then
            // gets three email pairs, and the first contact's row is padded by two. This loop runs
            // outside the try, so an exception here leaves Process instead of becoming -5.
            foreach (ContactInfoWrapper iContact in contacts)
            {
                if (iContact.PhoneNumbers != null && iContact.PhoneNumbers.Count > iMaxPhoneCount)
                    iMaxPhoneCount = iContact.PhoneNumbers.Count;
                if (iContact.Emails != null && iContact.Emails.Count > iMaxEmailCount)
                    iMaxEmailCount = iContact.Emails.Count;
                if (iContact.Addresses != null && iContact.Addresses.Count > iMaxAddressCount)
                    iMaxAddressCount = iContact.Addresses.Count;
                if (iContact.Urls != null && iContact.Urls.Count > iMaxURLCount)
                    iMaxURLCount = iContact.Urls.Count;
                if (iContact.Dates != null && iContact.Dates.Count > iMaxDateCount)
                    iMaxDateCount = iContact.Dates.Count;
                if (iContact.IMs != null && iContact.IMs.Count > iMaxIMCount)
                    iMaxIMCount = iContact.IMs.Count;
                if (iContact.Relateds != null && iContact.Relateds.Count > iMaxRelatedCount)
                    iMaxRelatedCount = iContact.Relateds.Count;
            }

            // These are declared outside the try so the finally block can dispose whatever was
            // opened.
            FileStream fsCSV = null;
            StreamWriter swCSV = null;
            StringBuilder sbCell = null;
            int iResult = 0;
            try
            {
                //FileMode.Create
                fsCSV = new FileStream(Path.Combine(localPath, "Contacts.csv"), FileMode.Create, FileAccess.Write, FileShare.None);
                // The file is opened with FileMode.Create, so an existing Contacts.csv is
                // overwritten. Encoding.UTF8 makes the writer put a byte order mark at the start
                // of the file.
                swCSV = new StreamWriter(fsCSV, System.Text.Encoding.UTF8);
                sbCell = new StringBuilder();

                //write column
                sbCell.Append("Name");
                // Every header name is followed by a comma, including the last, so each line ends
                // with an empty trailing field. The rows follow the same pattern. The 13 fixed
                // columns must stay in the same order as the cells built for each row.
                sbCell.Append(",");
                sbCell.Append("Given Name");
                sbCell.Append(",");
                sbCell.Append("Additional Name");
                sbCell.Append(",");
                sbCell.Append("Family Name");
                sbCell.Append(",");
                sbCell.Append("Given Name Yomi");
                sbCell.Append(",");
                sbCell.Append("Additional Name Yomi");
                sbCell.Append(",");
                sbCell.Append("Family Name Yomi");
                sbCell.Append(",");
                sbCell.Append("Name Prefix");
                sbCell.Append(",");
                sbCell.Append("Name Suffix");
                sbCell.Append(",");
                sbCell.Append("Nickname");
                sbCell.Append(",");
                sbCell.Append("Birthday");
                sbCell.Append(",");
                sbCell.Append("Notes");
                sbCell.Append(",");
                sbCell.Append("Group Membership");
                sbCell.Append(",");

                // The repeated groups use the maxima from the first pass: 2 columns per email,
                // phone, website, event and relation, 6 per address and 3 per IM. For example,
                // with maxima of 2 emails, 1 phone, 1 address and 0 for the rest, the header has
                // 13 + 4 + 2 + 6 + 3 = 28 named columns.
                for (int i = 0; i < iMaxEmailCount; i++)
                {
                    sbCell.Append(string.Format("E-mail {0:D} - Type", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("E-mail {0:D} - Value", i + 1));
                    sbCell.Append(",");
                }
                for (int i = 0; i < iMaxPhoneCount; i++)
                {
                    sbCell.Append(string.Format("Phone {0:D} - Type", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Phone {0:D} - Value", i + 1));
                    sbCell.Append(",");
                }

                // The Region column is filled from each address's State field.
                for (int i = 0; i < iMaxAddressCount; i++)
                {
                    sbCell.Append(string.Format("Address {0:D} - Type" , i+1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Address {0:D} - Street", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Address {0:D} - City", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Address {0:D} - Region", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Address {0:D} - Postal Code", i + 1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Address {0:D} - Country", i + 1));
                    sbCell.Append(",");
                }
                // Organization is always a single set of three columns, filled from Company, Job
                // and Department.
                sbCell.Append("Organization 1 - Name");
                sbCell.Append(",");
                sbCell.Append("Organization 1 - Title");
                sbCell.Append(",");
                sbCell.Append("Organization 1 - Department");
                sbCell.Append(",");


                for (int i = 0; i < iMaxURLCount; i++)
                {
                    sbCell.Append(string.Format("Website {0:D} - Type",i+1));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Website {0:D} - Value",i+1));
                    sbCell.Append(",");
                }
                for (int i = 0; i < iMaxDateCount; i++)
                {
                    sbCell.Append(string.Format("Event {0:D} - Type" , i+1 ));
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Event {0:D} - Value" , i+1 ));
                    sbCell.Append(",");
                }
                // The IM Value column is filled from the User field.
                for (int i = 0; i < iMaxIMCount; i++)
                {
                    sbCell.Append(string.Format("IM {0:D} - Type" , i+1) );
                    sbCell.Append(",");
                    sbCell.Append(string.Format("IM {0:D} - Service" , i+1) );
                    sbCell.Append(",");
                    sbCell.Append(string.Format("IM {0:D} - Value" , i+1) );
                    sbCell.Append(",");
                }
                for (int i = 0; i < iMaxRelatedCount; i++)
                {
                    sbCell.Append(string.Format("Relation {0:D} - Type" , i+1) );
                    sbCell.Append(",");
                    sbCell.Append(string.Format("Relation {0:D} - Value", i + 1));
                    sbCell.Append(",");
                }


                // The header is written before any row, so an export stopped on the first contact
                // still leaves a file with the header only.
                swCSV.WriteLine(sbCell.ToString());

                //write row
                ulong ulSpace = Weight();
                // ulProcessed grows by 1024 per row, the same unit Weight uses. That makes it
                // equal TotalSpace on the last row of a full run.
                ulong ulProcessed = 0;
                foreach (ContactInfoWrapper iContact in contacts)
                {
                    // Stop and a cancel of the outer progressor are checked once per contact. Rows
                    // already written stay in the file, and the method still returns 0.
                    if (OnProgressCancelled())
                        break;

                    // Progress is reported before the row is built and written. With 4 contacts,
                    // the fractions 0.25, 0.5, 0.75 and 1.0 become 0.2125, 0.425, 0.6375 and 0.85.
                    iResult++;
                    ulProcessed += (1 << 10);
                    ProgressMsgArgs args = new ProgressMsgArgs();
                    args.Total = contacts.Count;
                    args.Current = iResult;
                    args.TotalSpace = ulSpace;
                    args.TotalProcessed = ulProcessed;
                    args.Obj = this.TypeOfProcessor;
                    OnProgressUpdated((double)iResult / contacts.Count, args);


                    // A fresh builder is used for each row. Each cell is appended only when its
                    // value is non-empty, but its comma is always appended, so every cell stays in
                    // its column.
                    sbCell = new StringBuilder();
                    // The Name cell is built by FormatToFull from first, middle and last name. An
                    // empty result leaves the cell blank.
                    string strData = ContactExportProcessor.FormatToFull(iContact.FirstName, iContact.MiddleName, iContact.LastName);
                    if (!string.IsNullOrEmpty(strData))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(strData));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.FirstName))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.FirstName));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.MiddleName))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.MiddleName));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.LastName))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.LastName));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.FirstNameYomi))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.FirstNameYomi));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.MiddleNameYomi))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.MiddleNameYomi));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.LastNameYomi))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.LastNameYomi));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.Prefix))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Prefix));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.Suffix))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Suffix));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.NickName))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.NickName));
                    }
                    sbCell.Append(",");
                    // Only the first 10 characters are kept, and only when they match the pattern.
                    // The pattern is exactly 10 characters long, so all 10 must match. For
                    // example, "1990-05-17T00:00:00Z" gives "1990-05-17". A value shorter than 10
                    // characters, or "17/05/1990", leaves the cell empty.
                    if (!string.IsNullOrEmpty(iContact.Birthday))
                    {
                        if(iContact.Birthday.Length >= 10)
                        {
                            strData = iContact.Birthday.Substring(0,10);
                            if(Regex.IsMatch(strData , @"[0-9]{4}-[0-9]{2}-[0-9]{2}"))
                            {
                                sbCell.Append(ContactExportProcessor.WriteCellToCSV(strData));
                            }
                        }
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.Note))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Note));
                    }
                    sbCell.Append(",");
                    // Every row gets the same Group Membership value. Its trailing comma is part
                    // of this string.
                    sbCell.Append("* My Contacts,");

                    // i is declared outside the loops so each padding loop continues from where
                    // the fill loop stopped. For 1 email when the maximum is 3, i is 1 after
                    // filling, and two ",," appends add the four missing cells.
                    int i = 0;
                    int iCount = 0;
                    for (i = 0, iCount = (iContact.Emails == null ? 0 : iContact.Emails.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.Emails[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Emails[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Emails[i].Email))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Emails[i].Email));
                        }
                        sbCell.Append(",");
                    }
                    for (; i < iMaxEmailCount; i++)
                    {
                        sbCell.Append(",,");
                    }

                    // The phone group comes after emails, the same order as in the header. Moving
                    // a group here without moving its header loop would shift every later column.
                    for (i = 0, iCount = (iContact.PhoneNumbers == null ? 0 : iContact.PhoneNumbers.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.PhoneNumbers[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.PhoneNumbers[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.PhoneNumbers[i].Number))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.PhoneNumbers[i].Number));
                        }
                        sbCell.Append(",");
                    }
                    for (; i < iMaxPhoneCount; i++)
                    {
                        sbCell.Append(",,");
                    }

                    // Each address fills six cells, and a missing address is padded with six
                    // commas to match its six header columns.
                    for (i = 0, iCount = (iContact.Addresses == null ? 0 : iContact.Addresses.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].Street))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].Street));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].City))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].City));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].State))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].State));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].PostalCode))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].PostalCode));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Addresses[i].Country))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Addresses[i].Country));
                        }
                        sbCell.Append(",");
                    }
                    // Each padding string must have exactly as many commas as the group has header
                    // columns. A wrong count shifts every later cell in the row.
                    for (; i < iMaxAddressCount; i++)
                    {
                        sbCell.Append(",,,,,,");
                    }

                    // These three cells fill the single Organization 1 set for every contact.
                    if (!string.IsNullOrEmpty(iContact.Company))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Company));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.Job))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Job));
                    }
                    sbCell.Append(",");
                    if (!string.IsNullOrEmpty(iContact.Department))
                    {
                        sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Department));
                    }
                    sbCell.Append(",");

                    // Websites, events, IMs and relations follow the same fill-then-pad pattern,
                    // in the same order as their header loops.
                    for (i = 0, iCount = (iContact.Urls == null ? 0 : iContact.Urls.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.Urls[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Urls[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Urls[i].Url))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Urls[i].Url));
                        }
                        sbCell.Append(",");
                    }
                    for (; i < iMaxURLCount; i++)
                    {
                        sbCell.Append(",,");
                    }

                    for (i = 0, iCount = (iContact.Dates == null ? 0 : iContact.Dates.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.Dates[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Dates[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Dates[i].Date))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Dates[i].Date));
                        }
                        sbCell.Append(",");
                    }
                    for (; i < iMaxDateCount; i++)
                    {
                        sbCell.Append(",,");
                    }

                    for (i = 0, iCount = (iContact.IMs == null ? 0 : iContact.IMs.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.IMs[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.IMs[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.IMs[i].Service))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.IMs[i].Service));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.IMs[i].User))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.IMs[i].User));
                        }
                        sbCell.Append(",");
                    }
                    // An IM has three cells (type, service, user), so each missing one is padded
                    // with three commas.
                    for (; i < iMaxIMCount; i++)
                    {
                        sbCell.Append(",,,");
                    }

                    for (i = 0, iCount = (iContact.Relateds == null ? 0 : iContact.Relateds.Count); i < iCount; i++)
                    {
                        if (!string.IsNullOrEmpty(iContact.Relateds[i].Type))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Relateds[i].Type));
                        }
                        sbCell.Append(",");
                        if (!string.IsNullOrEmpty(iContact.Relateds[i].Related))
                        {
                            sbCell.Append(ContactExportProcessor.WriteCellToCSV(iContact.Relateds[i].Related));
                        }
                        sbCell.Append(",");
                    }
                    for (; i < iMaxRelatedCount; i++)
                    {
                        sbCell.Append(",,");
                    }

                    // A failed row write is logged and passed on to the outer handler, so the
                    // export returns -5.
                    try
                    {
                        swCSV.WriteLine(sbCell.ToString());
                    }
                    catch (Exception e)
                    {
                        _AppContext.WriteLog("Local Contact Export Processor : Write Failed. {0}", e.Message);
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the try ends here: opening the file, writing the header, or the
                // rethrown row-write error. Rows written before the failure may remain in the
                // file.
                iRet = -5;
                _AppContext.WriteLog("Local Contact Export Processor : Export Failed. {0}", e.Message);
            }
            finally
            {
                // The writer is disposed before the stream, so its buffered text is flushed into
                // the file before the stream is closed.
                if (swCSV != null)
                    swCSV.Dispose();
                if (fsCSV != null)
                    fsCSV.Dispose();
            }

            // The result is 0 unless the catch above set -5.
            return iRet;
        }
        #endregion
    }
}
