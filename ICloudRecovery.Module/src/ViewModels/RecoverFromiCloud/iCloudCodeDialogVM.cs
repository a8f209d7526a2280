/*
 * View model for a verification-code dialog that takes a code either from a trusted device or by
 * SMS to a trusted phone the user picks. Every network step branches on IsBackupMode: backup mode
 * talks to NamedPipeiCloudBackup, and any other mode talks to NamedPipeiCloudScan. Digits typed
 * into the input boxes start a background verification once the code holder returns a non-blank
 * code. Continuations run on the UI context and either call Completed(true) or map the numeric
 * result to an error state that clears the boxes. A one-second DispatcherTimer runs the resend
 * countdowns, and cancelling disposes the pipe and calls Completed(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppService.Component;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model.iCloud;
using TS.MvvmLight;
using TS.MvvmLight.Command;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Shared state between the UI handlers and the background tasks: CodeType selects which
    /// holder, error and countdown a handler works on, and CurrentPhone supplies the id used for
    /// SMS.
    /// </summary>
    public class iCloudCodeDialogVM : ViewModelBase
    {
        /// <summary>
        /// Holders for the typed digits; GetCode builds the code to verify, and Reset empties the
        /// boxes after an error or a resend.
        /// </summary>
        private ICloudCodeInfo _deviceCode = new ICloudCodeInfo();
        private ICloudCodeInfo _sMSCode = new ICloudCodeInfo();
        //倒计时
        private long _deviceCountdown;

        /// <summary>
        /// Seconds left before an SMS code can be resent; the SMS countdown property reads and
        /// writes it through Interlocked.
        /// </summary>
        private long _sMSCountdown;
        //验证码类型
        private CloudCodeType _codeType;
        //设备验证码错误时的状态
        private CodeErrorType _deviceError;
        //短信验证码错误时的状态
        private CodeErrorType _sMSError;
        //受信电话号码列表
        private List<PhoneInfo> _phoneInfos;
        //当前选中的受信电话
        private PhoneInfo _currentPhone = new PhoneInfo();

        /// <summary>
        /// Rebuilt by UpdateSmsPromptText whenever CodeType or CurrentPhone changes.
        /// </summary>
        private string _smsPromptText;

        /// <summary>
        /// Each of these command properties builds a new DelegateCommand on every read, so a
        /// binding gets a fresh instance each time it reads one.
        /// </summary>
        public DelegateCommand ExecuteCancel => new DelegateCommand(OnCancel);

        public DelegateCommand<TextChangedEventArgs> ExecuteCodeTextChanged => new DelegateCommand<TextChangedEventArgs>(OnCodeTextChanged);

        public DelegateCommand<KeyEventArgs> ExecuteCodeKeyDown => new DelegateCommand<KeyEventArgs>(OnCodeKeyDown);

        public DelegateCommand ExecutePhoneCode => new DelegateCommand(OnPhoneCode);

        public DelegateCommand ExecuteBack => new DelegateCommand(OnBack);

        public DelegateCommand ExecuteContinue => new DelegateCommand(OnContinue);

        public DelegateCommand ExecuteSendVerify => new DelegateCommand(OnSendVerify);

        public DelegateCommand ExecuteAppleHelp => new DelegateCommand(OnAppleHelp);

        /// <summary>
        /// Evaluated on every access from shared static state, so each branch uses whatever mode is
        /// current at that moment.
        /// </summary>
        public bool IsBackupMode => ICloudFunctionState.CurrentType == ICloudFunctionType.Backup;

        /// <summary>
        /// Ticks once a second to drive both countdowns; it is stopped on cancel and on a
        /// successful verification.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// True while a verification request is in flight; it is cleared when the result arrives,
        /// unless the dialog was cancelled first.
        /// </summary>
        private bool _isSending;
        public bool IsSending
        {
            get => _isSending;
            set
            {
                if (_isSending != value)
                {
                    _isSending = value;
                    RaisePropertyChanged(nameof(IsSending));
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, the setter raises PropertyChanged even when the value has
        /// not changed, so every tick and every reset to 30 notifies the view.
        /// </summary>
        public long DeviceCountdown
        {
            get => Interlocked.Read(ref _deviceCountdown);
            set
            {
                Interlocked.Exchange(ref _deviceCountdown, value);
                RaisePropertyChanged(nameof(DeviceCountdown));
            }
        }

        public long SMSCountdown
        {
            get => Interlocked.Read(ref _sMSCountdown);
            set
            {
                Interlocked.Exchange(ref _sMSCountdown, value);
                RaisePropertyChanged(nameof(SMSCountdown));
            }
        }

        /// <summary>
        /// The SMS prompt depends on the code type, so the setter rebuilds it after raising the
        /// change.
        /// </summary>
        public CloudCodeType CodeType
        {
            get => _codeType;
            set
            {
                if (_codeType != value)
                {
                    _codeType = value;
                    RaisePropertyChanged(nameof(CodeType));

                    UpdateSmsPromptText();
                }
            }
        }

        public CodeErrorType DeviceError
        {
            get => _deviceError;
            set
            {
                if (_deviceError != value)
                {
                    _deviceError = value;
                    RaisePropertyChanged(nameof(DeviceError));
                }
            }
        }

        public CodeErrorType SMSError
        {
            get => _sMSError;
            set
            {
                if (_sMSError != value)
                {
                    _sMSError = value;
                    RaisePropertyChanged(nameof(SMSError));
                }
            }
        }

        public ICloudCodeInfo DeviceCode
        {
            get => _deviceCode;
            set
            {
                if (_deviceCode != value)
                {
                    _deviceCode = value;
                    RaisePropertyChanged(nameof(DeviceCode));
                }
            }
        }

        public ICloudCodeInfo SMSCode
        {
            get => _sMSCode;
            set
            {
                if (_sMSCode != value)
                {
                    _sMSCode = value;
                    RaisePropertyChanged(nameof(SMSCode));
                }
            }
        }

        public List<PhoneInfo> PhoneInfos
        {
            get => _phoneInfos;
            set
            {
                if (_phoneInfos != value)
                {
                    _phoneInfos = value;
                    RaisePropertyChanged(nameof(PhoneInfos));
                }
            }
        }

        /// <summary>
        /// The prompt shows the selected phone's number, so the setter refreshes it whenever the
        /// selection changes.
        /// </summary>
        public PhoneInfo CurrentPhone
        {
            get => _currentPhone;
            set
            {
                if (_currentPhone != value)
                {
                    _currentPhone = value;
                    RaisePropertyChanged(nameof(CurrentPhone));

                    UpdateSmsPromptText();
                }
            }
        }

        public string SMSPromptText
        {
            get => _smsPromptText;
            set
            {
                if (_smsPromptText != value)
                {
                    _smsPromptText = value;
                    RaisePropertyChanged(nameof(SMSPromptText));
                }
            }
        }

        /// <summary>
        /// Called with true after a successful verification and with false on cancel.
        /// </summary>
        public Action<bool> Completed { get; set; }

        /// <summary>
        /// Set before anything else in OnCancel, so a verification result that arrives later is
        /// ignored instead of clearing IsSending or calling Completed.
        /// </summary>
        private bool _isCanceled = false;

        /// <summary>
        /// Outside backup mode a code is requested at once, using whatever CodeType holds by
        /// default. The device countdown is then set to 30 in either mode, so the resend option
        /// stays held for 30 ticks.
        /// </summary>
        public iCloudCodeDialogVM()
        {
            ICR_LogHelper.WriteLog("start icloud code...");
            if (!IsBackupMode)
            {
                OnSendVerify();
            }
            DeviceCountdown = 30;
            _timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += OnTimerTick;
            _timer.Start();

            UpdateSmsPromptText();
        }

        /// <summary>
        /// Marks the dialog cancelled before stopping the timer and disposing the pipe for the
        /// current mode, then reports failure to the owner.
        /// </summary>
        private void OnCancel()
        {
            _isCanceled = true;
            IsSending = false;
            _timer?.Stop();
            if (IsBackupMode)
            {
                // 断开备份助手连接
                NamedPipeiCloudBackup.Instance.Dispose();
            }
            else
            {
                NamedPipeiCloudScan.Instance.Dispose();
            }
            Completed?.Invoke(false);
        }

        /// <summary>
        /// Handles a change in any of the digit boxes. Text that is not all digits is cleared.
        /// Valid text clears the error for the active code type. If the holder then returns a
        /// non-blank code, it is verified; otherwise focus moves to the next box.
        /// </summary>
        private void OnCodeTextChanged(TextChangedEventArgs e)
        {
            try
            {
                if (!(e.Source is TextBox tb))
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(tb.Text) &&
                    System.Text.RegularExpressions.Regex.IsMatch(tb.Text, "^[0-9]+$"))
                {
                    int tabIndex = KeyboardNavigation.GetTabIndex(tb);
                    bool isMsg = CodeType == CloudCodeType.SMS;
                    // SMS and device codes are kept in separate holders, so switching the code
                    // type does not mix their digits.
                    string code = isMsg ? SMSCode.GetCode() : DeviceCode.GetCode();
                    // Device codes always send phone id 1; SMS uses the selected phone's id.
                    int phoneId = isMsg ? CurrentPhone.Id : 1;

                    if (isMsg)
                    {
                        SMSError = CodeErrorType.None;
                    }
                    else
                    {
                        DeviceError = CodeErrorType.None;
                    }

                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        IsSending = true;
                        // Returns -3 when there is no network without calling the pipe;
                        // SetVerifyError maps -3 to NetError in both modes.
                        var task = Task.Factory.StartNew(()=> 
                        {
                            if (!NetworkStatus.IsAvailable)
                            {
                                return -3;
                            }

                            return IsBackupMode ? NamedPipeiCloudBackup.Instance.AuthCodeVerify(code) : NamedPipeiCloudScan.Instance.LoginCode(code, isMsg, phoneId);

                        }, TaskCreationOptions.PreferFairness);
                        // ConfigureAwait(true) brings the continuation back to the captured UI
                        // context, so property changes, the timer stop and Completed all run on
                        // the dispatcher thread.
                        task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
                        {
                            try
                            {
                                if(_isCanceled)
                                {
                                    return;
                                }
                                IsSending = false;
                                int ret = task.Result;
                                if (ret == 0)
                                {
                                    //中断计时
                                    _timer?.Stop();
                                    Completed?.Invoke(true);
                                }
                                else
                                {
                                    // Each failed verification is reported to analytics with the
                                    // raw result code as Label2, before it is mapped to a
                                    // user-facing error.
                                    iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login",
                                        iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
                                        {
                                            ["Label1"] = "Fail",
                                            ["Label2"] = ret.ToString()
                                        });
                                    SetVerifyError(isMsg, ret);
                                }
                            }
                            catch (Exception) { }
                        });
                    }
                    else
                    {
                        // Tab index 6 is the last box, so there is no next box to move to.
                        if (tabIndex == 6)
                            return;
                        tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                else
                {
                    tb.Text = string.Empty;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Moves focus between the single-character boxes numbered 1 to 6 by tab index. Backspace
        /// in an empty box, or with the caret at the start, goes to the previous box. Left at caret
        /// 0 goes back, and Right with the caret after the one character goes forward. The first
        /// and last boxes do not move past the ends.
        /// </summary>
        private void OnCodeKeyDown(KeyEventArgs e)
        {
            try
            {
                TextBox tb = e.Source as TextBox;
                if (!(tb is TextBox tb1) || !tb1.IsKeyboardFocused)
                {
                    return;
                }

                if (e.Key == Key.Back)
                {
                    //回删
                    int tabIndex = KeyboardNavigation.GetTabIndex(tb1);
                    //首位输入框回删
                    if (tabIndex == 1)
                        return;
                    if (tb1.Text.Length == 0 || tb1.CaretIndex == 0)
                        tb1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else if (e.Key == Key.Left)
                {
                    //左移
                    int tabIndex = KeyboardNavigation.GetTabIndex(tb1);
                    //首位输入框回删
                    if (tabIndex == 1)
                        return;
                    if (tb1.CaretIndex == 0)
                    {
                        tb1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        tb1.CaretIndex = tb1.Text.Length;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    //右移
                    int tabIndex = KeyboardNavigation.GetTabIndex(tb1);
                    //末位输入框回删
                    if (tabIndex == 6)
                        return;
                    // Caret index 1 means the caret sits after the box's single digit.
                    if (tb1.CaretIndex == 1)
                    {
                        tb1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        tb1.CaretIndex = 0;
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Decrements each countdown by one while it is above zero, so both stop at 0. The timer
        /// itself keeps running until a cancel or a successful verification.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if(DeviceCountdown > 0)
            {
                DeviceCountdown--;
            }
            if (SMSCountdown > 0)
            {
                SMSCountdown--;
            }
        }

        /// <summary>
        /// 获取受信电话
        /// </summary>
        private void OnPhoneCode()
        {
            // In backup mode the phone list is fetched on a worker thread, and the handling of the
            // result runs on the UI context. Scan mode reads the phones already held by the scan
            // pipe, synchronously.
            try
            {
                if (IsBackupMode)
                {
                    //获取受信电话
                    Task.Factory.StartNew(() =>
                    {
                        int errCode = NamedPipeiCloudBackup.Instance.GetSmsPhones(out List<ICloudBackupPhoneInfoData> phones);
                        if (errCode == 0)
                        {
                            // A successful call with no phone list yields an empty list, so the
                            // continuation below takes no action.
                            PhoneInfos = phones == null ? new List<PhoneInfo>() : phones.Select(p => new PhoneInfo() { Id = p.Id, NumberWithDialCode = p.NumberWithDialCode }).ToList();
                        }
                        return errCode;
                    }, TaskCreationOptions.PreferFairness).ContinueWith(t =>
                    {
                        if (t.Result != 0)
                        {
                            // Result 10 is shown as a network error and any other non-zero result
                            // as a general error. Both code types get the error and both holders
                            // are cleared.
                            SMSError = t.Result == 10 ? CodeErrorType.NetError : CodeErrorType.OtherError;
                            DeviceError = t.Result == 10 ? CodeErrorType.NetError : CodeErrorType.OtherError;
                            DeviceCode.Reset();
                            SMSCode.Reset();
                            return;
                        }
                        // The first phone is preselected. With exactly one phone the SMS is sent
                        // at once through OnContinue; with more, the view switches to phone
                        // selection.
                        if (PhoneInfos != null && PhoneInfos.Count > 0)
                        {
                            PhoneInfos[0].IsSelected = true;
                            if (PhoneInfos.Count == 1)
                            { //直接发送
                                OnContinue();
                            }
                            else
                            {
                                CodeType = CloudCodeType.Phone;
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    //获取受信电话
                    byte[] phoneBuffer = NamedPipeiCloudScan.Instance.PhoneBuffer;
                    // A null buffer leaves PhoneInfos null, so none of the steps below run.
                    PhoneInfos = phoneBuffer == null ? null : ICloudDataHelper.ParsePhoneInfo(phoneBuffer);
                    if (PhoneInfos != null && PhoneInfos.Count > 0)
                    {
                        PhoneInfos[0].IsSelected = true;
                        if (PhoneInfos.Count == 1)
                        { //直接发送
                            OnContinue();
                        }
                        else
                        {
                            CodeType = CloudCodeType.Phone;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Backup mode always returns to device-code entry. Scan mode does the same from phone
        /// selection or when there is only one phone. From SMS entry with several phones it goes
        /// back to phone selection.
        /// </summary>
        private void OnBack()
        {
            try
            {
                if (IsBackupMode)
                {
                    CodeType = CloudCodeType.Device;
                }
                else
                {
                    if (PhoneInfos.Count == 1 || CodeType == CloudCodeType.Phone)
                    {
                        //只有一个号码或者已选择号码,切换到输入设备上收到的验证码
                        CodeType = CloudCodeType.Device;
                    }
                    else
                    {
                        CodeType = CloudCodeType.Phone;
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Takes the phone marked IsSelected and returns if there is none. Otherwise it switches to
        /// SMS entry and starts the 30-second resend countdown before the send is dispatched, so
        /// the view changes without waiting for the pipe.
        /// </summary>
        private void OnContinue()
        {
            try
            {
                if (IsBackupMode)
                {
                    CurrentPhone = PhoneInfos?.FirstOrDefault(p => p.IsSelected);
                    if (CurrentPhone == null)
                        return;

                    CodeType = CloudCodeType.SMS;
                    SMSCountdown = 30L; //发送计时
                    Task.Factory.StartNew(() =>
                    {
                        return NamedPipeiCloudBackup.Instance.SendSmsCode(CurrentPhone.Id);
                    }, TaskCreationOptions.PreferFairness).ContinueWith(task =>
                    {
                        // Only backup mode inspects the send result here: 10 becomes NetError and
                        // any other non-zero result becomes OtherError, applied to the SMS side.
                        if (task.Result != 0)
                        {
                            SetCodeError(true, task.Result == 10 ? CodeErrorType.NetError : CodeErrorType.OtherError);
                        }
                        
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    CurrentPhone = PhoneInfos.FirstOrDefault(p => p.IsSelected);
                    if (CurrentPhone == null)
                        return;

                    CodeType = CloudCodeType.SMS;
                    SMSCountdown = 30L; //发送计时
                    
                    Task.Factory.StartNew(() =>
                    {
                        NamedPipeiCloudScan.Instance.SendPhoneMsg(CurrentPhone.Id);
                    }, TaskCreationOptions.PreferFairness);
                }
            }
            catch(Exception)
            { }
        }

        /// <summary>
        /// Resends a code for the current CodeType. It first resets that side's 30-second
        /// countdown, clears its error and empties its boxes, so stale digits cannot be submitted
        /// against the new code.
        /// </summary>
        private void OnSendVerify()
        {
            bool isMsg = false;
            if (CodeType == CloudCodeType.Device)
            {
                DeviceCountdown = 30L; //发送计时
                DeviceError = CodeErrorType.None;
                DeviceCode.Reset();
            }
            else
            {
                SMSCountdown = 30L; //发送计时
                SMSError = CodeErrorType.None;
                SMSCode.Reset();
                isMsg = true;
            }

            // SMS uses the selected phone's id and device codes use 1, the same convention as
            // verification.
            int phoneId = isMsg ? CurrentPhone.Id : 1;
            var task = Task.Factory.StartNew(() =>
            {
                if (IsBackupMode)
                {
                    if (isMsg)
                    {
                        // Sends -1 as the phone id when no phone is selected.
                        return  NamedPipeiCloudBackup.Instance.SendSmsCode(CurrentPhone?.Id ?? -1);
                    }
                    else
                    {
                        return NamedPipeiCloudBackup.Instance.SendDeviceCode();
                    }
                }
                else
                {
                    return NamedPipeiCloudScan.Instance.SendVerify(isMsg, phoneId);
                }
            }, TaskCreationOptions.PreferFairness);
            // Runs on the UI context. If reading the result throws, for example because the task
            // faulted, the active side is marked OtherError.
            task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    SetSendVerifyError(isMsg, task.Result);
                }
                catch (Exception)
                {
                    SetCodeError(isMsg, CodeErrorType.OtherError);
                }
            });
        }

        /// <summary>
        /// Records the help click in analytics, then opens Apple's support page through
        /// iCloudMethodAction.
        /// </summary>
        private void OnAppleHelp()
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.Two_FactorAuthentication, "HelpFromApple");
            iCloudMethodAction.AppleSupport();
        }

        /// <summary>
        /// Shows the localized "SendCodeToPhone" format filled with the selected number only when
        /// in SMS mode and a number is present. Otherwise the generic "iCloud_GetMsgCode" text is
        /// used.
        /// </summary>
        private void UpdateSmsPromptText()
        {
            if (CodeType == CloudCodeType.SMS && !string.IsNullOrWhiteSpace(CurrentPhone?.NumberWithDialCode))
            {
                SMSPromptText = string.Format(Components.LanSer.GetString("SendCodeToPhone"), CurrentPhone.NumberWithDialCode);
            }
            else
            {
                SMSPromptText = Components.LanSer.GetString("iCloud_GetMsgCode");
            }
        }

        /// <summary>
        /// Maps a failed verification result to an error kind for one side. Backup mode: 4 or 5
        /// means a wrong code, and -3 or 10 means a network error. Scan mode: -3 means network, two
        /// listed values mean too many attempts, and four mean a wrong code. Anything else is
        /// OtherError; for example, a -3 from the network check becomes NetError in either mode.
        /// </summary>
        private void SetVerifyError(bool isMsg, int result)
        {
            if (IsBackupMode)
            {
                switch (result)
                {
                    case 4:
                    case 5:
                        SetCodeError(isMsg, CodeErrorType.CodeError);
                        break;
                    case -3:
                    case 10:
                        SetCodeError(isMsg, CodeErrorType.NetError);
                        break;
                    default:
                        SetCodeError(isMsg, CodeErrorType.OtherError);
                        break;
                }
            }
            else
            {
                switch (result)
                {
                    case -3:
                        SetCodeError(isMsg, CodeErrorType.NetError);
                        break;
                    case 33624065:
                    case 50466818:
                        SetCodeError(isMsg, CodeErrorType.TimesError);
                        break;
                    case 50462720:
                    case 50462721:
                    case 50466817:
                    case 67239936:
                        SetCodeError(isMsg, CodeErrorType.CodeError);
                        break;
                    default:
                        SetCodeError(isMsg, CodeErrorType.OtherError);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the result of requesting a code. Success clears only the side that was sent. Backup
        /// mode treats 10 as a network error. Scan mode treats 33624065 as too many attempts, the
        /// same meaning it has in SetVerifyError. Every other failure becomes OtherError.
        /// </summary>
        private void SetSendVerifyError(bool isMsg, int result)
        {
            if (result == 0)
            {
                if (isMsg)
                {
                    SMSError = CodeErrorType.None;
                }
                else
                {
                    DeviceError = CodeErrorType.None;
                }
            }
            else
            {
                if (IsBackupMode)
                {
                    if (result == 10)
                    {
                        SetCodeError(isMsg, CodeErrorType.NetError);
                    }
                    else
                    {
                        SetCodeError(isMsg, CodeErrorType.OtherError);
                    }
                }
                else
                {
                    if (result == 33624065)
                    {
                        SetCodeError(isMsg, CodeErrorType.TimesError);
                    }
                    else
                    {
                        SetCodeError(isMsg, CodeErrorType.OtherError);
                    }
                }
            }
        }

        /// <summary>
        /// Besides setting the error, it empties that side's boxes so the user starts the code
        /// again from the beginning.
        /// </summary>
        private void SetCodeError(bool isMsg, CodeErrorType errorType)
        {
            if (isMsg)
            {
                SMSError = errorType;
                SMSCode.Reset();
            }
            else
            {
                DeviceError = errorType;
                DeviceCode.Reset();
            }
        }
    }
}
