/*
 * Backs a preview window over recovered items. It keeps the selected count, the selected size and
 * a three-state select-all flag in step with each item's IsSelected flag, and it exports chosen
 * items to a folder the user picks. Save and the single-item command share one local pipeline: a
 * payment and device-limit check, a folder dialog, path-length and free-space validation, a
 * progress box, a background copy loop through SingleToPc, and then ResoultRecover on the UI
 * thread. In iCloud preview mode, Save instead passes the selected items to
 * ICloudDataHelper.RecoveryFiles. The constructor subscribes to a messenger token and a
 * payment-status event, and Close removes both.
 */
using AppService.Component;
using ICloudRecovery.Module.Commands;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Manager.Photo;
using ICloudRecovery.Themes.Controls;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TS.Common.Helper;
using TS.ControlLibV2.Bases;
using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Extends;
using TS.MvvmLight.Messaging;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using TS.UI.Controls;
using Application = System.Windows.Application;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;
using System.Windows.Xps;
using ICloudRecovery.Module.Views.Manager;
using System.Xml.Serialization;
using System.IO.Compression;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.RecoverFromiTunes;
using ContactModel = ICloudRecovery.Module.ViewModels.Manager.Contacts.ContactModel;
using MessageModel = ICloudRecovery.Module.ViewModels.Manager.Message.MessageModel;
using ICloudRecovery.Module.Model.iCloud;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// One instance serves one preview window. It is built with the item list, the item to show
    /// first, the owning window and whether the items come from iCloud.
    /// </summary>
    public class PreviewViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Set once in the constructor. When true, Save hands the selection to ICloudDataHelper
        /// instead of copying files itself.
        /// </summary>
        private bool _isiCloud = false;

        public bool IsICloudPreview => _isiCloud;

        ILog _logger = LogManager.GetLogger("PreviewViewModel");
        /// <summary>
        /// Start times of a single-item export and of a batch Save. Each export path sets only its
        /// own field. ResoultRecover times its end event from whichever field is set and then
        /// clears both.
        /// </summary>
        private DateTime? _singlestart;
        private DateTime? _savelestart;

        /// <summary>
        /// FrushStatus runs after the messenger registration, so the totals reflect items that
        /// arrive already selected. IsRegistered ends true only when the user has paid and the
        /// device-limit check for the current backup id also passes.
        /// </summary>
        public PreviewViewModel(List<IPreview> files, IPreview selectedItem, Window window,bool isiCloud)
        {
            _isiCloud = isiCloud;
            _window = window;
            Files.AddRange(files);
            File = selectedItem;
            // Each bool message sent with TypeCheckToken.Checked recomputes the selection totals
            // through Checked.
            Messenger.Default.Register<bool>(this, TypeCheckToken.Checked, (p) => Checked(p), true);
            FrushStatus();
            InitData();
            iCloudMethodAction.PayStatusChange += _registerHelper_RegisterSuccessNaviWebUrlAction;
            // This is the same two-step rule the payment callback applies: paid first, then the
            // device-limit check for DataSelectVM's backup id.
            IsRegistered = iCloudMethodAction.IsPayUser;
            if (IsRegistered)
            {
                IsRegistered = ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID);
            }
        }

        /// <summary>
        /// 窗体关闭时销毁对象
        /// </summary>
        public void Close()
        {
            // Without both unsubscriptions, the payment event and the messenger keep holding
            // references to this view model.
            iCloudMethodAction.PayStatusChange -= _registerHelper_RegisterSuccessNaviWebUrlAction;

            Messenger.Default.Unregister<bool>(this);
        }

        /// <summary>
        /// Export destination of the latest local run, built as RecoverPath, then the app name,
        /// then the device name, then a timestamp. OpenRecoverPath opens it.
        /// </summary>
        public string FolderToOpen;
        /// <summary>
        /// Folder chosen in GetRevSelectPath. It stays null until the first confirmed pick.
        /// </summary>
        private string RecoverPath;

        /// <summary>
        /// Starts from the payment flag alone. The constructor then narrows it with the
        /// device-limit check.
        /// </summary>
        private bool _isRegistered = iCloudMethodAction.IsPayUser;
        /// <summary>
        /// 是否已付费
        /// </summary>
        public bool IsRegistered
        {
            get => _isRegistered; set
            {
                if (_isRegistered == value)
                {
                    return;
                }

                _isRegistered = value;
                OnPropertyChanged("IsRegistered");
            }
        }

        private bool _isRecoverFinish = false;

        private bool _isStopRecv = false;

        private bool _bNoDeviceMsg { get; set; }
        private Window _window;
        /// <summary>
        /// Mirrors whether any item is selected. FrushStatus keeps it current.
        /// </summary>
        public bool _isSaveChecked = false;
        /// <summary>
        /// Set when a batch Save starts its local export. In conversion mode, ResoultRecover
        /// measures the duration from it.
        /// </summary>
        private DateTime _datetimeStartSave;

        public bool IsSaveChecked
        {
            get => _isSaveChecked; set
            {
                if (_isSaveChecked == value)
                {
                    return;
                }
                _isSaveChecked = value;
                OnPropertyChanged("IsSaveChecked");
            }
        }

        private IPreview _file;
        public IPreview File
        {
            get => _file; set
            {
                if (_files == value)
                {
                    return;
                }
                _file = value;
                OnPropertyChanged("File");
            }
        }

        /// <summary>
        /// Bound item list. Every selection total is derived from the items in it.
        /// </summary>
        private BindableCollection<IPreview> _files = new BindableCollection<IPreview>();
        public BindableCollection<IPreview> Files
        {
            get => _files; set
            {
                if (_files == value)
                {
                    return;
                }

                _files = value;
                OnPropertyChanged("Files");
            }
        }

        private bool? _isAllChecked = false;
        /// <summary>
        /// Three-state select-all: true when every item is selected, false when none is or the list
        /// is empty, and null for a mix. FrushStatus derives it and AllChecked reads it.
        /// </summary>
        public bool? IsAllChecked
        {
            get => _isAllChecked; set
            {
                if (_isAllChecked == value)
                {
                    return;
                }

                _isAllChecked = value;
                OnPropertyChanged("IsAllChecked");
            }
        }

        private int _checkedNum = 0;

        /// <summary>
        /// Number of selected items, for example 2 when 2 of 5 are ticked.
        /// </summary>
        public int CheckedNum
        {
            get => _checkedNum; set
            {
                if (_checkedNum == value)
                {
                    return;
                }

                _checkedNum = value;
                OnPropertyChanged("CheckedNum");
            }
        }

        private long _checkedSize = 0;

        /// <summary>
        /// Sum of FileSize over the selected items. Analytics labels show it formatted through
        /// FileSizeHelper.
        /// </summary>
        public long CheckedSize
        {
            get => _checkedSize; set
            {
                if (_checkedSize == value)
                {
                    return;
                }

                _checkedSize = value;
                OnPropertyChanged("CheckedSize");
            }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand.
        /// </summary>
        public RelayCommand BuyRegisterCmd => new RelayCommand(BuyRegister);

        /// <summary>
        /// Runs when the user asks to unlock from the preview. It reports the current preview
        /// file's name, type and extension, and marks the purchase source as Upgrade_Preview_Unlock
        /// on ICR_GAHelper before the Show_Buy reports. It then opens the register-limit dialog
        /// over the preview window with IsModal set to false.
        /// </summary>
        private void BuyRegister()
        {
            // ga 发送之前先激活
            iCloudMethodAction.CommonAccountCenterPoll();
            var funclist = ICR_GAHelper.GetAllCoreFuncSource();
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funclist, null, 0, GACategory.Preview, GAction.Click_Unlock, new Dictionary<string, string>()
            {
                { "Label1", ICR_GAHelper.PreFileName },
                { "Label2", ICR_GAHelper.PreFileType },
                { "Label3", ICR_GAHelper.PreFileExten }
            });

            iCloudMethodAction.NotifyGa("iCloud_Preview", "Click_Unlock", null, new Dictionary<string, string>()
            {
                { "Label1", iCloudMethodAction.NormalizeOptionalLabel(ICR_GAHelper.PreFileName) },
                { "Label2", iCloudMethodAction.NormalizeOptionalLabel(ICR_GAHelper.PreFileType) },
                { "Label3", iCloudMethodAction.NormalizeOptionalLabel(ICR_GAHelper.PreFileExten) }
            });
            ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
            ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Preview_Unlock";
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
            {
                { "Label1", "Upgrade" },
                { "Label2", "Upgrade_Preview_Unlock" }
            });
            iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
            {
            { "Label1", "Upgrade" },
            { "Label2", "Upgrade_Preview_Unlock" }
            });
            // 未注册
            iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
            {
                Owner = _window,
                LimitValue = "RecoverToDevice",
                IsClickRecover = true,
                GetShowUpgradeSource = ShowUpgradeSource.ClickUnlock,
                GetShowPageSource = ShowUpgradePageSource.Preview,
                IsModal = false
            });
        }

        public RelayCommand AllCheckedCmd => new RelayCommand(AllChecked);

        private void AllChecked()
        {
            // A null IsAllChecked does not equal true, so from the mixed state the command clears
            // every item. For example, 2 of 5 selected with IsAllChecked null leaves 0 selected.
            bool isAllChecked = Equals(IsAllChecked, true);
            foreach (var file in Files)
            { file.IsSelected = isAllChecked; }
            // Recomputes the count, size and select-all state from the new flags.
            FrushStatus();
        }

        public RelayCommand SaveCmd => new RelayCommand(Save);
        /// <summary>
        /// Exports every selected item. The order is: analytics, the empty-selection guard,
        /// mode-specific analytics, and then either the iCloud hand-off or the local pipeline. The
        /// local pipeline runs the register check, folder dialog, path check, progress box,
        /// background copy and result handling. Any failed check returns before a progress box
        /// appears.
        /// </summary>
        private void Save()
        {
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", @"Click_iCloudRecover", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                {
                    { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel()},
                    {@"Label2",@"Preview"}
                });
            // ga 发送之前先激活
            iCloudMethodAction.CommonAccountCenterPoll();
            // Snapshot of the selection. The background loop iterates this list, so checkbox
            // changes made during the export do not alter it.
            var files = Files.Where(x => x.IsSelected).ToList();
            // With nothing selected, only a warning shows, although the Click_iCloudRecover event
            // above has already been sent.
            if (!files.Any())
            {
                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("RecoverToDevice_SelectData"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                return;
            }


            var funclist = ICR_GAHelper.GetAllCoreFuncSource();
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funclist, null, 0, GACategory.Preview, GAction.Click_Recover, new Dictionary<string, string>() { { @"Label1", files?.Count.ToString() }, { @"Label2", FileSizeHelper.GetFileSize(CheckedSize) } }, null);
            iCloudMethodAction.NotifyGa("iCloud_Preview", "Click_Recover", null, new Dictionary<string, string>() { { @"Label1", files.Count.ToString() }, { @"Label2", FileSizeHelper.GetFileSize(CheckedSize) } });
            iCloudMethodAction.SetICloudRecoverSource("Preview");
            // Conversion mode reports a store trigger here. Other modes send a RecoverToPC trigger
            // only when DataManageVM has a selected model.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FormatConvert)
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funclist, null, 0, GACategory.FormatConversion, GAction.Trigger_Store, new Dictionary<string, string>()
                {
                    { "Label1", files?.Count.ToString() },
                    { "Label2", FileSizeHelper.GetFileSize(CheckedSize) },
                    {"Label3", "Preview"}
                }, null);
            }
            else
            {
                if (DataManageVM.Instance.SelectedModel != null)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funclist, null, 0, GACategory.RecoverToPC, GAction.Trigger_Store, new Dictionary<string, string>()
                {
                    { "Label1", $"{DataManageVM.Instance.SelectedModel?.SwitchType}({files?.Count});" },
                    { "Label2", "PC" },
                    { "Label3", iCloudListVM.Instance.IsScanLocalFileGA },
                    {"Label4","Preview"}
                }, null);
                    iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Info_ClickRecover",
                        iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
                        {
                            {"Label1", "Preview"},
                            {"Label2", DataManageVM.Instance.SelectedModel?.SwitchType.ToString()}
                        });
                }
            }

            // iCloud previews skip the registration check, folder dialog and progress box. The
            // selected items go to ICloudDataHelper.RecoveryFiles with their summed size and
            // RecoveryType.Preview.
            if (_isiCloud)
            {
                try
                {
                    long size = 0;
                    List<DiskFile> diskFiles = new List<DiskFile>();
                    foreach (var oneFile in this.Files.Where(x => x.IsSelected))
                    {
                        // Every selected item is cast to DiskFile. If a cast throws, the catch
                        // below logs it and RecoveryFiles is not called.
                        var diskFile = (DiskFile)oneFile;
                        // Running total of selected sizes, for example 100 and 250 give 350.
                        size = size + oneFile.FileSize;
                        diskFiles.Add(diskFile);
                    }

                    // 新接口需要的参数

                    ICloudDataHelper.RecoveryFiles(diskFiles, size, false, RecoveryType.Preview);
                }
                catch (Exception e)
                {
                    _logger.Error("",e);
                }
                return;
            }

            // The local export continues only when four things hold: the user is paid, the device
            // is within its limit, a folder was chosen, and the target path passes the length and
            // free-space checks.
            if (!GetRegisterStates())
            {
                return;
            }
            if (!GetRevSelectPath())
            {
                return;
            }
            _logger.Info("SelectPath End");
            if (!ChechPathValid())
            {
                return;
            }

            _logger.Info("PathValid End");
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", @"Trigger_Recover", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                {
                    { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel()},
                    {@"Label2",@"Preview"}
                });
            // Marks this as a batch run for the end-of-recovery timing event.
            _savelestart = DateTime.Now;

            // Clears the stop and finish flags left by an earlier run. A leftover _isStopRecv
            // would otherwise end the new loop before its first file.
            InitData();

            var progressBoxVM = new ProgressBoxVM();

            // CanCloseProgressBox is passed as the progress box's close check. The returned id
            // addresses the later Update and Close calls.
            var id = ProgressBox.Show(_window, Components.LanSer.GetString("RecoverToPC_Exporting"), "", 100, CanCloseProgressBox, null, progressBoxVM);
            progressBoxVM.RecoverSucc = RecoverStatus.Recovering;

            // The device name becomes a folder segment, so leading and trailing spaces are trimmed
            // off first.
            DataRecoverVM.Instance.strDeviceName = DataRecoverVM.Instance.strDeviceName.Trim();
            _datetimeStartSave = DateTime.Now;
            var strNowTime = TimeHelper.ToStr(DateTime.Now, @"yyyy-MM-dd HH.mm.ss");
            // Each run writes to a new timestamped folder, for example
            // RecoverPath\AppName\iPhone\yyyy-MM-dd HH.mm.ss. The time uses dots because Windows
            // paths cannot contain colons.
            FolderToOpen = Path.Combine(RecoverPath, Components.AppConfig.Name, DataRecoverVM.Instance.strDeviceName, strNowTime);
            // A failure to create the folder is ignored here. The per-file copies then run into
            // the error instead.
            try
            {
                System.IO.Directory.CreateDirectory(FolderToOpen);
            }
            catch
            {
                // ignored
            }


            var num = 0;
            var total = files.Count();
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FormatConvert)
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.FormatConversion, GAction.Trigger_Store
                    , new System.Collections.Generic.Dictionary<string, string>() {
                    { @"Label1", files.Count.ToString() } ,
                    { @"Label2", FileSizeHelper.GetFileSize(CheckedSize)  },
                    { @"Label3", "Preview" }
                    }, null);
            }
            // The copy loop runs off the UI thread. _isStopRecv is checked before each file, so a
            // confirmed cancel takes effect after the current copy. num is written only by this
            // task and read by the continuation after the task ends.
            Task.Run(new Action(() =>
                {
                    foreach (var file in files)
                    {
                        if (_isStopRecv)
                        {
                            return;
                        }
                        num = SingleToPc(file, num);
                        // Progress is the share of files actually copied. For example, 3 copied of
                        // 4 gives 75, and files that fail to copy leave the bar short of 100.
                        ProgressBox.Update(id, (num * 100.0) / total, Components.LanSer.GetString("RecoverToPC_Exporting"));
                    }
                }))
                .ContinueWith(a =>
                {
                    // The continuation runs whether the loop finished, was stopped or threw. It
                    // marks the run finished so the close check stops asking. It then moves result
                    // handling onto the UI thread because that handling shows dialogs.
                    _isRecoverFinish = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ResoultRecover(id, progressBoxVM, total, num);
                    }));
                });
        }

        /// <summary>
        /// Exports the one item passed as the command parameter. Unlike Save, it has no iCloud
        /// branch, so it always goes through the registration, folder and path checks.
        /// </summary>
        public RelayCommand<object> SingleToPcCmd => new RelayCommand<object>(SingleToPc);
        private void SingleToPc(object obj)
        {
            // ga 发送之前先激活
            iCloudMethodAction.CommonAccountCenterPoll();
            var file = (IPreview)obj;
            // A null parameter ends the command before any analytics or dialogs.
            if (file == null) return;

            var funclist = ICR_GAHelper.GetAllCoreFuncSource();
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funclist, null, 0, GACategory.Preview, GAction.Click_Recover, new Dictionary<string, string>() { { @"Label1", "1" }, { @"Label2", FileSizeHelper.GetFileSize(CheckedSize) } }, null);
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", @"Click_iCloudRecover", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                {
                    { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel()},
                    {@"Label2",@"Preview"}
                });

            if (!GetRegisterStates())
            {
                return;
            }
            if (!GetRevSelectPath())
            {
                return;
            }
            if (!ChechPathValid())
            {
                return;
            }
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Info_ClickRecover",
                iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
                {
                            {"Label1", "Preview"},
                            {"Label2", file?.Type.ToString()}
                });
            InitData();
            var progressBoxVM = new ProgressBoxVM();

            var id = ProgressBox.Show(_window, Components.LanSer.GetString("RecoverToPC_Exporting"), "", 100, CanCloseProgressBox, null, progressBoxVM);
            progressBoxVM.RecoverSucc = RecoverStatus.Recovering;
            DataRecoverVM.Instance.strDeviceName = DataRecoverVM.Instance.strDeviceName.Trim();
            var strNowTime = TimeHelper.ToStr(DateTime.Now, @"yyyy-MM-dd HH.mm.ss");
            FolderToOpen = Path.Combine(RecoverPath, Components.AppConfig.Name, DataRecoverVM.Instance.strDeviceName, strNowTime);
            // Marks this as a single-item run for the end-of-recovery timing event.
            _singlestart = DateTime.Now;
            try
            {
                System.IO.Directory.CreateDirectory(FolderToOpen);
            }
            catch
            {
                // ignored
            }
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", @"Trigger_Recover", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                {
                    { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel()},
                    {@"Label2",@"Preview"}
                });

            var num = 0;
            // With total 1, progress is either 0 or 100. ResoultRecover then sees num 0, meaning
            // failure, or 1, meaning success.
            var total = 1;
            Task.Run(new Action(() =>
            {
                // A stop confirmed before this task starts skips the copy and leaves num at 0.
                if (_isStopRecv) return;
                num = SingleToPc(file, num);
                ProgressBox.Update(id, (num * 100.0) / total, Components.LanSer.GetString("RecoverToPC_Exporting"));
            })).ContinueWith(a =>
            {
                _isRecoverFinish = true;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ResoultRecover(id, progressBoxVM, total, num);
                }));
            });
        }

        /// <summary>
        /// 单项导出
        /// </summary>
        /// <param name="file"></param>
        /// <param name="num"></param>
        private int SingleToPc(IPreview file, int num)
        {
            var from = file.Path;
            var path = FolderToOpen;
            // Default target: FolderToOpen plus the item's FileName, with invalid characters
            // replaced by an underscore. The PhotoModel branch replaces this target.
            var to = DiskHelper.GenerateLoadFileName(Path.Combine(path, ICR_FilePathHelper.ReplaceInvalidChars(file.FileName, @"_")));

            // Images take one of three routes. PhotoModel items go to a localized photo/video
            // subfolder. AttachVideoModel items copy only when their source exists. Other images
            // copy directly, like non-image items.
            if (Equals(FileType.Image, file.Type))
            {
                // 获取是否是iCloud 的照片[PhotoModel-层层相继]模型 or [AttachVideoModel]模型
                if (file is PhotoModel photoModel)
                {
                    // The subfolder is created before the mode check, so it appears even when
                    // nothing is copied into it.
                    var folderPath = Path.Combine(FolderToOpen, Components.LanSer.GetString("ListView_Parameter_PhotoVideo"));
                    Directory.CreateDirectory(folderPath);
                    // Only iTunes and iCloud modes copy PhotoModel items. In any other mode, this
                    // branch copies nothing and num is returned unchanged.
                    if ((MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes) ||
                        (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud))
                    {
                        // Source fallback order: the origin file, then the other file, then the
                        // thumbnail below.
                        from = System.IO.File.Exists(photoModel.Data.origin_file_path)
                            ? photoModel.Data.origin_file_path
                            : photoModel.Data.other_file_path;
                        var name = photoModel.Data.name;
                        if (!System.IO.File.Exists(from))
                        {
                            from = photoModel.Data.thumb_file_path;
                            var ext = Path.GetExtension(from);
                            // With the thumbnail as source, the name keeps only the part before
                            // its first dot and takes the thumbnail's extension. For example,
                            // "IMG_1.HEIC" with a ".jpg" thumbnail becomes "IMG_1.jpg", and
                            // "a.b.mov" becomes "a.jpg".
                            name = name.Split('.')[0] + ext;
                        }

                        to = Path.Combine(folderPath,
                            ICR_FilePathHelper.ReplaceInvalidChars(name, @"_"));
                        try
                        {
                            to = DiskHelper.GenerateLoadFileName(to);
                            System.IO.File.Copy(from, to, true);
                        }
                        catch (Exception e)
                        {
                            _logger.Warn("PhotoVideo recover exception: " + e.Message);
                            // ignored
                        }

                        // The item counts only if the target exists after the attempt, so a
                        // swallowed copy error leaves num unchanged.
                        if (System.IO.File.Exists(to))
                        {
                            num++;
                        }
                    }
                }
                else if (file is AttachVideoModel a)
                {
                    try
                    {
                        // A missing source is skipped without an error and is not counted.
                        if (System.IO.File.Exists(from))
                        {
                            to = DiskHelper.GenerateLoadFileName(
                                Path.Combine(path, ICR_FilePathHelper.ReplaceInvalidChars(a.FileName, @"_")));
                            System.IO.File.Copy(from, to, true);
                            if (System.IO.File.Exists(to))
                            {
                                num++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Info("Pre NoteAtt recover exception: " + e.Message);
                        // ignored
                    }
                }
                else
                {
                    try
                    {
                        System.IO.File.Copy(from, to, true);
                        if (System.IO.File.Exists(to))
                        {
                            num++;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"SingleToPc error:{e}");
                    }
                }
            }
            else
            {
                try
                {
                    System.IO.File.Copy(from, to, true);
                    if (System.IO.File.Exists(to))
                    {
                        num++;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"SingleToPc error:{e}");
                }
            }
            return num;
        }

        public event EventHandler<IPreview> SwitchCallBack;


        public event EventHandler<IPreview> CheckedChanged;

        /// <summary>
        /// Returns true, after opening the output folder, when the run has finished or the user
        /// confirms stopping. When the user confirms, _isStopRecv makes the worker stop before its
        /// next file. Answering no returns false and the export keeps going.
        /// </summary>
        private bool CanCloseProgressBox()
        {
            if (_isRecoverFinish)
            {
                OpenRecoverPath();
                return true;
            }
            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Canel_StopSaveTips"),
                Components.LanSer.GetString("Canel_StopSaveTitles"),
                Components.LanSer.GetString("btn_yes"), Components.LanSer.GetString("btn_no"),
                MessageBoxImage.Question, Application.Current.MainWindow) == MessageBoxResult.Yes)
            {
                _isStopRecv = true;
                OpenRecoverPath();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the folder only when FolderToOpen is set and exists. Process.Start on a folder
        /// path opens it in the shell.
        /// </summary>
        public void OpenRecoverPath()
        {
            if (FolderToOpen?.Length > 0 && Directory.Exists(FolderToOpen))
            {
                System.Diagnostics.Process.Start(FolderToOpen);
            }
        }

        /// <summary>
        /// Derives select-all from the distinct IsSelected values. An empty list gives false, a
        /// single value gives that value, and both true and false give null.
        /// </summary>
        private void UpdateIsAllChecked()
        {
            var isSelected = Files.Select(x => x.IsSelected).Distinct().ToList();

            if (Equals(0, isSelected.Count))
            {
                IsAllChecked = false;
            }
            else if (Equals(1, isSelected.Count))
            {
                IsAllChecked = isSelected.First();
            }
            else
            {
                IsAllChecked = null;
            }
        }

        /// <summary>
        /// Messenger handler that recomputes the totals. The returned flag tells whether anything
        /// is selected.
        /// </summary>
        private object Checked(bool p)
        {
            FrushStatus();
            return Files.Any(x => x.IsSelected);
        }
        /// <summary>
        /// Recomputes IsSaveChecked, CheckedNum, IsAllChecked and CheckedSize from Files. For
        /// example, 5 items with 2 selected of sizes 10 and 20 give CheckedNum 2, IsAllChecked null
        /// and CheckedSize 30. An empty Files gives 0, false and 0.
        /// </summary>
        private void FrushStatus()
        {
            IsSaveChecked = Files.Any(x => x.IsSelected);
            CheckedNum = Files.Where(a => a.IsSelected).ToList().Count;
            if (Equals(0, CheckedNum))
            {
                IsAllChecked = false;
            }
            else if (CheckedNum == Files.Count)
            {
                IsAllChecked = true;
            }
            else
            {
                IsAllChecked = null;
            }
            CheckedSize = Files.Where(a => a.IsSelected).Sum(o => o.FileSize);
        }

        /// <summary>
        /// Resets the per-run flags. It is called in the constructor and before each local export.
        /// </summary>
        private void InitData()
        {
            _isRecoverFinish = false;
            _isStopRecv = false;
            _bNoDeviceMsg = false;
        }
        /// <summary>
        /// 获取用户注册状态
        /// </summary>
        /// <returns></returns>
        private bool GetRegisterStates()
        {
            if (!iCloudMethodAction.IsPayUser)
            {
                // The purchase source label separates conversion-mode upgrades from preview
                // upgrades. Only conversion mode also sends the SendGAManager report.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FormatConvert)
                {
                    ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                    ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Convert_Single";
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
                    {
                        { "Label1",  "Upgrade"},
                        { "Label2",  "Upgrade_Convert_Single"}
                    });
                    iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                    {
                        { "Label1", "Upgrade" },
                        { "Label2", "Upgrade_Convert_Single" }
                    });
                }
                else
                {
                    ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                    ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Preview_Bottom";
                    iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                    {
                        { "Label1", "Upgrade" },
                        { "Label2", "Upgrade_Preview_Bottom" }
                    });
                }
                // The upgrade dialog opens centred on the preview window. The export does not
                // start whatever the user does in it.
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    LimitValue = "PreviewData",
                    Owner = _window,
                    GetShowUpgradeSource = ShowUpgradeSource.ClickRecover,
                    GetShowPageSource = ShowUpgradePageSource.Preview,
                    StartupLocation = WindowStartupLocation.CenterOwner
                });
                return false;
            }
            // A paid user can still be stopped by the per-device limit for DataSelectVM's backup
            // id.
            if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // Yes opens the purchase flow and No opens the contact link. Either way, the
                    // export does not start.
                    MessageBoxResult result = YesNoMessageDialogCustom.ShowMessage(
                        string.Format(Components.LanSer.GetString("iCloud_AppleIdOverLimit"), Components.AppConfig.Name)
                        , "", Components.LanSer.GetString("menu_buy"), Components.LanSer.GetString("btn_contact_us"),
                        MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    if (result == MessageBoxResult.Yes)
                    {
                        Common.BuyProduct(ClickFunctionType.Public, CoreFunc.None, BuyJumpType.None,
                            BuyIndirectJumpType.None);
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        new TSCommon.AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.Contact, "");
                    }
                    return false;
                }
                else
                {
                    // Outside iCloud mode, only a network error gets a message. Any other limit
                    // failure returns false without one.
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("iCloud_NetWorkError"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        return false;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows a folder picker seeded with the last saved folder. On OK, it stores the choice in
        /// RecoverPath and in the config key, so the next run starts there. Cancel returns false
        /// and leaves RecoverPath as it was.
        /// </summary>
        private bool GetRevSelectPath()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = ICR_ConfigHelper.GetKeyValue(@"SelectedRecoverPath");
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            RecoverPath = dialog.SelectedPath;
            ICR_ConfigHelper.AddKey(@"SelectedRecoverPath", RecoverPath);
            return true;
        }

        /// <summary>
        /// 检查导出路径长度是否符合规定
        /// </summary>
        /// <returns></returns>
        private bool ChechPathValid()
        {
            // This 19-character literal has the same length as a yyyy-MM-dd HH.mm.ss timestamp, so
            // the timestamp segment of the export folder adds the same length to the measured
            // path.
            var thisTime = @"0000-00-00 00.00.00";
            var path = Path.Combine(RecoverPath, @"UltData", DataRecoverVM.Instance.strDeviceName, thisTime);
            // For example, a chosen folder whose combined path reaches 201 characters is refused,
            // while 200 passes.
            if (path.Length > 200)
            {
                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("RecoverToPC_PathTooLong"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation,
                    Application.Current.MainWindow);
                return false;
            }

            var size = DiskHelper.GetSpecifyDirectoryFreeSpace(RecoverPath);
            if (DataManageVM.Instance.RecoverToPC_Size != -1 && size < DataManageVM.Instance.RecoverToPC_Size)
            {
                // The message shows the first character of RecoverPath, the drive letter for a
                // path like D:\Out, together with the required size.
                OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("RecoverToPC_ChangePath"), RecoverPath.Substring(0, 1), FileSizeHelper.GetFileSize(DataManageVM.Instance.RecoverToPC_Size)), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation,
                    Application.Current.MainWindow);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs on the UI thread after each local export and turns the copied count into an
        /// outcome. num 0 closes the progress box and shows a failure message. A num between 0 and
        /// total marks a partial failure and reports total minus num failures. num equal to total
        /// marks success. Both non-zero outcomes send the end event for whichever start time is
        /// set, and every outcome then clears both start times.
        /// </summary>
        private void ResoultRecover(string id, ProgressBoxVM progressBoxVM, int total, int num)
        {
            _logger.Info($"Resoult Recover id:{id},total:{total},num: {num}");
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FormatConvert)
            {
                // Conversion mode reports the duration since _datetimeStartSave in whole seconds,
                // with "0" formatting rounding 12.6 to "13". It reports Success only when every
                // file was copied.
                var time = (DateTime.Now - _datetimeStartSave).TotalSeconds;
                var result = Equals(num, total) ? "Success" : "Fail";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.FormatConversion, GAction.Result_Store
                    , new Dictionary<string, string>() { { "Label1", time.ToString("0") }, { "Label2", result },{ "Label3", "" },{ "Label4", "Preview" } }, null);
                
            }

            // When nothing was copied, no end event is sent, and the box is closed rather than
            // updated.
            if (Equals(0, num))
            {
                ProgressBox.Close(id);
                var btn_label = Components.LanSer.GetString("btn_ok");

                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("RecoverToPC_RecoverFailed"), "", btn_label, MessageBoxImage.Exclamation, Application.Current.MainWindow);
            }
            else if (num < total)
            {
                progressBoxVM.RecoverSucc = RecoverStatus.RecoverFail;

                try
                {
                    // Elapsed seconds are truncated to an int and floored at 0, for example 12.9
                    // seconds gives "12". Label4 records Fail because some files were not copied.
                    if (_singlestart.HasValue)
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover"
                             , @"Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true)
                             , new Dictionary<string, string>
                             {
                                 { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                                 { @"Label2", @"Preview" },
                                 { @"Label3", Math.Max(0, (int)(DateTime.Now - _singlestart)?.TotalSeconds).ToString() },
                                 { @"Label4", "Fail" },
                                 { @"Label5", null }
                             });
                    }

                    if (_savelestart.HasValue)
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover"
                            , @"Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true)
                            , new Dictionary<string, string>
                            {
                                { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                                { @"Label2", @"Preview" },
                                { @"Label3", Math.Max(0, (int)(DateTime.Now - _savelestart)?.TotalSeconds).ToString() },
                                { @"Label4", "Fail" },
                                { @"Label5", null }
                            });
                    }
                }
                catch (Exception e)
                {
                    ICR_LogHelper.WriteLog("Seed Trigger_iCloudRecoverEnd error:", e);
                    // ignored
                }

                // For example, total 4 with num 3 fills the failed-count message with 1.
                ProgressBox.Update(id, 100, string.Format(Components.LanSer.GetString("ExportFailedTip"), total - num));
            }
            else
            {
                // Every file was copied. The same end events are sent, with Label4 set to Success.
                progressBoxVM.RecoverSucc = RecoverStatus.RecoverSucc;
                try
                {
                    if (_singlestart.HasValue)
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover"
                             , @"Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true)
                             , new Dictionary<string, string>
                             {
                                { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                                { @"Label2", @"Preview" },
                                 { @"Label3", Math.Max(0, (int)(DateTime.Now - _singlestart)?.TotalSeconds).ToString() },
                                { @"Label4", "Success" },
                                { @"Label5", null }
                             });
                    }

                    if (_savelestart.HasValue)
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover"
                                , @"Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true)
                                , new Dictionary<string, string>
                                {
                            { @"Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                            { @"Label2", @"Preview" },
                            { @"Label3", Math.Max(0, (int)(DateTime.Now - _savelestart)?.TotalSeconds).ToString() },
                                    { @"Label4", "Success" },
                                    { @"Label5", null }
                                });
                    }
                }
                catch (Exception e)
                {
                    ICR_LogHelper.WriteLog("Seed Trigger_iCloudRecoverEnd error:", e);
                    // ignored
                }

                // Fills the success message with the number of copied files.
                ProgressBox.Update(id, 100, string.Format(Components.LanSer.GetString("Save_tips"), num));
            }
            _logger.Info($"Resoult RecoverSucc:{progressBoxVM.RecoverSucc}");

            // Clearing both start times means the next run, of either kind, sends an end event
            // only for its own start time.
            _singlestart = null;
            _savelestart = null;

        }

        /// <summary>
        /// 用户付费后返回通知程序去掉水印
        /// </summary>
        private void _registerHelper_RegisterSuccessNaviWebUrlAction()
        {
            IsRegistered = iCloudMethodAction.IsPayUser;
            if (IsRegistered)
            {
                IsRegistered = ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID);
            }

            if (IsRegistered)
            {
                if (_window is PreviewWindow window)
                {
                    window.HideWaterMark();
                }
            }
        }
    }
}
