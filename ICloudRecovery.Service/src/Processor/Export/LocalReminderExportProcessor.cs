/*
 * Writes reminders into a one-sheet legacy Excel workbook with four columns (title, list, state,
 * date) and reports progress to a progressor supplied by the caller. Process resets state, checks
 * the list and path, makes the folder if it is missing, and then calls ExportToExcel.
 * ExportToExcel fills the sheet in memory and saves only when the loop finished without a cancel.
 * The class scales its own progress callbacks into the Format or Export band before forwarding
 * them, and answers cancel queries from its Stop flag first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TS.Common.Helper;
using TS.Foundation.Data.Reminder;

namespace ICloudRecovery.Service.Processor.Export
{
    /// <summary>
    /// Exports reminders to "Reminders.xls" in the chosen folder. It uses the same two-step
    /// weighted progress and the same error codes as the calendar exporter.
    /// </summary>
    public class LocalReminderExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Picks which weight OnProgressUpdated uses. ExportToExcel sets Format before the rows and
        /// Export just before saving.
        /// </summary>
        private enum WorkStep
        {
            Format,
            Export
        }

        #region Private Constants

        /// <summary>
        /// Formatting maps to 0..0.85 and the file write step adds up to 0.1.
        /// </summary>
        private const double FORMAT_WEIGHT = 0.85;
        private const double EXPORT_WEIGHT = 0.1;

        #endregion //Private Constants

        #region Private Members

        /// <summary>
        /// Only used for logging folder-creation and export failures.
        /// </summary>
        private ApplicationContext _AppContext;

        #endregion //Private Members

        #region Constructor

        /// <summary>
        /// Keeps the given list and path without checking them. Validation happens in each Process
        /// call.
        /// </summary>
        public LocalReminderExportProcessor(ApplicationContext objAppContext, List<ReminderInfoWrapper> reminders, string localPath)
        {
            _AppContext = objAppContext;

            Reminders = reminders;
            ExportPath = localPath;

            // Passed to every forwarded callback and set as Obj in each progress message.
            TypeOfProcessor = ProcessorType.LocalReminderExporter;

            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;

        }

        /// <summary>
        /// Clears Stop and progress state so a reused instance starts fresh.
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
        /// Assigned per run in Process. While it is null, Started, Completed, Failured and Updated
        /// are dropped, and cancel depends only on Interrupted.
        /// </summary>
        private IProgressor Progressor { get; set; }

        /// <summary>
        /// Set by Stop, or by the loop when it detects a cancel. ExportToExcel reads it after the
        /// loop to skip the save.
        /// </summary>
        private bool Interrupted { get; set; }

        private List<ReminderInfoWrapper> Reminders { get; set; }

        private WorkStep Step { get; set; }

        /// <summary>
        /// Offset for finished steps, added to the scaled fraction: 0 during Format and 0.85 from
        /// the Export step on.
        /// </summary>
        private double ValueProcessed { get; set; }

        private string ExportPath { get; set; }

        #endregion //Private Properties

        #region IProcessor Methods

        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        /// <summary>
        /// Each reminder counts as 1024 units, so 5 reminders give 5120. Matches the per-row step
        /// in ExportToExcel.
        /// </summary>
        public ulong Weight()
        {
            var weight = (ulong)0;

            if (Reminders != null)
            {
                if (Reminders.Count > 0)
                {
                    // Count is widened to ulong first, so the product is computed in 64 bits.
                    weight = (((ulong)Reminders.Count) * 1024);
                }
            }
            return weight;
        }

        /// <summary>
        /// 0 on success; -1 null list, -2 empty, -3 no path, -4 folder missing after the create
        /// attempt, -5 exception while building or writing. Completed is raised even after
        /// Failured. Unlike the other exporters, this one does not log the result.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            var error = 0;

            // Clears Progressor, so it has to come before the assignment on the next line.
            Initializer();

            Progressor = progressor;

            // Raised before validation, so a caller sees Started even for a null or empty list.
            OnProgressStarted(null);

            // The first failing check decides the code. An empty list with a missing folder gives
            // -2, since the folder is never examined.
            if (Reminders == null)
            {
                error = -1;
            }
            else if (Reminders.Count <= 0)
            {
                error = -2;
            }
            else if (string.IsNullOrEmpty(ExportPath))
            {
                error = -3;
            }
            else
            {
                // Create errors are swallowed and logged. Only the recheck sets -4.
                if (!Directory.Exists(ExportPath))
                {
                    try
                    {
                        Directory.CreateDirectory(ExportPath);
                    }
                    catch (Exception ex)
                    {
                        _AppContext.WriteLog("Local Reminder Export Processor : Directory Create Failed. {0}", ex.Message);
                    }
                    if (!Directory.Exists(ExportPath))
                    {
                        error = -4;
                    }
                }

                if (error == 0)
                {
                    // Yields 0 (also when cancelled) or -5.
                    error = ExportToExcel(Reminders, ExportPath);
                }
            }

            if (error != 0)
            {
                OnProgressFailured(error, null);
            }

            OnProgressCompleted(null);

            // A saved file and a cancelled run both return 0.
            return error;
        }

        /// <summary>
        /// Only sets the flag, which the loop reads before each row. A later Process call clears it
        /// through Initializer.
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
        /// Example: 1 of 4 rows during Format reports 0.25*0.85 = 0.2125.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
            {
                return;
            }

            // During Export, a fraction of 1.0 would forward 0.85 + 0.1 = 0.95. The clamp caps a
            // fraction above 1, so 1.2 during Format still gives 0.85.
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
        /// A local Stop is returned without asking the caller's progressor. Otherwise the caller
        /// decides, and with no progressor the answer is false.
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
        /// Fills the sheet entirely in memory and creates the file only after the loop, so a cancel
        /// or an exception while filling rows writes nothing to disk. Returns 0 or -5.
        /// </summary>
        private int ExportToExcel(List<ReminderInfoWrapper> reminders, string localPath)
        {
            // Dates below are written with ToString, so the display-language culture decides their
            // text.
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
            // Denominator for the row fractions and the Total field of each progress message.
            var total = reminders.Count;
            var current = 0;

            Step = WorkStep.Format;

            try
            {
                wb = new HSSFWorkbook();
                sheet = wb.CreateSheet("Reminders");
                sheet.DefaultColumnWidth = 30;

                font = wb.CreateFont();
                font.FontHeightInPoints = 16;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                #region insert header
                // The header is row 0, and the first reminder goes to row 1.
                row = sheet.CreateRow(iRow++);
                row.RowStyle = style;

                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Title");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("List");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("State");
                cell = row.CreateCell(iCol++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Date");

                // Data rows use a 12pt style, separate from the 16pt header style.
                font = wb.CreateFont();
                font.FontHeightInPoints = 12;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;
                #endregion //insert header

                var totalSpace = Weight();
                var totalProcessed = (ulong)0;

                foreach (var item in reminders)
                {
                    // Checked before each row, so a row is either fully written or not started.
                    // The partly filled sheet is then discarded.
                    if (OnProgressCancelled())
                    {
                        Interrupted = true;
                        break;
                    }

                    current++;

                    // Grows in step with Weight and reaches TotalSpace on the last row: 3
                    // reminders end at 3072.
                    totalProcessed += 1024;

                    var args = new ProgressMsgArgs()
                    {
                        Total = total,
                        Current = current,
                        TotalSpace = totalSpace,
                        TotalProcessed = totalProcessed,
                        Obj = TypeOfProcessor
                    };

                    // Safe from divide by zero: Process refuses an empty list before reaching
                    // here.
                    OnProgressUpdated(((double)current / total), args);


                    #region insert message
                    row = sheet.CreateRow(iRow++);
                    row.RowStyle = style;
                    // Each data row restarts at column 0, because the header left iCol at 4.
                    iCol = 0;

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    cell.SetCellValue(item.Title);

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    cell.SetCellValue(item.List);

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    // Completed is written as text rather than as a boolean cell: true gives
                    // "Completed" and false gives "Not Completed".
                    cell.SetCellValue(item.Completed ? "Completed" : "Not Completed");

                    cell = row.CreateCell(iCol++);
                    cell.CellStyle = row.RowStyle;
                    // A DateTime with zero ticks is treated as having no date and leaves the cell
                    // blank instead of printing the minimum date.
                    if (item.Date.Ticks == 0)
                    {
                        cell.SetCellValue("");
                    }
                    else
                    {
                        // ToLocalTime treats an Unspecified Kind as UTC and leaves a Local value
                        // as it is, before the culture-formatted text is made.
                        cell.SetCellValue(item.Date.ToLocalTime().ToString());
                    }
                    #endregion //insert message
                }

                // A cancelled run writes no file and still returns 0.
                if (!Interrupted)
                {
                    // Format is finished, so the offset becomes 0.85 for any update made during
                    // Export.
                    ValueProcessed += FORMAT_WEIGHT;

                    Step = WorkStep.Export;

                    // Overwrites an existing Reminders.xls.
                    fs = new FileStream(Path.Combine(localPath, "Reminders.xls"), FileMode.Create,
                        FileAccess.Write, FileShare.None);
                    // The workbook is serialized to the stream here. An exception while opening or
                    // writing the file becomes -5.
                    wb.Write(fs);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the sheet, opening the file or writing ends up here,
                // and the return code does not say which.
                error = -5;
                _AppContext.WriteLog("Local Reminder Export Processor : Export Failed. {0}", ex.Message);
            }

            //close workbook and file stream  
            if (wb != null)
            {
                // Closed outside the try, so the workbook and stream are released whether the run
                // saved, failed or was cancelled.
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
