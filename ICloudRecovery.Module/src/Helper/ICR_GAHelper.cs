    /*
     * Keeps static state used for analytics reporting and maps the current recovery mode or chat
     * app to reporting enums. GetDataFromSource and GetAllCoreFuncSource read
     * MainViewModel.Instance.DataRecoveryMode on each call, so their result follows the mode at
     * that moment. The other members are settable properties filled by callers, a setter-style
     * mapping for restore sources and a test for backup-restore functions; nothing here sends a
     * report itself.
     */
    using NReco.VideoInfo;
    using DeviceProcessor;
    using DeviceProcessor.Enums.Interlayers;

using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_GAHelper
    {
        //记录从哪里来到备份结果

        public static CoreFunc CoreFuncType { get; set; } = CoreFunc.None;
        /// <summary>
        /// Written by GetBackupType; stays None until that runs.
        /// </summary>
        public static ShowUpgradeBackupSource ShowUpgradeBackupType { get; set; } = ShowUpgradeBackupSource.None;

        public static CoreFunc GetDataFromSource()
        {
            // Any mode other than iTunes or iCloud, Backup and History included, reports as
            // Device_iPhone.
            CoreFunc downloadCore = CoreFunc.Device_iPhone;
            var mode = MainViewModel.Instance.DataRecoveryMode;


            switch (mode)
            {
                case DataRecoveryMode.FromiTunes:
                    downloadCore = CoreFunc.Device_iTunes;

                    break;
                case DataRecoveryMode.FromiCloud:
                    downloadCore = CoreFunc.Device_iCloud;

                    break;
            }

            return downloadCore;
        }

        public static CoreFunc GetAllCoreFuncSource()
        {
            // Unlike GetDataFromSource, iTunes maps to Device_iCloud here, as iCloud does;
            // FormatConvert keeps the starting value Others.
            CoreFunc downloadCore = CoreFunc.Others;
            var mode = MainViewModel.Instance.DataRecoveryMode;


            switch (mode)
            {
                case DataRecoveryMode.FromiTunes:
                    downloadCore = CoreFunc.Device_iCloud;
                    break;
                case DataRecoveryMode.FromiCloud:
                    downloadCore = CoreFunc.Device_iCloud;
                    break;
                case DataRecoveryMode.Backup:
                case DataRecoveryMode.History:
                    // Backup and History both report as Backup_iPhone.
                    downloadCore = CoreFunc.Backup_iPhone; ;
                    break;
                case DataRecoveryMode.FormatConvert:
                    break;
                default:
                    downloadCore = CoreFunc.Others; break;
            }
            return downloadCore;
        }

        /// <summary>
        /// Returns nothing: it stores the restore source for the given app in
        /// ShowUpgradeBackupType, and any IMType not listed falls back to WhatsApp_Restore.
        /// </summary>
        public static void GetBackupType(IMType IMType)
        {
            switch (IMType)
            {
                case IMType.WhatsApp:
                    ShowUpgradeBackupType = ShowUpgradeBackupSource.WhatsApp_Restore;
                    break;
                case IMType.Line:
                    ShowUpgradeBackupType = ShowUpgradeBackupSource.Line_Restore;
                    break;
                case IMType.Viber:
                    ShowUpgradeBackupType = ShowUpgradeBackupSource.Viber_Restore;
                    break;
                case IMType.WeChat:
                    ShowUpgradeBackupType = ShowUpgradeBackupSource.WeChat_Restore;
                    break;
                default:
                    ShowUpgradeBackupType = ShowUpgradeBackupSource.WhatsApp_Restore;
                    break;
            }
        }

        #region GA上报统计 预览数据类型

        //当前预览文件名称
        public static string PreFileName { get; set; }

        //消息记录类型
        public static string PreFileType { get; set; }

        //当前媒体文件后缀
        public static string PreFileExten { get; set; }

        //判断从恢复设备记录进入备份文件夹独立处理数据 只在微聊用到
        public static bool isLastList { get; set; } = false;

        //记录_Buy点击进入界面按钮类型

        //click buy页面
        //跳转path E:LangTye@page
        //language_info_EN@help_center
        public static string Click_Buy_Label1 { get; set; } = string.Empty;
        public static string Click_Buy_Label2 { get; set; } = string.Empty;

        public static string LanguageRegPath { get; set; } = string.Empty;

        /// <summary>
        /// 记录预览文件的名称类型后缀
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileType"></param>
        /// <param name="fileExten"></param>
        public static void GetCurrentPreview(string fileName, string fileType, string fileExten)
        {
            //记录当前预览文件类型
            PreFileName = fileName;
            // Each call overwrites all three preview fields, so only the latest preview is kept;
            // values are stored as given, null included.
            PreFileType = fileType;
            PreFileExten = fileExten;

        }

        public static bool IsBackRestoreModule(CoreFunc coreFunc)
        {
            // True only for the four Backup_APP values for WhatsApp, Line, Viber and WeChat; every
            // other CoreFunc, None included, gives false.
            return coreFunc == CoreFunc.Backup_APP_WhatsApp ||
                coreFunc == CoreFunc.Backup_APP_Line ||
                coreFunc == CoreFunc.Backup_APP_Viber ||
                coreFunc == CoreFunc.Backup_APP_WeChat;
        }

        #endregion


    }
}
