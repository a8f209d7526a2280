/*
 * Runs the iCloud sign-in screen through one shared view model. The view model wraps an
 * iCloudAnalysis object, which the private constructor creates once, and reacts to that object's
 * LoginStepChanged events. ICloudLoginCheck records the account and password and starts the login.
 * The step handler then does one of three things: it opens the data-selection flow on success,
 * fills the phone list and shows a modal code dialog when verification is needed, or shows an
 * error dialog. SendNewCode and TwoFactorVerification pass code requests and entered codes back to
 * the same iCloud object. After each step event, the account settings are saved to the config
 * store once HasLogin is true.
 */
using AppService.Component;
using AppService.VVM;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Factorys;
using DeviceProcessor.iCloud.Analyses;
using DeviceProcessor.Models.Infos.Interlayers;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.RecoverFromiCloud;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using TS.ControlLibV2.Commands;
using TS.UI.Presentations;
using RelayCommand = TS.UI.Presentations.RelayCommand;
using ICloudRecovery.Module.Manager;
using TSCommon;
using static AppService.Component.Components;


namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    public class SignIniCloudVM : AppService.VVM.ViewModelBase, IVM
    {
        /// <summary>
        /// Backing field for IsLoginVisible; the step handler sets it back to false after every
        /// event it receives, whatever the step type.
        /// </summary>
        private bool isLoginVisible = false;

        private bool isEnableTextBox = true;

        /// <summary>
        /// Account from the last ICloudLoginCheck call. The step handler copies it to
        /// iCloudDataSelectVM and iCloudListVM and writes it to config once HasLogin is true.
        /// </summary>
        public string tempAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Password from the last ICloudLoginCheck call. It is written to config only after a
        /// successful login with IsRememberPassword on; otherwise the saved password is set to an
        /// empty string.
        /// </summary>
        private string tempPassword
        {
            get;
            set;
        }

        /// <summary>
        /// True when the last code was requested by text message through SendNewCode(true, ...);
        /// ICloudLoginCheck and SendNewCode(false) set it back to false.
        /// </summary>
        public bool IsMessageCode
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Id of the phone the last text-message code went to; only the message branch of
        /// SendNewCode sets it.
        /// </summary>
        public int PhoneId
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true on the UI thread when a LoginSucceess step arrives. No member here sets it
        /// back to false, so after the first success every later step event also rewrites the saved
        /// account settings.
        /// </summary>
        public bool HasLogin
        {
            get;
            set;
        } = false;

        public bool IsEnableTextBox
        {
            get
            {
                return isEnableTextBox;
            }
            set
            {
                isEnableTextBox = value;
                this.RaisePropertyChanged("IsEnableTextBox");
            }
        }

        public bool IsLoginVisible
        {
            get
            {
                return isLoginVisible;
            }
            set
            {
                isLoginVisible = value;
                this.RaisePropertyChanged("IsLoginVisible");
            }
        }

        private string _userName = string.Empty;
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                this._userName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Chooses which verification panel is showing. SelectPhoneBack toggles it between
        /// SelectPhone and InputCaptcha, and each new verification request resets it to
        /// InputCaptcha.
        /// </summary>
        private AppleIdCaptchaType _appleIdCaptchaType;
        public AppleIdCaptchaType AppleIdCaptchaType
        {
            get
            {
                return this._appleIdCaptchaType;
            }
            set
            {
                this._appleIdCaptchaType = value;
                this.RaisePropertyChanged("AppleIdCaptchaType");
            }
        }

        /// <summary>
        /// Starts on the same resource text the InputCaptcha state uses, so the header matches the
        /// panel when the dialog first opens.
        /// </summary>
        private string _tip = LanSer.GetString("iCloudVerification_Tips_Title");
        public string Tip
        {
            get
            {
                return this._tip;
            }
            set
            {
                _tip = value;
                this.RaisePropertyChanged("Tip");
            }
        }

        /// <summary>
        /// Rebuilt on each verification request, with the first entry preselected; SelectPhone
        /// clears every entry's flag before marking the chosen one.
        /// </summary>
        private TS.ControlLibV2.Extends.BindableCollection<SignIniCloudPhoneInfo> _phones
            = new TS.ControlLibV2.Extends.BindableCollection<SignIniCloudPhoneInfo>();
        public TS.ControlLibV2.Extends.BindableCollection<SignIniCloudPhoneInfo> Phones
        {
            get { return _phones; }
            set
            {
                _phones = value;
                this.RaisePropertyChanged("Phones");
            }
        }

        private string _passWord;
        /// <summary>
        /// Filled by PasswordChanged from the view; the login itself uses the password passed to
        /// ICloudLoginCheck, which is kept separately in tempPassword.
        /// </summary>
        public string PassWord
        {
            get
            {
                return this._passWord;
            }
            set
            {
                this._passWord = value;
                this.RaisePropertyChanged("PassWord");
            }
        }

        private bool _isRememberPassword;
        public bool IsRememberPassword
        {
            get
            {
                return this._isRememberPassword;
            }
            set
            {
                this._isRememberPassword = value;
                this.RaisePropertyChanged("IsRememberPassword");
            }
        }
        /// <summary>
        /// Recomputed only in PasswordChanged, so changing UserName alone does not update it until
        /// the password command runs again.
        /// </summary>
        private bool _canLogin;
        public bool CanLogin
        {
            get
            {
                return this._canLogin;
            }
            set
            {
                this._canLogin = value;
                this.RaisePropertyChanged("CanLogin");
            }
        }

        public Action Cancel { get; set; }
        public Action Close { get; set; }
        public Action OK { get; set; }
        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists. The
        /// inner check stops two threads that both passed the outer check from each building an
        /// iCloudAnalysis and subscribing a handler.
        /// </summary>
        public static SignIniCloudVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new SignIniCloudVM();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Created once in the constructor; every login, code request, verification and logout in
        /// this class goes through this object.
        /// </summary>
        public DeviceProcessor.iCloud.Analyses.iCloudAnalysis iCloud;

        private static readonly object _lockObj = new object();
        static SignIniCloudVM _instance;
        /// <summary>
        /// Only Instance calls this, so the step handler is subscribed once. The factory result is
        /// cast to iCloudAnalysis, and the cast throws InvalidCastException if the factory returns
        /// another type.
        /// </summary>
        private SignIniCloudVM()
        {
            AnalysisInitInfo analysisInitInfo = new AnalysisInitInfo();

            iCloud = (iCloudAnalysis)AnalysisFactory.Create(DeviceType.iCloud, analysisInitInfo);
            iCloud.LoginStepChanged += ICloud_LoginStepChanged;
        }

        /// <summary>
        /// UI work runs through Dispatcher.Invoke, which is synchronous, so whoever raises the
        /// event waits until JumpWindow finishes or the modal dialog is closed before the shared
        /// tail below runs.
        /// </summary>
        private void ICloud_LoginStepChanged(object sender, iCloudLoginStepEventArgs e)
        {
            switch (e.InnerCurrentStep)
            {
                case DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginStepType.LoginSucceess:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickLogin, "LoginSuccessfully");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.LoginSuccess, "General");
                    // User names are set before JumpWindow runs, because JumpWindow reads
                    // iCloudDataSelectVM.Instance.UserName for the account limit check.
                    iCloudDataSelectVM.Instance.UserName = this.tempAccount;
                    iCloudListVM.Instance.UserName = this.tempAccount;
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        SignIniCloudVM.Instance.JumpWindow();
                        // Set inside the synchronous Invoke, so HasLogin is already true when the
                        // persistence check at the end of the handler runs.
                        SignIniCloudVM.Instance.HasLogin = true;
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Success", ["Label2"] = "" }, null);
                    });

                    break;
                case DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginStepType.NeedVerificationCode:
                    iCloudDataSelectVM.Instance.UserName = this.tempAccount;
                    iCloudListVM.Instance.UserName = this.tempAccount;

                    // Returning here exits the whole handler, so neither the IsLoginVisible reset
                    // nor the config writes at the end run for this event.
                    if (MainViewModel.Instance.IsOcclusion)
                    {
                        return;
                    }

                    // The new rows are built in a local list and added with one AddRange. For two
                    // numbers A and B, Phones gets two rows with A selected. With no numbers,
                    // Phones stays empty and the dialog still opens.
                    Phones.Clear();
                    List<SignIniCloudPhoneInfo> list = new List<SignIniCloudPhoneInfo>();
                    foreach (PhoneNumberInfo item in e.PhoneNumbers)
                    {
                        list.Add(new SignIniCloudPhoneInfo
                        {
                            Phone = item.NumberWithDialCode,
                            PhoneId = item.Id,
                            DisplayName = LanSer.GetString("SendCodeTo") + item.NumberWithDialCode
                        });
                    }
                    if(list.Any())
                    {
                        list.First().IsSelected = true;
                        Phones.AddRange(list);
                    }
                   

                    // Resets to the code-entry panel, so the dialog opens on code entry even if a
                    // previous attempt left it on phone selection.
                    AppleIdCaptchaType = AppleIdCaptchaType.InputCaptcha;
                    Tip = LanSer.GetString("iCloudVerification_Tips_Title");

                    App.Current.Dispatcher.Invoke(() =>
                    {
                        // Modal and owned by the main window; ShowDialog blocks inside the Invoke
                        // until the user closes it.
                        Window window2 = new Dialogs.InputTwoVerificationDialog();
                        window2.Owner = App.Current.MainWindow;
                        window2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window2.ShowDialog();
                    });
                    break;
                case DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginStepType.Error:
                    // Each error case sends a click report, shows a modal dialog on the UI thread,
                    // and then sends a result report labelled Fail with a reason. Password errors
                    // and locks use BackupTip with their own template keys and MainViewModel as
                    // the data context. Every other error uses OtherLogExcept.
                    switch (e.InnerError)
                    {
                        case DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginErrorType.AccountOrPasswordError:
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickLogin, "Incorrect");
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                ICR_ShowWindowHelper.ShowDialogWin(new BackupTip(LanSer.GetString("btn_ok"), "dt_ForgetApplePassword_Template") { DataContext = MainViewModel.Instance },
                                                                                                 "",
                                                                                                 true,
                                                                                                 null,
                                                                                                 new Tuple<string, bool>(LanSer.GetString("btn_ok"), true),
                                                                                                 Application.Current.MainWindow);
                            });
                            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "account or password error" }, null);
                            break;
                        case DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginErrorType.AccountLock:
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickLogin, "Locked");
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                ICR_ShowWindowHelper.ShowDialogWin(new BackupTip(LanSer.GetString("btn_ok"), "dt_UnlockAppleID_Template") { DataContext = MainViewModel.Instance },
                                                                                                 "",
                                                                                                 true,
                                                                                                 null,
                                                                                                 new Tuple<string, bool>(LanSer.GetString("btn_ok"), true),
                                                                                                 Application.Current.MainWindow);
                            });
                            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "account lock" }, null);

                            break;
                        default:
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickLogin, "LoginFailed");
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                ICR_ShowWindowHelper.ShowDialogWin(new OtherLogExcept(),
                                                                                                 "",
                                                                                                 true,
                                                                                                 null,
                                                                                                 new Tuple<string, bool>(LanSer.GetString("btn_ok"), true),
                                                                                                 Application.Current.MainWindow);

                            });
                            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "other error" }, null);
                            break;
                    }
                    break;
                default:
                    break;
            }
            // Runs for every step type, including the default case, unless the verification branch
            // returned early.
            SignIniCloudVM.Instance.IsLoginVisible = false;
            // Keyed on HasLogin rather than the current step, so once a login has succeeded, error
            // or verification events also reach this block.
            if (SignIniCloudVM.Instance.HasLogin)
            {
                // The remember flag is stored as the strings "True" or "False", and the password
                // entry is cleared when remembering is off.
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudUser, this.tempAccount);
                if (SignIniCloudVM.Instance.IsRememberPassword)
                {
                    SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudRememberPassword, "True");
                    SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudPassword, this.tempPassword);
                }
                else
                {
                    SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudRememberPassword, "False");
                    SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudPassword, "");
                }
                // Starts a data refresh with the "Auto" parameter after the settings are saved.
                iCloudDataSelectVM.Instance.RefreshCmd.Execute("Auto");
            }
        }

        /// <summary>
        /// Maps an analysis operation name to the completion flags of the matching manager view
        /// models. The error is logged as hex with at least two digits, so 10 is logged as "0x0A".
        /// Both reminder operations set the same flag, Album sets the photo and photo-video flags,
        /// and unknown names are only logged.
        /// </summary>
        private void Wrapper_eventAnalysisEnd(string operation, int iError)
        {
            Logger.Info(operation + " End: 0x" + iError.ToString("X2"));
            switch (operation)
            {
                case "Contact":
                    {
                        ContactsVM.Instance.IsAnalysisCompleted = true;
                    }
                    break;
                case "Calendar":
                    {
                        CalendarVM.Instance.IsAnalysisCompleted = true;
                    }
                    break;
                case "NoteAttach":
                    {
                        NoteVM.Instance.IsAnalysisCompleted = true;
                    }
                    break;
                case "ReminderList":
                case "ReminderCollect":
                    {
                        RemindersVM.Instance.IsAnalysisCompleted = true;
                    }
                    break;
                case "Album":
                    {
                        PhotoManagerVM.Instance.IsAnalysisCompleted = true;
                        PhotoVideoManageVM.Instance.IsAnalysisCompleted = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the phone list from StructLoginPhone rows and opens the code dialog in the same
        /// way as the verification branch of the step handler, with the same IsOcclusion early
        /// exit.
        /// </summary>
        private void Wrapper_eventQueryLoginPhoneFinish(object sender, List<UltDataLibs.DataAnalysis.StructLoginPhone> phones)
        {
            if (MainViewModel.Instance.IsOcclusion)
            {
                return;
            }
            Phones.Clear();
            List<SignIniCloudPhoneInfo> list = new List<SignIniCloudPhoneInfo>();
            foreach (UltDataLibs.DataAnalysis.StructLoginPhone item in phones)
            {
                list.Add(new SignIniCloudPhoneInfo
                {
                    Phone = item.number,
                    PhoneId = item.id,
                    DisplayName = LanSer.GetString("SendCodeTo") + item.number
                });
            }
            if (list.Any())
            {
                list.First().IsSelected = true;
                Phones.AddRange(list);
            }


            AppleIdCaptchaType = AppleIdCaptchaType.InputCaptcha;
            Tip = LanSer.GetString("iCloudVerification_Tips_Title");

            App.Current.Dispatcher.Invoke(() =>
            {
                Window window2 = new Dialogs.InputTwoVerificationDialog();
                window2.Owner = App.Current.MainWindow;
                window2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window2.ShowDialog();
            });

        }

        /// <summary>
        /// Created on first access and cached in the backing field.
        /// </summary>
        public RelayCommand iCloudLogin_Note_Command => _iCloudLogin_Note_Command ?? (_iCloudLogin_Note_Command = new RelayCommand(iCloudLoginNoteOpenWeb));
        private RelayCommand _iCloudLogin_Note_Command;

        /// <summary>
        /// Sends the forget-password click report before calling iCloudMethodAction.Forget.
        /// </summary>
        private void iCloudLoginNoteOpenWeb(object para)
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.BeforeLogin, "ClickForgetPassword");
            new AgentSupportImpl();
            iCloudMethodAction.Forget();
        }

        public RelayCommand BackToHomeCommand => _backToHomeCommand ?? (_backToHomeCommand = new RelayCommand(BackToHome));
        private RelayCommand _backToHomeCommand;

        private void BackToHome(object para) =>MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);

        public RelayCommand LoginiCloudCommand => _loginiCloudCommand ?? (_loginiCloudCommand = new RelayCommand(LoginiCloud));
        private RelayCommand _loginiCloudCommand;

        private void LoginiCloud(object para)
        {
        }

        public RelayCommand OpenTwoStepVerifyCommand => _openTwoStepVerifyCommand ?? (_openTwoStepVerifyCommand = new RelayCommand(OpenTwoStepVerify));
        private RelayCommand _openTwoStepVerifyCommand;

        private void OpenTwoStepVerify(object para)
        {
            iCloudMethodAction.TwoStepVerify();
        }

        /// <summary>
        /// Unlike the cached commands above, each read of this property returns a new RelayCommand.
        /// </summary>
        public RelayCommand PasswordChangedCmd
        {
            get { return new RelayCommand(PasswordChanged); }
        }
        /// <summary>
        /// Login is allowed only when both fields are non-empty. With UserName "a" and para "x",
        /// CanLogin becomes true; with para "", it becomes false.
        /// </summary>
        private void PasswordChanged(object para)
        {
            PassWord = para?.ToString();

            if (UserName == "" || PassWord == "")
            {
                CanLogin = false;
            }
            else
            {
                CanLogin = true;
            }
        }

        public RelayCommand SelectPhoneBackCmd
        {
            get { return new RelayCommand(SelectPhoneBack); }
        }
        /// <summary>
        /// Toggles between phone selection and code entry and sets the header text to match:
        /// "SendCodeTo" on the selection panel, the verification title on the code panel.
        /// </summary>
        private void SelectPhoneBack(object para)
        {
            if (Equals(AppleIdCaptchaType.SelectPhone, AppleIdCaptchaType))
            {
                AppleIdCaptchaType = AppleIdCaptchaType.InputCaptcha;
                Tip = LanSer.GetString("iCloudVerification_Tips_Title");
            }
            else
            {
                AppleIdCaptchaType = AppleIdCaptchaType.SelectPhone;
                Tip = LanSer.GetString("SendCodeTo");
            }
        }

        public RelayCommand<SignIniCloudPhoneInfo> SelectPhoneCmd
        {
            get { return new RelayCommand<SignIniCloudPhoneInfo>(SelectPhone); }
        }
        /// <summary>
        /// Clears the flag on every row first, so the passed item ends up as the only row in Phones
        /// marked as selected.
        /// </summary>
        private void SelectPhone(SignIniCloudPhoneInfo item)
        {
            foreach (var phone in Phones)
            {
                phone.IsSelected = false;
            }
            item.IsSelected = true;
        }






        #region 登录相关
        //登录
        public void ICloudLoginCheck(string account, string password)
        {
            // Stores the account and password before Login is called, because the step handler
            // uses them for the user names and the saved settings.
            this.tempAccount = account;
            this.tempPassword = password;
            iCloud.Login(account, password);
            IsMessageCode = false;
        }

        /// <summary>
        /// Returns the result code from the iCloud object. For example, SendNewCode(true, 3) sets
        /// IsMessageCode to true and PhoneId to 3, then calls SendCodeMessage(3); SendNewCode()
        /// asks for a code on a trusted device instead.
        /// </summary>
        public int SendNewCode(bool isMsg = false, int phoneId = 0)
        {
            int loginCode = 0;
            if (isMsg)
            {
                IsMessageCode = true;
                PhoneId = phoneId;
                loginCode = iCloud.SendCodeMessage(phoneId);
            }
            else
            {
                IsMessageCode = false;
                loginCode = iCloud.SendCodeDevice();
            }
            return loginCode;
        }

        /// <summary>
        /// Here password is the entered verification code. Only isMsg equal to 1 selects MsgCode;
        /// any other value, such as 0 or 2, selects DeviceCode. phoneId is passed in both cases.
        /// </summary>
        public int TwoFactorVerification(string password, int isMsg, int phoneId)
        {
            int loginCode = iCloud.LoginVerify(password,
                Equals(1, isMsg) ? DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginCodeType.MsgCode : DeviceProcessor.iCloud.Enums.Interlayers.iCloudLoginCodeType.DeviceCode,
                phoneId);

            return loginCode;
        }

        #endregion





        /// <summary>
        /// Called on the UI thread from the success branch. For paying users it checks the account
        /// limit using the user name set just before, then resets the data-type selection.
        /// </summary>
        public void JumpWindow()
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.LoginSuccess, "");
            if (iCloudMethodAction.IsPayUser)
            {
                ICR_RegisterLimitHelper.iCloudAccountCheckLimit(iCloudDataSelectVM.Instance.UserName);
            }
            iCloudDataSelectVM.Instance.InitAllTypeSelected();
        }

        #region 退出登录
        /// <summary>
        /// Passes straight to the iCloud object's LoginOut; HasLogin and the saved config entries
        /// are left as they are.
        /// </summary>
        public void LogOut()
        {
            this.iCloud.LoginOut();
        }
        #endregion
    }
    /// <summary>
    /// Plain data row with no change notification, one for each phone number offered for
    /// text-message codes. PhoneId keeps the id from the login step's phone list, and DisplayName
    /// is the "SendCodeTo" text followed by the number.
    /// </summary>
    public class SignIniCloudPhoneInfo
    {
        public bool IsSelected
        {
            get;
            set;
        }
        public int PhoneId
        {
            get;
            set;
        }

        public string Phone
        {
            get;
            set;
        }
        public string DisplayName
        {
            get;
            set;
        }
    }
}
