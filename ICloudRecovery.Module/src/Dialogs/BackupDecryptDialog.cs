/*
 * Password dialog that decrypts an encrypted local backup into a folder under the app's save path
 * and shows progress, success or a wrong password through bindable properties. The decrypt button
 * checks free space, prepares the target folder and starts the shared decrypter. The decrypter's
 * begin, progress, end and error messages then arrive through the event aggregator, which the
 * dialog joins in its constructor and leaves in OnClosed. Progress messages set a target
 * percentage, and a background loop started by the begin message moves DecryptValue up to it. End
 * and error messages run on the UI thread and either flag IsWrong for another try or set
 * IsDecrypted and close. Closing while work runs asks for confirmation and stops the decrypter on
 * a separate thread before the window really closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppService;
using AppService.Component;
using AppService.Core;
using log4net;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using TS.UI.Controls;
using TS.UI.Presentations;
using ICloudRecovery.Service;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Themes.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.Views;
using TSCommon;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.Dialogs
{
    public partial class BackupDecryptDialog : BaseWindow, INotifyPropertyChanged,
                                               IHandle<iTunesBackupDecryptBeginMessage>,
                                               IHandle<iTunesBackupDecryptEndMessage>,
                                               IHandle<iTunesBackupDecryptProgressMessage>,
                                               IHandle<iTunesBackupDecryptErrorMessage>

    {
        #region Variables

        private ILog logger = LogManager.GetLogger(typeof(BackupDecryptDialog));

        public event PropertyChangedEventHandler PropertyChanged;

        private ApplicationContext _AppContext;
        private iTunesBackupDecrypter _iTunesBackupDecrypter;
        private BackupFileInfo _BackupInfo;
        /// <summary>
        /// True while a close attempt must go through ButtonQuit_Click for confirmation; every path
        /// where the dialog closes itself clears it first, so BaseWindow_Closing lets that close
        /// through.
        /// </summary>
        private bool isUserClickButton = true;
        /// <summary>
        /// Set while a background thread runs the decrypter's Stop; BaseWindow_Closing cancels
        /// every close attempt until that thread clears it on the UI thread and closes the window.
        /// </summary>
        private bool _isStopping = false;
        private string _TextPassword;
        private bool _IsWrong;
        private int _DecryptValue;
        private bool _IsVerifying;
        private bool _IsDecrypting;
        private bool _IsCancelling;

        private string _DeviceName;

        /// <summary>
        /// Milliseconds the progress loop sleeps between steps.
        /// </summary>
        private readonly int TIMER_INTERVAL = 100;
        /// <summary>
        /// Starting step size for the progress loop, in the same units as DecryptValue.
        /// </summary>
        private readonly int TIMER_DELTA = 1000;

        /// <summary>
        /// The first 5 points of the 0 to 100 bar stand for preparation and decrypt progress fills
        /// the other 95, so a progress message with Process 0 already targets 5.
        /// </summary>
        private readonly double PREPARE_PREPORTION = 0.05;
        private readonly double DECRYPT_PREPORTION = 1 - 0.05;

        /// <summary>
        /// Latest target percentage from a progress message; the progress loop never moves
        /// DecryptValue past it.
        /// </summary>
        private int _ValueMaxProcessed { get; set; }

        /// <summary>
        /// Previous target, kept when a new target arrives; the progress loop doubles its step
        /// while DecryptValue is still below this value.
        /// </summary>
        private int _ValueMinProcessed { get; set; }

        public string TextPassword
        {
            get => _TextPassword;
            set
            {
                _TextPassword = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextPassword"));
            }
        }

        public bool IsWrong
        {
            get => _IsWrong;
            set
            {
                _IsWrong = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWrong"));
            }
        }

        public int DecryptValue
        {
            get => _DecryptValue;
            set
            {
                _DecryptValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DecryptValue"));
            }
        }

        public bool IsVerifying
        {
            get => _IsVerifying;
            set
            {
                _IsVerifying = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVerifying"));
            }
        }

        public bool IsDecrypting
        {
            get => _IsDecrypting;
            set
            {
                _IsDecrypting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDecrypting"));
            }
        }

        public bool IsCancelling
        {
            get => _IsCancelling;
            set
            {
                _IsCancelling = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCancelling"));
            }
        }

        /// <summary>
        /// Set only when an end message reports success or an error message carries code 0; callers
        /// read it after the dialog closes, together with DecryptedFolder.
        /// </summary>
        public bool IsDecrypted { get; private set; } = false;

        /// <summary>
        /// Folder the decrypter writes into; set when decryption starts and reset to null on a
        /// wrong password or failure.
        /// </summary>
        public string DecryptedFolder { get; private set; }

        /// <summary>
        /// Filled from the password box only on a successful end message; an error message with
        /// code 0 marks success but leaves this empty.
        /// </summary>
        public string CorrectPassword { get; private set; } = string.Empty;

        public string DeviceName
        {
            get => _DeviceName;
            set
            {
                _DeviceName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceName"));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the backup to decrypt; isDeviceBackup only chooses which tip text the title shows.
        /// </summary>
        public BackupDecryptDialog(BackupFileInfo info, bool isDeviceBackup)
        {
            _AppContext = ApplicationContext.SignAppContext;

            // Subscribing lets the Handle methods receive decrypter messages; OnClosed
            // unsubscribes again, so a closed dialog stops reacting to them.
            var ea = _AppContext.GetEventAggregator();
            if (ea != null)
                ea.Subscribe(this);

            _iTunesBackupDecrypter = _AppContext.GetBackupDecrypter();

            Owner = System.Windows.Application.Current.MainWindow;
            Title = _AppContext.AppName;

            // Shown as Name(Model); with a null info both parts are empty and the text is just
            // "()".
            DeviceName = info?.Name + "(" + info?.Model + ")";

            _BackupInfo = info;
            isUserClickButton = true;

            InitializeComponent();

            // The dialog binds to its own properties, whose setters raise PropertyChanged.
            this.DataContext = this;
            if (isDeviceBackup)
            {
                text_Title_Tips.Text = Components.LanSer.GetString("ICR_devicePassword_devicehasPwd_tips");
            }
            else
            {
                text_Title_Tips.Text = Components.LanSer.GetString("ICR_devicePassword_limit_tips");
            }
        }

        #endregion

        #region Command

        private RelayCommand import_Jump4uKeyLink_Command;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public RelayCommand Import_Jump4uKeyLink_Command
        {
            get
            {
                if (import_Jump4uKeyLink_Command == null)
                {
                    import_Jump4uKeyLink_Command = new RelayCommand(import4uKeyLink);
                }
                return import_Jump4uKeyLink_Command;
            }
        }

        /// <summary>
        /// Reports a click event and opens a product link through AgentSupportImpl; the decrypt
        /// state is left untouched.
        /// </summary>
        private void import4uKeyLink(object para)
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "ClicktoiTunesBackup");
            AgentSupportImpl iAgentSupport = new AgentSupportImpl();
            iAgentSupport.JumpLink(ProductLinkType.RecoveryAndUnlock, "Unlocker");
        }

        #endregion

        #region Function

        protected override void OnClosed(EventArgs e)
        {
            var ea = _AppContext.GetEventAggregator();
            if (ea != null)
                ea.Unsubscribe(this);

            base.OnClosed(e);
        }

        #endregion

        #region Event

        /// <summary>
        /// Starts a decrypt attempt with the current password; nothing happens when the backup or
        /// decrypter is missing, and an empty save path returns before any state changes.
        /// </summary>
        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.StartDecrypt, "Null");
            if (IsWrong)
            {
                IsWrong = false;
            }

            if (_BackupInfo != null && _iTunesBackupDecrypter != null)
            {
                try
                {
                    string savePath = ICR_DiskSpaceHelper.GetUltdataSavePath();
                    if (string.IsNullOrEmpty(savePath))
                    {
                        return;
                    }
                    else
                    {
                        // Free space is measured on the base save path and compared with the full
                        // backup size, before the per-backup subfolder is added.
                        if ((ulong)DiskHelper.GetSpecifyDirectoryFreeSpace(savePath) < _BackupInfo.Size)
                        {
                            // The message asks for twice the backup size counted in gigabytes, so
                            // a 3 GB backup asks for 6; a backup small enough to give 0 is raised
                            // to 1 below.
                            int k = (int)(_BackupInfo.Size / (1024 * 1024 * 1024) * 2);

                            if (k == 0)
                            {
                                k = 1;
                            }
                            OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_devicePassword_tips_SpaceFree"), k), "", Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, App.Current.MainWindow);
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "iTunesDecryptNoEnoughSize");
                            return;
                        }

                        // In these two modes each backup gets its own folder named from its Uuid
                        // and its date with invalid path characters removed, so different backups
                        // and dates write to different folders.
                        if (ViewModels.MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes || ViewModels.MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                        {
                            string datetimeStr = ICR_FilePathHelper.ReplaceInvalidChars(_BackupInfo.Date, string.Empty);
                            savePath = Path.Combine(savePath, "LocalBackupDecrypt_" + _BackupInfo.Uuid + "_" + datetimeStr);
                        }
                    }

                    if (!Directory.Exists(savePath))
                        Directory.CreateDirectory(savePath);

                    // A failed Load returns silently with the button and all state untouched.
                    if (!_iTunesBackupDecrypter.Load())
                        return;

                    // Verifying stays true until the first progress message switches to
                    // decrypting, or an end or error message clears both flags.
                    IsVerifying = true;
                    IsDecrypting = false;
                    DecryptValue = 0;
                    _ValueMaxProcessed = 0;
                    _ValueMinProcessed = 0;
                    DecryptedFolder = savePath;
                    btn_Decrypt.IsEnabled = false;

                    // Removes the previous DecryptBridge.log before this run starts.
                    var bridgeLogPath = ICloudRecoveryLogManager.GetLogFilePath("decrypt", "DecryptBridge.log");
                    if (File.Exists(bridgeLogPath))
                        File.Delete(bridgeLogPath);

                    // A false return clears IsVerifying and enables the button here, because
                    // IsWrong is false at this point and the finally block resets nothing.
                    if (!_iTunesBackupDecrypter.Start(_BackupInfo.Path, savePath, TextPassword))
                    {
                        IsVerifying = false;
                        btn_Decrypt.IsEnabled = true;
                        return;
                    }

                    IsWrong = false;
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; no message is shown to the user.
                    logger.Error(string.Format("Backup Analysiser Decrypt Dialog : Decrypt Failed. Exception = {0}", ex.Message));
                }
                finally
                {
                    // Only the IsWrong path resets state. An exception after
                    // IsVerifying is set leaves the dialog in its verifying state.
                    if (IsWrong)
                    {
                        IsVerifying = false;
                        IsDecrypting = false;
                        DecryptValue = 0;
                        _ValueMaxProcessed = 0;
                        _ValueMinProcessed = 0;
                        DecryptedFolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a user-started close may proceed: true lets the window close, false
        /// cancels it.
        /// </summary>
        private bool ButtonQuit_Click()
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeforeScaniTunesBackup, "CloseEncryptTips");
            // While work runs, a yes to the prompt does not close at once: the decrypter is
            // stopped on a new thread and the window closes afterwards from the UI thread.
            if (IsDecrypting || IsVerifying)
            {
                if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_Public_Running_CloseTips")
                     , "", Components.LanSer.GetString("ICR_btn_yes")
                     , Components.LanSer.GetString("ICR_btn_no"), System.Windows.MessageBoxImage.Question, App.Current.MainWindow) != TS.UI.Controls.MessageBoxResult.Yes)
                    return false;

                // If a cancel is already under way, the method falls through and returns true.
                if (!IsCancelling)
                {
                    IsCancelling = true;


                    // Stop runs off the UI thread; the callback clears _isStopping and
                    // isUserClickButton so its own Close passes BaseWindow_Closing without a
                    // second prompt.
                    var thread = new Thread(new ThreadStart(delegate
                    {
                        _iTunesBackupDecrypter.Stop();
                        Execute.OnUIThread(() =>
                        {
                            _isStopping = false;
                            isUserClickButton = false;
                            Close();

                        });
                    }
                    ));
                    thread.Start();
                    // Blocks further close attempts until the stop thread finishes; returning
                    // false cancels this one.
                    _isStopping = true;
                    return false;
                }
            }
            else
            {
                // When idle on the data view while the scan is still running, closing means cancelling the
                // scan, so the user is asked first.
                if (ViewModels.MainViewModel.Instance.MainView is DataManageView)
                {
                    if (DataManageVM.Instance.ScanResult == ScanResultType.Scanning)
                    {
                        string cancelscan = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_UserCancelTips");

                        string yes = Components.LanSer.GetString("ICR_btn_yes");
                        string no = Components.LanSer.GetString("ICR_btn_no");
                        if (YesNoMessageDialogCustom.ShowMessage(cancelscan
                             , "", yes, no, System.Windows.MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                            return true;
                        else return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Implementation of IHandle<iTunesBackupDecryptBeginMessage>
        /// <summary>
        /// Starts a background loop that moves DecryptValue toward the latest progress target every
        /// TIMER_INTERVAL milliseconds and ends once the dialog is cancelling, flagged wrong or
        /// decrypted.
        /// </summary>
        public void Handle(iTunesBackupDecryptBeginMessage message)
        {
            logger.Info("DecryptBegin...1");

            Task task = new Task(() =>
            {
                int tempDelay = TIMER_DELTA;

                while (true)
                {
                    try
                    {
                        // Each step is capped at _ValueMaxProcessed, so the bar reaches the
                        // target without passing it.
                        if (IsDecrypting && !IsCancelling && !IsVerifying)
                        {
                            // Example: with DecryptValue 20, a target of 52 and the starting step
                            // of 1000, the new value is min(1020, 52) = 52.
                            int tempValue = Math.Min(DecryptValue + tempDelay, _ValueMaxProcessed);
                            if (tempValue > DecryptValue)
                            {
                                DecryptValue = tempValue;

                                // Still below the previous target: the step doubles and the loop
                                // repeats at once, skipping the sleep.
                                if (tempValue < _ValueMinProcessed)
                                {
                                    tempDelay *= 2;
                                    continue;
                                }
                            }

                            // The step returns to its starting size once the value has caught up
                            // or did not move.
                            tempDelay = TIMER_DELTA;
                        }

                        if (IsCancelling || IsWrong || IsDecrypted)
                        {
                            logger.Info("DecryptBegin...2");
                            break;
                        }

                        Thread.Sleep(TIMER_INTERVAL);
                    }
                    catch (Exception excep)
                    {
                        // An exception is logged and the loop keeps running; only the exit check
                        // above ends it.
                        logger.Error("DecryptBegin exception", excep);
                    }
                }
            });
            task.Start(TaskScheduler.Default);
        }
        #endregion

        #region Implementation of IHandle<iTunesBackupDecryptEndMessage>
        /// <summary>
        /// Work is sent to the UI thread through the dispatcher, since it touches controls and
        /// closes the window.
        /// </summary>
        public void Handle(iTunesBackupDecryptEndMessage message)
        {
            logger.Info("DecryptEnd: " + message.DecryptResult);

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                // When a cancel is under way the result is ignored and the window closes without a
                // prompt; any exception from Close is swallowed.
                if (IsCancelling)
                {
                    isUserClickButton = false;
                    try
                    {
                        Close();
                    }
                    catch { }
                    return;
                }

                btn_Decrypt.IsEnabled = true;

                IsVerifying = false;
                IsDecrypting = false;

                // A false result counts as a wrong password: the flag shows the error, the folder
                // is cleared, the progress loop ends and the dialog stays open for another try.
                if (!message.DecryptResult)
                {
                    IsWrong = true;
                    DecryptedFolder = null;
                    return;
                }

                // Success keeps the password box text, marks the backup decrypted, which also ends
                // the progress loop, and closes without a prompt.
                CorrectPassword = tb_password.Text;
                IsDecrypted = true;

                isUserClickButton = false;
                Close();
            }));

        }
        #endregion

        #region Implementation of IHandle<iTunesBackupDecryptProgressMessage>
        /// <summary>
        /// Switches the dialog from verifying to decrypting and raises the target only when the new
        /// percentage is higher. Example: Process 50 of Total 100 gives 0.05 + 0.95 × 50 / 100 =
        /// 0.525, so with a current target of 40 the previous target becomes 40 and the new one 52.
        /// </summary>
        public void Handle(iTunesBackupDecryptProgressMessage message)
        {
            IsVerifying = false;
            IsDecrypting = true;

            double tempPreportion = PREPARE_PREPORTION + (DECRYPT_PREPORTION * message.Process / message.Total);
            if (tempPreportion * 100 > _ValueMaxProcessed)
            {
                _ValueMinProcessed = _ValueMaxProcessed;
                _ValueMaxProcessed = (int)(tempPreportion * 100);
            }
        }
        #endregion

        #region Implementation of IHandle<iTunesBackupDecryptErrorMessage>
        /// <summary>
        /// Mirrors the end handler but decides by ErrorCode: any nonzero code is treated as a wrong
        /// password or failure, and 0 counts as success without setting CorrectPassword.
        /// </summary>
        public void Handle(iTunesBackupDecryptErrorMessage message)
        {
            logger.Info($"DecryptError: " + message.ErrorCode);

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                if (IsCancelling)
                {
                    isUserClickButton = false;
                    Close();
                    return;
                }

                btn_Decrypt.IsEnabled = true;
                IsVerifying = false;
                IsDecrypting = false;

                if (message.ErrorCode != 0)
                {
                    IsWrong = true;

                    DecryptedFolder = null;
                    return;
                }

                IsDecrypted = true;

                isUserClickButton = false;
                Close();
            }));
        }
        #endregion

        /// <summary>
        /// Editing the password clears a shown wrong-password state.
        /// </summary>
        private void tb_Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsWrong)
            {
                IsWrong = false;
            }

            // The decrypt button is enabled only while the box holds text.
            if (tb_password.Text.Length > 0 && tb_password.Text != "")
            {
                btn_Decrypt.IsEnabled = true; 
            }
            else
            {
                btn_Decrypt.IsEnabled = false;
            }

            if (sender is TextBox)
            {
                // TextPassword is the value later passed to Start.
                TextPassword = (sender as TextBox).Text;
            }
            
        }

        /// <summary>
        /// Runs for every close attempt, including the dialog's own Close calls.
        /// </summary>
        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            var result = true;
            // A close during the background stop is refused outright.
            if (_isStopping)
            {
                e.Cancel = true;
                return;
            }
            // Only closes the dialog did not start itself go through the confirmation logic.
            if (isUserClickButton)
            {
                result = ButtonQuit_Click();
            }
            if (result == false)
            {
                e.Cancel = true;
            }
        }
    }
}
