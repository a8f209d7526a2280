/*
 * Enforces usage limits by keeping per-account and trial counters under HKLM. The account check
 * gives each account a value under a per-user key the first time the account is seen, and compares
 * that value with an allowance fetched from iCloudMethodAction. The OCR counter is incremented on
 * each call until it reaches a maximum. There is no try/catch in these methods, so registry access
 * failures and non-DWORD values propagate to the caller as exceptions.
 */
using ICloudRecovery.Module;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using Microsoft.Win32;
using System;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_RegisterLimitHelper
    {
        static bool isNetworkError;
        public static bool GetIsNetworkError()
        {
            return isNetworkError;
        }

        public static bool isRegDeviceLimit(string ecid)
        {
            isNetworkError = false;
            // The account name comes from the backup pipe or from the data-selection view model,
            // depending on the current function type.
            return iCloudAccountCheckLimit(ICloudFunctionState.CurrentType == ICloudFunctionType.Backup ? NamedPipeiCloudBackup.Instance.UserName : iCloudDataSelectVM.Instance.UserName);
        }
        public static bool iCloudAccountCheckLimit(string account)
        {
            int freeIcloudTimes = iCloudMethodAction.GetExternalICloudLimitNum();
            // These two sentinel results decide the answer before the registry is read: -255
            // denies the account and -1 allows it.
            if (freeIcloudTimes == -255)
                return false;

            if (freeIcloudTimes == -1)
                return true;

            int curIcloudTimes = -1;
            string regUserID = iCloudMethodAction.RegUserIdStr;
            RegistryKey keyIcloudTimes = Microsoft.Win32.Registry.LocalMachine.CreateSubKey($@"SOFTWARE\{iCloudResourceResetHelper.ProductInfo.Brand}\{iCloudResourceResetHelper.ProductInfo.Product}\TSiCloudCommmon\iCloud\{regUserID}");
            if (keyIcloudTimes != null)
            {
                string[] allIcloudRegs = keyIcloudTimes.GetValueNames();
                foreach (var item in allIcloudRegs)
                {
                    // Names are compared case-insensitively. The stored DWORD is the account's
                    // first-seen order.
                    if (item.Equals(account, StringComparison.CurrentCultureIgnoreCase))
                    {
                        curIcloudTimes = (int)keyIcloudTimes.GetValue(account);
                        break;
                    }
                }

                if (curIcloudTimes == -1)
                {
                    // A new account gets the next position. For example, if two accounts are
                    // stored, a third account is saved as 3; with an allowance of 2 it is denied,
                    // and with an allowance of 3 it is allowed.
                    curIcloudTimes = allIcloudRegs.Length + 1;
                    keyIcloudTimes.SetValue(account, curIcloudTimes, RegistryValueKind.DWord);
                }
                keyIcloudTimes.Close();
            }

            // An allowance of 0 lets every account through, but the account has still been
            // recorded above.
            if (freeIcloudTimes == 0)
                return true;

            if (curIcloudTimes <= freeIcloudTimes)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 返回OCR测试次数，成功读取返回实际测试次数（超过最大值默认：maxNum)
        /// </summary>
        /// <param name="maxNum"></param>
        /// <returns></returns>
        public static int GetOcrTrialNum(int maxNum)
        {
            int curOcrTestTimes = 0;
            if (iCloudResourceResetHelper.ProductInfo == null)
                return curOcrTestTimes;

            var info = iCloudResourceResetHelper.ProductInfo;
            if (info == null)
                return curOcrTestTimes;

            string brand = iCloudResourceResetHelper.ProductInfo?.Brand ?? "Peldabex";
            string product = iCloudResourceResetHelper.ProductInfo?.Product ?? "iCloudCommon";

            RegistryKey keyIcloudTimes = Microsoft.Win32.Registry.LocalMachine.CreateSubKey($@"SOFTWARE\{brand}\{product}\iCloudCommonOCR");
            ICR_LogHelper.WriteLog($"GetOcrTrialNum 1");

            if (keyIcloudTimes != null)
            {
                ICR_LogHelper.WriteLog($"GetOcrTrialNum 2");

                curOcrTestTimes = (int)keyIcloudTimes.GetValue("TrialNum", 0);
                ICR_LogHelper.WriteLog($"GetOcrTrialNum 3, {curOcrTestTimes}");

                // The value returned is the count before this call, and the counter stops growing
                // at maxNum. For example, with maxNum 3, successive calls return 0, 1, 2, 3, 3,
                // and so on.
                if (curOcrTestTimes < maxNum)
                {
                    keyIcloudTimes.SetValue("TrialNum", curOcrTestTimes + 1, RegistryValueKind.DWord);
                    ICR_LogHelper.WriteLog($"GetOcrTrialNum 4");
                }

                keyIcloudTimes.Close();
            }


            ICR_LogHelper.WriteLog($"GetOcrTrialNum 5, {curOcrTestTimes}");
            return curOcrTestTimes;
        }
    }
}
