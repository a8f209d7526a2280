/*
 * Exports the user's selected recovered data to disk as HTML, PDF or CSV, or restores contacts and
 * messages to a connected device, while keeping shared progress counters up to date. Every export
 * path adds to the same counters: SuccessNum counts items actually written, Current counts items
 * attempted, and Total is accumulated beforehand through AddFileCount; UpdateRecoverPercent turns
 * these into RecoverPercent. Device restore uses a timer for contacts, and for messages it uses
 * the IProgressor callbacks at the bottom, which also show a passcode dialog on newer device
 * versions. ResetTypes must run before a new session so counters and stop flags start from zero.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ICloudRecovery.Module.Helper;
using static AppService.Component.Components;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.ManagerEncaps;
using System.Threading;
using ICloudRecovery.Module.Dialogs;
using System.ComponentModel;
using TS.Foundation.Data.Contact;
using AppService.Core;
using ICloudRecovery.Module.Manager;
using DeviceManager = ICloudRecovery.Module.Manager.DeviceManager;
using DeviceProcessor.Bases;
using TS.Foundation.Data.Message;
using System.Text;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using System.Windows.Data;
using log4net;
using AppService.VVM;
using System.Timers;
using DeviceProcessor.Utils;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    partial class DataRecoverVM : ViewModelBase, IProgressor
    {
        #region Member
        ILog _logger = log4net.LogManager.GetLogger("DataRecoverVM");
        #endregion

        #region Method

        #region Recover
        /// <summary>
        /// Builds one header line plus one line per row, then writes them all in a single call,
        /// overwriting any existing file. Returns 0 on success and -1 after logging any exception,
        /// and callers test for 0 before adding to SuccessNum.
        /// </summary>
        private int WriteToCSV(string file, List<string> listTitle, List<List<string>> listItems)
        {
            try
            {
                List<string> lines = new List<string>();
                lines.Add(FormatLine(listTitle));

                foreach (List<string> cur in listItems)
                {
                    lines.Add(FormatLine(cur));
                }

                //write and save
				File.WriteAllLines(file, lines);
              

                return 0;

            }
            catch (Exception ex)
            {
                Logger.Error("WriteToCSV exception: " + ex.ToString());
            }

            return -1;
        }

        /// <summary>
        /// Joins the fields of a row with commas and adds no quoting. A null or empty row becomes
        /// an empty line rather than being skipped, so row positions in the file stay aligned with
        /// the input list.
        /// </summary>
        private string FormatLine(List<string> curLine)
        {
            try
            {
                if (curLine != null && curLine.Any())
                {
                    return string.Join(",", curLine);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("FormatLine exception: " + ex.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies preview files flat into strDir. The directory is created only when there is at
        /// least one file, so an empty selection leaves no folder behind.
        /// </summary>
        private void CopyFile(string strDir, List<CYSAREX.Preview.Interfaces.IPreview> files)
        {
            if (files == null || !files.Any())
            {
                return;
            }
            Directory.CreateDirectory(strDir);

            foreach (var file in files)
            {
                CopyFile(file.Path, strDir, file.FileName);
            }

        }


        /// <summary>
        /// Copies the selected attachments into one subfolder per attachment group, named by
        /// TypeName. StopRecovery is checked before each group and before each item, so a cancel
        /// takes effect between files and not during one. Only the five attachment model types
        /// matched below are copied; items of any other type are passed over and do not advance
        /// Current.
        /// </summary>
        private void CopyFile(string strDir, IEnumerable<AttachmentsModelVM> files)
        {
            if (!files.Any())
            {
                return;
            }
            Directory.CreateDirectory(strDir);

            foreach (var filetype in files)
            {
                if (StopRecovery)
                {
                    return;
                }

                // The subfolder is created even when the group has no selected items, so an empty
                // group still leaves an empty folder.
                string tempDir = Path.Combine(strDir, filetype.TypeName);

                Directory.CreateDirectory(tempDir);

                foreach (var itemtype in filetype.Items)
                {
                    if (StopRecovery)
                    {
                        return;
                    }

                    // Each branch reads backup_path through ?., so an item without Data passes
                    // null on. The three-argument CopyFile then finds no source, counts the item
                    // as attempted and not as a success.
                    if (itemtype is AttachAudioModel)
                    {
                        if ((itemtype as AttachAudioModel).IsSelected)
                        {
                            CopyFile((itemtype as AttachAudioModel).Data?.backup_path, tempDir, (itemtype as AttachAudioModel).FileName);
                        }
                    }
                    else if (itemtype is AttachDocumentModel)
                    {
                        if ((itemtype as AttachDocumentModel).IsSelected)
                        {
                            CopyFile((itemtype as AttachDocumentModel).Data?.backup_path, tempDir, (itemtype as AttachDocumentModel).FileName);
                        }
                    }
                    else if (itemtype is AttachPhotoModel)
                    {
                        if ((itemtype as AttachPhotoModel).IsSelected)
                        {
                            CopyFile((itemtype as AttachPhotoModel).Data?.backup_path, tempDir, (itemtype as AttachPhotoModel).FileName);
                        }
                    }
                    else if (itemtype is AttachVideoModel)
                    {
                        if ((itemtype as AttachVideoModel).IsSelected)
                        {
                            CopyFile((itemtype as AttachVideoModel).Data?.backup_path, tempDir, (itemtype as AttachVideoModel).FileName);
                        }
                    }
                    else if (itemtype is AttachOtherDocModel)
                    {
                        var item = (itemtype as AttachOtherDocModel);
                        if (item.IsSelected)
                        {
                            CopyFile(item.Data?.backup_path, tempDir, item.FileName);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Copies one source file into strSubDir after replacing characters that are invalid in
        /// file names with "_". A file counts as recovered only if the destination exists after the
        /// copy. Current is incremented on every call, even when the source is missing or the copy
        /// throws, so progress still moves through items that fail.
        /// </summary>
        private void CopyFile(string strSrc, string strSubDir, string fileName)
        {
            string strFilePath = null;
            try
            {
                if (File.Exists(strSrc))
                {
                    // The sanitized path goes through GenerateLoadFileName before the copy, and
                    // strFilePath is only assigned when the source exists.
                    strFilePath = TS.Common.Helper.DiskHelper.GenerateLoadFileName(Path.Combine(strSubDir, ICR_FilePathHelper.ReplaceInvalidChars(fileName, "_")), 0);
                    CopyFile(strSrc, strFilePath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("NoteAtt recover exception: " + ex.Message);
            }
            

			// When the source was missing, strFilePath is still null, and File.Exists(null)
			// returns false, so no success is counted.
			if(File.Exists(strFilePath))
			{
				SuccessNum++;
			}
			
            Current++;
            UpdateRecoverPercent();
        }

        /// <summary>
        /// Renders the selected notes as one multi-column HTML table (title, date, content) and can
        /// convert it to PDF. Attachments go into an "Attachments" subfolder and are linked by
        /// relative path. deleteRows runs parallel to listItems and holds 1 for a deleted note,
        /// which lets the exporter mark that row. Success is added for all rows together, and only
        /// when the export returns 0 and, for PDF, the PDF was generated. Current always advances
        /// by the row count.
        /// </summary>
        private void RecoverNotes(string strSubSearchText, string strHtmlWrap, List<NoteModel> notes, List<string> listTitle, string dirName, string title, DataManageType dmt)
        {

            List<List<string>> listItems = new List<List<string>>();
            List<int> deleteRows = new List<int>();
            string exportFolder = Path.Combine(FolderToOpen, dirName);
            Directory.CreateDirectory(exportFolder);
            string attachCode = Path.Combine(exportFolder, "Attachments");
            Directory.CreateDirectory(attachCode);


            // Only selected notes are taken, grouped by SortStr. They are sorted by SortStr
            // ascending, then by newest DateTime first within each group, and the rows are emitted
            // in that order.
            var notesView = CollectionViewSource.GetDefaultView(notes.Where(y => y.IsSelected));
            notesView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
            notesView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
            notesView.SortDescriptions.Add(new SortDescription { PropertyName = "DateTime", Direction = ListSortDirection.Descending });
            foreach (NoteModel item in notesView)
            {
                deleteRows.Add(item.IsDeleted ? 1 : 0);

                List<string> record = new List<string>();
                record.Add(item.Title);
                record.Add(item.DateTime.ToStr());
                string richText = "";

                // Line breaks are built up as "\n" while each note is assembled, and all of them
                // are swapped for strHtmlWrap once the note is complete.
                foreach (NoteItemModel noteItem in item.NoteItems)
                {
                    if (noteItem.NoteType == (int)NoteTypeFromDb.NOTE_ITEM_TYPE_TEXT)
                    {
                        richText += noteItem.Content + "\n";
                    }
                    else if (noteItem.NoteType == (int)NoteTypeFromDb.NOTE_ITEM_TYPE_PHOTO)
                    {
                        // For photos the source path is in Content and the display name in
                        // AttachName. The final name comes from GenerateLoadFileName, and the same
                        // name is used for both the link and the copy target so they match.
                        string filename = ICR_FilePathHelper.ReplaceInvalidChars(noteItem.AttachName, "_");
                        filename = Path.GetFileName(TS.Common.Helper.DiskHelper.GenerateLoadFileName(Path.Combine(attachCode, filename), 0));
                        string relativePath = @"Attachments/" + filename;
                        // Produces a 160x160 thumbnail that links to the full image, with the path
                        // relative to the HTML file in exportFolder.
                        string imgSrc = "<A HREF=\"" + relativePath + "\" target=\"_blank\"><img src=\"" + relativePath + "\" width=\"160\" height=\"160\" align=\"middle\"/></A>";
                        richText += imgSrc + "\n";
                        try
                        {
                            CopyFile(noteItem.Content, Path.Combine(attachCode, filename), true);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else if (noteItem.NoteType == (int)NoteTypeFromDb.NOTE_ITEM_TYPE_VIDEO)
                    {
                        // Videos are not embedded in the HTML; only the bracketed file name
                        // appears in the note text.
                        string filename = ICR_FilePathHelper.ReplaceInvalidChars(noteItem.AttachName, "_");
                        filename = Path.GetFileName(TS.Common.Helper.DiskHelper.GenerateLoadFileName(Path.Combine(attachCode, filename), 0));
                        string str = "[" + filename + "]";
                        richText += str + "\n";
                        try
                        {
                            CopyFile(noteItem.Content, Path.Combine(attachCode, filename), true);
                        }
                        catch (Exception ex)
                        {
                        }

                    }
                    else if (noteItem.NoteType == (int)NoteTypeFromDb.NOTE_ITEM_TYPE_AUDIO)
                    {
                        // For audio the display name comes from Content, the extension from
                        // origin_filename, and the source file from backup_audio_path. Data is
                        // read without a null check here.
                        string filename = ICR_FilePathHelper.ReplaceInvalidChars(noteItem.Content, "_");
                        string str = "[" + filename + "]";
                        richText += str + "\n";
                        string dstFile = Path.Combine(attachCode, filename + Path.GetExtension(noteItem.Data.origin_filename));
                        // Avoids overwriting an existing file by adding a counter to the name. For
                        // example, if "memo.m4a" exists, the loop tries "memo(1).m4a", then
                        // "memo(2).m4a", and so on until it finds a free name.
                        if (File.Exists(dstFile))
                        {
                            int count = 1;
                            while (true)
                            {
                                dstFile = Path.Combine(attachCode, string.Format("{0}({1}){2}", filename, count, Path.GetExtension(noteItem.Data.origin_filename)));
                                if (!File.Exists(dstFile))
                                {
                                    break;
                                }
                                count++;
                            }
                        }

                        try
                        {
                            CopyFile(noteItem.Data.backup_audio_path, dstFile, true);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                richText = richText.Replace("\n", strHtmlWrap);
                record.Add(richText);
                listItems.Add(record);
            }

            string htmlFile = Path.Combine(exportFolder, title + ".html");
            string pdfFile = Path.Combine(exportFolder, title + ".pdf");

            // The search text is passed to the exporter only for HTML output; PDF output gets an
            // empty string.
            var format = RecoverSettingVM.Instance.GetRecoverFormat(dmt);
            var isPdf = format == RecoverFormat.RF_pdf;

            var wrapper = new ExportHtmlWrapper();
            if (wrapper.ExportMultiColumn(htmlFile, title, isPdf ? "" : strSubSearchText, listTitle, listItems, deleteRows) == 0)
            {
                if (isPdf)
                {
                    if (PdfGenerator.GeneratePdf(htmlFile, pdfFile))
                    {
                        // Once the PDF exists, the HTML file it was made from is kept but given
                        // the attributes returned by the helper.
                        File.SetAttributes(htmlFile, ICR_FilePathHelper.GetAttibuteByInt(2));
                        this.SuccessNum += listItems.Count;
                    }
                }
                else
                {
                    this.SuccessNum += listItems.Count;
                }
            }

            Current += listItems.Count;
            UpdateRecoverPercent();
        }

        /// <summary>
        /// Exports the selected calculator records, ordered by CreateTime ascending, as rows of
        /// time, input with unit, and result with unit. No row is marked as deleted. For CSV format
        /// the method writes the file and returns early, so no HTML is produced. For HTML and PDF
        /// it follows the same success and progress rules as RecoverNotes.
        /// </summary>
        private void RecoverCalculator(string strSubSearchText, string strHtmlWrap, List<CalculatorInfo> calculators, List<string> listTitle, string dirName, string title)
        {

            List<List<string>> listItems = new List<List<string>>();
            List<int> deleteRows = new List<int>();
            string exportFolder = Path.Combine(FolderToOpen, dirName);
            Directory.CreateDirectory(exportFolder);
            string attachCode = Path.Combine(exportFolder, "Attachments");
            Directory.CreateDirectory(attachCode);

            foreach (CalculatorInfo item in calculators.Where(y => y.IsSelected == true).OrderBy(x => x.CreateTime))
            {
                deleteRows.Add(0);

                List<string> record = new List<string>();
                record.Add(item.CreateTime.ToStr());
                record.Add(item.InputValue + " " + item.InputUnit);
                record.Add(item.ResultValue + " " + item.ResultUnit);
                listItems.Add(record);
            }

            var format = RecoverSettingVM.Instance.GetRecoverFormat(DataManageType.Calculator);
            var isPdf = format == RecoverFormat.RF_pdf;
            bool isCsv = format == RecoverFormat.RF_csv;

            string htmlFile = Path.Combine(exportFolder, title + ".html");
            string pdfFile = Path.Combine(exportFolder, title + ".pdf");
            string csvFile = Path.Combine(exportFolder, title + ".csv");

            if (isCsv)
            {
                if (WriteToCSV(csvFile, listTitle, listItems) == 0)
                {
                    this.SuccessNum += listItems.Count;
                }

                Current += listItems.Count;
                UpdateRecoverPercent();
                return;
            }

            var wrapper = new ExportHtmlWrapper();
            if (wrapper.ExportMultiColumn(htmlFile, title, isPdf ? "" : strSubSearchText, listTitle, listItems, deleteRows) == 0)
            {
                if (isPdf)
                {
                    if (PdfGenerator.GeneratePdf(htmlFile, pdfFile))
                    {
                        File.SetAttributes(htmlFile, ICR_FilePathHelper.GetAttibuteByInt(2));
                        this.SuccessNum += listItems.Count;
                    }
                }
                else
                {
                    this.SuccessNum += listItems.Count;
                }
            }

            Current += listItems.Count;
            UpdateRecoverPercent();
        }

        /// <summary>
        /// Converts Current and Total into a percentage. If Total is 0 or less, the percentage is
        /// 0. While files are being downloaded the value is mapped into the 70–100 band; for
        /// example, Current 15 and Total 50 give 70 + 15*30/50 = 79. Otherwise it is a plain ratio,
        /// so the same numbers give 30. If Current ever exceeds Total, the value is held at 99.9 so
        /// that 100 stays reserved for the explicit finish.
        /// </summary>
        public void UpdateRecoverPercent()
        {

            if (Total <= 0)
            {
                RecoverPercent = 0;
                return;
            }
            if (_isDownloadFile)
            {
                double tmpPercent = 70 + Current * 30.0 / Total;
                RecoverPercent = Current > Total ? 99.9 : tmpPercent;
            }
            else
            {
                double tmpPercent = Current * 100.0 / Total;
                RecoverPercent = Current > Total ? 99.9 : tmpPercent;
            }
        }

        /// <summary>
        /// Raises PropertyChanged on the WPF dispatcher. From a worker thread it queues the call
        /// with BeginInvoke and does not wait. On the UI thread, or when there is no Application,
        /// it raises the event directly.
        /// </summary>
        private void RaisePropertyChangedOnUi(string propertyName)
        {
            if (Application.Current?.Dispatcher != null &&
                !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    RaisePropertyChanged(propertyName);
                }));
            }
            else
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Sets up a chat export whose HTML goes to FolderToOpen/&lt;title&gt;/&lt;title&gt;.html,
        /// with media collected under strAttachDir/media. The end handler adds the selected chat
        /// count minus _downFailNum to the captured iSuccessNum when there were no failures;
        /// otherwise it adds the failure count to _downFailNum. The value returned is iSuccessNum
        /// as it stands when recover.StartRecover returns.
        /// </summary>
        int StartRecover(int iSuccessNum, string strFileAndTitle, string strAttachDir, List<ChatVM> selectItems)
        {
            RecoverBase recover = new RecoverBase();
            recover.ChatFileName = Path.Combine(this.FolderToOpen, strFileAndTitle, strFileAndTitle + ".html");
			recover.ChatPath = strAttachDir;
            recover.HtmlTitle = strFileAndTitle;
            recover.ChatDatas = GetChatDatas(selectItems, System.IO.Path.Combine(strAttachDir, "media"));
            
            string s3 = JsonUtil.ToJson(recover);

            recover.RecoverEndEvent += (sender) =>
            {
                if (recover == sender && recover.FailInfo.Count == 0)
                {
                    Logger.Info("State:Recover Success");
                    iSuccessNum += (recover.SelectedChatDataNum - _downFailNum);
					
                }
				else if(recover == sender && recover.FailInfo.Count > 0)
				{
					_downFailNum += recover.FailInfo.Count;
				}

                return;
            };

            recover.RecoverErrorEvent += (sender, ex) =>
            {
                LogUtil.Error(ex.Message, ex);
                return;
            };

            recover.StartRecover();
            return iSuccessNum;
        }

        public DataRecoverVM()
        {

        }

        /// <summary>
        /// 恢复到设备
        /// </summary>
        /// <returns></returns>
        int RecoverDataToDevice()
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRate, GAction.StartRecoveryDevice, "");
            int iSuccessNum = 0;
            DataManageType curType = SelectedTypes.FirstOrDefault();
            if (curType == DataManageType.Contacts)
            {
                // Contacts progress comes from a timer, not from the import. For 100 or fewer
                // contacts it ticks every 180 ms, adding 10 each time. For more, the step is
                // scaled by blocks of 100: Total 250 gives 3 blocks, passtime 5400, and a step of
                // 500*100/5400 ≈ 9.26 every 500 ms.
                if (Total <= 100)
                {
                    InitTimer(3 * 3 * 20, 100 / 10);
                }
                else
                {
                    int wholeNumber = Total / 100;
                    int reminder = Total % 100;
                    if (reminder != 0)
                    {
                        wholeNumber++;
                    }
                    double passtime = wholeNumber * 30 * 60;
                    double inetimer = 500;
                    double incvalue = inetimer * 100 / passtime;

                    InitTimer(inetimer, incvalue);
                }

                List<ContactInfoWrapper> contacts = new List<ContactInfoWrapper>();
                foreach (var item in ContactsVM.Instance.ContactsFileterList.Where(y => y.IsSelected))
                {
                    if (StopRecovery)
                    {
                        break;
                    }

                    ContactInfoWrapper contact = ConvertContactStruct(item.Data);
                    contacts.Add(contact);
                }

                // ImportContacts is all or nothing here: a result of 0 counts every collected
                // contact as recovered, and any other result counts none.
                int result = new ContactManager().ImportContacts(AppService.Core.Singleton<DeviceManager>.GetInstance().GetCurDeviceId(), contacts);
                Logger.Info("Recover contact to device: " + result.ToString());
                if (result == 0)
                {
                    iSuccessNum += contacts.Count;

                }

                Current += contacts.Count;
                UpdateRecoverPercent();
            }
            else if (curType == DataManageType.Messages)
            {
                List<MessageInfoWrapper> messages = new List<MessageInfoWrapper>();
                // Any chat whose selection state is not UnSelect is included, so partly selected
                // chats are sent as well.
                foreach (var item in MessageVM.Instance.ChatsFileterList.Where(y => y.SelectedType != DataSelectedType.UnSelect))
                {
                    if (StopRecovery)
                    {
                        break;
                    }

                    MessageInfoWrapper message = ConvertMessageStruct(item);
                    messages.Add(message);
                }

                // Passes this instance as the progress sink, so the OnProgress* callbacks below
                // drive RecoverPercent and the passcode prompt during the message restore.
                var result = Singleton<DeviceManager>.GetInstance().RestoreMessageToDevice(this, messages);
                Logger.Info("Recover msg to device: " + result.ToString());
                if (result == 0)
                {
                    iSuccessNum += messages.Count;

                }

                Current += messages.Count;
                UpdateRecoverPercent();
            }

            FinishFlag = true;
            // Stopping always gives Fail. Success requires every item to have succeeded and the
            // device to be in its default mode; otherwise a full count stays Complete. A count of
            // zero gives Fail, and any partial count stays Complete.
            RecoverResult ret = RecoverResult.Complete;
            if (Instance.StopRecovery)
            {
                ret = RecoverResult.Fail;
            }
            else if (iSuccessNum == Total)
            {
                if(Singleton<DeviceManager>.GetInstance().GetCurDeviceMode() == default(TS.Foundation.Data.Device.DeviceMode))
                    ret = RecoverResult.Success;
            }
            else if(iSuccessNum == 0)
            {
                ret = RecoverResult.Fail;
            }

            if(ret != RecoverResult.Fail)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRate, GAction.RecoveryDeviceSuccess, "");
            }

            if (StopRecovery)
            {
                return 1;
            }

            eventRecoverFinish?.Invoke(this, ret);

            this.RecoverPercent = 100;

            return 0;
        }
        #endregion

        #region ReRegister

        /// <summary>
        /// Stops, disposes and clears the progress timer. It is also called from inside the timer's
        /// own Elapsed handler once the percentage would reach 100.
        /// </summary>
        private void KillTimer()
        {
            try
            {
                if (m_timer != null)
                {
                    m_timer.Stop();
                    m_timer.Close();
                    m_timer = null;
                }
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Replaces any running timer and restarts the simulated progress from 0. On each Elapsed
        /// tick, which System.Timers raises on a thread-pool thread, the percentage grows by dbInc
        /// while the result stays below 100, so it stops short of 100. For example, a step of 10
        /// stops at 90.
        /// </summary>
        private void InitTimer(double dbInterval, double dbInc)
        {
            KillTimer();

            RecoverPercent = 0;
            m_timer = new System.Timers.Timer(dbInterval);
            m_timer.Elapsed += new ElapsedEventHandler((object x, ElapsedEventArgs y) =>
            {
                if (RecoverPercent + dbInc < 100)
                {
                    RecoverPercent += dbInc;
                }
                else
                {
                    KillTimer();
                }
            });
            m_timer.AutoReset = true;
            m_timer.Enabled = true;
            m_timer.Start();
        }


        /// <summary>
        /// Clears the selected types, counters, failure tally and the stop and finish flags, so the
        /// next recovery starts from a clean state.
        /// </summary>
        public void ResetTypes()
        {
            SelectedTypes.Clear();

            this.RecoverPercent = 0;
            Current = 0;
            Total = 0;
            _exportTotal = 0;
            TotalSize = 0;
            FailTip = "";
            _downFailNum = 0;
            StopRecovery = false;
            FinishFlag = false;
        }

        /// <summary>
        /// Builds a chat name from its members, separated by commas. A member with a name appears
        /// as first+last followed by the phone number in brackets; a member without one appears as
        /// the phone number alone. For example, members "X"+"Y" with phone 1 and a nameless member
        /// with phone 2 give "XY(1),2". The trailing comma is trimmed. A null value gives "".
        /// </summary>
        public string GetMessageName(object value)
        {
            if (value != null)
            {
                ChatModel item = value as ChatModel;
                StringBuilder builder = new StringBuilder();
                foreach (var member in item.Data.members)
                {
                    string memberName = member.first + member.last;
                    if (string.IsNullOrEmpty(memberName))
                    {
                        builder.Append(member.phone_number);
                    }
                    else
                    {
                        builder.Append(memberName);
                        builder.Append("(" + member.phone_number + ")");
                    }
                    builder.Append(",");
                }

                string name = builder.ToString().TrimEnd(',');
                if (string.IsNullOrEmpty(name))
                {
                    return "";
                }
                else
                {
                    return name;
                }
            }
            return "";
        }

        public void AddType(DataManageType type)
        {
            this.SelectedTypes.Add(type);
        }

        /// <summary>
        /// Called once per item group before a recovery to build up Total, the export total and
        /// TotalSize; UpdateRecoverPercent divides by the resulting Total.
        /// </summary>
        public void AddFileCount(int count, long size = 0)
        {
            Total += count;
            this._exportTotal += count;
            TotalSize += size;
        }

        public void SetRecoverType(DataRecoverType type)
        {
            this.RecoverType = type;
        }

        public void SetSingleFileOnly(string singleFilePath, string singleFileName, iCloudFileModel icloudInfo)
        {
            this.recoverSingleFilePath = singleFilePath;
            this.recoverSingleFileName = singleFileName;
            this.iCloudFileModel = icloudInfo;
        }

        /// <summary>
        /// Opens the output folder in the shell after a local export, but only when the result is
        /// not Fail and the folder exists. Device restores never open anything.
        /// </summary>
        public void OpenRecoverPath(RecoverResult res)
        {
            if (RecoverType == DataRecoverType.RecoverToDevice)
            {
                return;
            }
            if (FolderToOpen?.Length > 0 && res != RecoverResult.Fail)
            {
                if (System.IO.Directory.Exists(FolderToOpen))
                {
                    System.Diagnostics.Process.Start(FolderToOpen);
                }

            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Starts the passcode check on a background task so the restore that invoked this callback
        /// is not held up.
        /// </summary>
        public void OnProgressStarted(object obj)
        {
            Logger.Info("Msg restore: OnProgressStarted");

            Task.Factory.StartNew(new Action(InputPwd), TaskCreationOptions.None);
        }

        public void OnProgressCompleted(object obj)
        {
            Logger.Info("Msg restore: OnProgressCompleted");

            // Closes any passcode dialog still open once the restore reports completion.
            ShowInputPwdDialog.ForceCloseWindow();
        }

        /// <summary>
        /// The restore reports progress as a fraction, which is scaled to a percentage on the UI
        /// thread; for example, 0.42 becomes 42. Invoke is synchronous, so the caller waits until
        /// the value is set.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            App.Current.Dispatcher.Invoke(new Action(() => {
                double progress = dblProgress * 100;
                RecoverPercent = progress;

            }));
        }

        public void OnProgressFailured(int iError, object obj)
        {
            Logger.Info("Msg restore: OnProgressFailured " + iError);
        }

        public void OnProgressSucceed(object obj)
        {
            Logger.Info("Msg restore: OnProgressSucceed");
        }

        /// <summary>
        /// The restore polls this to find out whether the user stopped the recovery.
        /// </summary>
        public bool OnProgressCancelled()
        {
            return StopRecovery;
        }

        static readonly object _lockObj = new object();

        /// <summary>
        /// Shows the passcode dialog only when the device product version is 16.1 or later, or from
        /// 15.7.1 up to but not including 16.0. An empty version skips the prompt, and a version
        /// string that cannot be parsed throws from the Version constructor. The dialog opens on
        /// the UI thread after a 2 second wait, and closing it without success stops the message
        /// restore.
        /// </summary>
        private void InputPwd()
        {
            TS.Foundation.Data.Device.IDeviceContext curDevice = Singleton<DeviceManager>.GetInstance().GetCurDeviceObj();
            if (curDevice != null)
            {
                string sevVer = curDevice?.Property?.ProductVersion;
                if (!string.IsNullOrWhiteSpace(sevVer))
                {
                    Version version = new Version(sevVer);
                    if (version >= new Version(16, 1) || (version >= new Version(15, 7, 1) && version < new Version(16, 0)))
                    {
                        Execute.OnUIThread(new Action(() =>
                        {
                            System.Threading.Thread.Sleep(2000);
                            ShowInputPwdDialog dialog = ShowInputPwdDialog.GetInstance(2, string.Empty);

                            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
                            }

                            dialog.ShowDialog();
                            if (!dialog.IsOperateSucces)
                            {
                                Logger.Info("User closed 16.1 passcode dialog_3");
                                Singleton<DeviceManager>.GetInstance().StopRestoreMessageToDevice();
                            }

                        }));
                    }
                }
            }

        }

        private void ShowNoPermissions()
        {
            // The first character of FolderToOpen is put into the message as the drive letter; for
            // example, "D:\Out" gives "D".
            ICloudRecovery.Themes.Controls.OkMessageDialogCustom.ShowMessage(string.Format(LanSer.GetString("ICR_NoPermissionsTip"), FolderToOpen.Substring(0, 1)), "", LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, App.Current.MainWindow);
        }

        /// <summary>
        /// Shows the same passcode dialog as InputPwd, but at once and without the version check;
        /// closing it without success also stops the message restore.
        /// </summary>
        private void ShowPasscodeWindow()
        {
            ShowInputPwdDialog dialog = ShowInputPwdDialog.GetInstance(2, string.Empty);

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
            }

            dialog.ShowDialog();
            if (!dialog.IsOperateSucces)
            {
                Logger.Info("User closed 16.1 passcode dialog_3");
                Singleton<DeviceManager>.GetInstance().StopRestoreMessageToDevice();
            }

        }
    }
}
