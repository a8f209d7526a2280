using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using TS.Foundation.Data.Message;
using TS.Foundation.Data.Restore;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TS.Common.Helper;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Processor.Export
{
    public class LocalMessageExportToHtmlProcessor : IProcessor, IProgressor
    {
        private const double FORMAT_WEIGHT = 0.85;
        private const double EXPORT_WEIGHT = 0.1;
        private ApplicationContext _AppContext;
        private bool _isExportToHtml;
        public LocalMessageExportToHtmlProcessor(ApplicationContext objAppContext,List<MessageInfoWrapper> messages, RestoreOptionType type, string localPath, bool isExportToHtml)
        {
            _AppContext = objAppContext;
            Messages = messages;
            ExportPath = localPath;
            _isExportToHtml = isExportToHtml;
            switch (type)
            {
                case RestoreOptionType.Messages:
                    TypeOfProcessor = ProcessorType.LocalMessageExporter;
                    break;
                case RestoreOptionType.LeftOverMessage:
                    TypeOfProcessor = ProcessorType.LocalMessageExporter;
                    break;
                case RestoreOptionType.WhatsAppMessages:
                    TypeOfProcessor = ProcessorType.LocalWhatsAppExporter;
                    break;
                case RestoreOptionType.KikMessages:
                    TypeOfProcessor = ProcessorType.LocalKikExporter;
                    break;
                case RestoreOptionType.ViberMessages:
                    TypeOfProcessor = ProcessorType.LocalViberExporter;
                    break;
                case RestoreOptionType.TangoMessages:
                    TypeOfProcessor = ProcessorType.LocalTangoExporter;
                    break;
                default:
                    TypeOfProcessor = ProcessorType.Unknown;
                    break;
            }
            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }

        private enum WorkStep
        {
            Format,
            Export,
        }
 


        private void Initializer()
        {
            Progressor = null;
            Interrupted = false;
            ValueProcessed = 0;
            Step = WorkStep.Format;
        }

        private ProcessorType TypeOfProcessor { get; set; }

        private IProgressor Progressor { get; set; }

        private bool Interrupted { get; set; }

        private WorkStep Step { get; set; }

        private double ValueProcessed { get; set; }

        private List<MessageInfoWrapper> Messages { get; set; }

        private string ExportPath { get; set; }

        #region IProcessor

        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        public ulong Weight()
        {
            ulong weight = 0;
            if (Messages != null && Messages.Count > 0)
            {
                weight = (ulong)Messages.Count * 1024;
            }

            return weight;
        }

        public int Process(IProgressor progressor)
        {
            int error = 0;

            Initializer();

            Progressor = progressor;

            OnProgressStarted(null);

            if (Messages == null)
            {
                error = -1;
            }
            else if(Messages.Count <= 0)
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
                    catch (Exception e)
                    {
                        _AppContext.WriteLog("Local Message Export Processor : Directory Create Failed. {0}", e.Message);
                    }
                }

                if (!Directory.Exists(ExportPath))
                {
                    error = -4;
                }
                else if (_isExportToHtml)
                {
                    error = ExportToHtml(Messages, ExportPath);
                }
                else
                {
                    error = ExportToExcel(Messages, ExportPath);
                }
                
            }

            if (error != 0)
            {
                OnProgressFailured(error, null);
            }

            OnProgressCompleted(null);

            log4net.LogManager.GetLogger("LocalMessageExportToHtmlProcessor").Info(string.Format("LocalMessageExport Result:{0}", error));

            return error;
        }

        public void Stop()
        {
            Interrupted = true;

        }
        #endregion

        #region IProgressor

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

        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
            {
                return;
            }

            switch (Step)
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
                default:
                    break;
            }

            Progressor.OnProgressUpdated(ValueProcessed + dblProgress, args);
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


        public bool OnProgressCancelled()
        {
            bool cancelled = Interrupted;
            if (!cancelled && Progressor != null)
            {
                cancelled = Progressor.OnProgressCancelled();
            }

            return cancelled;
        }

        #endregion

        private int ExportToExcel(List<MessageInfoWrapper> messages, string localPath)
        {
           System.Threading.Thread.CurrentThread.CurrentCulture = IoC.Get<ILanguageService>().GetCurrentLanguageInfo().Info;

           int iRes = 0;
            FileStream fs = null;
            IWorkbook workBook = null;
            ISheet sheet = null;
            ICellStyle style = null;
            IFont font = null;
            IRow row = null;
            ICell cell = null;
            int iTotalRow = 0;
            int iTotalColumn = 0;

            // GetMessage Count
            int MessageCount = 0;
            foreach(var message in messages)
            {
                if (message.Contents != null)
                {
                    MessageCount += message.Contents.Count;
                }
            }

            int CurrentMessageNumber = 0;
            Step = WorkStep.Format;
            try
            {
                workBook = new HSSFWorkbook();
                sheet = workBook.CreateSheet("Messages");
                sheet.DefaultColumnWidth = 30;

                font = workBook.CreateFont();
                font.FontHeightInPoints = 16;
                font.FontName = "Tahoma";
                
                style = workBook.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                row = sheet.CreateRow(iTotalRow++);
                row.RowStyle = style;

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Name");

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Phone");

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Email");

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Time");

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("Content");

                cell = row.CreateCell(iTotalColumn++);
                cell.CellStyle = row.RowStyle;
                cell.SetCellValue("State");

                font = workBook.CreateFont();
                font.FontHeightInPoints = 12;
                font.FontName = "Tahoma";

                style = workBook.CreateCellStyle();
                style.SetFont(font);
                style.IsHidden = false;

                string strContents = null;
                foreach (MessageInfoWrapper message in messages)
                {
                    if (Interrupted)
                    {
                        break;
                    }

                    if (message.Contents != null && message.Contents.Count > 0)
                    {
                        ulong totalWeight = Weight();
                        ulong processed = 0;

                        foreach (MessageContentWrapper content in message.Contents)
                        {
                            if (OnProgressCancelled())
                            {
                                Interrupted = true;
                                break;
                            }


                            CurrentMessageNumber += 1;
                            processed += 1024;

                            ProgressMsgArgs args = new ProgressMsgArgs();
                            args.Total = MessageCount;
                            args.Current = CurrentMessageNumber;
                            args.TotalSpace = totalWeight;
                            args.TotalProcessed = processed;
                            args.Obj = TypeOfProcessor;
                            OnProgressUpdated((double)CurrentMessageNumber / MessageCount, args);
                            
                            if (!string.IsNullOrEmpty(content.Content))
                            {
                                row = sheet.CreateRow(iTotalRow++);
                                row.RowStyle = style;
                                iTotalColumn = 0;


                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(message.Name);

                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(message.Phone);

                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(message.Email);

                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;
                                cell.SetCellValue(content.Date.ToLocalTime().ToString());
                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;

                                strContents = null;
                                switch (content.ContentTypeFlag)
                                {
                                    case MessageContentType.Text:
                                        strContents = content.Content;
                                        break;
                                    case MessageContentType.Photo:
                                    case MessageContentType.Audio:
                                    case MessageContentType.Video:
                                    case MessageContentType.File:
                                        try
                                        {
                                            string strFileName = content.Title;
                                            if (string.IsNullOrEmpty(strFileName))
                                            {
                                                strFileName = Path.GetFileName(content.Content);

                                            }

                                            strContents = Path.Combine(localPath, "Attachments");
                                            if (!Directory.Exists(strContents))
                                            {
                                                Directory.CreateDirectory(strContents);
                                            }

                                            string attachmentsRoot = Path.GetFullPath(strContents).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                            strContents = Path.GetFullPath(Path.Combine(attachmentsRoot, strFileName));
                                            if (!strContents.StartsWith(attachmentsRoot, StringComparison.OrdinalIgnoreCase))
                                            {
                                                throw new IOException(string.Format("Invalid attachment name: {0}", strFileName));
                                            }

                                            File.Copy(content.Content, strContents, true);

                                        }
                                        catch (Exception e)
                                        {
                                            _AppContext.WriteLog("Local Message Export Processor : File Copy Failed. {0}", e.Message);
                                        }


                                        strContents = "[Attachment]";
                                        break;
                                    default:
                                        break;
                                }

                                if (!string.IsNullOrEmpty(strContents))
                                {
                                    cell.SetCellValue(strContents);
                                }


                                cell = row.CreateCell(iTotalColumn++);
                                cell.CellStyle = row.RowStyle;
                                strContents = null;
                                switch (content.Type)
                                {
                                    case MessageType.Receive:
                                        strContents = "Received";
                                        break;
                                    case MessageType.ReceiveFailed:
                                        strContents = "Receive Failed";
                                        break;
                                    case MessageType.Send:
                                        strContents = "Sended";
                                        break;
                                    case MessageType.SendFailed:
                                        strContents = "Send Failed";
                                        break;
                                    case MessageType.Draft:
                                        strContents = "Draft";
                                        break;
                                    default:
                                        break;
                                }

                                if (!string.IsNullOrEmpty(strContents))
                                {
                                    cell.SetCellValue(strContents);
                                }
                            }
                        }
                    }
                }

                if (!Interrupted)
                {
                    ValueProcessed += FORMAT_WEIGHT;
                    Step = WorkStep.Export;
                    fs = new FileStream(Path.Combine(localPath, "Messages.xls"), FileMode.Create, FileAccess.Write, FileShare.None);
                    workBook.Write(fs);
                }

            }
            catch (Exception e)
            {
                iRes = -5;
                _AppContext.WriteLog("Local Message Export Processor : Export Failed. {0}", e.Message);
            }

            if (workBook != null)
            {
                workBook.Close();
            }

            if (fs != null)
            {
                fs.Dispose();
            }

            return iRes;
        }


        private int ExportToHtml(List<MessageInfoWrapper> messages, string localPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE Message-file-html>\r\n");
            sb.Append("<!-- This is an automatically generated file.\r\n");
            sb.Append("     It will be read and overwritten.\r\n");
            sb.Append("     DO NOT EDIT! -->\r\n"); 
            sb.Append("<html lang='en'>\r\n");
            sb.Append("<head>\r\n");
            sb.Append("<meta charset='UTF-8'>\r\n");
            sb.Append("<title>sample_user's 短信</title>\r\n");
            sb.Append("<style media=\"screen\">a:link,a:hover {border-bottom:1px solid  #4D4D4D;text-decoration:none;}");
            sb.Append("body {padding:0; margin:0; ");
            sb.Append("font:1em/1.4 Helvetica,Cambria, Georgia, sans-serif; ");
            sb.Append("color:#333; ");
            sb.Append("font-size:12px; ");
            sb.Append("background:#fff;}");
            sb.Append(".date {text-align:center;}");
            sb.Append("#container {width:500px; padding:0 0 50px; margin:0 auto;}");
            sb.Append("h3 {font-size:14px; font-weight:bold; font-style:normal; text-align:left;color:#272727; }");
            sb.Append(".triangle-isosceles {background:#F0F0F0;word-break:break-all;width:200px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#F0F0F0), to(#F0F0F0));");
            sb.Append("background:-moz-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:-o-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".content {width:400px; position:relative;z-index:1;}");
            sb.Append(".triangle-isosceles2 {background:#D2F6CB;word-break:break-all;width:200px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D2F6CB), to(#D2F6CB));");
            sb.Append("background:-moz-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:-o-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".triangle-isosceles3 {background:#D0EDFA;word-break:break-all;width:200px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D0EDFA), to(#D0EDFA));");
            sb.Append("background:-moz-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:-o-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append("hr{height:1px;border:0;border-bottom:1px dotted #cccccc;margin:0;}");
            sb.Append(".imgdic{left:170px; position:relative;}");
            sb.Append(".triangle-isosceles-map {background:#F0F0F0;word-break:break-all;width:220px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#F0F0F0), to(#F0F0F0));");
            sb.Append("background:-moz-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:-o-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".content {width:400px; position:relative;z-index:1;}");
            sb.Append(".triangle-isosceles-map2 {background:#D2F6CB;word-break:break-all;width:220px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D2F6CB), to(#D2F6CB));");
            sb.Append("background:-moz-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:-o-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");

            sb.Append(".triangle-isosceles-map3 {background:#D0EDFA;word-break:break-all;width:220px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D0EDFA), to(#D0EDFA));");
            sb.Append("background:-moz-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:-o-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}img{border: 0;}</style>\r\n");

            sb.Append("<style media=\"print\">a:link,a:hover {border-bottom:1px solid  #4D4D4D;text-decoration:none;}");
            sb.Append("body {padding:0; margin:0; ");
            sb.Append("font:1em/1.4 Helvetica,Cambria, Georgia, sans-serif; ");
            sb.Append("color:#333; ");
            sb.Append("font-size:12px; ");
            sb.Append("background:#fff;}");
            sb.Append(".date {text-align:center;}");
            sb.Append("#container {width:500px; padding:0 0 50px; margin:0 auto;}");
            sb.Append("h3 {font-size:14px; font-weight:bold; font-style:normal; text-align:left;color:#272727; }");
            sb.Append(".triangle-isosceles {background:#F0F0F0;word-break:break-all;width:200px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#F0F0F0), to(#F0F0F0));");
            sb.Append("background:-moz-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:-o-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".content {width:400px; position:relative;z-index:1;}");
            sb.Append(".triangle-isosceles2 {background:#D2F6CB;word-break:break-all;width:200px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D2F6CB), to(#D2F6CB));");
            sb.Append("background:-moz-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:-o-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".triangle-isosceles3 {background:#D0EDFA;word-break:break-all;width:200px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D0EDFA), to(#D0EDFA));");
            sb.Append("background:-moz-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:-o-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append("hr{height:1px;border:0;border-bottom:1px dotted #cccccc;margin:0;}");
            sb.Append(".imgdic{left:170px; position:relative;display:none;}");
            sb.Append(".triangle-isosceles-map {background:#F0F0F0;word-break:break-all;width:220px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#F0F0F0), to(#F0F0F0));");
            sb.Append("background:-moz-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:-o-linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("background:linear-gradient(#F0F0F0, #F0F0F0);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");
            sb.Append(".content {width:400px; position:relative;z-index:1;}");
            sb.Append(".triangle-isosceles-map2 {background:#D2F6CB;word-break:break-all;width:220px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D2F6CB), to(#D2F6CB));");
            sb.Append("background:-moz-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:-o-linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("background:linear-gradient(#D2F6CB, #D2F6CB);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}");

            sb.Append(".triangle-isosceles-map3 {background:#D0EDFA;word-break:break-all;width:220px; left:170px;position:relative;padding:10px;margin:1em 0 3em;");
            sb.Append("background:-webkit-gradient(linear, 0 0, 0 100%, from(#D0EDFA), to(#D0EDFA));");
            sb.Append("background:-moz-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:-o-linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("background:linear-gradient(#D0EDFA, #D0EDFA);");
            sb.Append("-webkit-border-radius:10px;");
            sb.Append("-moz-border-radius:10px;");
            sb.Append("border-radius:10px;behavior:url(media/pie.htc);");
            sb.Append("}img{border: 0;}</style>\r\n");
            sb.Append("</head>\r\n");
            sb.Append("<body>\r\n");
            sb.Append("<h1 align=center>sample_user's 短信</h1>\r\n");

            foreach (var message in messages)
            {
                sb.Append("<div id='container'><div class='content'>\r\n");
                InnerExportToHtml(sb, message, localPath);
                sb.Append("</div></div>\r\n");
            }

            sb.Append("</body>\r\n");
            sb.Append("</html>\r\n");


            try
            {
                using (FileStream fs = new FileStream(Path.Combine(localPath, "Messages.html"), FileMode.Create, FileAccess.Write))
                {

                    byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
                    fs.Write(data, 0, data.Length);
                }
                
            }
            catch (Exception e)
            {
                _AppContext.WriteLog(e.Message);
                return -5;
            }

            return 0;
        }

        private int InnerExportToHtml(StringBuilder sb, MessageInfoWrapper message, string localPath)
        {
            if (message.Contents == null || message.Contents.Count <= 0)
            {
                return 0;
            }

            foreach (var content in message.Contents)
            {
                switch (content.Type)
                {
                    case MessageType.Receive:
                        {
                            if (content.ContentTypeFlag == MessageContentType.Text)
                            {
                                sb.Append(string.Format("<p class='triangle-isosceles'>{0}</p>",
                                    WebUtility.HtmlEncode(content.Content)));
                            }
                        }
                        break;

                    case MessageType.Send:
                        {
                            if (content.ContentTypeFlag == MessageContentType.Text)
                            {
                                sb.Append(string.Format("<p class='triangle-isosceles3'><font color='#4D4D4D'>{0}</font></p>",
                                    WebUtility.HtmlEncode(content.Content)));
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            return 0;
        }
    }
}
