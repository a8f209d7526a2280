/*
 * Exports the recovered data the user selected in the module's view models to files on the PC, and
 * tracks the run's progress and outcome. RecoverDataToPC resets the counters, may first download
 * pending iCloud files, and creates a time-stamped output folder. It then either copies one file
 * in right-menu mode or walks SelectedTypes; a matching type block gathers the selected items and
 * writes them as HTML, CSV, vCard or PDF, copies media files, or hands them to a helper such as
 * RecoverNotes or StartRecover. The fields Current, Total and SuccessNum feed UpdateRecoverPercent
 * and the final result, and StopRecovery is polled between blocks and inside many item loops. At
 * the end the run is classified, the single-file state is reset and eventRecoverFinish is raised
 * unless the run was stopped.
 */
using System;
using System.Collections.Generic;
using ICloudRecovery.Module.Enum;
using System.Windows;
using System.IO;
using AppService.VVM;
using ICloudRecovery.Module.Model;
using System.Windows.Controls;
using TS.Foundation.Data.Contact;
using AppService.Core;
using System.Linq;
using System.Windows.Data;
using AppService.Component;
using System.ComponentModel;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.Converters;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using CYSAREX.Preview.Interfaces;
using System.IO.Compression;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using System.Text.RegularExpressions;
using UltDataLibs.DataAnalysis;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Bases;
using DeviceProcessor.Utils;
using System.Xml.Serialization;
using System.Text;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using Newtonsoft.Json;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    partial class DataRecoverVM : ViewModelBase, IProgressor
    {
        #region Recover data to pc

        /// <summary>
        /// Exports every selected data type into a new time-stamped folder under RecoverPath and
        /// returns 0 when the run finishes, or 1 when it is stopped. Current and Total drive the
        /// progress bar, and SuccessNum counts the items that were actually written. In right-menu
        /// mode only the single file held in recoverSingleFilePath or iCloudFileModel is exported.
        /// </summary>
        private int RecoverDataToPC()
        {
            // Status text and counters are written first because they are fields of the view
            // model. An earlier call leaves Current, RecoverPercent and FailTip at their last
            // values, and the progress display would start from those if they were not cleared
            // here.
            ExportTitle = LanSer.GetString("ICR_RecoveringDataTip");
            RecoverTip = LanSer.GetString("ICR_RecoverToPC_Exporting");
            RecoverPercent = 0;
            Current = 0;
            // Right-menu mode always exports exactly one file, so the denominator is fixed at 1.
            // Otherwise it is the precomputed count of selected items.
            Total = isRightMenuMode ? 1 : this._exportTotal;
            // FailTip is emptied so that a message from an earlier run is not shown while this one
            // is working.
            FailTip = "";
            // The start report is sent before any early return, so it goes out even for a run that
            // is stopped during the iCloud download and returns 1.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRate, GAction.StartRecoveryPC, "");
            // Only Backup and History modes send this second report. Its label1 is the Total just
            // set, so in right-menu mode it reads 1 whatever the selection size, and label2 is
            // TotalSize converted from bytes.
            if (object.Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode) || object.Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode))
            {
                // Size is reported in megabytes with two decimals. For example, a TotalSize of
                // 5242880 bytes gives "5.00MB".
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.BackupHistoryRecover, null, 0, GACategory.RecoveryRate,
                    GAction.StartOrCompleteBackupHistory, new Dictionary<string, string>
                    {
                        { "label1", this.Total.ToString() },
                        { "label2", (TotalSize / 1024d/1024).ToString("f2")+"MB" }
                    });
            }
            // appConfigName is the text handed to the HTML writers and note helpers as their third
            // argument. Every call site that receives it substitutes an empty string when the
            // format is PDF, so this text appears only in non-PDF pages.
            string appConfigName = LanSer.GetString("ICR_RecoverToPC_SearchHelp");
            // The trimmed name is stored back into the field, so later code in the class also sees
            // it without outer spaces. A name that is empty after trimming drops out of the path,
            // because Path.Combine ignores empty segments.
            strDeviceName = strDeviceName.Trim();
            // Dots replace the colons in the time part because colons are not allowed in Windows
            // folder names. The timestamp makes each run write to its own folder.
            string myDocName = TimeHelper.ToStr(DateTime.Now, "yyyy-MM-dd HH.mm.ss");
            // Output layout is RecoverPath\AppConfig.Name\device name\timestamp. The device name
            // is trimmed first so stray spaces do not become part of the folder name.
            this.FolderToOpen = Path.Combine(this.RecoverPath, AppConfig.Name, strDeviceName, myDocName);
            // strTableNextLine is an HTML line break. It joins a subject tag and its body in the
            // Messages PDF dialogs, and it is passed on to RecoverNotes and RecoverCalculator.
            string strTableNextLine = "<br/>";

            // SuccessNum is reset before the optional iCloud download and the export. It is
            // compared with Total at the end, so a count left over from an earlier run would make
            // a partial export look like a success.
            this.SuccessNum = 0;
            // The iCloud entry of DataTypeItems is looked up by SwitchType. FirstOrDefault returns
            // null when no entry has that type, and a null model simply means no download. Any
            // SelectedType other than UnSelect covers both fully and partly selected iCloud items.
            var model = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.iCloud);
            // Pending iCloud files are downloaded before anything is exported, but only for a full
            // export with the iCloud type at least partly selected. Single-file mode downloads its
            // one file on demand further down.
            if (model != null && model.SelectedType != DataSelectedType.UnSelect && !isRightMenuMode)
            {
                // _isDownloadFile is set on both paths, so a value from an earlier run does not
                // carry over into this one.
                _isDownloadFile = true;
                DownloadiCloudFiles();
            }
            else
            {
                _isDownloadFile = false;
            }
            // A stop during the download returns 1 before the folder is created. This skips
            // ExportFailed, FinishFlag and the finish event.
            if (this.StopRecovery)
            {
                // The stopped code 1 is the same one returned at the end of the method, so a
                // caller sees the same value whether the stop came before or after the export
                // started.
                return 1;
            }
            try
            {
                // Directory.CreateDirectory builds every missing level of RecoverPath, app name,
                // device and timestamp in one call and does nothing if the folder exists. Two runs
                // started within the same second therefore share one folder.
                Directory.CreateDirectory(this.FolderToOpen);

            }
            catch (Exception ex)
            {
                // On access denial the user is shown the drive letter, which is the first
                // character of the path. Clearing SelectedTypes makes the export loop do nothing.
                // Any other exception is ignored here, and later CreateDirectory calls will
                // surface it.
                if (ex is UnauthorizedAccessException unauthorizedEx)
                {
                    Execute.OnUIThread(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(string.Format(LanSer.GetString("ICR_NoPermissionsTip"), this.FolderToOpen.Substring(0, 1)), "",
                            LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, App.Current.MainWindow);
                    });
                    Logger.Info($"RecoverToPC Exception: {unauthorizedEx.ToString()}");
                    // In right-menu mode the single-file branch below does not read SelectedTypes,
                    // so it still runs after this clear and tries to create its own subfolder. An
                    // exception there goes to the outer catch.
                    this.SelectedTypes.Clear();
                }

            }

            try
            {
                // Single-file export: the file goes into a subfolder named after the selected
                // SwitchType. SelectedTypes is then cleared so the per-type loop below does not
                // run.
                if (isRightMenuMode)
                {
                    // Current is advanced before the copy is attempted, so after this branch
                    // Current is 1 and equal to Total whether or not the file was written. Only
                    // SuccessNum tells the two outcomes apart.
                    Current++;
                    // isno becomes true only for a device-mode Photos or PhotoVideo selection when
                    // JudgeNoDevice reports no device. In every other mode and type the copy is
                    // attempted.
                    bool isno = false;
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                    {
                        if (DataManageVM.Instance.SelectedModel.SwitchType == DataManageType.Photos ||
                            DataManageVM.Instance.SelectedModel.SwitchType == DataManageType.PhotoVideo)
                        {
                            // Device photos need a connected device. Without one, nothing is
                            // copied and SuccessNum stays 0, while Current has already been
                            // advanced.
                            if (JudgeNoDevice())
                            {
                                isno = true;
                            }
                        }
                    }
                    if (!isno)
                    {
                        // The subfolder takes the enum's ToString text, not a localized string.
                        // For example, a SwitchType of Photos produces FolderToOpen\Photos.
                        string appTypeDir = System.IO.Path.Combine(FolderToOpen, DataManageVM.Instance.SelectedModel.SwitchType.ToString());
                        System.IO.Directory.CreateDirectory(appTypeDir);

                        // The target name comes from recoverSingleFileName with invalid path
                        // characters replaced by an underscore. The source is
                        // recoverSingleFilePath or the iCloud model's Path, so the source and
                        // target names can differ.
                        string filePath = System.IO.Path.Combine(appTypeDir, ICR_FilePathHelper.ReplaceInvalidChars(recoverSingleFileName, "_"));
                        try
                        {
                            // GenerateLoadFileName may return a path different from the one passed
                            // in. filePath is overwritten with its result so that the File.Exists
                            // check after the try block tests the path actually used for the copy.
                            filePath = TS.Common.Helper.DiskHelper.GenerateLoadFileName(filePath);
                            // A null iCloudFileModel means the single file already sits on disk at
                            // recoverSingleFilePath. Otherwise the file comes from the iCloud
                            // model and is downloaded only if its Path does not exist yet.
                            if (iCloudFileModel == null)
                            {
                                CopyFile(recoverSingleFilePath, filePath);
                            }
                            else
                            {
                                if (!File.Exists(iCloudFileModel.Path))
                                {
                                    Download(iCloudFileModel);
                                }
                                // The second File.Exists check follows the download. If the
                                // download produced no file at Path, the copy is skipped without
                                // an exception, and the missing target keeps SuccessNum at 0.
                                if (File.Exists(iCloudFileModel.Path))
                                {
                                    CopyFile(iCloudFileModel.Path, filePath);
                                }
                            }

                        }
                        catch (Exception er)
                        {
                            // Any exception from naming, downloading or copying is logged with its
                            // message only and then swallowed. The method goes on to the final
                            // result and the finish event.
                            Logger.Info($"Single recover exception: {er.Message}");
                        }
                        // Success is judged by whether the target file exists, not by whether
                        // CopyFile threw. A failed copy is only logged.
                        if (File.Exists(filePath))
                        {
                            SuccessNum++;
                        }
                    }
                    SelectedTypes.Clear();
                }
                // Duplicates are removed so a type listed twice is not written twice into the same
                // folder and counted twice.
                SelectedTypes = SelectedTypes.Distinct().ToList();
                // The CSV branches of Bookmarks, SafariHistory, CallHistory and FaceTime, and the
                // no-device checks of Photos and PhotoVideo, use continue to go straight to the
                // next type. Every other block finishes and then falls through the remaining stop
                // checks and type tests.
                foreach (var selectedType in SelectedTypes)
                {
                    // The format is chosen per type. Any format other than pdf, csv or vcf falls
                    // through to the HTML branch of each type.
                    RecoverFormat recoverFormat = RecoverSettingVM.Instance.GetRecoverFormat(selectedType);
                    Logger.Info($"Recover to pc, data and format: {selectedType.ToString()}, {recoverFormat.ToString()}");

                    // The three flags are derived from one RecoverFormat value, so at most one of
                    // them is true. isPdf also decides whether appConfigName or an empty string is
                    // passed to the page writers.
                    bool isPdf = recoverFormat == RecoverFormat.RF_pdf;
                    bool isCsv = recoverFormat == RecoverFormat.RF_csv;
                    bool isVcf = recoverFormat == RecoverFormat.RF_vcf;
                    // A stop request is checked before each type and again between the type
                    // blocks. Every block tests for one type only, so at most one block does work
                    // per iteration.
                    if (this.StopRecovery)
                    {
                        break;
                    }


                    if (selectedType == DataManageType.Contacts)
                    {
                        // Five collections are filled in step, one entry per exported contact.
                        // contactInfos feeds vCard and CSV, contactDatas and delMasks feed the
                        // HTML page, and isdels and imagePaths feed vCard. All of them are filled
                        // whatever the format, and only the ones the chosen writer reads are used.
                        List<ContactInfoWrapper> contactInfos = new List<ContactInfoWrapper>();
                        List<List<string>> contactDatas = new List<List<string>>();
                        List<List<int>> delMasks = new List<List<int>>();
                        List<int> isdels = new List<int>();
                        List<string> imagePaths = new List<string>();
                        // index numbers contacts in export order and names their copied photos.
                        // For example, the first contact's photo becomes 0.png and the third's
                        // becomes 2.png.
                        int index = 0;
                        // The contacts folder name comes from the localized resources, so the
                        // output layout depends on the interface language.
                        string myContactsDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Contacts"));
                        // The Image subfolder is created for every format, although only the HTML
                        // rows refer to its files by name.
                        System.IO.Directory.CreateDirectory(myContactsDir);

                        string myContactsImageTableDir = Path.Combine(myContactsDir, "Image");
                        System.IO.Directory.CreateDirectory(myContactsImageTableDir);
                        // The shared placeholder avatar is copied once per export. If the copy
                        // fails, rows without a photo just show a broken image instead of
                        // aborting.
                        string imagefile = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "User.png");
                        try
                        {
                            CopyFile(imagefile, Path.Combine(myContactsImageTableDir, "User.png"));
                        }
                        catch (Exception)
                        {

                        }
                        // Rows come out grouped and sorted by SortStr, then DisplayName. Where()
                        // returns a new enumerable on every call, so each export gets a fresh view
                        // and the added descriptions do not pile up.
                        var contactsView = CollectionViewSource.GetDefaultView(ContactsVM.Instance.ContactsFileterList.Where(y => y.IsSelected));
                        contactsView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        contactsView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        contactsView.SortDescriptions.Add(new SortDescription { PropertyName = "DisplayName", Direction = ListSortDirection.Ascending });

                        // The items are the IsSelected members of ContactsFileterList. They are
                        // visited in the view's grouped and sorted order and cast to ContactModel.
                        foreach (ContactModel taskListItem in contactsView)
                        {
                            // A stop request ends the contact loop but not the block. The contacts
                            // collected so far are still exported and counted below, and the check
                            // after the block then leaves the type loop.
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            var data = taskListItem.Data;
                            // ConvertContactStruct runs for every contact whatever the format.
                            // This keeps contactInfos the same length as the other per-contact
                            // lists.
                            contactInfos.Add(this.ConvertContactStruct(data));

                            var conDatas = new List<string>();
                            var delMask = new List<int>();
                            // The full photo in image_path is preferred, and thumb_path is used
                            // only when image_path is empty or its file is missing. Either one is
                            // copied under the same numbered name, and its source path is recorded
                            // in imagePaths for vCard.
                            if (!string.IsNullOrEmpty(data.image_path) && File.Exists(data.image_path))
                            {
                                // Photo files are named by their position in export order. index
                                // is advanced for every contact, including those without a photo,
                                // so the names stay unique and line up with the rows.
                                var copyImage = index + ".png";
                                CopyFile(data.image_path, Path.Combine(myContactsImageTableDir, copyImage));
                                conDatas.Add(copyImage);
                                imagePaths.Add(data.image_path);
                            }
                            else if (!string.IsNullOrEmpty(data.thumb_path) && File.Exists(data.thumb_path))
                            {
                                var copyImage = index + ".png";
                                CopyFile(data.thumb_path, Path.Combine(myContactsImageTableDir, copyImage));
                                conDatas.Add(copyImage);
                                imagePaths.Add(data.thumb_path);
                            }
                            else
                            {
                                // Contacts without a photo or thumbnail point at the shared
                                // User.png. imagePaths still gets an entry so it stays parallel to
                                // contactInfos.
                                conDatas.Add("User.png");
                                imagePaths.Add(string.Empty);
                            }
                            // Row layout is: image, display name, then label/value pairs. delMask
                            // holds one entry for the name and exactly one per pair, so each pair
                            // keeps its own deleted marker. Every new pair must add a flag too.
                            conDatas.Add(taskListItem.DisplayName);
                            // The first delMask entry belongs to the display name. A contact with
                            // no optional fields and no phones, emails or other entries gives the
                            // row [image, name] and the mask [flag].
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);

                            // The simple text fields add a pair only when they have text, and each
                            // pair takes the contact's own IsDeleted flag. For example, a deleted
                            // contact with a nickname and a job title gives the mask [1, 1, 1].
                            if (!string.IsNullOrEmpty(data.FirstPhonetic))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_FirstNamePY"));
                                conDatas.Add(data.FirstPhonetic);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.MiddlePhonetic))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_CenterNamePY"));
                                conDatas.Add(data.MiddlePhonetic);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.LastPhonetic))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_LastNamePY"));
                                conDatas.Add(data.LastPhonetic);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.Nickname))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_NickName"));
                                conDatas.Add(data.Nickname);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.Organization))
                            {
                                conDatas.Add(LanSer.GetString("ICR_ListView_Head_Company"));
                                conDatas.Add(data.Organization);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.Department))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_Department"));
                                conDatas.Add(data.Department);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            if (!string.IsNullOrEmpty(data.JobTitle))
                            {
                                conDatas.Add(LanSer.GetString("ICR_Contact_JobTitle"));
                                conDatas.Add(data.JobTitle);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            // 电话
                            foreach (StructContactItem p in data.phones)
                            {
                                // Labels carry system markers around the key, for example
                                // "_$!<Home>!$_". Stripping them leaves "Home" for the type
                                // converter. Labels without markers pass through unchanged.
                                string str = p.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                // The stripped label is turned into the shown label by
                                // PhoneTypeConverter, and the number is added as stored. A phone
                                // entry tagged "deleted" gets 1 even when the contact itself is
                                // not deleted.
                                conDatas.Add(PhoneTypeConverter.Convert(str));
                                conDatas.Add(p.values);

                                // Phone, email, URL, date and related-name entries are marked
                                // deleted per entry through tag. The name and the simple text
                                // fields use the contact's own IsDeleted.
                                delMask.Add(p.tag == "deleted" ? 1 : 0);

                            }
                            // 邮箱 
                            foreach (StructContactItem t in data.emails)
                            {
                                string str = t.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                // Emails follow the phone pattern: the label is cleaned of the
                                // markers and converted by EmailTypeConverter, the value is added
                                // raw, and the flag comes from the entry's own tag.
                                conDatas.Add(EmailTypeConverter.Convert(str));
                                conDatas.Add(t.values);
                                delMask.Add(t.tag == "deleted" ? 1 : 0);

                            }
                            // url
                            foreach (StructContactItem t in data.urls)
                            {
                                string str = t.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                // URL entries reuse the same label cleaning and per-entry deleted
                                // tag. UrlTypeConverter gives the shown label.
                                conDatas.Add(UrlTypeConverter.Convert(str));
                                conDatas.Add(t.values);
                                delMask.Add(t.tag == "deleted" ? 1 : 0);

                            }
                            // add
                            foreach (StructContactAddress t in data.addresses)
                            {
                                string str = t.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                // Address labels go through AddressTypeConverter. The value is not
                                // a single field but is assembled from the key list below.
                                conDatas.Add(AddressTypeConverter.Convert(str));
                                string val = "";
                                // The address is built as one multi-line value in the order
                                // Country, State, City, SubLocality, Street, ZIP. Missing keys are
                                // skipped and the value keeps a trailing newline. A null key list
                                // gives an empty value.
                                if (t.keys != null)
                                {
                                    // Only the first key with each name is used. For example, keys
                                    // Country "US", City "Austin" and ZIP "78701" give
                                    // "US\nAustin\n78701\n". State, SubLocality and Street add
                                    // nothing because they are absent.
                                    var keyItem = t.keys.FirstOrDefault(x => x.keyName == "Country");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                    keyItem = t.keys.FirstOrDefault(x => x.keyName == "State");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                    keyItem = t.keys.FirstOrDefault(x => x.keyName == "City");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                    keyItem = t.keys.FirstOrDefault(x => x.keyName == "SubLocality");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                    keyItem = t.keys.FirstOrDefault(x => x.keyName == "Street");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                    keyItem = t.keys.FirstOrDefault(x => x.keyName == "ZIP");
                                    if (keyItem != null)
                                    {
                                        val += keyItem.keyValue + "\n";
                                    }
                                }
                                // The address value is added even when it is empty. This keeps the
                                // pair and its flag in place, so the mask still has one entry per
                                // pair.
                                conDatas.Add(val);
                                // Addresses, IMs and socials carry their own is_deleted value
                                // instead of a "deleted" tag.
                                delMask.Add(t.is_deleted);

                            }

                            // The birthday is a plain string on the contact and takes the
                            // contact-level deleted flag. The dated entries below carry their own
                            // tag instead.
                            if (!string.IsNullOrEmpty(data.birthday))
                            {
                                conDatas.Add(LanSer.GetString("ICR_ListView_Birthday_Birthday"));
                                conDatas.Add(data.birthday);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }
                            // date
                            foreach (StructContactItem t in data.dates)
                            {
                                string _Label_name = t.label_name.Replace("_$!<", "").Replace(">!$_", "");

                                // DateTypeConverter is called through its multi-value Convert
                                // signature. It gets a one-element array holding the cleaned label
                                // and no target type, parameter or culture, and its result is
                                // turned into text with ToString.
                                conDatas.Add(new DateTypeConverter().Convert(new object[] { _Label_name }, null, null, null).ToString());
                                conDatas.Add(t.values);
                                delMask.Add(t.tag == "deleted" ? 1 : 0);
                            }
                            // relate name
                            foreach (StructContactItem t in data.relatenames)
                            {
                                string _Label_name = t.label_name.Replace("_$!<", "").Replace(">!$_", "");

                                // Related names use RelateNameTypeConverter for the label and the
                                // per-entry deleted tag, like phones and emails.
                                conDatas.Add(RelateNameTypeConverter.Convert(_Label_name));
                                conDatas.Add(t.values);
                                delMask.Add(t.tag == "deleted" ? 1 : 0);
                            }

                            foreach (StructContactAddress addr in data.ims)
                            {
                                string str = addr.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                // SocialsTypeConverter gets "im" as its parameter here and
                                // "social" in the next loop. One converter therefore produces the
                                // labels for both kinds of account, told apart only by that
                                // argument.
                                conDatas.Add(new SocialsTypeConverter().Convert(new object[] { str }, null, "im", null).ToString());

                                StructContactKeys keys;
                                string val = "";
                                if (addr.keys != null)
                                {
                                    // Only the username key is exported for IM and social
                                    // accounts. If it is missing, the value is empty but the
                                    // label/value pair is still added.
                                    keys = addr.keys.FirstOrDefault(x => x.keyName == "username");
                                    if (keys != null)
                                    {

                                        val = keys.keyValue;
                                    }
                                }

                                conDatas.Add(val);
                                delMask.Add(addr.is_deleted);
                            }
                            foreach (StructContactAddress addr in data.socials)
                            {
                                string str = addr.label_name.Replace("_$!<", "").Replace(">!$_", "");
                                conDatas.Add(new SocialsTypeConverter().Convert(new object[] { str }, null, "social", null).ToString());

                                StructContactKeys keys;
                                string val = "";
                                if (addr.keys != null)
                                {
                                    keys = addr.keys.FirstOrDefault(x => x.keyName == "username");
                                    if (keys != null)
                                    {
                                        val = keys.keyValue;
                                    }
                                }

                                conDatas.Add(val);
                                delMask.Add(addr.is_deleted);
                            }

                            // The note is the last pair of the row, so its text appears after all
                            // other contact entries in the HTML output.
                            if (!string.IsNullOrEmpty(data.Note))
                            {
                                conDatas.Add(LanSer.GetString("ICR_ListView_Notes_Notes"));
                                conDatas.Add(data.Note);
                                delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            }

                            // The row, its mask and the contact-level flag are appended together.
                            // Index i in contactDatas, delMasks and isdels therefore refers to the
                            // same contact as index i in contactInfos and imagePaths.
                            contactDatas.Add(conDatas);
                            delMasks.Add(delMask);
                            isdels.Add(taskListItem.IsDeleted ? 1 : 0);

                            index++;
                        }

                        // recoverResult starts as Success, but every branch below overwrites it,
                        // so the starting value never decides the count.
                        RecoverResult recoverResult = RecoverResult.Success;
                        // vCard export gets the parallel isdels and imagePaths lists, one entry
                        // per contact in contactInfos. CSV uses contactInfos alone. HTML uses the
                        // label/value rows with their masks.
                        if (isVcf)
                        {
                            recoverResult = ExportToVCF(myContactsDir, contactInfos, isdels, imagePaths);
                        }
                        else if (isCsv)
                        {
                            // The CSV file is written from contactInfos alone, so the photos
                            // copied into the Image folder are not referenced by it.
                            recoverResult = ExportToCSV(myContactsDir, contactInfos);
                        }
                        else
                        {
                            // With the PDF format the app name text is left out of the page.
                            // Contacts are still written as HTML only.
                            recoverResult = new ExportHtmlWrapper().ExportContacts(Path.Combine(myContactsDir, "Contacts.html"),
                            "Contacts", isPdf ? "" : appConfigName,
                            contactDatas, delMasks) == 0 ? RecoverResult.Success : RecoverResult.Fail;
                        }

                        // Success is all-or-nothing for the whole type, while Current advances by
                        // the contact count either way.
                        if (recoverResult == RecoverResult.Success)
                        {
                            this.SuccessNum += contactInfos.Count;
                        }
                        this.Current += contactInfos.Count;

                        // UpdateRecoverPercent is called once for the whole contact type, after
                        // both counters have moved, not once per contact.
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    if (selectedType == DataManageType.Messenger)
                    {
                        // Messenger reuses the Contacts HTML row layout, but the row lists are the
                        // only per-contact data kept. There is no vCard or CSV structure for this
                        // type.
                        List<List<string>> contactDatas = new List<List<string>>();
                        List<List<int>> delMasks = new List<List<int>>();

                        string myMessengerDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Messenger"));
                        System.IO.Directory.CreateDirectory(myMessengerDir);

                        // An Image subfolder with a copied User.png is prepared because every
                        // Messenger row names "User.png" as its image cell.
                        string myMessengerImageTableDir = Path.Combine(myMessengerDir, "Image");
                        System.IO.Directory.CreateDirectory(myMessengerImageTableDir);
                        string imagefile = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "User.png");

                        try
                        {
                            CopyFile(imagefile, Path.Combine(myMessengerImageTableDir, "User.png"));
                        }
                        catch (Exception e)
                        {

                        }
                        // Messenger contacts are sorted by DisplayName only, with no SortStr
                        // grouping, so the HTML lists them in one alphabetical run.
                        var contactsView = CollectionViewSource.GetDefaultView(MessengerVM.Instance.ContactsFileterList.Where(y => y.IsSelected));
                        contactsView.SortDescriptions.Add(new SortDescription { PropertyName = "DisplayName", Direction = ListSortDirection.Ascending });

                        foreach (ContactModel taskListItem in contactsView)
                        {
                            // Stopping here keeps the rows gathered so far. They are still written
                            // to Messenger.html and counted before the check after the block ends
                            // the type loop.
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            var data = taskListItem.Data;

                            var conDatas = new List<string>();
                            var delMask = new List<int>();

                            // Messenger rows always use the placeholder avatar and the "Others"
                            // label for every number. Per-number entries are never marked deleted.
                            conDatas.Add("User.png");
                            conDatas.Add(taskListItem.DisplayName);
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            // 电话
                            foreach (StructContactItem p in data.phones)
                            {
                                conDatas.Add(LanSer.GetString("ICR_ListView_Document_Others"));
                                // Each phone number becomes a pair whose label is the localized
                                // "Others" text, whatever label the number carries in the data.
                                conDatas.Add(p.values);

                                delMask.Add(0);

                            }

                            contactDatas.Add(conDatas);
                            delMasks.Add(delMask);
                        }

                        // Messenger writes only Messenger.html. The CSV, vCard and PDF formats do
                        // not change the file type here; PDF only empties the app name argument.
                        if (new ExportHtmlWrapper().ExportContacts(Path.Combine(myMessengerDir, "Messenger.html"), "Messenger",
                            isPdf ? "" : appConfigName, contactDatas, delMasks)==0)
                        {
                            // A zero return from ExportContacts is taken as success, and then
                            // every gathered row counts. Current moves by the same number either
                            // way.
                            this.SuccessNum += contactDatas.Count;
                        }
                        this.Current += contactDatas.Count;
                        this.UpdateRecoverPercent();

                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    //Bookmarks
                    if (selectedType == DataManageType.Bookmarks)
                    {
                        // 导出书签

                        // 表头数据
                        List<string> headList = new List<string>();
                        // The three header cells line up with the three cells of every row built
                        // below: Title, Folder and URL.
                        headList.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        headList.Add(LanSer.GetString("ICR_ListView_Safari_Location"));
                        headList.Add(LanSer.GetString("ICR_ListView_Safari_URL"));
                        //书签记录
                        List<List<string>> bookmarkInfos = new List<List<string>>();

                        // For the multi-column writer the mask is a flat list with one flag per
                        // row, not one list per row as for Contacts. A row can therefore be marked
                        // deleted only as a whole.
                        List<int> delMask = new List<int>();
                        // Selected bookmarks are grouped by SortStr and sorted by SortStr and then
                        // by ICR_Title.
                        var bookmarkView = CollectionViewSource.GetDefaultView(SafariBookmarkVM.Instance.SafariBookmarkFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        bookmarkView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        bookmarkView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        bookmarkView.SortDescriptions.Add(new SortDescription { PropertyName = "ICR_Title", Direction = ListSortDirection.Ascending });
                        foreach (SafariBookmarkModel taskListItem in bookmarkView)
                        {
                            // The flag is added before the row, so delMask and bookmarkInfos grow
                            // together and flag i belongs to row i.
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);

                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Title);
                            rowList.Add(taskListItem.Folder);
                            rowList.Add(taskListItem.URL);
                            bookmarkInfos.Add(rowList);
                        }
                        ;

                        string myBookmarkDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariBookmarks"));
                        System.IO.Directory.CreateDirectory(myBookmarkDir);
                        // All three target paths are computed, but only the ones for the chosen
                        // format are written: the CSV alone, the HTML alone, or the HTML together
                        // with the PDF converted from it.
                        string html = System.IO.Path.Combine(myBookmarkDir, "SafariBookmarks.html");
                        string pdf = System.IO.Path.Combine(myBookmarkDir, "SafariBookmarks.pdf");
                        string csv = System.IO.Path.Combine(myBookmarkDir, "SafariBookmarks.csv");

                        // CSV is written directly and `continue` moves to the next type. The
                        // HTML/PDF branch and the later type blocks are not needed for this
                        // iteration.
                        if (isCsv)
                        {
                            // A zero return from WriteToCSV counts every bookmark as recovered. A
                            // non-zero return still advances Current by the same count, so the bar
                            // moves on while SuccessNum falls behind Total.
                            if (WriteToCSV(csv, headList, bookmarkInfos) == 0)
                            {
                                this.SuccessNum += bookmarkInfos.Count;
                            }
                            this.Current += bookmarkInfos.Count;
                            this.UpdateRecoverPercent();
                            continue;
                        }

                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "SafariBookmarks", isPdf ? "" : appConfigName, headList, bookmarkInfos, delMask) == 0)
                        {
                            // For PDF the HTML is rendered first and then converted. Items count
                            // as recovered only if both steps succeed. The intermediate HTML then
                            // gets the attributes returned by GetAttibuteByInt(2).
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += bookmarkInfos.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += bookmarkInfos.Count;
                            }
                        }
                        // Current moves by the full row count whether or not the HTML or PDF step
                        // failed, keeping the progress bar in step with Total.
                        this.Current += bookmarkInfos.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    //SafariHistory
                    if (selectedType == DataManageType.SafariHistory)
                    {
                        // 导出浏览记录

                        // 表头数据
                        List<string> head = new List<string>();
                        // SafariHistory has two columns, Title and URL, and each row below holds
                        // exactly those two values in that order.
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        head.Add(LanSer.GetString("ICR_ListView_Safari_URL"));

                        List<List<string>> datas = new List<List<string>>();

                        List<int> delMask = new List<int>();
                        // History rows are grouped by SortStr and sorted by SortStr and then by
                        // ICR_Title, the same ordering as bookmarks.
                        var historyView = CollectionViewSource.GetDefaultView(SafariHistoryVM.Instance.SafariHistoryFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        historyView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        historyView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        historyView.SortDescriptions.Add(new SortDescription { PropertyName = "ICR_Title", Direction = ListSortDirection.Ascending });
                        foreach (SafariHistoryModel taskListItem in historyView)
                        {
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);

                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Title);
                            rowList.Add(taskListItem.URL);
                            datas.Add(rowList);
                        }
                        ;

                        string myHistoryDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("RecoverDevice_DataSelect_SafariHistory"));
                        System.IO.Directory.CreateDirectory(myHistoryDir);
                        // The file names are fixed English base names, while the folder above is
                        // localized. All three paths share that folder.
                        string html = System.IO.Path.Combine(myHistoryDir, "SafariHistory.html");
                        string pdf = System.IO.Path.Combine(myHistoryDir, "SafariHistory.pdf");
                        string csv = System.IO.Path.Combine(myHistoryDir, "SafariHistory.csv");

                        // CSV output and counting work exactly as for bookmarks: success on a zero
                        // return, Current advanced in either case, then continue to the next type.
                        if (isCsv)
                        {
                            if (WriteToCSV(csv, head, datas) == 0)
                            {
                                this.SuccessNum += datas.Count;
                            }
                            this.Current += datas.Count;
                            this.UpdateRecoverPercent();
                            continue;
                        }

                        // HTML and PDF follow the bookmark rule. SuccessNum rises only when the
                        // HTML is written and, for PDF, the conversion also succeeds.
                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "SafariHistory", isPdf ? "" : appConfigName, head, datas, delMask) == 0)
                        {
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += datas.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += datas.Count;
                            }
                        }
                        this.Current += datas.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }


                    //到 CallHistory
                    if (selectedType == DataManageType.CallHistory)
                    {
                        // 导出通话记录

                        // 表头数据
                        List<string> head = new List<string>();
                        // The six header cells match the six row cells added below in the same
                        // order: name, number, time, call type, location and duration.
                        head.Add(LanSer.GetString("ListView_CallHistory_Name"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Phone"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Type"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Attribution"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Duration"));
                        List<List<string>> datas = new List<List<string>>();

                        List<int> delMask = new List<int>();
                        var callView = CollectionViewSource.GetDefaultView(CallVM.Instance.CallFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        callView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        callView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        // Calls are grouped by SortStr and listed newest first within a group,
                        // because DateTime is sorted in descending order.
                        callView.SortDescriptions.Add(new SortDescription { PropertyName = "DateTime", Direction = ListSortDirection.Descending });
                        foreach (CallModel taskListItem in callView)
                        {
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Name);
                            rowList.Add(taskListItem.Number);
                            // The call time is turned into text by TimeHelper.ToStr with a null
                            // format argument. The folder timestamp at the top of the method
                            // passes an explicit pattern instead.
                            rowList.Add(TimeHelper.ToStr(taskListItem.DateTime, null));
                            rowList.Add(taskListItem.CallType);
                            rowList.Add(taskListItem.Location);
                            rowList.Add(taskListItem.Duration);
                            datas.Add(rowList);
                        }
                        ;

                        // The folder name comes from the localized resources, while the files use
                        // the fixed base name CallHistory.
                        string myCallHistoryDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("RecoverDevice_DataSelect_CallHistory"));
                        System.IO.Directory.CreateDirectory(myCallHistoryDir);
                        string html = System.IO.Path.Combine(myCallHistoryDir, "CallHistory.html");
                        string pdf = System.IO.Path.Combine(myCallHistoryDir, "CallHistory.pdf");
                        string csv = System.IO.Path.Combine(myCallHistoryDir, "CallHistory.csv");

                        if (isCsv)
                        {
                            if (WriteToCSV(csv, head, datas) == 0)
                            {
                                this.SuccessNum += datas.Count;
                            }
                            this.Current += datas.Count;
                            this.UpdateRecoverPercent();
                            continue;
                        }

                        // When the format is neither CSV nor PDF, only CallHistory.html is
                        // produced, and every row counts once the writer returns zero.
                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "CallHistory", isPdf ? "" : appConfigName, head, datas, delMask) == 0)
                        {
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += datas.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += datas.Count;
                            }
                        }
                        this.Current += datas.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    // Facetime
                    if (selectedType == DataManageType.FaceTime)
                    {
                        // 导出通话记录

                        // 表头数据
                        List<string> head = new List<string>();
                        // FaceTime reuses the call-history header keys and the same CallModel row
                        // layout, so its table has the same six columns as CallHistory.
                        head.Add(LanSer.GetString("ListView_CallHistory_Name"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Phone"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Type"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Attribution"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Duration"));

                        List<List<string>> datas = new List<List<string>>();

                        List<int> delMask = new List<int>();
                        var facetimeView = CollectionViewSource.GetDefaultView(FaceTimeVM.Instance.FaceTimeFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        facetimeView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        facetimeView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        // Like calls, FaceTime entries are grouped by SortStr, with the newest
                        // DateTime first inside each group.
                        facetimeView.SortDescriptions.Add(new SortDescription { PropertyName = "DateTime", Direction = ListSortDirection.Descending });
                        foreach (CallModel taskListItem in facetimeView)
                        {
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Name);
                            rowList.Add(taskListItem.Number);
                            rowList.Add(TimeHelper.ToStr(taskListItem.DateTime, null));
                            rowList.Add(taskListItem.CallType);
                            rowList.Add(taskListItem.Location);
                            rowList.Add(taskListItem.Duration);
                            datas.Add(rowList);
                        }
                        ;

                        // The variable name matches the one in the CallHistory block, but here the
                        // path points at the localized FaceTime folder, and the files are named
                        // FaceTime.html, .pdf and .csv.
                        string myCallHistoryDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("ICR_RecoverDevice_DataSelect_FaceTime"));
                        System.IO.Directory.CreateDirectory(myCallHistoryDir);
                        string html = System.IO.Path.Combine(myCallHistoryDir, "FaceTime.html");
                        string pdf = System.IO.Path.Combine(myCallHistoryDir, "FaceTime.pdf");
                        string csv = System.IO.Path.Combine(myCallHistoryDir, "FaceTime.csv");

                        if (isCsv)
                        {
                            if (WriteToCSV(csv, head, datas) == 0)
                            {
                                this.SuccessNum += datas.Count;
                            }
                            this.Current += datas.Count;
                            this.UpdateRecoverPercent();
                            continue;
                        }

                        // FaceTime HTML and PDF successes are counted as for call history: for PDF
                        // both the page and the conversion must succeed.
                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "FaceTime", isPdf ? "" : appConfigName, head, datas, delMask) == 0)
                        {
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += datas.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += datas.Count;
                            }
                        }
                        this.Current += datas.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    //ViberCall
                    if (selectedType == DataManageType.ViberCall)
                    {
                        // 导出通话记录

                        // 表头数据
                        List<string> head = new List<string>();
                        // Viber calls have five columns and no location cell. Each row below adds
                        // exactly five values in the header's order.
                        head.Add(LanSer.GetString("ListView_CallHistory_Name"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Phone"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Type"));
                        head.Add(LanSer.GetString("ListView_CallHistory_Duration"));

                        List<List<string>> datas = new List<List<string>>();

                        List<int> delMask = new List<int>();
                        var viberCallView = CollectionViewSource.GetDefaultView(ViberCallVM.Instance.ViberCallFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        // Only DateTime descending is applied, with no SortStr grouping, so the
                        // newest Viber call comes first in a single list.
                        viberCallView.SortDescriptions.Add(new SortDescription { PropertyName = "DateTime", Direction = ListSortDirection.Descending });
                        foreach (ViberCallModel taskListItem in viberCallView)
                        {
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Name);
                            rowList.Add(taskListItem.Number);
                            rowList.Add(TimeHelper.ToStr(taskListItem.DateTime, null));
                            rowList.Add(taskListItem.CallType);
                            rowList.Add(taskListItem.Duration);
                            datas.Add(rowList);
                        }
                        ;
                        // The folder comes from the localized resources and the single file is
                        // named "Viber Call.html". No PDF or CSV path is computed for this type.
                        string myCallHistoryDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_ViberCalls"));
                        System.IO.Directory.CreateDirectory(myCallHistoryDir);
                        // Viber calls are always written as HTML, whatever format is selected.
                        if (new ExportHtmlWrapper().ExportMultiColumn(System.IO.Path.Combine(myCallHistoryDir, "Viber Call.html"), "Viber Call", isPdf ? "" : appConfigName, head, datas, delMask) == 0)
                        {
                            // A zero return counts every row, and Current advances by the row
                            // count in either case.
                            this.SuccessNum += datas.Count;
                        }
                        this.Current += datas.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    //Calendars
                    if (selectedType == DataManageType.Calendars)
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        // The nine header cells match the nine row cells built below: title,
                        // start, end, location, URL, calendar, invitees, attachment and note.
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_StartTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_EndTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Location"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_URL"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Calendar"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_InvitedPeople"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Attachement"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Note"));
                        //记录
                        List<List<string>> callHistoryInfos = new List<List<string>>();

                        List<int> delMask = new List<int>();

                        var calendarView = CollectionViewSource.GetDefaultView(CalendarVM.Instance.CalendarFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        calendarView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        calendarView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        // Events are grouped by SortStr, with the latest StartTime first inside
                        // each group.
                        calendarView.SortDescriptions.Add(new SortDescription { PropertyName = "StartTime", Direction = ListSortDirection.Descending });
                        foreach (CalendarModel taskListItem in calendarView)
                        {
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);

                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Title);
                            // Start and end times are formatted by TimeHelper.ToStr with a null
                            // format, the same call used for call times.
                            rowList.Add(TimeHelper.ToStr(taskListItem.StartTime, null));
                            rowList.Add(TimeHelper.ToStr(taskListItem.EndTime, null));
                            rowList.Add(taskListItem.Location);
                            rowList.Add(taskListItem.URL);
                            rowList.Add(taskListItem.Calendar);
                            rowList.Add(taskListItem.Invited);
                            rowList.Add(taskListItem.Attachment);
                            rowList.Add(taskListItem.Note);
                            callHistoryInfos.Add(rowList);
                        }
                        ;
                        // The calendar folder is localized. Calendar.html, and for PDF also
                        // Calendar.pdf, are written into it.
                        string myCalendarDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Calendar"));
                        System.IO.Directory.CreateDirectory(myCalendarDir);
                        string html = System.IO.Path.Combine(myCalendarDir, "Calendar.html");
                        string pdf = System.IO.Path.Combine(myCalendarDir, "Calendar.pdf");
                        // Calendars have no CSV branch. A CSV selection falls through to HTML
                        // here.
                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "Calendar", isPdf ? "" : appConfigName, head, callHistoryInfos, delMask) == 0)
                        {
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += callHistoryInfos.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += callHistoryInfos.Count;
                            }
                        }
                        // Current moves by the number of selected events whether or not the page
                        // or the PDF was produced.
                        this.Current += callHistoryInfos.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }

                    //Reminders
                    if (selectedType == DataManageType.Reminders)
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        // Ten header cells are defined for reminders, from title through image, in
                        // the order the first ten row cells are added.
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Title"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_List"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Statues"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_FlagMarks"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_ReminderTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Priority"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Location"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_URL"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Notes"));
                        head.Add(LanSer.GetString("ICR_ListView_Reminder_Image"));
                        //记录
                        List<List<string>> callHistoryInfos = new List<List<string>>();

                        List<int> delMask = new List<int>();
                        var reminderView = CollectionViewSource.GetDefaultView(RemindersVM.Instance.ReminderFilterList.Where(y => y.IsSelected));//开始Recover 增加判断是否
                        reminderView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        reminderView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        // Reminders are grouped by SortStr and sorted by ReminderTime in
                        // descending order within each group.
                        reminderView.SortDescriptions.Add(new SortDescription { PropertyName = "ReminderTime", Direction = ListSortDirection.Descending });
                        foreach (RemindersModel taskListItem in reminderView)
                        {
                            // The row flag comes from the reminder's IsDeleted and is added before
                            // the row's cells, keeping delMask and the row list aligned.
                            delMask.Add(taskListItem.IsDeleted ? 1 : 0);
                            List<string> rowList = new List<string>();
                            rowList.Add(taskListItem.Title);
                            rowList.Add(taskListItem.List);
                            rowList.Add(taskListItem.Status);
                            rowList.Add(taskListItem.Flag);

                            // Reminders that are not deleted and have no start date show a blank
                            // time instead of a formatted default. Deleted reminders always show
                            // ReminderTime.
                            if (!taskListItem.IsDeleted && string.IsNullOrEmpty(taskListItem.Data.start_date))
                            {
                                rowList.Add("");
                            }
                            else
                            {
                                // For example, an active reminder whose Data.start_date is empty
                                // gets an empty time cell. A deleted reminder with the same empty
                                // start_date still gets ReminderTime formatted by
                                // TimeHelper.ToStr.
                                rowList.Add(TimeHelper.ToStr(taskListItem.ReminderTime, null));
                            }

                            rowList.Add(taskListItem.Priority);
                            rowList.Add(taskListItem.Location);
                            rowList.Add(taskListItem.URL);
                            rowList.Add(taskListItem.Note);
                            var imgs = string.Empty;
                            // Image paths are joined one per line, and every line ends with a
                            // newline.
                            foreach (var item in taskListItem.ImagesPath)
                            {
                                imgs += item + "\n";
                            }
                            // An empty ImagesPath gives an empty cell. Two paths "a.jpg" and
                            // "b.jpg" give "a.jpg\nb.jpg\n".
                            rowList.Add(imgs);
                            rowList.Add(taskListItem.SubTasks);
                            rowList.Add(taskListItem.Labels);
                            callHistoryInfos.Add(rowList);
                        }
                        ;
                        string myReminderDir = System.IO.Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Reminders"));
                        System.IO.Directory.CreateDirectory(myReminderDir);
                        string html = System.IO.Path.Combine(myReminderDir, "Reminder.html");
                        string pdf = System.IO.Path.Combine(myReminderDir, "Reminder.pdf");
                        // The reminder page and PDF follow the same success rule as the calendar:
                        // for PDF, both the HTML write and the conversion must succeed before the
                        // rows are counted.
                        if (new ExportHtmlWrapper().ExportMultiColumn(html, "Reminder", isPdf ? "" : appConfigName, head, callHistoryInfos, delMask) == 0)
                        {
                            if (isPdf)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += callHistoryInfos.Count;
                                }
                            }
                            else
                            {
                                this.SuccessNum += callHistoryInfos.Count;
                            }
                        }
                        this.Current += callHistoryInfos.Count;
                        this.UpdateRecoverPercent();
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //NOTE
                    if (object.Equals(DataManageType.Notes, selectedType))
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        // Notes, CalculatorMathNotes and CallRecording build the same three-column
                        // header and delegate to RecoverNotes. Only the source list, the folder
                        // name and the file base name differ.
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Note"));

                        // RecoverNotes receives the whole note filter list together with
                        // selectedType. This block does not touch SuccessNum or Current itself.
                        RecoverNotes(isPdf ? "" : appConfigName, strTableNextLine, Manager.Note.NoteVM.Instance.NoteFilterList, head, LanSer.GetString("ICR_ListView_Parameter_Notes"), "Note", selectedType);
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //Calculator
                    if (object.Equals(DataManageType.Calculator, selectedType))
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        // The calculator header has a time column, a formula column and a result
                        // column.
                        head.Add(LanSer.GetString("ICR_Datatime_Tip"));
                        head.Add(LanSer.GetString("ICR_CalculationFormula"));
                        head.Add(LanSer.GetString("ICR_CalculationResult"));

                        // RecoverCalculator gets the calculator filter list and uses
                        // "ICR_CalculatorRecord" as the name argument next to the localized folder
                        // name. Unlike RecoverNotes, it is not given selectedType.
                        RecoverCalculator(isPdf ? "" : appConfigName, strTableNextLine, CalculatorVM.Instance.FilterList, head, LanSer.GetString("ICR_CalculatorRecord"), "ICR_CalculatorRecord");
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //CalculatorMathNotes
                    if (object.Equals(DataManageType.CalculatorMathNotes, selectedType))
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Note"));

                        // The math notes reuse RecoverNotes with CalculatorMathNotesVM's list. The
                        // last text argument is the raw resource key string, while the folder
                        // argument is its localized value.
                        RecoverNotes(isPdf ? "" : appConfigName, strTableNextLine,  CalculatorMathNotesVM.Instance.NoteFilterList, head, LanSer.GetString("ICR_CalculatorMathNotes"), "ICR_CalculatorMathNotes", selectedType);
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //CallRecording
                    if (object.Equals(DataManageType.CallRecording, selectedType))
                    {
                        // 表头数据
                        List<string> head = new List<string>();
                        // Call recordings go through RecoverNotes with CallRecordingVM's note
                        // list, using the notes header and the ICR_CallRecording key for both the
                        // folder and the file base name.
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Title"));
                        head.Add(LanSer.GetString("ListView_CallHistory_DateTime"));
                        head.Add(LanSer.GetString("ICR_ListView_Calendar_Note"));

                        // 导出通话记录
                        RecoverNotes(isPdf ? "" : appConfigName, strTableNextLine, CallRecordingVM.Instance.NoteFilterList, head, LanSer.GetString("ICR_CallRecording"), "ICR_CallRecording", selectedType);
                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //微信
                    if (selectedType == DataManageType.WeChat ||
                        selectedType == DataManageType.Line ||
                        selectedType == DataManageType.WhatsApp ||
                        selectedType == DataManageType.Viber ||
                        selectedType == DataManageType.Instagram ||
                        selectedType == DataManageType.KakaoTalk ||
                        object.Equals(DataManageType.Kik, selectedType))
                    {
                        // Message apps share one code path. Only the folder name and the chat
                        // source differ, and WeChat's name is the default.
                        string mainDir = LanSer.GetString("ICR_ListView_Parameter_WeChatMessage");
                        if (selectedType == DataManageType.Line)
                        {
                            mainDir = LanSer.GetString("ICR_ListView_Parameter_LINEMessage");
                        }
                        else if (selectedType == DataManageType.WhatsApp)
                        {
                            mainDir = LanSer.GetString("ICR_ListView_Parameter_WhatsAppMessage");
                        }
                        else if (selectedType == DataManageType.Viber)
                        {
                            mainDir = LanSer.GetString("ICR_ListView_Parameter_ViberMessages");
                        }
                        else if (selectedType == DataManageType.Instagram)
                        {
                            mainDir = LanSer.GetString("ICR_ListView_Parameter_InstagramMessage");
                        }
                        else if (selectedType == DataManageType.KakaoTalk)
                        {
                            mainDir = LanSer.GetString("ICR_kakaotalk");
                        }
                        else if (selectedType == DataManageType.Kik)
                        {
                            mainDir = LanSer.GetString("ICR_ListView_Parameter_KikMessages");
                        }

                        // dialogDatas and dialogIsDels collect the PDF dialogs for the whole app.
                        // For the account-based apps (WeChat, Line, Kik) the same lists span every
                        // account, so one PDF covers all of them.
                        List<List<string>> dialogDatas = new List<List<string>>();
                        List<List<int>> dialogIsDels = new List<List<int>>();
                        // The app folder is built from the localized name chosen above. The
                        // variable name is shared by all seven apps.
                        string _weChatDir = System.IO.Path.Combine(FolderToOpen, mainDir);
                        System.IO.Directory.CreateDirectory(_weChatDir);
                        // The Attachments folder is created for every format, including CSV, and
                        // it is passed to DealWithIMChatSort for PDF output.
                        string attachDir = System.IO.Path.Combine(_weChatDir, "Attachments");
                        System.IO.Directory.CreateDirectory(attachDir);

                        // selectItems holds every chat whose SelectedType is not UnSelect, so
                        // partly selected chats are included.
                        List<ChatVM> selectItems = new List<ChatVM>();
                        if (selectedType == DataManageType.WeChat)
                        {
                            // i numbers the WeChat accounts in AccountFileterList order, starting
                            // at 1. It advances only on the CSV path, where it names the account
                            // subfolder.
                            int i = 1;
                            // Every WeChat account is visited, and its selected chats are added to
                            // selectItems before the format decides what happens to them.
                            foreach (var item in WeChatAccountVM.Instance.AccountFileterList)
                            {
                                foreach (var item1 in item.FilterItems)
                                {
                                    if (item1.SelectedType != DataSelectedType.UnSelect)
                                    {
                                        selectItems.Add(item1);
                                    }
                                }
                                // CSV exports each account into its own numbered subfolder, with
                                // the number starting at 1. selectItems is cleared after each
                                // account so chats from different accounts do not mix.
                                if (recoverFormat == RecoverFormat.RF_csv)
                                {
                                    // StartRecover receives the current SuccessNum, and its return
                                    // value replaces the field. The count for this account is
                                    // therefore whatever StartRecover adds to the value passed in.
                                    // The account folder name is the localized format string
                                    // filled with the account number.
                                    SuccessNum = StartRecover(SuccessNum, mainDir, Path.Combine(_weChatDir, string.Format(LanSer.GetString("ICR_ListView_filter_Account"), i)), selectItems);
                                    selectItems.Clear();
                                    i++;
                                }
                                else
                                {
                                    // For PDF, chats are gathered into dialogDatas and written
                                    // together after the app branch.
                                    if (isPdf)
                                    {
                                        // DealWithIMChatSort gets the selected chats together with
                                        // the shared dialog lists, the Attachments folder and the
                                        // app's IMType.
                                        DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.WeChat);
                                    }
                                }
                            }
                        }
                        else if (selectedType == DataManageType.Line)
                        {
                            // limit plays the same role for Line accounts as i does for WeChat: it
                            // is the 1-based number of the account folder on the CSV path.
                            int limit = 1;
                            foreach (var item in LineAccountVM.Instance.AccountFileterList)
                            {
                                foreach (var item1 in item.FilterItems)
                                {
                                    if (item1.SelectedType != DataSelectedType.UnSelect)
                                    {
                                        selectItems.Add(item1);
                                    }
                                }
                                if (recoverFormat == RecoverFormat.RF_csv)
                                {
                                    SuccessNum = StartRecover(SuccessNum, mainDir, Path.Combine(_weChatDir, string.Format(LanSer.GetString("ICR_ListView_filter_Account"), limit)), selectItems);
                                    selectItems.Clear();
                                    limit++;
                                }
                                else
                                {
                                    if (isPdf)
                                    {
                                        DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.Line);
                                    }
                                }
                            }
                        }
                        else if (selectedType == DataManageType.WhatsApp)
                        {
                            // WhatsApp reads only the chat list currently selected in
                            // WhatsAppAccountVM, so there is no per-account loop. CSV output goes
                            // straight into the app folder without a numbered subfolder.
                            WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.ForEach(y =>
                            {
                                if (y.SelectedType != DataSelectedType.UnSelect)
                                {
                                    selectItems.Add(y);
                                }
                            });
                            if (recoverFormat == RecoverFormat.RF_csv)
                            {
                                SuccessNum = StartRecover(SuccessNum , mainDir, _weChatDir, selectItems);
                            }
                            else
                            {
                                if (isPdf)
                                {
                                    DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.WhatsApp);
                                }
                            }
                        }
                        else if (selectedType == DataManageType.KakaoTalk)
                        {
                            // KakaoTalk uses the same single-list pattern as WhatsApp, taking its
                            // chats from KakaoTalkVM's selected chat list.
                            KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.ForEach(y =>
                            {
                                if (y.SelectedType != DataSelectedType.UnSelect)
                                {
                                    selectItems.Add(y);
                                }
                            });
                            if (recoverFormat == RecoverFormat.RF_csv)
                            {
                                SuccessNum = StartRecover(SuccessNum, mainDir, _weChatDir, selectItems);
                            }
                            else
                            {
                                if (isPdf)
                                {
                                    DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.KakaoTalk);
                                }
                            }
                        }
                        else if (selectedType == DataManageType.Viber)
                        {
                            // Viber messages follow the same single-list pattern, with chats from
                            // ViberAccountVM's selected chat list.
                            ViberAccountVM.Instance.SelectedChatListVM.FilterItems.ForEach(y =>
                            {
                                if (y.SelectedType != DataSelectedType.UnSelect)
                                {
                                    selectItems.Add(y);
                                }
                            });
                            if (recoverFormat == RecoverFormat.RF_csv)
                            {
                                SuccessNum = StartRecover(SuccessNum, mainDir, _weChatDir, selectItems);
                            }
                            else
                            {
                                if (isPdf)
                                {
                                    DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.Viber);
                                }
                            }
                        }
                        else if (selectedType == DataManageType.Instagram)
                        {
                            // Instagram chats also come from one selected chat list and are
                            // written into the app folder itself on the CSV path.
                            InstagramAccountVM.Instance.SelectedChatListVM.FilterItems.ForEach(y =>
                            {
                                if (y.SelectedType != DataSelectedType.UnSelect)
                                {
                                    selectItems.Add(y);
                                }
                            });
                            if (recoverFormat == RecoverFormat.RF_csv)
                            {
                                SuccessNum = StartRecover(SuccessNum, mainDir, _weChatDir, selectItems);
                            }
                            else
                            {
                                if (isPdf)
                                {
                                    DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.Instagram);
                                }
                            }
                        }
                        else if (selectedType == DataManageType.Kik)
                        {
                            // Kik is handled like Line. Accounts are walked in order and, on the
                            // CSV path, each one gets a numbered subfolder and a cleared
                            // selectItems.
                            int limit = 1;
                            foreach (var item in KikAccountVM.Instance.AccountFileterList)
                            {
                                foreach (var item1 in item.FilterItems)
                                {
                                    if (item1.SelectedType != DataSelectedType.UnSelect)
                                    {
                                        selectItems.Add(item1);
                                    }
                                }
                                if (recoverFormat == RecoverFormat.RF_csv)
                                {
                                    SuccessNum = StartRecover(SuccessNum, mainDir, Path.Combine(_weChatDir, string.Format(LanSer.GetString("ICR_ListView_filter_Account"), limit)), selectItems);
                                    selectItems.Clear();
                                    limit++;
                                }
                                else
                                {
                                    if (isPdf)
                                    {
                                        DealWithIMChatSort(selectItems, dialogDatas, dialogIsDels, attachDir, IMType.Kik);
                                    }
                                }
                            }
                        }

                        // PDF writes one HTML and one PDF for the whole app. SuccessNum counts
                        // dialogs only if both files were produced.
                        if (isPdf)
                        {
                            // The combined files take the localized app name as their base name
                            // and sit directly in the app folder, next to Attachments.
                            string html = System.IO.Path.Combine(_weChatDir, mainDir + ".html");
                            string pdf = System.IO.Path.Combine(_weChatDir, mainDir + ".pdf");

                            // Inside this PDF branch isPdf is true, so the app name argument is an
                            // empty string.
                            if (new ExportHtmlWrapper().ExportMessages(html, mainDir, isPdf ? "" : appConfigName, dialogDatas, dialogIsDels) == 0)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += dialogDatas.Count;
                                }
                            }

                            // On the PDF path Current moves by the number of dialogs gathered.
                            // This block does not advance Current itself on the CSV path.
                            this.Current += dialogDatas.Count;
                            // Percentage of the total. For example, Current 30 of Total 120 gives
                            // 25.0.
                            this.RecoverPercent = this.Current * 100.0 / this.Total;
                        }

                    }

                    if (this.StopRecovery)
                    {
                        break;
                    }
                    //短信
                    if (selectedType == DataManageType.Messages)
                    {
                        // Messages uses one localized name for the folder, the HTML title and the
                        // file base name.
                        string mainDir = LanSer.GetString("ICR_ListView_Parameter_Messages");
                        List<List<string>> dialogDatas = new List<List<string>>();
                        List<List<int>> dialogIsDels = new List<List<int>>();


                        string _MessagesDir = System.IO.Path.Combine(FolderToOpen, mainDir);
                        System.IO.Directory.CreateDirectory(_MessagesDir);
                        string attachDir = System.IO.Path.Combine(_MessagesDir, "Attachments");
                        System.IO.Directory.CreateDirectory(attachDir);

                        // imagefile holds the application's Resource folder here, not a file. The
                        // two avatar images are combined with it below.
                        string imagefile = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource");
                        try
                        {
                            // User.png and Group.png are copied into Attachments because the PDF
                            // dialog rows name them as avatars by bare file name.
                            CopyFile(System.IO.Path.Combine(imagefile, "User.png"), System.IO.Path.Combine(attachDir, "User.png"));
                            CopyFile(System.IO.Path.Combine(imagefile, "Group.png"), System.IO.Path.Combine(attachDir, "Group.png"));
                        }
                        catch (Exception e)
                        {

                        }
                        // Chats that are fully or partly selected are included. Inside each chat
                        // only messages with IsSelected are written.
                        var chatView = CollectionViewSource.GetDefaultView(MessageVM.Instance.ChatsFileterList.Where(y => !object.Equals(DataSelectedType.UnSelect, y.SelectedType)));
                        // Chats are grouped by SortStr, and inside a group the chat with the
                        // latest LastMsgTime comes first.
                        chatView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });
                        chatView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
                        chatView.SortDescriptions.Add(new SortDescription { PropertyName = "LastMsgTime", Direction = ListSortDirection.Descending });
                        if (isPdf)
                        {

                            // Every chat in the view produces one dialog entry, even when none of
                            // its messages is selected. Such a dialog holds only the avatar, the
                            // name and the two empty cells.
                            foreach (ChatModel chatItem in chatView)
                            {
                                List<string> msgdatas = new List<string>();
                                List<int> codes = new List<int>();
                                // Dialog layout is: avatar, name, two empty cells, then five cells
                                // per message (time, direction, content, service). codes holds one
                                // entry for the chat plus one per message.
                                msgdatas.Add(chatItem.Data.is_group == 1 ? "Group.png" : "User.png");
                                // GetMessageName is tried first, and DisplayName is the fallback
                                // when it returns null or an empty string.
                                var msgName = GetMessageName(chatItem);
                                if (string.IsNullOrEmpty(msgName))
                                {
                                    msgdatas.Add(chatItem.DisplayName);
                                }
                                else
                                {
                                    msgdatas.Add(msgName);
                                }

                                msgdatas.Add("");
                                msgdatas.Add("");
                                // codes starts with the chat's own deleted flag, so its length is
                                // one plus the number of selected messages written for this chat.
                                codes.Add(chatItem.IsDeleted ? 1 : 0);
                                foreach (MessageModel msgItem in chatItem.Messages)
                                {
                                    if (msgItem.IsSelected)
                                    {
                                        msgdatas.Add(msgItem.SendTime);
                                        // The direction cell is a fixed English word, not a
                                        // localized string.
                                        msgdatas.Add(msgItem.IsMine ? "Sent" : "Received");
                                        // Plain text, notifications and subjects put their text
                                        // straight into the content cell. For example, a Subject
                                        // message with Tag "Hi" and Content "See you" gives
                                        // "Hi<br/>See you".
                                        if (msgItem.MsgType == 0 || msgItem.MsgType == MessageContentType.Notify || msgItem.MsgType == MessageContentType.Subject)
                                        {
                                            // Subject messages show the tag and the body separated
                                            // by an HTML line break.
                                            msgdatas.Add(msgItem.MsgType == MessageContentType.Subject ? $"{msgItem.Tag}{strTableNextLine}{msgItem.Content}" : msgItem.Content);
                                        }
                                        else
                                        {
                                            if (msgItem.MsgType == MessageContentType.Image || msgItem.MsgType == MessageContentType.Video)
                                            {
                                                // filepath starts as the message Content and is
                                                // replaced with media_backup_path only for
                                                // StructSMSItemMedia data.
                                                string filename = string.Empty;
                                                string filepath = msgItem.Content;
                                                if (msgItem.Data is StructSMSItemMedia data)
                                                {
                                                    // The transfer name is preferred. Otherwise the part
                                                    // of filename after the last '/' is used, for
                                                    // example "a/b/IMG_1.jpg" gives "IMG_1.jpg".
                                                    filename = ICR_FilePathHelper.ReplaceInvalidChars(string.IsNullOrWhiteSpace(data.transfer_name) ? data.filename.Substring(data.filename.LastIndexOf("/") + 1) : data.transfer_name, "_");
                                                    filepath = data.media_backup_path;
                                                }
                                                else
                                                {
                                                    // For other media types the transfer_name value is
                                                    // read out of the serialized JSON text. If that key
                                                    // is absent, the name is the message id, or a new
                                                    // GUID when there is no id. The extension is .jpg
                                                    // for images and .mov otherwise.
                                                    var mediaInfoStr = JsonConvert.SerializeObject(msgItem.Data);
                                                    // The key is searched with its quotes so that it
                                                    // matches the JSON property-name form. Traced with
                                                    // {"transfer_name":"IMG_2.png"}: value finds the
                                                    // quote that opens the value after the colon, end
                                                    // finds the closing quote, and the text between them
                                                    // gives IMG_2.png.
                                                    var s = "\"transfer_name\"";
                                                    if (mediaInfoStr.Contains(s))
                                                    {
                                                        int index = mediaInfoStr.IndexOf(s);

                                                        if (index != -1)
                                                        {

                                                            int value = mediaInfoStr.IndexOf("\"", index + s.Length);
                                                            if (value != -1)
                                                            {
                                                                int end = mediaInfoStr.IndexOf("\"", value + 1);
                                                                if (end != -1)
                                                                {

                                                                    filename = mediaInfoStr.Substring(value + 1, end - value - 1);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (!string.IsNullOrWhiteSpace(msgItem.MsgId))
                                                    {
                                                        // For example, MsgId "12345" gives "12345.jpg" for
                                                        // an image and "12345.mov" for a video.
                                                        filename = msgItem.MsgId + (msgItem.MsgType == MessageContentType.Image ? ".jpg" : ".mov");
                                                    }
                                                    else
                                                    {
                                                        // A new GUID is used only when there is no
                                                        // transfer_name key and no MsgId, so the name
                                                        // differs between exports of the same message.
                                                        var guid = Guid.NewGuid();
                                                        filename = guid.ToString() + (msgItem.MsgType == MessageContentType.Image ? ".jpg" : ".mov");
                                                    }
                                                    // This JSON branch cleans the name here. The
                                                    // StructSMSItemMedia branch already cleaned it when
                                                    // it picked the name.
                                                    filename = ICR_FilePathHelper.ReplaceInvalidChars(filename, "_");
                                                }

                                                if (msgItem.MsgType == MessageContentType.Image)
                                                {
                                                    // The relative link matches the Attachments folder
                                                    // next to the HTML file. The file must keep this
                                                    // same name when copied below.
                                                    string imageUrl = "Attachments/" + filename;
                                                    // The link and the image use the same relative path.
                                                    // The image is drawn at a fixed 160 by 160 size, and
                                                    // the link opens the file in a new window.
                                                    var content = "<A HREF=\"" + imageUrl + "\" target=\"_blank\">"
                                                        + "<img src=\"" + imageUrl + "\" width=\"160\" height=\"160\" align=\"middle\"/>"
                                                        + "</A>";
                                                    msgdatas.Add(content);
                                                    // A missing attachment only leaves a broken link and
                                                    // does not stop the chat.
                                                    try
                                                    {
                                                        CopyFile(filepath, System.IO.Path.Combine(attachDir, filename));
                                                    }
                                                    catch (Exception e)
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    // Videos appear in the dialog as the file name in
                                                    // square brackets, for example "[IMG_1.mov]", and
                                                    // the file itself is copied next to the images.
                                                    string message = "[" + filename + "]";
                                                    msgdatas.Add(message);
                                                    try
                                                    {
                                                        CopyFile(filepath, System.IO.Path.Combine(attachDir, filename));
                                                    }
                                                    catch (Exception e)
                                                    {
                                                    }
                                                }



                                            }
                                            else
                                            {
                                                // Message types other than text, notify, subject,
                                                // image and video keep their Content as the cell
                                                // text, and no attachment is copied for them.
                                                msgdatas.Add(msgItem.Content);
                                            }
                                        }

                                        // The last cell names the service with the fixed text
                                        // iMessage or SMS, chosen by IsiMessage.
                                        msgdatas.Add(msgItem.IsiMessage ? "iMessage" : "SMS");
                                        codes.Add(msgItem.IsDeleted ? 1 : 0);
                                    }
                                }

                                // The dialog and its flags are appended together, so dialogDatas
                                // and dialogIsDels stay index-aligned for ExportMessages.
                                dialogDatas.Add(msgdatas);
                                dialogIsDels.Add(codes);
                            }

                            string html = System.IO.Path.Combine(_MessagesDir, mainDir + ".html");
                            string pdf = System.IO.Path.Combine(_MessagesDir, mainDir + ".pdf");

                            // As in the app branches, SuccessNum grows by the dialog count only
                            // when both the HTML page and the PDF are produced. Current grows by
                            // the same count either way.
                            if (new ExportHtmlWrapper().ExportMessages(html, mainDir, isPdf ? "" : appConfigName, dialogDatas, dialogIsDels) == 0)
                            {
                                if (ICloudRecovery.Module.Helper.PdfGenerator.GeneratePdf(html, pdf))
                                {
                                    File.SetAttributes(html, ICR_FilePathHelper.GetAttibuteByInt(2));
                                    this.SuccessNum += dialogDatas.Count;
                                }
                            }

                            this.Current += dialogDatas.Count;
                            this.UpdateRecoverPercent();

                        }
                        else
                        {
                            // Non-PDF formats go through RecoverBase. Progress and successes are
                            // added per session in RecoverEndEvent, not per message.
                            var tagModel = new AnalysisChatInfo();
                            // Every chat in the view becomes one session for RecoverBase, even
                            // when no message in the chat is selected.
                            foreach (ChatModel chatItem in chatView)
                            {
                                if (!object.Equals(DataSelectedType.UnSelect, chatItem.SelectedType))
                                {
                                    // Session ids are new GUIDs on each export. HeadImg is the
                                    // first member's thumb_path, or null when the chat has no
                                    // members.
                                    var session = new AnalysisChatSessionInfo();
                                    session.Title = chatItem.DisplayName;
                                    // All message sessions are marked SessionType.Normal. Group
                                    // chats are not distinguished here, unlike the PDF path, which
                                    // picks Group.png for them.
                                    session.SessionType = SessionType.Normal;
                                    session.Id = Guid.NewGuid().ToString();
                                    session.HeadImg = chatItem.Data.members.FirstOrDefault()?.thumb_path;
                                    session.LastTime = chatItem.LastMsgTime;
                                    // The chat's deleted state is carried on the session, while
                                    // each message's own deleted state is carried in SendState
                                    // below.
                                    session.IsDelete = chatItem.IsDeleted;
                                    foreach (MessageModel msgItem in chatItem.Messages)
                                    {
                                        if (msgItem.IsSelected)
                                        {
                                            // Messages are created with AppType.Sms and the chat's
                                            // display name. Only IsMe, the content type, the
                                            // content and the media fields are filled from
                                            // MessageModel.
                                            AnalysisChatMessageInfo message = new AnalysisChatMessageInfo(AppType.Sms, chatItem.DisplayName);
                                            message.IsMe = msgItem.IsMine;
                                            switch (msgItem.MsgType)
                                            {
                                                // Images and videos store the path held in Content
                                                // as MediaBackup and leave message.Content unset.
                                                // All other types are exported as text.
                                                case MessageContentType.Image:
                                                    message.ContentType = ChatContentType.Image;
                                                    message.MediaBackup = msgItem.Content;
                                                    break;
                                                case MessageContentType.Video:
                                                    message.ContentType = ChatContentType.Video;
                                                    message.MediaBackup = msgItem.Content;
                                                    break;
                                                default:
                                                    message.ContentType = ChatContentType.Text;
                                                    message.Content = msgItem.Content;
                                                    // A text message that still carries
                                                    // StructSMSItemMedia data keeps its media path as
                                                    // well, so RecoverBase gets both the text and the
                                                    // file.
                                                    if (msgItem.Data is StructSMSItemMedia data)
                                                    {
                                                        message.MediaBackup = data.media_backup_path;
                                                    }
                                                    break;
                                            }

                                            // SendTime must parse as a date. A FormatException
                                            // reaches the outer catch and ends the whole export.
                                            message.SendTime = Convert.ToDateTime(msgItem.SendTime);
                                            // A deleted message is marked by SendState.Fail and a
                                            // kept message by SendState.Success. The send state
                                            // carries no other meaning here.
                                            message.SendState = msgItem.IsDeleted ? SendState.Fail : SendState.Success;
                                            session.Messages.Add(message);

                                            // A fully selected chat keeps its real last message.
                                            // Otherwise the preview comes from the last exported
                                            // message, with media shown as a localized
                                            // placeholder.
                                            if (object.Equals(DataSelectedType.AllSelect, chatItem.SelectedType))
                                            {
                                                // For an AllSelect chat, LastMessage is set to the
                                                // same LastMsgContent for every selected message, so
                                                // the final value is the chat's own last message.
                                                session.LastMessage = chatItem.LastMsgContent;
                                            }
                                            else
                                            {
                                                // lastMsg is the message just added, so it is never
                                                // null here. Only Image, Video and Text are assigned
                                                // above, so of the listed cases only the Image arm,
                                                // the Video arm and the text/default arm are reached
                                                // from this loop.
                                                var lastMsg = session.Messages.LastOrDefault();
                                                switch (lastMsg.ContentType)
                                                {
                                                    case ChatContentType.Image:
                                                    case ChatContentType.Emoji:
                                                    case ChatContentType.Sticker:
                                                        session.LastMessage = LanSer.GetString("ICR_ListView_Messages_Image");
                                                        break;
                                                    case ChatContentType.Video:
                                                        session.LastMessage = LanSer.GetString("ICR_ListView_Messages_Video");
                                                        break;
                                                    case ChatContentType.AudioCall:
                                                        session.LastMessage = LanSer.GetString("ICR_ListView_Messages_VoiceCall");
                                                        break;
                                                    case ChatContentType.VideoCall:
                                                        session.LastMessage = LanSer.GetString("ICR_ListView_Messages_VideoCall");
                                                        break;
                                                    case ChatContentType.File:
                                                    case ChatContentType.Audio:
                                                    case ChatContentType.Text:
                                                    default:
                                                        session.LastMessage = lastMsg.Content;
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                    // A chat with no selected messages still adds a session, with
                                    // an empty message list and LastMessage left at its default.
                                    tagModel.Sessions.Add(session);
                                }
                            }
                            // ChatFileName resolves into the same folder as _MessagesDir, so the
                            // HTML file sits next to the Attachments folder created above.
                            var recover = new RecoverBase();
                            recover.ChatFileName = Path.Combine(FolderToOpen, mainDir, mainDir + ".html");
                            recover.ChatPath = _MessagesDir;
                            recover.HtmlTitle = mainDir;
                            recover.ChatDatas = new List<AnalysisChatInfo> { tagModel };
                            // The finish handler counts sessions, not messages. For example, three
                            // selected chats add 3 to SuccessNum and to Current, however many
                            // messages they hold.
                            recover.RecoverEndEvent += sender =>
                            {
                                var sessionCount = recover.ChatDatas?.FirstOrDefault()?.Sessions.Count ?? 0;
                                this.SuccessNum += sessionCount;
                                this.Current += sessionCount;
                                this.UpdateRecoverPercent();
                            };
                            // Errors reported by RecoverBase are only logged. They neither stop
                            // the type loop nor change the counters.
                            recover.RecoverErrorEvent += (sender, ex) =>
                            {
                                LogUtil.Error(ex.Message, ex);
                            };
                            var json = JsonUtil.ToJson(recover);
                            // Both handlers are attached before StartRecover is called, so events
                            // raised during that call are received.
                            recover.StartRecover();
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // VoiceMail
                    if (object.Equals(DataManageType.Voicemails, selectedType))
                    {
                        // The voicemail folder name is localized, and one .m4a file per selected
                        // voicemail is written into it.
                        string myVoiceMailDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Voicemail"));
                        System.IO.Directory.CreateDirectory(myVoiceMailDir);
                        foreach (var item in VoiceMailVM.Instance.VoiceMailFilterList.Where(x => x.IsSelected))
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            // The source is the voicemail's media_backup path. If that file is
                            // missing, the copy fails inside the try and only the log line records
                            // it.
                            string fileFrom = item.Data.media_backup;
                            // Voicemails are named after the sender with an .m4a extension, and
                            // invalid path characters are replaced by "_".
                            string fileTo = Path.Combine(myVoiceMailDir, ICR_FilePathHelper.ReplaceInvalidChars(item.Sender + ".m4a", "_"));
                            try
                            {
                                // GenerateLoadFileName's result replaces fileTo, so the
                                // File.Exists check below tests the path that was actually used.
                                fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                CopyFile(fileFrom, fileTo);
                            }
                            catch (Exception er)
                            {
                                Logger.Info($"Voicemails recover exception: {er.Message}");
                            }
                            // Success is judged by whether the target file exists, and Current
                            // advances once per voicemail whether or not the copy worked. For
                            // example, 5 selected voicemails with 1 missing source add 5 to
                            // Current and 4 to SuccessNum.
                            if (File.Exists(fileTo))
                            {
                                SuccessNum++;
                            }
                            this.Current++;
                            UpdateRecoverPercent();
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    // Message Attachment      
                    if (object.Equals(DataManageType.MessagesAttachment, selectedType))
                    {
                        // The attachment blocks differ only in their localized folder and the
                        // AttachmentsVM list they read. The folder path and a lazy Where query are
                        // handed to CopyFile, and this block changes neither SuccessNum nor
                        // Current.
                        string myAttachmentDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_MessageAttachements"));
                        // Attachment types are copied by the CopyFile overload that takes a folder
                        // and items. IsChecked != false includes the partly checked (null) state.
                        CopyFile(myAttachmentDir, Manager.Attachments.AttachmentsVM.Instance.MessageAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // Note Attachment      
                    if (object.Equals(DataManageType.NotesAttachment, selectedType))
                    {
                        // Note attachments come from NotesAttachItems and use the same IsChecked
                        // filter, so partly checked groups are included.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_NoteAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.NotesAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // CalculatorAttachement Attachment      
                    if (object.Equals(DataManageType.CalculatorAttachement, selectedType))
                    {
                        // Calculator attachments read CalculatorAttachementItems and go into the
                        // localized ICR_CalculatorAttachements folder.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_CalculatorAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.CalculatorAttachementItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // CallRecordingAttachment Attachment      
                    if (object.Equals(DataManageType.CallRecordingAttachment, selectedType))
                    {
                        // Call recording attachments read CallRecordingAttachementItems. As with
                        // the other attachment types, the folder path is passed to CopyFile
                        // without being created in this block.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_CallRecordingAttachment"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.CallRecordingAttachementItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // Calendars Attachment      
                    if (object.Equals(DataManageType.CalendarsAttachment, selectedType))
                    {
                        // Calendar attachments read CalendarAttachItems and go into their own
                        // localized folder.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_CalendarAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.CalendarAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // Reminders Attachment      
                    if (object.Equals(DataManageType.RemindersAttachment, selectedType))
                    {
                        // Reminder attachments read ReminderAttachItems with the same IsChecked
                        // rule.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_ReminderAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.ReminderAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    // Whatsapp Attachment      
                    if (object.Equals(DataManageType.WhatsAppAttachment, selectedType))
                    {
                        // WhatsApp attachments read WhatsAppAttachItems and are kept apart from
                        // the WhatsApp chat export folder.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_WhatsAppAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.WhatsAppAttachItems.Where(n => n.IsChecked != false));
                    }
                    if (StopRecovery)
                    {
                        break;
                    }
                    // KakaoTalk Attachment      
                    if (object.Equals(DataManageType.KakaoTalkAttachment, selectedType))
                    {
                        // KakaoTalk attachments read KakaoTalkAttachItems and use the
                        // ICR_kakaotalk_attachments folder name.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_kakaotalk_attachments"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.KakaoTalkAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    // Viber Attachment      
                    if (object.Equals(DataManageType.ViberAttachment, selectedType))
                    {
                        // Viber attachments read ViberAttachItems.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_ViberAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.ViberAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // WeChat Attachment      
                    if (object.Equals(DataManageType.WeChatAttachment, selectedType))
                    {
                        // WeChat attachments read WeChatAttachItems and go to their own localized
                        // folder, separate from the chat export's Attachments folder.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_WeChatAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.WeChatAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    // Line Attachment      
                    if (object.Equals(DataManageType.LineAttachment, selectedType))
                    {
                        // Line attachments read LineAttachItems.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_LINEAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.LineAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    // Kik Attachment      
                    if (object.Equals(DataManageType.KikAttachment, selectedType))
                    {
                        // Kik attachments read KikAttachItems, the last of the attachment lists
                        // handled this way.
                        string myAttacheDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_KikAttachements"));
                        CopyFile(myAttacheDir, Manager.Attachments.AttachmentsVM.Instance.KikAttachItems.Where(n => n.IsChecked != false));
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    //还原App
                    if (object.Equals(DataManageType.AppPhotos, selectedType))
                    {
                        // App photos are written to one localized folder, with a subfolder per app
                        // named by the app entry's TypeName.
                        string myphotoDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_AppPhoto"));
                        Directory.CreateDirectory(myphotoDir);
                        // The app photo group is the AppDataItems entry whose AppmediaType is
                        // AppPhoto. Its AppTypes are the per-app groups walked below.
                        var headItems = Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto).AppTypes;
                        foreach (var attachitem in headItems)
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            // A null IsChecked means a partly checked app, and it is exported too.
                            // Only items with IsSelected are copied.
                            if (attachitem.IsChecked != false)
                            {
                                // TypeName is used as the folder name as it stands, while the file
                                // names inside it are passed through ReplaceInvalidChars.
                                var filePath = Path.Combine(myphotoDir, attachitem.TypeName);
                                Directory.CreateDirectory(filePath);

                                // Items are cast to AttachPhotoModel and filtered on IsSelected,
                                // so a checked app contributes only its selected photos.
                                foreach (Manager.Attachments.AttachPhotoModel taskListItem in attachitem.Items.Cast<Manager.Attachments.AttachPhotoModel>().Where(x => x.IsSelected))
                                {
                                    if (this.StopRecovery)
                                    {
                                        break;
                                    }
                                    // A null Data gives a null source path. The copy then fails
                                    // inside the try, is logged, and the item is not counted.
                                    var fileFrom = taskListItem.Data?.backup_path;
                                    var fileTo = Path.Combine(filePath, ICR_FilePathHelper.ReplaceInvalidChars(taskListItem.FileName, "_"));
                                    try
                                    {
                                        fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    catch (Exception er)
                                    {
                                        Logger.Info($"AppPhotos recover exception: {er.Message}");
                                    }

                                    // Whether the target exists after the copy decides success.
                                    // Current advances for every selected item that is reached,
                                    // including failed ones.
                                    if (File.Exists(fileTo))
                                    {
                                        SuccessNum++;
                                    }
                                    this.Current++;
                                    UpdateRecoverPercent();
                                }
                            }
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    //还原App
                    if (object.Equals(DataManageType.AppVideos, selectedType))
                    {
                        // App videos mirror the app photo flow: a localized folder, a subfolder
                        // per checked app, and one copy per selected AttachVideoModel.
                        string myvideoDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_AppVideo"));
                        Directory.CreateDirectory(myvideoDir);
                        var headItems = Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo).AppTypes;
                        foreach (var attachitem in headItems)
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            if (attachitem.IsChecked != false)
                            {
                                var filePath = Path.Combine(myvideoDir, attachitem.TypeName);
                                Directory.CreateDirectory(filePath);

                                foreach (Manager.Attachments.AttachVideoModel taskListItem in attachitem.Items.Cast<Manager.Attachments.AttachVideoModel>().Where(x => x.IsSelected))
                                {
                                    if (this.StopRecovery)
                                    {
                                        break;
                                    }
                                    var fileFrom = taskListItem.Data?.backup_path;
                                    var fileTo = Path.Combine(filePath, ICR_FilePathHelper.ReplaceInvalidChars(taskListItem.FileName, "_"));
                                    try
                                    {
                                        fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    catch (Exception er)
                                    {
                                        Logger.Info($"AppVideos recover exception: {er.Message}");
                                    }

                                    if (File.Exists(fileTo))
                                    {
                                        SuccessNum++;
                                    }
                                    this.Current++;
                                    UpdateRecoverPercent();
                                }
                            }
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    if (object.Equals(DataManageType.AppAudios, selectedType))
                    {
                        // App audios follow the same flow with the AppAudio group and
                        // AttachAudioModel items.
                        string myvideoDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_AppAudio"));
                        Directory.CreateDirectory(myvideoDir);
                        var headItems = Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio).AppTypes;
                        foreach (var attachitem in headItems)
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            if (attachitem.IsChecked != false)
                            {
                                var filePath = Path.Combine(myvideoDir, attachitem.TypeName);
                                Directory.CreateDirectory(filePath);

                                foreach (Manager.Attachments.AttachAudioModel taskListItem in attachitem.Items.Cast<Manager.Attachments.AttachAudioModel>().Where(x => x.IsSelected))
                                {
                                    if (this.StopRecovery)
                                    {
                                        break;
                                    }
                                    var fileFrom = taskListItem.Data?.backup_path;
                                    var fileTo = Path.Combine(filePath, ICR_FilePathHelper.ReplaceInvalidChars(taskListItem.FileName, "_"));
                                    try
                                    {
                                        fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    catch (Exception er)
                                    {
                                        Logger.Info($"AppAudios recover exception: {er.Message}");
                                    }

                                    if (File.Exists(fileTo))
                                    {
                                        SuccessNum++;
                                    }
                                    this.Current++;
                                    UpdateRecoverPercent();
                                }
                            }
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    if (object.Equals(DataManageType.AppDocuments, selectedType))
                    {
                        // App documents follow the same flow with the AppDocument group and
                        // AttachDocumentModel items.
                        string myDocumentsDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_AppDocuments"));
                        Directory.CreateDirectory(myDocumentsDir);
                        var headItems = Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument).AppTypes;
                        foreach (var attachitem in headItems)
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            if (attachitem.IsChecked != false)
                            {
                                var filePath = Path.Combine(myDocumentsDir, attachitem.TypeName);
                                Directory.CreateDirectory(filePath);

                                foreach (Manager.Attachments.AttachDocumentModel taskListItem in attachitem.Items.Cast<Manager.Attachments.AttachDocumentModel>().Where(x => x.IsSelected))
                                {
                                    if (this.StopRecovery)
                                    {
                                        break;
                                    }
                                    var fileFrom = taskListItem.Data?.backup_path;
                                    var fileTo = Path.Combine(filePath, ICR_FilePathHelper.ReplaceInvalidChars(taskListItem.FileName, "_"));
                                    try
                                    {
                                        fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    catch (Exception er)
                                    {
                                        Logger.Info($"AppDocuments recover exception: {er.Message}");
                                    }
                                    if (File.Exists(fileTo))
                                    {
                                        SuccessNum++;
                                    }
                                    this.Current++;
                                    UpdateRecoverPercent();
                                }
                            }
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    //VoiceMemos
                    if (selectedType == DataManageType.VoiceMemos)
                    {
                        // Voice memos go into a localized folder, with one file per selected memo.
                        string myVoiceMemosDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_VoiceMemos"));
                        System.IO.Directory.CreateDirectory(myVoiceMemosDir);
                        foreach (var item in VoiceMemoVM.Instance.VoiceMemoFilterList.Where(x => x.IsSelected))
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            string fileFrom = item.Data.media_backup;
                            // The memo's Name becomes the file name through the one-argument
                            // ReplaceInvalidChars, and no extension is added, unlike voicemails,
                            // which get .m4a.
                            string fileTo = Path.Combine(myVoiceMemosDir, ICR_FilePathHelper.ReplaceInvalidChars(item.Name));
                            try
                            {
                                fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                CopyFile(fileFrom, fileTo);
                            }
                            catch (Exception er)
                            {
                                Logger.Info($"VoiceMemos recover exception: {er.Message}");
                            }
                            // As with voicemails, File.Exists on the final path decides success,
                            // and Current moves for every memo reached.
                            if (File.Exists(fileTo))
                            {
                                SuccessNum++;
                            }
                            this.Current++;
                            UpdateRecoverPercent();
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    #region 导出图片,视频 
                    //Photos
                    if (object.Equals(DataManageType.Photos, selectedType))
                    {
                        if (JudgeNoDevice())
                        {
                            // Without a device, Photos is skipped entirely and Current is not
                            // advanced for its items.
                            continue;
                        }
                        // Photos go into one localized folder, and the branch taken for each item
                        // depends on DataRecoveryMode.
                        string myPhotoDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_Photo"));
                        Directory.CreateDirectory(myPhotoDir);
                        foreach (Manager.Photos.PhotoModel item in Manager.Photos.PhotoManagerVM.Instance.ListPhotoFileter.Where(x => x.IsSelected))
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            // Edited photos export the edited version. They keep the photo's name
                            // but take the extension of the edited file.
                            bool isAdjusted = object.Equals(1, item.Data.has_adjustments);
                            // The four backup-like modes read files that are already on disk. A
                            // mode that matches neither this branch nor FromDevice copies nothing
                            // but still advances Current below.
                            if (object.Equals(DataRecoveryMode.FromiTunes, MainViewModel.Instance.DataRecoveryMode) ||
                                object.Equals(DataRecoveryMode.FromiCloud, MainViewModel.Instance.DataRecoveryMode) ||
                                object.Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode) ||
                                 object.Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode))
                            {
                                // sourcePath is mutation_backup_path for an edited photo and
                                // origin_file_path otherwise. If neither it nor other_file_path
                                // exists, thumb_file_path is used without an existence check, and
                                // a failed copy is caught below.
                                string sourcePath = isAdjusted ? item.Data.mutation_backup_path : item.Data.origin_file_path;
                                // Backup sources fall back in order: main file, then
                                // other_file_path, then the thumbnail.
                                string fileFrom = File.Exists(sourcePath) ? sourcePath
                                    : File.Exists(item.Data.other_file_path) ? item.Data.other_file_path
                                    : item.Data.thumb_file_path;
                                // For example, an edited photo named "IMG_1.HEIC" whose
                                // mutation_device_path ends in ".jpg" is saved as
                                // "IMG_1.HEIC.jpg", because the edited file's extension is
                                // appended to the full name.
                                string fileTo = Path.Combine(myPhotoDir, ICR_FilePathHelper.ReplaceInvalidChars(isAdjusted ? item.Data.name + Path.GetExtension(item.Data.mutation_device_path) : item.Data.name));
                                try
                                {
                                    fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                    CopyFile(fileFrom, fileTo);
                                }
                                catch (Exception er)
                                {
                                    Logger.Info($"Photo recover exception: {er.Message}");
                                }
                                if (File.Exists(fileTo))
                                {
                                    SuccessNum++;
                                }
                            }
                            else if (object.Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode))
                            {
                                // In device mode the device is checked before each item. If it is
                                // gone, break ends the Photos loop, and the remaining items are
                                // neither copied nor counted in Current.
                                if (JudgeNoDevice())
                                {
                                    break;
                                }
                                // From a device, an existing local file is copied directly.
                                // Otherwise the file is pulled from the device, and the thumbnail
                                // is used if the pull returns non-zero or produces no file.
                                string fileFrom = isAdjusted ? item.Data.mutation_device_path : item.Data.origin_file_path;
                                // For an edited photo the source is mutation_device_path, and the
                                // target name is built as in the backup branch.
                                string fileTo = Path.Combine(myPhotoDir, isAdjusted ? item.Data.name + Path.GetExtension(item.Data.mutation_device_path) : item.Data.name);
                                try
                                {
                                    fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);

                                    if (File.Exists(fileFrom))
                                    {
                                        // A local file is copied directly. Otherwise
                                        // ExportFileFromDevice pulls it, and a non-zero return or
                                        // a missing target switches to the thumbnail, which is
                                        // copied only if it exists.
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    else if (DeviceManager.GetInstance().ExportFileFromDevice(fileFrom, fileTo) != 0 || !File.Exists(fileTo))
                                    {
                                        if (File.Exists(item.Data.thumb_file_path))
                                        {
                                            CopyFile(item.Data.thumb_file_path, fileTo);
                                        }
                                    }

                                }
                                catch (Exception er)
                                {
                                    Logger.Info($"Photo recover exception: {er.Message}");
                                }

                                // If the device disappears during the copy, the loop ends before
                                // this item is counted or Current is advanced.
                                if (JudgeNoDevice())
                                {
                                    break;
                                }

                                if (File.Exists(fileTo))
                                {
                                    SuccessNum++;
                                }
                            }
                            // Current advances for each photo that gets past the device checks,
                            // whether or not it was copied.
                            this.Current++;
                            UpdateRecoverPercent();
                        }

                    }

                    if (StopRecovery)
                    {
                        break;
                    }

                    // PhotoVideo
                    if (object.Equals(DataManageType.PhotoVideo, selectedType))
                    {
                        if (JudgeNoDevice())
                        {
                            continue;
                        }
                        // PhotoVideo items are written to a separate localized folder and, unlike
                        // Photos, have no edited-version handling.
                        string myPhotoVideoDir = Path.Combine(FolderToOpen, LanSer.GetString("ICR_ListView_Parameter_PhotoVideo"));
                        Directory.CreateDirectory(myPhotoVideoDir);
                        foreach (Manager.Photos.PhotoModel item in Manager.PhotoVideo.PhotoVideoManageVM.Instance.ListPhotoVideoFileter.Where(x => x.IsSelected))
                        {
                            if (this.StopRecovery)
                            {
                                break;
                            }
                            if (object.Equals(DataRecoveryMode.FromiTunes, MainViewModel.Instance.DataRecoveryMode) ||
                                object.Equals(DataRecoveryMode.FromiCloud, MainViewModel.Instance.DataRecoveryMode) ||
                                object.Equals(DataRecoveryMode.Backup, MainViewModel.Instance.DataRecoveryMode) ||
                                object.Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode))
                            {
                                // Backup-like sources are tried in the order origin_file_path,
                                // other_file_path, then the thumbnail. Only the thumbnail fallback
                                // changes the saved name.
                                string fileFrom = File.Exists(item.Data.origin_file_path) ? item.Data.origin_file_path : item.Data.other_file_path;
                                string fielName = item.Data.name;
                                if (!File.Exists(fileFrom))
                                {
                                    fileFrom = item.Data.thumb_file_path;
                                    var lastExtendName = Path.GetExtension(fileFrom);
                                    // When only the thumbnail exists, the name keeps the text
                                    // before its first dot and takes the thumbnail's extension.
                                    // For example, "IMG_1.HEIC" with a ".jpg" thumbnail gives
                                    // "IMG_1.jpg".
                                    fielName = fielName.Split('.')[0] + lastExtendName;
                                }
                                string fileTo = Path.Combine(myPhotoVideoDir, ICR_FilePathHelper.ReplaceInvalidChars(fielName));
                                try
                                {
                                    fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                    CopyFile(fileFrom, fileTo);
                                }
                                catch (Exception er)
                                {
                                    Logger.Info($"PhotoVideo recover exception: {er.Message}");
                                }
                                if (File.Exists(fileTo))
                                {
                                    SuccessNum++;
                                }
                            }
                            else if (object.Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode))
                            {
                                if (JudgeNoDevice())
                                {
                                    break;
                                }
                                // From a device, origin_file_path is copied if it exists locally,
                                // pulled from the device otherwise, and replaced by the thumbnail
                                // when the pull fails. The target keeps item.Data.name unchanged.
                                string fileFrom = item.Data.origin_file_path;
                                string fileTo = Path.Combine(myPhotoVideoDir, item.Data.name);
                                try
                                {
                                    fileTo = TS.Common.Helper.DiskHelper.GenerateLoadFileName(fileTo);
                                    if (File.Exists(fileFrom))
                                    {
                                        CopyFile(fileFrom, fileTo);
                                    }
                                    else if (DeviceManager.GetInstance().ExportFileFromDevice(fileFrom, fileTo) != 0 || !File.Exists(fileTo))
                                    {
                                        if (File.Exists(item.Data.thumb_file_path))
                                        {
                                            CopyFile(item.Data.thumb_file_path, fileTo);
                                        }
                                    }
                                }
                                catch (Exception er)
                                {
                                    Logger.Info($"PhotoVideo recover exception: {er.Message}");
                                }

                                // As for Photos, a device lost during the copy ends the loop
                                // before the item is counted.
                                if (JudgeNoDevice())
                                {
                                    break;
                                }

                                if (File.Exists(fileTo))
                                {
                                    SuccessNum++;
                                }
                            }
                            this.Current++;
                            UpdateRecoverPercent();
                        }
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    //Videos
                    if (object.Equals(DataManageType.Videos, selectedType))
                    {
                        // Selected videos are handed to the CopyFile overload as a materialized
                        // IPreview list, together with the localized ICR_TvVideo folder. This
                        // block changes neither counter itself.
                        CopyFile(Path.Combine(FolderToOpen, LanSer.GetString("ICR_TvVideo")), Manager.Videos.VideoManagerVM.Instance.VideoList.Where(x => x.IsSelected).Select(x => x as IPreview).ToList());
                    }

                    if (StopRecovery)
                    {
                        break;
                    }
                    //Music
                    if (object.Equals(DataManageType.Music, selectedType))
                    {
                        // Music uses the same overload with the selected MusicList items and the
                        // localized ICR_MusicAudio folder.
                        CopyFile(Path.Combine(FolderToOpen, LanSer.GetString("ICR_MusicAudio")), Manager.Music.MusicManagerVM.Instance.MusicList.Where(x => x.IsSelected).Select(x => x as IPreview).ToList());
                    }

                    if (StopRecovery)
                    {
                        break;
                    }


                    //iCloudFile
                    if (object.Equals(DataManageType.iCloud, selectedType))
                    {
                        // A null iCloudFileModel means a normal export of every selected iCloud
                        // item. A set model means only that one file is exported.
                        if (iCloudFileModel == null)
                        {
                            // The iCloud group is found in AppDataItems by AppmediaType. If none
                            // exists, nothing is exported and Current is not advanced.
                            var app = Manager.Attachments.AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
                            if (app != null)
                            {
                                // selPath keeps the most recently created group folder. It is used
                                // only for the log line when a copy leaves no file.
                                string selPath = null;
                                foreach (var item in app.FilterList)
                                {
                                    if (StopRecovery)
                                    {
                                        break;
                                    }
                                    // object.Equals(false, IsChecked) is true only for a boxed
                                    // false. Unchecked types are skipped, while checked and partly
                                    // checked (null) types are exported.
                                    if (!object.Equals(false, item.IsChecked))
                                    {
                                        // direArr is created per type entry, so it maps group
                                        // names to folders of this type only. Files of one group
                                        // in two types land in FolderToOpen\iCloud folder\group
                                        // folder\type1 and \type2.
                                        Dictionary<string, string> direArr = new Dictionary<string, string>();
                                        foreach (object taskListItem in item.ItemsFilter)
                                        {
                                            if (StopRecovery)
                                            {
                                                break;
                                            }
                                            // Items that are not iCloudFileModel instances give
                                            // null from the as-cast and are skipped without
                                            // touching Current.
                                            var _taskListItem = taskListItem as Manager.Attachments.iCloudFileModel;
                                            if (_taskListItem != null && object.Equals(true, _taskListItem.IsSelected))
                                            {
                                                if (File.Exists(_taskListItem.Path))
                                                {
                                                    string filePath;
                                                    // Each iCloud group gets one folder per file type,
                                                    // created once and cached by GroupName. Files not
                                                    // present locally are skipped but still advance
                                                    // Current.
                                                    if (!direArr.ContainsKey(_taskListItem.GroupName))
                                                    {
                                                        // The "ICR_iCloudLocal" group gets the localized
                                                        // local-folder name. Other groups are named with the
                                                        // group name through the format string.
                                                        var dirName = "ICR_iCloudLocal".Equals(_taskListItem.GroupName) ? LanSer.GetString("ICR_iCloudLocal") : string.Format(LanSer.GetString("ICR_iCloudUser"), _taskListItem.GroupName);
                                                        selPath = Path.Combine(FolderToOpen, LanSer.GetString("ICR_iCloud"), ICR_FilePathHelper.ReplaceInvalidChars(dirName), item.TypeName);
                                                        if (!Directory.Exists(selPath))
                                                        {
                                                            Directory.CreateDirectory(selPath);
                                                        }
                                                        direArr.Add(_taskListItem.GroupName, selPath);
                                                    }

                                                    // The target name is the source's file name with
                                                    // invalid characters replaced. Unlike most other
                                                    // file types, no GenerateLoadFileName call is made
                                                    // here.
                                                    string fileTo = Path.Combine(direArr[_taskListItem.GroupName], ICR_FilePathHelper.ReplaceInvalidChars(Path.GetFileName(_taskListItem.Path)));
                                                    CopyFile(_taskListItem.Path, fileTo);

                                                    if (File.Exists(fileTo))
                                                    {
                                                        SuccessNum++;
                                                    }
                                                    else
                                                    {
                                                        // When the target is missing after the copy, the
                                                        // folder path is logged and the item stays
                                                        // uncounted.
                                                        DeviceProcessor.Utils.LogUtil.Info(selPath);
                                                    }
                                                }
                                                // Current advances for every selected iCloud item,
                                                // including those whose file was not on disk.
                                                this.Current++;
                                                UpdateRecoverPercent();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This check sits inside the iCloud block, so a stop request leaves
                            // the type loop before Total is reset.
                            if (StopRecovery)
                            {
                                break;
                            }
                            // A single iCloud file resets Total to 1 so the percentage reaches 100
                            // after that one file.
                            this.Total = 1;

                            // The extension is lower-cased before the lookup, so "JPG" and "jpg"
                            // pick the same category.
                            string df = iCloudFileModel.Node?.Extension?.ToLower();
                            var str = LanSer.GetString("ICR_ListView_Document_Others");
                            // The folder is chosen by extension category, checked in the order
                            // documents, images, videos, audios, archives. Anything else goes to
                            // "Others", and so does a null extension.
                            if (CommonVar.Docs.Contains(df))
                            {
                                str = LanSer.GetString("ICR_ListView_Document_Phone");
                            }
                            else if (CommonVar.Images.Contains(df))
                            {
                                str = LanSer.GetString("ICR_ListView_Document_Photos");
                            }
                            else if (CommonVar.Videos.Contains(df))
                            {
                                str = LanSer.GetString("ICR_ListView_Document_Videos");
                            }
                            else if (CommonVar.Audios.Contains(df))
                            {
                                str = LanSer.GetString("ICR_ListView_Document_Audios");
                            }
                            else if (CommonVar.Files.Contains(df))
                            {
                                str = LanSer.GetString("ICR_Archives");
                            }

                            // The single file goes to FolderToOpen, then the iCloud folder, then
                            // the category folder, and both folder names are localized.
                            string selPath = Path.Combine(FolderToOpen, LanSer.GetString("ICR_iCloud"), str);
                            if (!Directory.Exists(selPath))
                            {
                                Directory.CreateDirectory(selPath);
                            }
                            if (!File.Exists(iCloudFileModel.Path))
                            {
                                // A missing local file is downloaded first. If it is still not
                                // there afterwards, nothing is copied and only Current advances.
                                Download(iCloudFileModel);
                            }
                            if (File.Exists(iCloudFileModel.Path))
                            {
                                string fileTo = Path.Combine(selPath, ICR_FilePathHelper.ReplaceInvalidChars(Path.GetFileName(iCloudFileModel.Path)));
                                CopyFile(iCloudFileModel.Path, fileTo);
                                if (File.Exists(fileTo))
                                {
                                    SuccessNum++;
                                }
                            }
                            // With Total forced to 1, this one increment fills the bar when no
                            // earlier type advanced Current.
                            this.Current++;
                            UpdateRecoverPercent();
                        }

                        if (StopRecovery)
                        {
                            // This break ends the type loop after the iCloud block when a stop was
                            // requested during its copies.
                            break;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception er)
            {
                // Any exception that escapes a type block lands here and ends the remaining types.
                // The error is logged, and the method still goes on to set the result and the
                // finish state.
                Logger.Error($"Recover to pc exception: {er.Message}", er);
            }
            // Result rules: a stopped run is Fail, SuccessNum equal to Total is Success, zero
            // successes is Fail, and anything in between is Complete.
            ExportFailed();
            // FinishFlag is set once the whole export has ended, including stopped runs that reach
            // this point.
            FinishFlag = true;
            // For example, Total 50 with SuccessNum 50 is Success, 0 is Fail and 30 is Complete.
            // When Total and SuccessNum are both 0, the equality test comes first, so the run
            // counts as Success.
            RecoverResult recResult = RecoverResult.Complete;
            if (StopRecovery)
            {
                recResult = RecoverResult.Fail;
            }
            else if (SuccessNum == Total)
            {
                recResult = RecoverResult.Success;
            }
            else if (SuccessNum == 0)
            {
                recResult = RecoverResult.Fail;
            }
            if (recResult != RecoverResult.Fail)
            {
                // The success report is sent for Success and Complete results, not for Fail.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRate, GAction.RecoveryPCSuccess, "");
            }
            // Single-file state is reset so the next run starts as a normal full export.
            iCloudFileModel = null;
            isRightMenuMode = false;
            // A stopped run opens the output folder and returns 1 without raising the finish event
            // or setting 100%.
            if (StopRecovery)
            {
                // The stopped path passes its Fail result to OpenRecoverPath and returns before
                // eventRecoverFinish is raised and before RecoverPercent is set to 100.
                this.OpenRecoverPath(recResult);
                return 1;
            }
            // Subscribers of eventRecoverFinish are called before RecoverPercent is set to 100, so
            // a handler that reads the percentage sees the value it had before this line.
            eventRecoverFinish?.Invoke(this, recResult);
            RecoverPercent = 100;
            // 0 marks a run that finished without a stop request, whatever its RecoverResult.
            return 0;
        }
        #endregion
    }

}
