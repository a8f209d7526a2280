/*
 * Exports a list of notes into one spreadsheet, Notes.xls, inside a target folder, and copies each
 * note's image attachments into an Attachments subfolder. Process validates the input, makes sure
 * the folder exists and then calls ExportToExcel. ExportToExcel builds the workbook row by row and
 * writes it only if no cancellation was seen. Progress goes through this class's IProgressor
 * methods, which scale it by the current WorkStep and forward it to the caller's progressor.
 * Interrupted, Step and ValueProcessed are shared run state, reset by Initializer at the start of
 * each Process call.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using TS.Common.Helper;
using TS.Foundation.Data.Note;
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Core;

namespace ICloudRecovery.Service.Processor.Export
{
    /// <summary>
    /// Runs as a processor that is also its own progressor. It sits between the export loop and the
    /// caller's IProgressor so it can rescale progress and merge its own stop flag with the
    /// caller's cancellation.
    /// </summary>
    public class LocalNoteExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Share of the overall 0..1 progress range given to building the workbook. The export step
        /// gets EXPORT_WEIGHT.
        /// </summary>
        private const double FORMAT_WEIGHT = 0.85;
        private const double EXPORT_WEIGHT = 0.10;

        /// <summary>
        /// The note list and path are kept as given and only checked in Process, so a null list or
        /// empty path is accepted here.
        /// </summary>
        public LocalNoteExportProcessor(ApplicationContext objAppContext,
                                        List<NoteInfoWrapper> notes, string localPath)
        {
            this._AppContext = objAppContext;
            this.Notes = notes;
            this.ExportPath = localPath;
            this.TypeOfProcessor = ProcessorType.LocalNoteExporter;
            this.Progressor = null;
            this.Interrupted = false;
            this.ValueProcessed = 0;
            this.Step = WorkStep.Format;
        }

        /// <summary>
        /// Clears the per-run state so the same instance can be run again. Notes and ExportPath are
        /// left untouched.
        /// </summary>
        private void Initializer()
        {
            this.Progressor = null;
            this.Interrupted = false;
            this.ValueProcessed = 0;
            this.Step = WorkStep.Format;
        }

        private ProcessorType TypeOfProcessor { get; set; }
        private IProgressor Progressor { get; set; }
        private bool Interrupted { get; set; }
        private WorkStep Step { get; set; }
        /// <summary>
        /// Progress already finished by earlier steps, added to the scaled progress of the current
        /// step. It becomes FORMAT_WEIGHT once the workbook is built.
        /// </summary>
        private double ValueProcessed { get; set; }
        private List<NoteInfoWrapper> Notes  { get; set; }
        private string ExportPath { get; set; }

        #region IProcessor
        public ProcessorType Type()
        {
            return this.TypeOfProcessor;
        }

        /// <summary>
        /// Counts every note as 1024 units, however many content items it has. For example, 3 notes
        /// give 3072, and a null or empty list gives 0.
        /// </summary>
        public ulong Weight()
        {
            ulong totalSize = 0;

            if (this.Notes != null && this.Notes.Count > 0)
            {
                totalSize = (uint)this.Notes.Count * (1024UL);
            }

            return totalSize;
        }

        /// <summary>
        /// The result is an EiPhoneDeviceState code cast to int. OnProgressStarted is always sent
        /// first and OnProgressCompleted last, and OnProgressFailured comes just before completion
        /// when the result is not Success.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            int iResult = (int)EiPhoneDeviceState.Success;
            this.Initializer();

            this.Progressor = progressor;
            this.OnProgressStarted(null);

            // The checks run in order, and the first one that fails sets the result: a null list,
            // then an empty list, then an empty path.
            if (this.Notes == null)
            {
                iResult = (int)EiPhoneDeviceState.InvalidArgument;
            }
            else if (this.Notes.Count <= 0)
            {
                iResult = (int)EiPhoneDeviceState.NullOrEmpty;
            }
            else if (string.IsNullOrEmpty(this.ExportPath))
            {
                iResult = (int)EiPhoneDeviceState.InvalidPath;
            }
            else
            {
                if (!Directory.Exists(this.ExportPath))
                {
                    try
                    {
                        // A creation error is only logged here. The Directory.Exists check that
                        // follows decides whether the run fails.
                        Directory.CreateDirectory(this.ExportPath);
                    }
                    catch (Exception ex)
                    {
                        this._AppContext.WriteLog("Local Note Export Processor : Directory Create Failed. {0}", ex.Message);
                    }
                }

                if (!Directory.Exists(this.ExportPath))
                {
                    iResult = (int)EiPhoneDeviceState.DirectoryCreateFailed;
                }
                else
                {
                    //-----------------------------------------------------------
                    // Excel
                    //-----------------------------------------------------------
                    iResult = this.ExportToExcel(this.Notes, this.ExportPath);
                }
            }

            if (iResult != (int)EiPhoneDeviceState.Success)
            {
                this.OnProgressFailured(iResult, null);
            }

            this.OnProgressCompleted(null);
            return iResult;
        }

        /// <summary>
        /// Only sets a flag. ExportToExcel notices it at the next note or content item through
        /// Interrupted or OnProgressCancelled.
        /// </summary>
        public void Stop()
        {
            this.Interrupted = true;
        }
        #endregion

        #region IProgressor
        public void OnProgressStarted(object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressStarted(this.TypeOfProcessor);
            }
        }

        public void OnProgressCompleted(object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressCompleted(this.TypeOfProcessor);
            }
        }

        /// <summary>
        /// Maps step-local progress into the overall range. For example, 0.5 during Format gives
        /// 0.425 with ValueProcessed 0. During Export, ValueProcessed is 0.85, so 0.5 gives 0.85 +
        /// 0.05 = 0.9. The clamp keeps input above 1 within the step's share.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (this.Progressor != null)
            {
                switch (this.Step)
                {
                    case WorkStep.Format:
                        dblProgress = dblProgress * FORMAT_WEIGHT;
                        if (dblProgress > FORMAT_WEIGHT)
                        {
                            dblProgress = FORMAT_WEIGHT;
                        }
                        break;

                    case WorkStep.Export:
                        dblProgress = dblProgress * EXPORT_WEIGHT;
                        if (dblProgress > EXPORT_WEIGHT)
                        {
                            dblProgress = EXPORT_WEIGHT;
                        }
                        break;
                }
                this.Progressor.OnProgressUpdated(this.ValueProcessed + dblProgress, args);
            }
        }

        public void OnProgressSucceed(object obj)
        {}

        public void OnProgressFailured(int iError, object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressFailured(iError, this.TypeOfProcessor);
            }
        }

        /// <summary>
        /// Reports cancellation if Stop was called. Otherwise it asks the caller's progressor, and
        /// it reports false when there is none.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool isCanceled = this.Interrupted;

            if (!isCanceled)
            {
                if (this.Progressor != null)
                {
                    isCanceled = this.Progressor.OnProgressCancelled();
                }
            }
            return isCanceled;
        }
        #endregion

        #region Notes
        private ApplicationContext _AppContext;
        private enum WorkStep
        {
            Format = 0,
            Export
        }

        /// <summary>
        /// Returns the text after the last '\\', '/' or ':'. For example, "a/b\\c.jpg" gives
        /// "c.jpg", and "dir/" gives an empty string. Null or empty input is returned unchanged.
        /// </summary>
        private static string LeafName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            int index = name.LastIndexOfAny(new[] { '\\', '/', ':' });
            return (index >= 0) ? name.Substring(index + 1) : name;
        }

        /// <summary>
        /// Returns Success, or SaveFileFailed if anything in the try block throws. A cancelled run
        /// also returns Success but writes no file.
        /// </summary>
        private int ExportToExcel(List<NoteInfoWrapper> notes, string localPath)
        {
            // Sets the thread culture to the current application language, which controls how the
            // Date column values are formatted by ToString.
            Thread.CurrentThread.CurrentCulture = IoC.Get<ILanguageService>().GetCurrentLanguageInfo().Info;

            int iResult = (int)EiPhoneDeviceState.Success;

            FileStream fileStream = null;
            IWorkbook workbook = null;
            ISheet sheet = null;
            ICellStyle cellStyle = null;
            IFont font = null;
            IRow row = null;
            ICell cell = null;

            int contentCount = 0;
            int iRow = 0;
            int iCell = 0;

            int valueTotalContentSpace = 0;
            int valueContentProcessed = 0;
            
            // Total Note Content Count
            foreach (NoteInfoWrapper note in notes)
            {
                if (note.Contents != null)
                {
                    valueTotalContentSpace += note.Contents.Count;
                }
            }

            // Export Meta Data
            this.Step = WorkStep.Format;
            try
            {
                workbook = new HSSFWorkbook();
                sheet = workbook.CreateSheet("Notes");
                sheet.DefaultColumnWidth = 30;

                // font
                font = workbook.CreateFont();
                font.FontHeightInPoints = 16;
                font.FontName = "Tahoma";

                // cell style
                cellStyle = workbook.CreateCellStyle();
                cellStyle.SetFont(font);
                cellStyle.IsHidden = false;

                // Note List Title Row
                row = sheet.CreateRow(iRow++);
                row.RowStyle = cellStyle;

                cell = row.CreateCell(iCell++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Title");

                cell = row.CreateCell(iCell++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Date");

                cell = row.CreateCell(iCell++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Content");

                // font
                font = workbook.CreateFont();
                font.FontHeightInPoints = 12;
                font.FontName = "Tahoma";

                // cell style
                cellStyle = workbook.CreateCellStyle();
                cellStyle.SetFont(font);
                cellStyle.IsHidden = false;

                // Note List
                foreach (NoteInfoWrapper note in notes)
                {
                    if (this.Interrupted)
                    {
                        break;
                    }

                    if (note.Contents != null && note.Contents.Count > 0)
                    {
                        // The space total is the count-based Weight. valueDataProcessed restarts
                        // at zero for each note and grows by 1024 per content item.
                        ulong valueTotalDataSpace = this.Weight();
                        ulong valueDataProcessed  = 0;

                        foreach (NoteContentInfo content in note.Contents)
                        {
                            // Setting Interrupted here stops the outer loop too, at its check
                            // before the next note, and skips writing the file.
                            if (this.OnProgressCancelled())
                            {
                                this.Interrupted = true;
                                break;
                            }

                            contentCount++;
                            valueDataProcessed += 1024;

                            ProgressMsgArgs args = new ProgressMsgArgs();
                            args.Total = valueTotalContentSpace;
                            args.Current = contentCount;
                            args.TotalSpace = valueTotalDataSpace;
                            args.TotalProcessed = valueDataProcessed;
                            args.Obj = this.TypeOfProcessor;
                            // Progress is reported per content item before its row is written.
                            // Item 2 of 4 reports 0.5, which OnProgressUpdated turns into 0.425.
                            this.OnProgressUpdated((double)contentCount / valueTotalContentSpace, args);

                            // Items with empty Content still count toward progress but produce no
                            // row.
                            if (!string.IsNullOrEmpty(content.Content))
                            {
                                row = sheet.CreateRow(iRow++);
                                row.RowStyle = cellStyle;
                                // Each data row fills cells 0 to 2, so the cell index restarts
                                // here.
                                iCell = 0;

                                //Title
                                cell = row.CreateCell(iCell++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(note.Title);

                                // Date
                                cell = row.CreateCell(iCell++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(note.DateCreated.ToLocalTime().ToString());

                                // Content
                                cell = row.CreateCell(iCell++);
                                cell.CellStyle = row.RowStyle;
                                string szContent = null;

                                // Text content goes into the cell as is. Image types are copied,
                                // and the cell shows "[Attachment]" even when the copy fails. Any
                                // other type leaves szContent null, so the Content cell stays
                                // blank.
                                switch (content.Type)
                                {
                                    case NoteContentType.Content:
                                        szContent = content.Content;
                                        break;

                                    case NoteContentType.Jpeg:
                                    case NoteContentType.Png:
                                    case NoteContentType.Tiff:
                                    case NoteContentType.Bmp:
                                        try
                                        {
                                            // The destination name is the leaf of the content's
                                            // Title, or, if that is empty, the file name of the
                                            // source path held in Content.
                                            string szTitle = LeafName(content.Title);
                                            if (string.IsNullOrEmpty(szTitle))
                                            {
                                                szTitle = Path.GetFileName(content.Content);
                                            }
                                            szContent = Path.Combine(localPath, "Attachments");
                                            if (!Directory.Exists(szContent))
                                            {
                                                Directory.CreateDirectory(szContent);
                                            }
                                            szContent = Path.Combine(szContent, szTitle);
                                            // The last argument, true, overwrites an existing
                                            // attachment, so two images with the same leaf name
                                            // keep only the later one.
                                            File.Copy(content.Content, szContent, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            this._AppContext.WriteLog("Local Note Export Processor : File Copy Failed. {0}", ex.Message);
                                        }
                                        szContent = "[Attachment]";
                                        break;
                                }

                                if (!string.IsNullOrEmpty(szContent))
                                {
                                    cell.SetCellValue(szContent);
                                }
                            }
                        }
                    }
                }

                //------------------------------------------------------------
                // Export excel file
                //-------------------------------------------------------------
                if (!this.Interrupted)
                {
                    // Marks the format share as done before the write, so any Export-step progress
                    // would start at 0.85.
                    this.ValueProcessed += FORMAT_WEIGHT;
                    this.Step = WorkStep.Export;

                    // FileMode.Create replaces an existing Notes.xls in the folder.
                    fileStream = new FileStream(Path.Combine(localPath, "Notes.xls"), FileMode.Create, FileAccess.Write, FileShare.None);
                    workbook.Write(fileStream);
                }
            }
            catch (Exception ex)
            {
                iResult = (int)EiPhoneDeviceState.SaveFileFailed;
                this._AppContext.WriteLog("Local Note Export Processor : Export Failed. {0}", ex.Message);
            }

            // Cleanup sits outside the try block, so the workbook is closed and the stream
            // disposed on both success and failure.
            if (workbook != null)
            {
                workbook.Close();
            }

            if (fileStream != null)
            {
                fileStream.Dispose();
            }

            return iResult;
        }
        #endregion
    }
}
