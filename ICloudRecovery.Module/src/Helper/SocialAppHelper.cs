/*
 * Finds a chosen chat app inside a local iOS backup by reading its Manifest.plist. The file is
 * looked for at the backup root first, then in a `Snapshot` subfolder. The app is chosen by the
 * static `CurrentAppType` and located by its bundle identifier under the `Applications`
 * dictionary. Set `CurrentAppType`, for example with `SetCurrentSocialAppType`, before calling
 * `IsHasBackupAppDataFromPlist` or `AnalysisAppBackupInfo`, since both read it.
 * `AnalysisAppBackupInfo` fills a `BackupFileInfo` from Manifest.plist and then takes the backup
 * date from info.plist when that file is readable.
 */
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Manager;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using TS.Common.PList;
using TS.Common.PList.Nodes;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.UI.Controls;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.Helper
{
    public class SocialAppHelper
    {
        /// <summary>
        /// Shared, process-wide selection that decides which bundle identifier the plist readers
        /// search for.
        /// </summary>
        public static RestoreAppType CurrentAppType { get; set; }

        /// <summary>
        /// 获取iOS app包名
        /// </summary>
        /// <param name="restoreApp"></param>
        /// <returns></returns>
        private static string GetIosAppInstallIndertifer(RestoreAppType restoreApp)
        {
            // Kik and WhatsAppB have identifiers here but are never chosen by
            // `SetCurrentSocialAppType`, so they apply only when `CurrentAppType` is assigned
            // directly.
            switch (restoreApp)
            {
                case RestoreAppType.WhatsApp:
                    return "net.whatsapp.WhatsApp";
                case RestoreAppType.WhatsAppB:
                    return "net.whatsapp.WhatsAppSMB";
                case RestoreAppType.Line:
                    return "jp.naver.line";
                case RestoreAppType.Kik:
                    return "com.kik.chat";
                case RestoreAppType.Viber:
                    return "com.viber";
                case RestoreAppType.WeChat:
                    return "com.tencent.xin";
                default:
                    return "";
            }
        }

        public static void SetCurrentSocialAppType(IMType type)
        { 
            // Any `IMType` other than the four listed falls back to WhatsApp.
            switch (type)
            {
                case IMType.WeChat:
                    CurrentAppType = RestoreAppType.WeChat;
                    break;
                case IMType.WhatsApp:
                    CurrentAppType = RestoreAppType.WhatsApp;
                    break;
                case IMType.Line:
                    CurrentAppType = RestoreAppType.Line;
                    break;
                case IMType.Viber:
                    CurrentAppType = RestoreAppType.Viber;
                    break;
                default:
                    CurrentAppType = RestoreAppType.WhatsApp;
                    break;
                
            }
        }

        public static bool CheckIsIOSAppInstall(string deviceID)
        {
          
            return false;
        }

        /// <summary>
        /// 得到app信息
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public static AppInfoWrapper GetCurrentAppInfo(string deviceID)
        {
            return null;
        }


        /// <summary>
        /// 得到App的大小
        /// </summary>
        /// <returns></returns>
        public static long GetSelectedAppSize(string deviceID)
        {
           
            return 0;
        }

        public static string GetSysVersionFromBackupData(string backupFolder)
        {
            // Despite the variable names, the root-level Manifest.plist is preferred and the
            // Snapshot copy is used only when the root one is absent.
            string plistSnapshot = Path.Combine(backupFolder, "Manifest.plist");
            string plistFull = Path.Combine(backupFolder, "Snapshot", "Manifest.plist");

            //读取Manifest.plist
             string deviceSysVersion = string.Empty;
             // It returns an empty string when neither file exists, and also when the plist has no
             // `Lockdown` dictionary.
             if (!File.Exists(plistSnapshot) && !File.Exists(plistFull))
                    return deviceSysVersion;

             // Unlike the other readers, this method has no catch, so errors from opening or
             // parsing the file reach the caller.
             using (var filestream = new FileStream(File.Exists(plistSnapshot) ? plistSnapshot : plistFull, FileMode.Open))
            {
                var rootDic = PList.Load(filestream) as DictionaryNode;
                string lockString = "Lockdown";
                var lockdown = rootDic[lockString] as DictionaryNode;
                if (lockdown != null)
                {
                    deviceSysVersion = ((lockdown["ProductVersion"] as StringNode).Value);
                }
            }

            return deviceSysVersion;
        }

        #region [附录-AppHelper [IOS备份中的PLIST文件读取相关数据]方法  来自助手通用类库]
        /// <summary>
        /// 判断iOS备份中是否有这个APP的备份数据，并读取应用版本信息
        /// 适用范围：USB备份/WiFi备份
        /// </summary>
        /// <param name="backupFolder">备份目录</param>
        /// <param name="appVersion">App版本（未找到时为空字符串）</param>
        /// <returns>iOS备份中是否有这个APP的备份</returns>
        public static bool IsHasBackupAppDataFromPlist(string backupFolder, out string appVersion)
        {
            try
            {
                // Assigning the out value first means the early `return false` below leaves it as
                // an empty string.
                appVersion = string.Empty;

                string plistSnapshot = Path.Combine(backupFolder, "Manifest.plist");
                string plistFull = Path.Combine(backupFolder, "Snapshot", "Manifest.plist");

                if (!File.Exists(plistSnapshot) && !File.Exists(plistFull))
                    return false;

                // The result depends on `CurrentAppType` at call time, not on anything in
                // `backupFolder`.
                string keyAppIndertifer = GetIosAppInstallIndertifer(SocialAppHelper.CurrentAppType);//应用的包名Identifer（跟AppVersion相关的节点名）

                bool bIsExitinBackup = false;
                //先从PLIST文件中读App信息
                using (var filestream = new FileStream(File.Exists(plistSnapshot) ? plistSnapshot : plistFull, FileMode.Open))
                {
                    var rootDic = PList.Load(filestream) as DictionaryNode;
                    string strApplications = "Applications";
                    // The key match is exact and case-sensitive against the identifiers in
                    // `Applications`.
                    if ((rootDic[strApplications] as DictionaryNode).Keys.Contains(keyAppIndertifer))
                    {
                        var whatsAppInfo = (rootDic[strApplications] as DictionaryNode)[keyAppIndertifer] as DictionaryNode;
                        if (whatsAppInfo != null)
                        {
                            // `CFBundleVersion` is the app's build version as stored in the
                            // backup. The method reports true only after this read succeeds.
                            appVersion = ((whatsAppInfo["CFBundleVersion"] as StringNode).Value);//应用版本现在BundleVersion是多少
                            bIsExitinBackup = true;
                        }
                    }
                }
                return bIsExitinBackup;
            }
            catch
            {
                // Any failure, such as a missing `Applications` dictionary or a missing
                // `CFBundleVersion`, ends here as false with an empty version.
                appVersion = string.Empty;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 分析社交app的备份路径信息
        /// </summary>
        /// <param name="backupFolder"></param>
        /// <returns></returns>
        public static BackupFileInfo AnalysisAppBackupInfo(string backupFolder)
        {
            string keyAppIndertifer = GetIosAppInstallIndertifer(SocialAppHelper.CurrentAppType);//应用的包名Identifer（跟AppVersion相关的节点名）

            BackupFileInfo backupInfo = null;
            //先从PLIST文件中读App信息
            string plistPath = Path.Combine(backupFolder, "Manifest.plist");
            // The lookup order matches the other readers: root first, then `Snapshot`.
            if (!File.Exists(plistPath))
            {
                plistPath = Path.Combine(backupFolder, "Snapshot", "Manifest.plist");
                if (!File.Exists(plistPath))
                    return null;
            }
                

            try
            {
                using (var filestream = new FileStream(plistPath, FileMode.Open))
                {
                    var rootDic = PList.Load(filestream) as DictionaryNode;
                    string strApplications = "Applications";
                    if ((rootDic[strApplications] as DictionaryNode).Keys.Contains(keyAppIndertifer))
                    {
                        var whatsAppInfo = (rootDic[strApplications] as DictionaryNode)[keyAppIndertifer] as DictionaryNode;
                        if (whatsAppInfo != null)
                        {
                            // The path recorded is the folder of the plist actually found. For
                            // example, if `X` holds only `X\Snapshot\Manifest.plist`, `Path` is
                            // `X\Snapshot`, not `X`.
                            string backupPath = Path.GetDirectoryName(plistPath);

                            // `Size` is not computed here and stays 0.
                            backupInfo = new BackupFileInfo { IsIOSBackup = true, Path = backupPath, Size = 0 };
                            // Fields are filled in order. A failure partway leaves the earlier
                            // fields set and the later ones at their defaults, yet `backupInfo` is
                            // still returned because the app was found.
                            try
                            {
                                backupInfo.SocialAppVersion = ((whatsAppInfo["CFBundleVersion"] as StringNode).Value);//应用版本现在BundleVersion是多少
                                backupInfo.IsEncrypted = ((rootDic["IsEncrypted"] as BooleanNode).Value);
                                // The Manifest date is converted to local time and formatted by
                                // `TimeHelper.ToStr`. The info.plist step below may replace it.
                                backupInfo.Date = ICloudRecovery.Module.Helper.TimeHelper.ToStr((rootDic["Date"] as DateNode).Value.ToLocalTime());
                                var lockdown = rootDic["Lockdown"] as DictionaryNode;
                                backupInfo.Name = (lockdown["DeviceName"] as StringNode).Value;
                                // This combines the model name mapped from `ProductType` with the
                                // iOS version. For example, `ProductVersion` "14.2" yields
                                // "<model> (iOS 14.2)".
                                backupInfo.Model = Singleton<DeviceManager>.GetInstance().ProductTypeToModel((lockdown["ProductType"] as StringNode).Value) + " (iOS " + ((lockdown["ProductVersion"] as StringNode).Value) + ")";
                                backupInfo.Uuid = (lockdown["UniqueDeviceID"] as StringNode).Value;
                                ICR_LogHelper.WriteLog("Read backup file info from Manifest.plist." + $"Date={backupInfo.Date}");
                            }
                            catch { }
                        }
                    }
                }

                //大于iOS13在Manifest.plist文件中读不到正确时间信息，所以必须到info.plist读
                if (backupInfo != null)
                {
                    // This step runs only when the app was found. Its own catch keeps the Manifest
                    // date if info.plist is missing or unreadable.
                    try
                    {
                        // The substitution keeps the same folder as the Manifest.plist used. For
                        // example, `X\Snapshot\Manifest.plist` becomes `X\Snapshot\info.plist`.
                        string plistPathInfo = plistPath.Replace("Manifest.plist", "info.plist");
                        if (File.Exists(plistPathInfo))
                        {
                            using (var filestream = new FileStream(plistPathInfo, FileMode.Open))
                            {
                                var root1 = PList.Load(filestream) as DictionaryNode;
                                // "Last Backup Date" replaces the date read earlier, and it is
                                // converted to local time the same way.
                                backupInfo.Date = ICloudRecovery.Module.Helper.TimeHelper.ToStr((root1["Last Backup Date"] as DateNode).Value.ToLocalTime());
                                ICR_LogHelper.WriteLog("Read backup file info from info.plist." + $"Last Backup Date ={backupInfo.Date}");
                            }
                        }
                    }   
                    catch
                    {
                    }
                }
            }
            catch(Exception)
            {
            }

            // The result is null when no Manifest.plist exists, when the app's identifier is
            // absent, or when loading fails before the app entry is reached. The outer catch
            // swallows those errors.
            return backupInfo;
        }
    }
}
