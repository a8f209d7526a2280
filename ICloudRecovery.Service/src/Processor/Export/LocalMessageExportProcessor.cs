/*
 * Exports a list of recovered messages to a legacy Excel workbook under a local folder, and copies
 * attachment files into an Attachments subfolder. It reports progress to a parent progressor as it
 * goes. Process checks the inputs and creates the folder, then hands off to ExportToExcel.
 * ExportToExcel builds a header row and one row per non-empty content item, then writes
 * Messages.xls. Progress from the formatting loop goes through OnProgressUpdated, which uses the
 * shared Step and ValueProcessed state to scale it into a share of the total. Stop sets a flag
 * that the loops check, and the parent progressor can also cancel. Process returns 0 or a negative
 * error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TS.Foundation.Data;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using TS.Common.Helper;
using TS.Foundation.Data.Restore;
using TS.Foundation.Data.Message;
using System.IO;
using NPOI.SS.UserModel;
using System.Threading;
using log4net;



namespace ICloudRecovery.Service.Processor.Export
{
    public class LocalMessageExportProcessor : IProcessor, IProgressor
    {
        /// <summary>
        /// Selects which weight OnProgressUpdated applies; ExportToExcel moves it from Format to
        /// Export once every row has been built.
        /// </summary>
        private enum WorkStep
        {
            Format,
            Export
        }

        /// <summary>
        /// Fractions of the overall 0 to 1 progress range given to each step; for example, a
        /// Format-step report of 0.5 becomes 0.425.
        /// </summary>
        private const double FORMAT_WEIGHT	= 0.85;
        private const double EXPORT_WEIGHT		= 0.10;


        #region Import Condition.
        /// <summary>
        /// Used only to write log lines when directory creation, an attachment copy or the export
        /// fails.
        /// </summary>
        private ApplicationContext _AppContext;

        /// <summary>
        /// The option type picks the ProcessorType reported to the parent progressor; Messages and
        /// iMessage both map to LocalMessageExporter, and unlisted types give Unknown. The list and
        /// path are stored here but not checked until Process runs.
        /// </summary>
        public LocalMessageExportProcessor(ApplicationContext objAppContext, List<MessageInfoWrapper> messages, TS.Foundation.Data.Restore.RestoreOptionType type, string localPath)
        {
            _AppContext	= objAppContext;
            Messages		= messages;
            ExportPath		= localPath;

            switch (type)
            {
                case RestoreOptionType.Messages:
                    TypeOfProcessor	= ProcessorType.LocalMessageExporter;
                    break;
                case RestoreOptionType.iMessage:
                    TypeOfProcessor	= ProcessorType.LocalMessageExporter;
                    break;
                case RestoreOptionType.WhatsApp:
                    TypeOfProcessor	= ProcessorType.LocalWhatsAppExporter;
                    break;
                case RestoreOptionType.Kik:
                    TypeOfProcessor	= ProcessorType.LocalKikExporter;
                    break;
                case RestoreOptionType.Viber:
                    TypeOfProcessor	= ProcessorType.LocalViberExporter;
                    break;
                case RestoreOptionType.Tango:
                    TypeOfProcessor	= ProcessorType.LocalTangoExporter;
                    break;
                default:
                    TypeOfProcessor	= ProcessorType.Unknown;
                    break;
            }

            // Same reset as Initializer; Process calls Initializer again, so the processor can be
            // run more than once.
            Progressor				= null;
            Interrupted				= false;
            ValueProcessed			= 0;
            Step					= WorkStep.Format;
        }
        #endregion
        #region Helper method
        /// <summary>
        /// Resets run state so each Process call starts at zero progress in the Format step with no
        /// pending stop request.
        /// </summary>
        private void Initializer()
        {
            Progressor				= null;
            Interrupted				= false;
            ValueProcessed			= 0;
            Step					= WorkStep.Format;
        }
        #endregion


        #region Helper attributes
        private ProcessorType TypeOfProcessor { get; set; }
        private IProgressor Progressor { get; set; }
        private bool Interrupted { get; set; }
        private WorkStep Step { get; set; }
        /// <summary>
        /// Progress already finished by earlier steps, added as an offset to every scaled update;
        /// it becomes 0.85 once formatting completes.
        /// </summary>
        private double ValueProcessed { get; set; }
        #endregion

        #region Private attributes
        private List<MessageInfoWrapper> Messages { get; set; }
        private string ExportPath { get; set; }
        #endregion


        #region IProcessor members
        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        /// <summary>
        /// Weight is 1024 per message wrapper, not per content item; for example, 3 messages give
        /// 3072, and a null or empty list gives 0.
        /// </summary>
        public ulong Weight()
        {
            ulong nResult			= 0;

            if (Messages != null && Messages.Count > 0)
            {
                nResult				= (ulong)Messages.Count * 1024UL;
            }

            return nResult;			
        }

        /// <summary>
        /// Runs the whole export and returns 0 on success, -1 for a null list, -2 for an empty
        /// list, -3 for an empty path, -4 if the folder cannot be created, or -5 from ExportToExcel
        /// on an exception. Started and Completed are reported in every case, with Failured sent
        /// before Completed when the result is nonzero.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            int nResult				= 0;

            Initializer();

            // Must be set before OnProgressStarted, because every notifier does nothing while
            // Progressor is null.
            Progressor				= progressor;
            OnProgressStarted(null);			

            if (Messages == null)
            {
                nResult				= -1;
            }
            else if (Messages.Count <= 0)
            {
                nResult				= -2;
            }
            else if (string.IsNullOrEmpty(ExportPath))
            {
                nResult				= -3;
            }
            else
            {
                if (!Directory.Exists(ExportPath))
                {
                    try
                    {
                        // A failure here is only logged; the Directory.Exists check below decides
                        // whether to return -4.
                        Directory.CreateDirectory(ExportPath);
                    }
                    catch(Exception ex)
                    {
                        _AppContext.WriteLog("Local Message Export Processor : Directory Create Failed. {0}", ex.Message);
                    }

                    if (!Directory.Exists(ExportPath))
                    {
                        nResult				= -4;
                    }
                }

                if (nResult == 0)
                {
                    nResult					= ExportToExcel(Messages, ExportPath);
                }
            }

            if (nResult != 0)
            {
                OnProgressFailured(nResult, null);
            }
            
            OnProgressCompleted(null);

            LogManager.GetLogger("LocalMessageExportProcessor").Info(string.Format("ExportToExcel Result:{0}", nResult));

            return nResult;
        }

        /// <summary>
        /// Only sets a flag; the export loops check it between items, so the current row is
        /// finished first.
        /// </summary>
        public void Stop()
        {
            Interrupted				= true;
        }
        #endregion

        #region IProgressor members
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
        /// Scales the step-local fraction into its share of the total and adds ValueProcessed; for
        /// example, in Format 0.4 becomes 0.34, and anything above 1 is capped at 0.85.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null) return;

            switch (Step)
            {
                case WorkStep.Format:
                    {
                        dblProgress	*= FORMAT_WEIGHT;
                        if (dblProgress > FORMAT_WEIGHT) dblProgress = FORMAT_WEIGHT;
                    }
                    break;
                case WorkStep.Export:
                    {
                        dblProgress	*= EXPORT_WEIGHT;
                        if (dblProgress > EXPORT_WEIGHT) dblProgress = EXPORT_WEIGHT;
                    }
                    break;
            }

            Progressor.OnProgressUpdated(ValueProcessed + dblProgress, args);            
        }

        public void OnProgressSucceed(object obj)
        {
            ;//It's by design.
        }

        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }

        /// <summary>
        /// True if Stop was called; otherwise it asks the parent, so a cancel from the outer
        /// progressor also ends the export loop.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool bResult = Interrupted;

            if (!bResult && Progressor != null)
            {
                bResult			= Progressor.OnProgressCancelled();
            }

            return bResult;
        }
        #endregion
        
        #region Private methods
        //Private method
        private int ExportToExcel(List<MessageInfoWrapper> messages, string localPath)
        {
            // Sets the thread culture from the language service, which controls how ToString
            // formats dates in the Time column.
            Thread.CurrentThread.CurrentCulture	= IoC.Get<ILanguageService>().GetCurrentLanguageInfo().Info;

            int nResult						= 0;

            FileStream file						= null;
            IWorkbook workBook					= null;
            ISheet sheet						= null;
            ICellStyle style					= null;
            IFont font							= null;

            IRow row							= null;
            ICell cell							= null;

            int rowIndex						= 0;
            int colIndex						= 0;

            // count is the total number of content items across all messages and serves as the
            // progress denominator; processed counts items visited, including those skipped for
            // empty content.
            int count							= 0;
            int processed						= 0;

            foreach (MessageInfoWrapper mInfo in messages)
            {
                if (mInfo.Contents != null)
                {
                    count						+= mInfo.Contents.Count;
                }
            }


            Step	= WorkStep.Format;
            try
            {

                // HSSF produces the binary .xls format, which matches the Messages.xls name
                // written at the end.
                workBook			= new NPOI.HSSF.UserModel.HSSFWorkbook();
                sheet				= workBook.CreateSheet("Messages");

                sheet.DefaultColumnWidth	= 30;
                
                // The header row uses a 16-point font; data rows get a separate 12-point style
                // created below.
                font				= workBook.CreateFont();
                font.FontHeightInPoints		= 16;
                font.FontName				= "Tahoma";
                
                style						= workBook.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden				= false;

                row							= sheet.CreateRow(rowIndex++);
                row.RowStyle				= style;

                // colIndex runs 0 to 5 for Name, Phone, Email, Time, Content and State; each data
                // row resets it to 0 and fills the same columns in the same order.
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("Name");
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("Phone");
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("Email");
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("Time");
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("Content");
                cell						= row.CreateCell(colIndex++);
                cell.CellStyle				= row.RowStyle;
                cell.SetCellValue("State");

                
                font				= workBook.CreateFont();
                font.FontHeightInPoints		= 12;
                font.FontName				= "Tahoma";
                
                style						= workBook.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden				= false;

                string content				= null;

                foreach (MessageInfoWrapper mInfo in messages)
                {
                    if (Interrupted) break;

                    if (mInfo.Contents == null || mInfo.Contents.Count <= 0) continue;


                    // totalSpace is the Weight of the whole list, while space restarts at 0 for
                    // each message and grows by 1024 per content item visited.
                    ulong totalSpace			= Weight();			//It's total space.
                    ulong space					= 0;				//It's for Progress.

                    foreach (MessageContentWrapper mcInfo in mInfo.Contents)
                    {
                        // Setting Interrupted here also makes the outer loop break and skips
                        // writing the file.
                        if (OnProgressCancelled())
                        {
                            Interrupted = true;
                            break;
                        }

                        processed++;
                        space					+= 1024UL;

                        ProgressMsgArgs args	= new ProgressMsgArgs();

                        args.Total				= count;
                        args.Current			= processed;
                        args.TotalSpace			= totalSpace;
                        args.TotalProcessed		= space;
                        args.Obj				= TypeOfProcessor;

                        // Progress is reported before the empty-content check, so skipped items
                        // still advance the bar; for example, item 2 of 8 reports 0.25, scaled to
                        // 0.2125.
                        OnProgressUpdated((double)processed / count, args);

						// Content holds the text or, for attachments, a source file path; an empty
						// value produces no row.
						if (string.IsNullOrEmpty(mcInfo.Content)) continue;
							
						row					= sheet.CreateRow(rowIndex++);
						row.RowStyle		= style;

						colIndex			= 0;

                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;
                        cell.SetCellValue(mInfo.Name);
                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;
                        cell.SetCellValue(mInfo.Phone);
                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;
                        cell.SetCellValue(mInfo.Email);
                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;
                        cell.SetCellValue(mcInfo.Date.ToLocalTime().ToString());
                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;

						content				= null;						
						// Only TEXT writes the content itself; the four attachment types copy the
						// file and show a placeholder, and any other type leaves the cell empty.
						switch (mcInfo.ContentTypeFlag)
						{
							case MessageContentType.TEXT:
								{
									content		= mcInfo.Content;
								}
								break;
							case MessageContentType.AUDIO:
							case MessageContentType.VIDEO:
							case MessageContentType.MEDIA:
							case MessageContentType.FILE:
								{
									try
									{
										// The file name from Title is preferred for the copy; if
										// Title is empty, the name comes from the source path in
										// Content.
										string fileName = string.IsNullOrEmpty(mcInfo.Title) ? null : Path.GetFileName(mcInfo.Title);
										if(string.IsNullOrEmpty(fileName))
											fileName = Path.GetFileName(mcInfo.Content);

										content	= Path.Combine(localPath, "Attachments");
										if (!Directory.Exists(content))
										{
											Directory.CreateDirectory(content);
										}
										content	= Path.Combine(content, fileName);
										// Overwrites any existing file of the same name in
										// Attachments. A copy failure is only logged, and the cell
										// still reads [Attachment].
										System.IO.File.Copy(mcInfo.Content, content, true);
									}
									catch (Exception ex)
									{
										_AppContext.WriteLog("Local Message Export Processor : File Copy Failed. {0}", ex.Message);
									}

									content		= "[Attachment]";
								}
								break;
						}
						if(!string.IsNullOrEmpty(content))
							cell.SetCellValue(content);
						
                        cell				= row.CreateCell(colIndex++);
                        cell.CellStyle		= row.RowStyle;

						content				= null;						
						// A status outside these five leaves the State cell empty.
						switch (mcInfo.Type)
						{
							case MessageType.RECEIVED:
								{
									content		= "Received";
								}
								break;
							case MessageType.FAILED_RECEIVED:
								{
									content		= "Receive Failed";
								}
								break;
							case MessageType.SENDED:
								{
									content		= "Sended";
								}
								break;
							case MessageType.FAILED_SENDED:
								{
									content		= "Send Failed";
								}
								break;
							case MessageType.DRAFT:
								{
									content		= "Draft";
								}
								break;
						}
						if(!string.IsNullOrEmpty(content))
							cell.SetCellValue(content);
                    }
                }

                // Only an uninterrupted run writes the file; a cancelled run writes nothing and
                // still returns 0.
                if (!Interrupted)
                {
                    ValueProcessed				+= FORMAT_WEIGHT;
                    Step						= WorkStep.Export;

                    // FileMode.Create replaces any existing Messages.xls in the folder.
                    file						= new FileStream(Path.Combine(localPath, "Messages.xls"), FileMode.Create, FileAccess.Write, FileShare.None);
                    workBook.Write(file);
                }

            }
            catch(Exception ex)
            {
                // Any exception while building or writing the workbook, such as a folder that
                // cannot be written, is logged and returns -5.
                nResult					= -5;

                _AppContext.WriteLog("Local Message Export Processor : Export Failed. {0}", ex.Message);
            }

            // Cleanup runs on both the success and failure paths, because the catch does not
            // rethrow.
            if(workBook != null)
                workBook.Close();

            if (file != null)
                file.Dispose();

            return nResult;
        }
        #endregion
        
    }
}
