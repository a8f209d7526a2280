/*
 * Writes a list of call records into a one-sheet legacy Excel workbook on disk and reports
 * progress to a progressor supplied by the caller. Process resets run state, checks the list and
 * the folder, and creates the folder if needed. It then hands off to ExportToExcel, which builds a
 * header row and one data row per call in memory and saves the file only if no cancel arrived.
 * Progress goes through this object's own IProgressor methods, which scale each row fraction by
 * the current step's weight and add ValueProcessed before forwarding. Stop, or a cancel answer
 * from the caller, ends the row loop at its next check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using log4net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TS.Common.Helper;
using TS.Foundation.Data.CallHistory;

namespace ICloudRecovery.Service.Processor.Export
{
    /// <summary>
    /// Exports call history to "CallHistory.xls" in the chosen folder, with the same progress
    /// weighting and error codes as the other local exporters.
    /// </summary>
    public class LocalCallHistoryExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Selects the weight band that OnProgressUpdated applies: Format while rows are built, and
        /// Export once the rows are done and the file is being saved.
        /// </summary>
        private enum WorkStep
        {
            Format,
            Export
        }

        #region Private Constants

        /// <summary>
        /// Row building fills up to 0.85 of this processor's progress and the save step up to a
        /// further 0.1.
        /// </summary>
        private const double FORMAT_WEIGHT = 0.85;
        private const double EXPORT_WEIGHT = 0.1;

        #endregion //Private Constants

        #region Private Members

        /// <summary>
        /// Used only to write log entries when folder creation or the export fails.
        /// </summary>
        private ApplicationContext _AppContext;

        #endregion //Private Members

        #region Constructor

        /// <summary>
        /// Stores the list and path as given. Nothing is checked until Process, which maps a null
        /// list, an empty list or an empty path to its error code.
        /// </summary>
        public LocalCallHistoryExportProcessor(ApplicationContext objAppContext, List<CallHistoryInfoWrapper> histories,
            string localPath)
        {
            _AppContext = objAppContext;

            Histories = histories;
            ExportPath = localPath;

            // The caller's progressor receives this value as the sender in every forwarded
            // callback and as Obj in each progress message.
            TypeOfProcessor = ProcessorType.LocalCallHistoryExporter;

            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }

        /// <summary>
        /// Resets the Stop flag and progress so each Process call starts fresh.
        /// </summary>
        private void Initializer()
        {
            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }

        #endregion //Constructor

        #region Private Properties

        private ProcessorType TypeOfProcessor { get; set; }

        /// <summary>
        /// Stays null until Process assigns it. Each forwarding method checks for null first, so
        /// with no progressor every callback is simply dropped.
        /// </summary>
        private IProgressor Progressor { get; set; }

        /// <summary>
        /// Set by Stop, or by the row loop when it sees a cancel. ExportToExcel reads it after the
        /// loop to decide whether to save.
        /// </summary>
        private bool Interrupted { get; set; }

        private WorkStep Step { get; set; }

        /// <summary>
        /// Sum of the weights of finished steps: 0 while rows are built and 0.85 once they are
        /// done. It is added to every scaled fraction before forwarding.
        /// </summary>
        private double ValueProcessed { get; set; }

        private List<CallHistoryInfoWrapper> Histories { get; set; }

        private string ExportPath { get; set; }

        #endregion //Private Properties

        #region IProcessor Methods

        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        /// <summary>
        /// 1024 units per call record, for example 10 calls give 10240. The loop adds the same
        /// amount per row.
        /// </summary>
        public ulong Weight()
        {
            var weight = (ulong)0;

            if (Histories != null)
            {
                if (Histories.Count > 0)
                {
                    weight = (((ulong)Histories.Count) * 1024);
                }
            }
            return weight;
        }

        /// <summary>
        /// Returns 0, or -1 null list, -2 empty list, -3 empty path, -4 folder unavailable, -5
        /// build or write exception. Failured, when raised, always comes before Completed.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            var error = 0;

            // Must run before the next line, because it clears Progressor. Calling it afterwards
            // would drop the caller's progressor.
            Initializer();

            Progressor = progressor;

            // Started is raised before any check, so even a rejected list produces Started,
            // Failured and Completed, in that order.
            OnProgressStarted(null);

            // The checks run in this order and the first one that fails sets the code. For
            // example, a null list with an empty path returns -1, not -3.
            if (Histories == null)
            {
                error = -1;
            }
            else if (Histories.Count <= 0)
            {
                error = -2;
            }
            else if (string.IsNullOrEmpty(ExportPath))
            {
                error = -3;
            }
            else
            {
                // The exception is only logged. Whether the folder now exists decides the error.
                if (!Directory.Exists(ExportPath))
                {
                    try
                    {
                        Directory.CreateDirectory(ExportPath);
                    }
                    catch (Exception ex)
                    {
                        _AppContext.WriteLog("Local Call History Export Processor : Directory Create Failed. {0}",
                            ex.Message);
                    }
                    if (!Directory.Exists(ExportPath))
                    {
                        error = -4;
                    }
                }

                if (error == 0)
                {
                    // ExportToExcel returns either 0, including after a cancel, or -5 when
                    // anything inside it threw.
                    error = ExportToExcel(Histories, ExportPath);
                }
            }

            if (error != 0)
            {
                OnProgressFailured(error, null);
            }

            OnProgressCompleted(null);

            // The result is logged for every outcome, including success and cancel.
            LogManager.GetLogger("LocalCallHistoryExportProcessor")
                .Info(string.Format("ExportToExcel Result:{0}", error));

            return error;
        }

        /// <summary>
        /// Only raises a flag. The loop sees it at its next per-row check, so a Stop during the
        /// save itself does not stop the write. A Stop made before Process is cleared by
        /// Initializer.
        /// </summary>
        public void Stop()
        {
            Interrupted = true;
        }

        #endregion IProcessor Methods

        #region IProgressor Methods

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
        /// Scales a step fraction into that step's band. For example, the last of 8 rows during
        /// Format reports 0.85.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
            {
                return;
            }

            // Example during Format with 4 of 4 rows: 1.0*0.85 = 0.85, plus a ValueProcessed of 0,
            // forwards 0.85. During Export, a fraction of 0.5 would forward 0.85 + 0.05 = 0.9.
            switch (Step)
            {
                case WorkStep.Format:
                    dblProgress *= FORMAT_WEIGHT;
                    if (dblProgress > FORMAT_WEIGHT)
                    {
                        dblProgress = FORMAT_WEIGHT;
                    }
                    break;
                case WorkStep.Export:
                    dblProgress *= EXPORT_WEIGHT;
                    if (dblProgress > EXPORT_WEIGHT)
                    {
                        dblProgress = EXPORT_WEIGHT;
                    }
                    break;
            }
            Progressor.OnProgressUpdated((ValueProcessed + dblProgress), args);
        }

        public void OnProgressSucceed(object obj)
        {
        }

        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }

        /// <summary>
        /// The row loop queries this before each row, and a true answer from either source ends the
        /// loop.
        /// </summary>
        public bool OnProgressCancelled()
        {
            var breakOut = Interrupted;

            if (!breakOut)
            {
                if (Progressor != null)
                {
                    breakOut = Progressor.OnProgressCancelled();
                }
            }

            return breakOut;
        }

        #endregion IProgressor Methods

        #region Private Logic

        /// <summary>
        /// Builds the whole workbook in memory and opens the file only after every row is done. An
        /// exception or a cancel during row building therefore leaves any existing CallHistory.xls
        /// untouched. Returns 0 or -5.
        /// </summary>
        private int ExportToExcel(List<CallHistoryInfoWrapper> histories, string localPath)
        {
            // The culture affects the date text and the TimeSpan text written in the rows.
            Thread.CurrentThread.CurrentCulture = IoC.Get<ILanguageService>().GetCurrentLanguageInfo().Info;
            var error = 0;

            FileStream fs = null;
            IWorkbook wb = null;
            ISheet sheet = null;
            ICellStyle style = null;
            IFont font = null;
            IRow row = null;
            ICell cell = null;
            var iRow = 0;
            var iCol = 0;
            // Row count used for the fraction current/total and for the Total field of each
            // progress message.
            var total = histories.Count;
            var current = 0;

            // Reset to Format so the per-row updates are scaled by FORMAT_WEIGHT.
            Step = WorkStep.Format;

            try
            {
                wb = new HSSFWorkbook();
                sheet = wb.CreateSheet("Call History");
                sheet.DefaultColumnWidth = 30;

                font = wb.CreateFont();
                font.FontHeightInPoints = 16;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                #region insert header

                // The header takes row 0, so data rows start at index 1 and iRow ends at the
                // record count plus one.
                row = sheet.CreateRow(iRow++);
                row.RowStyle = style;

                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Name");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Number");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Date");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Type");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Duration");

                // Rows created after this point use the 12pt style. The header keeps 16pt.
                font = wb.CreateFont();
                font.FontHeightInPoints = 12;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                #endregion //insert header

                string strValue = null;
                var totalSpace = Weight();
                var totalProcessed = (ulong)0;

                foreach (var item in histories)
                {
                    // Checked before a row is started, so a cancel never leaves half a row. The
                    // rows built so far are discarded because the save below is skipped.
                    if (OnProgressCancelled())
                    {
                        Interrupted = true;
                        break;
                    }

                    current++;

                    // Kept in step with Weight: after the last of 10 rows, both TotalProcessed and
                    // TotalSpace are 10240.
                    totalProcessed += 1024;

                    var args = new ProgressMsgArgs()
                    {
                        Total = total,
                        Current = current,
                        TotalSpace = totalSpace,
                        TotalProcessed = totalProcessed,
                        Obj = TypeOfProcessor
                    };

                    // total is never 0 here because an empty list is rejected in Process.
                    OnProgressUpdated(((double)current / total), args);


                    #region insert message

                    row = sheet.CreateRow(iRow++);
                    row.RowStyle = style;
                    // Restarts at column 0 for each data row, because the header left iCol at 5.
                    iCol = 0;

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    cell.SetCellValue(item.Name);

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    cell.SetCellValue(item.Number);

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    // ToLocalTime treats an Unspecified DateTime as UTC and leaves a Local one
                    // unchanged, so the text depends on the Kind of Date.
                    cell.SetCellValue(item.Date.ToLocalTime().ToString());

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    // Reset on each row so a type outside the three cases leaves the cell empty
                    // instead of repeating the previous row's text.
                    strValue = null;
                    switch (item.Type)
                    {
                        case CallHistoryType.Incoming:
                            strValue = "Incoming";
                            break;
                        case CallHistoryType.Outgoing:
                            strValue = "Outgoing";
                            break;
                        case CallHistoryType.Missed:
                            strValue = "Missed";
                            break;
                    }
                    if (strValue != null)
                    {
                        cell.SetCellValue(strValue);
                    }

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    // Duration is treated as seconds and truncated to int. For example, 125
                    // becomes "00:02:05", and durations of a day or more print with a day part.
                    cell.SetCellValue(new TimeSpan(0, 0, (int)item.Duration).ToString());

                    #endregion //insert message
                }

                // On cancel nothing is saved and the method still returns 0.
                if (!Interrupted)
                {
                    // Marks Format as complete, so any update made during Export starts from 0.85.
                    ValueProcessed += FORMAT_WEIGHT;

                    Step = WorkStep.Export;

                    // Overwrites any existing CallHistory.xls in the folder.
                    fs = new FileStream(Path.Combine(localPath, "CallHistory.xls"), FileMode.Create,
                        FileAccess.Write, FileShare.None);
                    // NPOI serializes the in-memory workbook to the stream here. A failure in
                    // opening or writing lands in the catch below as -5.
                    wb.Write(fs);
                }
            }
            catch (Exception ex)
            {
                // Every exception from building rows, opening the file or writing ends here, and
                // only its message is logged.
                error = -5;
                _AppContext.WriteLog("Local Call History Export Processor : Export Failed. {0}", ex.Message);
            }

            //close workbook and file stream  
            if (wb != null)
            {
                // Runs after the try and catch, so the workbook and stream are released on
                // success, failure and cancel alike.
                wb.Close();
            }
            if (fs != null)
            {
                fs.Dispose();
            }

            return error;
        }

        #endregion //Private Logic
    }
}
