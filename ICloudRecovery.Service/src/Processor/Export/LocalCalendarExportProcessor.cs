/*
 * Exports a list of calendar entries to a single Calendars.xls workbook in a local folder while
 * reporting progress to a caller-supplied progressor. Process resets run state, checks the list
 * and path, creates the folder if needed and then calls ExportToExcel. ExportToExcel writes a
 * header row and one row per entry, then saves the file. The class is also its own IProgressor: it
 * scales each update by the current step's weight, adds the completed share held in ValueProcessed
 * and forwards the result. A Stop call or a cancel from the outer progressor is checked before
 * each entry.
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
using TS.Foundation.Data.Calendar;

namespace ICloudRecovery.Service.Processor.Export
{
    public class LocalCalendarExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Chooses which weight OnProgressUpdated applies to an incoming fraction.
        /// </summary>
        private enum WorkStep
        {
            Format,
            Export
        }

        #region Private Constants

        /// <summary>
        /// Share of the forwarded progress given to building rows: a formatting fraction of 1.0
        /// reaches the caller as 0.85.
        /// </summary>
        private const double FORMAT_WEIGHT = 0.85;
        /// <summary>
        /// Scale for updates received while Step is Export; ExportToExcel sends none after
        /// switching to that step.
        /// </summary>
        private const double EXPORT_WEIGHT = 0.1;

        #endregion //Private Constants

        #region Private Members

        private ApplicationContext _AppContext;

        #endregion //Private Members

        #region Constructor

        /// <summary>
        /// The run state set here is set again by Initializer, so every Process call starts from
        /// the same values.
        /// </summary>
        public LocalCalendarExportProcessor(ApplicationContext objAppContext, List<CalendarInfoWrapper> calendars, string localPath)
        {
            _AppContext = objAppContext;

            Calendars = calendars;
            ExportPath = localPath;

            TypeOfProcessor = ProcessorType.LocalCalendarExporter;

            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;

        }

        /// <summary>
        /// Clears the flag, progress base and step so the processor can be run again; a Stop issued
        /// before Process is therefore cleared as well.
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
        /// The outer listener; while it is null every notification is dropped.
        /// </summary>
        private IProgressor Progressor { get; set; }

        private bool Interrupted { get; set; }

        private List<CalendarInfoWrapper> Calendars { get; set; }

        private WorkStep Step { get; set; }

        /// <summary>
        /// Completed share added as a base to every forwarded update; it becomes 0.85 once
        /// formatting finishes.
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
        /// Counts 1024 units per entry, e.g. 3 entries give 3072; a null or empty list gives 0.
        /// ExportToExcel reports this as TotalSpace.
        /// </summary>
        public ulong Weight()
        {
            var weight = (ulong)0;

            if (Calendars != null)
            {
                if (Calendars.Count > 0)
                {
                    weight = (((ulong)Calendars.Count) * 1024);
                }
            }
            return weight;
        }

        /// <summary>
        /// Returns 0 on success, -1 for a null list, -2 for an empty one, -3 for an empty path, -4
        /// if the folder cannot be created, or -5 from ExportToExcel.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            var error = 0;

            Initializer();

            Progressor = progressor;

            OnProgressStarted(null);

            if (Calendars == null)
            {
                error = -1;
            }
            else if (Calendars.Count <= 0)
            {
                error = -2;
            }
            else if (string.IsNullOrEmpty(ExportPath))
            {
                error = -3;
            }
            else
            {
                if (!Directory.Exists(ExportPath))
                {
                    try
                    {
                        Directory.CreateDirectory(ExportPath);
                    }
                    catch (Exception ex)
                    {
                        _AppContext.WriteLog("LocalCalendarExportProcessor : Directory Create Failed. {0}", ex.Message);
                    }
                    // Existence is checked again instead of relying on the catch, so a failed
                    // create is logged and then reported as -4.
                    if (!Directory.Exists(ExportPath))
                    {
                        error = -4;
                    }
                }

                if (error == 0)
                {
                    error = ExportToExcel(Calendars, ExportPath);
                }
            }

            if (error != 0)
            {
                OnProgressFailured(error, null);
            }

            // Completed is raised whether or not the run failed, after any failure notice.
            OnProgressCompleted(null);

            LogManager.GetLogger("LocalCalendarExportProcessor").Info(string.Format("ExportToExcel Result:{0}", error));

            return error;
        }

        /// <summary>
        /// Only sets the flag; it takes effect at the next per-entry check in ExportToExcel.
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
        /// Example: in Format with 2 of 4 entries done, 0.5 × 0.85 = 0.425, plus a ValueProcessed
        /// of 0, gives 0.425. The clamp keeps a fraction above 1.0 from passing the step's weight.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
            {
                return;
            }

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

        /// <summary>
        /// Forwards TypeOfProcessor in place of the given object so the listener can tell which
        /// processor failed.
        /// </summary>
        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }

        /// <summary>
        /// A local Stop wins. Otherwise the caller's progressor is asked.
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

        private int ExportToExcel(List<CalendarInfoWrapper> calendars, string localPath)
        {
            // Sets the thread culture from the language service so the DateTime.ToString calls
            // below format dates in that language; the setting stays on the thread after this
            // method returns.
            Thread.CurrentThread.CurrentCulture = IoC.Get<ILanguageService>().GetCurrentLanguageInfo().Info;
            var error = 0;

            FileStream fs = null;
            IWorkbook wb = null;
            ISheet sheet = null;
            ICellStyle style = null;
            IFont font = null;
            IRow row = null;
            var iRow = 0;
            var iCol = 0;
            // Process only calls this method with at least one entry, so the division at the
            // progress update never divides by zero.
            var total = calendars.Count;
            var current = 0;

            Step = WorkStep.Format;

            try
            {
                wb = new HSSFWorkbook();
                sheet = wb.CreateSheet("Calendars");
                sheet.DefaultColumnWidth = 30;

                font = wb.CreateFont();
                font.FontHeightInPoints = 16;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                #region insert header
                // Header row in 16-point Tahoma; its five columns must stay in the same order as
                // the cells written for each entry.
                row = sheet.CreateRow(iRow++);
                row.RowStyle = style;

                var cellTitle = row.CreateCell(iCol++);
                cellTitle.CellStyle = row.RowStyle;
                cellTitle.SetCellValue("Title");
                var cellStart = row.CreateCell(iCol++);
                cellStart.CellStyle = row.RowStyle;
                cellStart.SetCellValue("Start Date");
                var cellEnd = row.CreateCell(iCol++);
                cellEnd.CellStyle = row.RowStyle;
                cellEnd.SetCellValue("End Date");
                var cellLocation = row.CreateCell(iCol++);
                cellLocation.CellStyle = row.RowStyle;
                cellLocation.SetCellValue("Location");
                var cellNote = row.CreateCell(iCol++);
                cellNote.CellStyle = row.RowStyle;
                cellNote.SetCellValue("Note");


                // A new 12-point font and style for data rows; the header cells keep the style
                // they were already given.
                font = wb.CreateFont();
                font.FontHeightInPoints = 12;
                font.FontName = "Tahoma";
                style = wb.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;
                #endregion //insert header

                // TotalProcessed grows by 1024 per entry, so it equals totalSpace at the last
                // entry.
                var totalSpace = Weight();
                var totalProcessed = (ulong)0;

                foreach (var calendar in calendars)
                {
                    // Checked before each row; a cancel leaves the loop and sets Interrupted so
                    // that no file is written, and the method still returns 0.
                    if (OnProgressCancelled())
                    {
                        Interrupted = true;
                        break;
                    }

                    current++;

                    totalProcessed += 1024;

                    var args = new ProgressMsgArgs()
                    {
                        Total = total,
                        Current = current,
                        TotalSpace = totalSpace,
                        TotalProcessed = totalProcessed,
                        Obj = TypeOfProcessor
                    };

                    // Sent before the entry's row is added, e.g. the first of 4 entries reports
                    // 0.25.
                    OnProgressUpdated(((double)current / total), args);


                    #region insert message
                    row = sheet.CreateRow(iRow++);
                    row.RowStyle = style;
                    // Column index goes back to zero for each data row.
                    iCol = 0;

                    var contTitle = row.CreateCell(iCol++);
                    contTitle.CellStyle = row.RowStyle;
                    contTitle.SetCellValue(calendar.Title);

                    var contStart = row.CreateCell(iCol++);
                    contStart.CellStyle = row.RowStyle;
                    // Dates are stored as text in the current culture, not as spreadsheet date
                    // cells.
                    contStart.SetCellValue(calendar.DateStarted.ToString());

                    var contEnd = row.CreateCell(iCol++);
                    contEnd.CellStyle = row.RowStyle;
                    contEnd.SetCellValue(calendar.DateEnded.ToString());

                    var contLocation = row.CreateCell(iCol++);
                    contLocation.CellStyle = row.RowStyle;
                    contLocation.SetCellValue(calendar.Location);

                    var contNote = row.CreateCell(iCol++);
                    contNote.CellStyle = row.RowStyle;
                    contNote.SetCellValue(calendar.Note);
                    #endregion //insert message
                }

                if (!Interrupted)
                {
                    // Marks formatting as done so any later update is forwarded on top of 0.85.
                    ValueProcessed += FORMAT_WEIGHT;

                    Step = WorkStep.Export;

                    // FileMode.Create replaces an existing Calendars.xls, and FileShare.None keeps
                    // other handles out while it is written.
                    fs = new FileStream(Path.Combine(localPath, "Calendars.xls"), FileMode.Create,
                        FileAccess.Write, FileShare.None);
                    wb.Write(fs);
                }
            }
            catch (Exception ex)
            {
                // An exception from building or saving the workbook gives -5 and logs its message.
                error = -5;
                _AppContext.WriteLog("Local Calendar Export Processor : Export Failed. {0}", ex.Message);
            }

            //close workbook and file stream  
            if (wb != null)
            {
                // Runs after both success and failure; the workbook is closed before the stream is
                // disposed.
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
