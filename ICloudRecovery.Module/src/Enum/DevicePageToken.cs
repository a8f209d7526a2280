/*
 * Identifies views for navigation. None takes the value 0, which an unassigned field of this type
 * also holds, so an unset token reads as no page.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum DevicePageToken
    {
        None,
        HomeView,
        /// <summary>
        /// 备份和还原界面
        /// </summary>
        BackupRestoreView,
        /// <summary>
        /// 备份界面
        /// </summary>
        BackupHomeView,
        NewDataSelectView,
        iCloudFunctionSelectView,
        iCloudLoginView,
        iCloudBackupListView,
        iCloudBackupDownloadView,
        iCloudScanView,
        DataBackupView,
        BackupHistoryView,
    }
}
