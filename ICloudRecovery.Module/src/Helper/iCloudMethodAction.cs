/*
 * Static hub that links the iCloud recovery view models to a host application, which subscribes to
 * its events and calls its methods. UpdatePayStatus pushes the paid state into the registration
 * flags of many view-model singletons, then into the main view model, and raises PayStatusChange
 * last. The host gets buy, support, Apple-support, forget-password, two-step, limit-dialog,
 * account-poll and analytics requests through static events, and answers the iCloud account limit
 * by writing into a request object. A lock-guarded analytics context holds the scan category,
 * source, result, error code, file count and recover source, always stored through
 * NormalizeOptionalLabel, so blank or "-" values are kept as null.
 */
using AppService;
using AppService.Component;
using System;
using System.Collections.Generic;
using System.Data;
using ICloudRecovery.Module.Enum;
using iCloudMethod = ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views;

namespace ICloudRecovery.Module.Helper
{
    using Manager = ICloudRecovery.Module.ViewModels.Manager;

    public class iCloudMethodAction
    {
        /// <summary>
        /// Set only by UpdatePayStatus, together with IsPayUser.
        /// </summary>
        internal static string RegUserIdStr { get; private set; } = string.Empty;
        internal static bool IsPayUser { get; private set; } = false;
        /// <summary>
        /// These six context fields are read and written only under GaContextLock, and each holds
        /// either null or a trimmed value other than "-".
        /// </summary>
        private static string _iCloudScanCategory;
        private static string _iCloudScanSource;
        private static string _iCloudScanResult;
        private static string _iCloudScanErrorCode;
        private static string _iCloudScanFileCount;
        private static string _iCloudRecoverSource;
        private static readonly object GaContextLock = new object();

        /// <summary>
        /// Starts as, and is reset by NavigateHome to, the function-select page.
        /// </summary>
        public static DevicePageToken CurrentPageToken { get; set; } = DevicePageToken.iCloudFunctionSelectView;

        /// <summary>
        /// Evaluates to false when MainViewModel.Instance is null, because the null-conditional
        /// yields null and the type test fails.
        /// </summary>
        public static bool IsDataManageView => MainViewModel.Instance?.MainView is DataManageView;
        public static bool IsAnalysisFinished => DataSelectVM.Instance.AnalysisFinished;
        /// <summary>
        /// True only while the backup list view model is in its Loading state.
        /// </summary>
        public static bool isGetBaskuping
        {
            get
            {
                return iCloudBackupListViewVM.Instance.PageState == ICloudBackupListPageState.Loading;
            }
        }
        /// <summary>
        /// Stays true after the download has Completed as well as during Downloading, so the whole
        /// post-start period counts.
        /// </summary>
        public static bool isBaskupDowning
        {
            get
            {
                return iCloudBackupDownloadViewVM.Instance.PageState == ICloudBackupDownloadPageState.Downloading || iCloudBackupDownloadViewVM.Instance.PageState == ICloudBackupDownloadPageState.Completed;
            }
        }
        public static Action NavigateHomeAction;
        /// <summary>
        /// The token is reset before the handler runs, so a subscriber reading CurrentPageToken
        /// already sees the home page.
        /// </summary>
        public static void NavigateHome()
        {
            CurrentPageToken = DevicePageToken.iCloudFunctionSelectView;
            NavigateHomeAction?.Invoke();
        }
        public static Action PayStatusChange;
        /// <summary>
        /// Order matters: item flags are set first, then the static state, then the main view
        /// model's four paired flags (each pair holds a value and its negation), and
        /// PayStatusChange is raised last so subscribers read the new values. The menu text is
        /// reloaded from the localization key on every call.
        /// </summary>
        public static void UpdatePayStatus(bool isPayUser, string email, string regUserldStr)
        {
            SetAllDataRegitered(isPayUser);
            RegUserIdStr = regUserldStr;
            IsPayUser = isPayUser;
            MainViewModel.Instance.IsRegister.Value = isPayUser;
            MainViewModel.Instance.NonRegister.Value = !isPayUser;
            MainViewModel.Instance.IsLoginIn.Value = isPayUser;
            MainViewModel.Instance.IsLoginOut.Value = !isPayUser;
            MainViewModel.Instance.RegMenuText = Components.LanSer.GetString("ICR_menu_register");
            PayStatusChange?.Invoke();
        }

        /// <summary>
        /// Copies the paid state into the IsRegistered flag of every attachment list and data-type
        /// view model. Any exception stops the remaining assignments and is swallowed, so the
        /// caller carries on with whatever flags were already set.
        /// </summary>
        private static void SetAllDataRegitered(bool value)
        {
            try
            {
                foreach (var item in Manager.Attachments.AttachmentsVM.Instance.AppDataItems)
                {
                    foreach (var data in item.AppTypes)
                    {
                        data.IsRegistered = value;
                    }
                }
                Manager.Attachments.AttachmentsVM.Instance.CalendarAttachItems.ForEach(x => x.IsRegistered = value);
                Manager.Attachments.AttachmentsVM.Instance.MessageAttachItems.ForEach(x => x.IsRegistered = value);
                Manager.Attachments.AttachmentsVM.Instance.NotesAttachItems.ForEach(x => x.IsRegistered = value);
                Manager.Attachments.AttachmentsVM.Instance.ReminderAttachItems.ForEach(x => x.IsRegistered = value);
                Manager.Calendar.CalendarVM.Instance.IsRegistered = value;
                Manager.Call.CallVM.Instance.IsRegistered = value;
                Manager.Call.FaceTimeVM.Instance.IsRegistered = value;
                Manager.Contacts.ContactsVM.Instance.IsRegistered = value;
                Manager.Message.MessageVM.Instance.IsRegistered = value;
                Manager.Note.NoteVM.Instance.IsRegistered = value;
                Manager.CallRecording.CallRecordingVM.Instance.IsRegistered = value;
                Manager.Calculator.CalculatorVM.Instance.IsRegistered = value;
                Manager.Calculator.CalculatorMathNotesVM.Instance.IsRegistered = value;
                Manager.Reminders.RemindersVM.Instance.IsRegistered = value;
                Manager.Safari.SafariHistoryVM.Instance.IsRegistered = value;
                Manager.Safari.SafariBookmarkVM.Instance.IsRegistered = value;
                Manager.Voice.VoiceMailVM.Instance.IsRegistered = value;
                Manager.Voice.VoiceMemoVM.Instance.IsRegistered = value;

                // In IMBackupRestore mode the messaging-app accounts, their attachment lists,
                // Viber calls and Instagram are marked registered whatever value is, so payment
                // does not gate them there. In every other mode they follow value like the rest.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    Manager.WeChat.WeChatAccountVM.Instance.IsRegistered = true;
                    Manager.WeChat.LineAccountVM.Instance.IsRegistered = true;
                    Manager.WeChat.ViberAccountVM.Instance.IsRegistered = true;
                    Manager.WeChat.WhatsAppAccountVM.Instance.IsRegistered = true;
                    Manager.WeChat.KakaoTalkVM.Instance.IsRegistered = true;
                    Manager.Attachments.AttachmentsVM.Instance.LineAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Attachments.AttachmentsVM.Instance.ViberAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Attachments.AttachmentsVM.Instance.WeChatAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Attachments.AttachmentsVM.Instance.WhatsAppAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Attachments.AttachmentsVM.Instance.InstagramAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Attachments.AttachmentsVM.Instance.KakaoTalkAttachItems.ForEach(x => x.IsRegistered = true);
                    Manager.Call.ViberCallVM.Instance.IsRegistered = true;
                    Manager.WeChat.InstagramAccountVM.Instance.IsRegistered = true;
                }
                else
                {
                    Manager.Attachments.AttachmentsVM.Instance.LineAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.Attachments.AttachmentsVM.Instance.ViberAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.Attachments.AttachmentsVM.Instance.WeChatAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.Attachments.AttachmentsVM.Instance.WhatsAppAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.Attachments.AttachmentsVM.Instance.InstagramAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.Attachments.AttachmentsVM.Instance.KakaoTalkAttachItems.ForEach(x => x.IsRegistered = value);
                    Manager.WeChat.WeChatAccountVM.Instance.IsRegistered = value;
                    Manager.WeChat.LineAccountVM.Instance.IsRegistered = value;
                    Manager.WeChat.ViberAccountVM.Instance.IsRegistered = value;
                    Manager.WeChat.WhatsAppAccountVM.Instance.IsRegistered = value;
                    Manager.Call.ViberCallVM.Instance.IsRegistered = value;
                    Manager.WeChat.InstagramAccountVM.Instance.IsRegistered = value;
                    Manager.WeChat.KakaoTalkVM.Instance.IsRegistered = value;
                }
            }
            catch { }
        }

        /// <summary>
        /// These events are raised only through the internal wrappers below. A wrapper with no
        /// subscriber does nothing.
        /// </summary>
        public static event Action BuyAction;
        public static event Action SupportAction;
        public static event Action AppleSupportAction;
        public static event Action ForgetAction;
        public static event Action TwoStepVerifyAction;
        public static event Action<RegisterLimitDialogRequest> ShowRegisterLimitDialog;
        public static event Action<ICloudAccountLimitRequest> RequestICloudAccountLimit;
        public static event Action<iCloudGaNotifyEventArgs> iCloudOnGaNotify;
        public static event Action AccountCenterPoll;

        internal static void CommonAccountCenterPoll()
        {
            AccountCenterPoll?.Invoke();
        }

        internal static void AppleSupport()
        {
            AppleSupportAction?.Invoke();
        }

        internal static void Forget()
        {
            ForgetAction?.Invoke();
        }

        internal static void TwoStepVerify()
        {
            TwoStepVerifyAction?.Invoke();
        }

        /// <summary>
        /// Builds a fresh event-args object on each call. A null func_name or dataDict is passed on
        /// as null.
        /// </summary>
        internal static void NotifyGa(string category, string action, string func_name = null, Dictionary<string, string> dataDict = null)
        {
            iCloudOnGaNotify?.Invoke(new iCloudGaNotifyEventArgs
            {
                Category = category,
                Action = action,
                Func_name = func_name,
                Labels = dataDict
            });
        }

        /// <summary>
        /// The same event, called with the version, action and label names of the data-recover screens.
        /// </summary>
        internal static void NotifyGa(string notifyVersion, string notifyAction, string notifyLabel, IDictionary<string, string> infosDic)
        {
            // Copies infosDic into a new Dictionary, so the event args do not share the caller's
            // instance. A null map stays null.
            NotifyGa(notifyVersion, notifyAction, notifyLabel, infosDic == null ? null : new Dictionary<string, string>(infosDic));
        }


        /// <summary>
        /// Returns null when useFuncName is false. Otherwise the current function name is
        /// normalized, so "iCloud_Acc " comes back trimmed as "iCloud_Acc".
        /// </summary>
        internal static string ResolveFuncName(bool useFuncName)
        {
            if (!useFuncName)
                return null;
            return NormalizeOptionalLabel(Getfunc_name());
        }

        /// <summary>
        /// Treats null, whitespace and a lone dash as absent. Examples: "  -  " gives null, " abc "
        /// gives "abc", and null gives null.
        /// </summary>
        internal static string NormalizeOptionalLabel(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            value = value.Trim();
            return value == "-" ? null : value;
        }

        /// <summary>
        /// Returns the literal text "null" instead of a null reference, so an absent label is still
        /// sent as a value.
        /// </summary>
        internal static string ToGaNull(string value)
        {
            return NormalizeOptionalLabel(value) ?? "null";
        }

        /// <summary>
        /// Returns "null" when code matches any of emptyCodes, otherwise its decimal text. For
        /// example, ToGaNull(0, 0, -1) gives "null" and ToGaNull(5, 0) gives "5". An explicit null
        /// array is tolerated and always yields the number.
        /// </summary>
        internal static string ToGaNull(int code, params int[] emptyCodes)
        {
            if (emptyCodes != null)
            {
                foreach (var emptyCode in emptyCodes)
                {
                    if (code == emptyCode)
                        return "null";
                }
            }
            return code.ToString();
        }

        /// <summary>
        /// Both values are normalized and written under one lock, so a reader never sees a category
        /// from one call paired with a source from another.
        /// </summary>
        internal static void SetICloudScanContext(string category, string source)
        {
            lock (GaContextLock)
            {
                _iCloudScanCategory = NormalizeOptionalLabel(category);
                _iCloudScanSource = NormalizeOptionalLabel(source);
            }
        }

        internal static string GetICloudScanSource()
        {
            lock (GaContextLock)
            {
                return _iCloudScanSource;
            }
        }

        /// <summary>
        /// Falls back to "Current" when no category has been set. Normalizing the stored value
        /// again is harmless because it is already normalized.
        /// </summary>
        internal static string GetICloudScanCategoryLabel()
        {
            lock (GaContextLock)
            {
                return NormalizeOptionalLabel(_iCloudScanCategory) ?? "Current";
            }
        }

        /// <summary>
        /// All three parts arrive as strings, including fileCount, and are stored normalized under
        /// one lock so readers see a consistent summary.
        /// </summary>
        internal static void SetICloudScanSummary(string result, string errorCode, string fileCount)
        {
            lock (GaContextLock)
            {
                _iCloudScanResult = NormalizeOptionalLabel(result);
                _iCloudScanErrorCode = NormalizeOptionalLabel(errorCode);
                _iCloudScanFileCount = NormalizeOptionalLabel(fileCount);
            }
        }

        internal static string GetICloudScanResult()
        {
            lock (GaContextLock)
            {
                return _iCloudScanResult;
            }
        }

        internal static string GetICloudScanErrorCode()
        {
            lock (GaContextLock)
            {
                return _iCloudScanErrorCode;
            }
        }

        internal static string GetICloudScanFileCount()
        {
            lock (GaContextLock)
            {
                return _iCloudScanFileCount;
            }
        }

        /// <summary>
        /// Kept separate from the scan source, so setting one does not overwrite the other.
        /// </summary>
        internal static void SetICloudRecoverSource(string source)
        {
            lock (GaContextLock)
            {
                _iCloudRecoverSource = NormalizeOptionalLabel(source);
            }
        }

        internal static string GetICloudRecoverSource()
        {
            lock (GaContextLock)
            {
                return _iCloudRecoverSource;
            }
        }

        /// <summary>
        /// Chooses the label from the current iCloud function type: Backup maps to one label and
        /// any other type maps to the account label, which carries a trailing space that
        /// ResolveFuncName trims.
        /// </summary>
        internal static string Getfunc_name()
        {
           return iCloudMethod.ICloudFunctionState.CurrentType==iCloudMethod.ICloudFunctionType.Backup? "iCloud_Bakup" : "iCloud_Acc ";
        }


        /// <summary>
        /// A null request is dropped, and with no subscriber nothing is shown.
        /// </summary>
        internal static void iCloudRegisterLimitDialog(RegisterLimitDialogRequest request)
        {
            if (request == null) return;
            if (ShowRegisterLimitDialog != null)
            {
                ShowRegisterLimitDialog?.Invoke(request);
            }
        }

        /// <summary>
        /// Goes through TryInvoke, so an exception thrown by a host handler is logged instead of
        /// reaching the caller.
        /// </summary>
        internal static void OnBuy()
        {
            TryInvoke(() => BuyAction?.Invoke());
        }

        internal static void OnSupport()
        {
            TryInvoke(() => SupportAction?.Invoke());
        }

        /// <summary>
        /// -255 is the value returned when no subscriber writes LimitNum. Subscribers answer by
        /// setting the field on the shared request object, so with several subscribers the last
        /// write wins.
        /// </summary>
        internal static int GetExternalICloudLimitNum()
        {
            var request = new ICloudAccountLimitRequest { LimitNum = -255 };
            RequestICloudAccountLimit?.Invoke(request);
            return request.LimitNum;
        }

        /// <summary>
        /// Catches any exception from the delegate and logs it with the name of the delegate's
        /// method, then returns normally.
        /// </summary>
        private static void TryInvoke(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                var methodName = action.Method.Name;
                ICR_LogHelper.WriteLog($"TryInvoke {methodName} Exception.", e);
            }
        }
    }
}
