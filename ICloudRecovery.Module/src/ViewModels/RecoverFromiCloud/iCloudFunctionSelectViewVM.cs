/*
 * View model for a screen offering two iCloud recovery paths. Loading sends a NotifyGa show event,
 * and back returns home. Each card stores its ICloudFunctionType in the static
 * ICloudFunctionState, sends a click event, then opens the same login view, so later screens can
 * tell the paths apart only through ICloudFunctionState.CurrentType.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using System;
using TS.ControlLibV2.Commands;
using TS.MvvmLight;
using DevicePageToken = ICloudRecovery.Module.Enum.DevicePageToken;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    public static class ICloudFunctionState
    {
        /// <summary>
        /// Static and shared by the whole process, it keeps the last choice until a card overwrites
        /// it; before any click it holds the enum's default value.
        /// </summary>
        public static ICloudFunctionType CurrentType { get; set; }
    }

    public class iCloudFunctionSelectViewVM : ViewModelBase
    {
        public string PageTitle => "请选择恢复方式";
        public string CloudCardTitle => "iCloud";
        public string CloudDescription => "无需备份文件。只需登录 iCloud 账号，即可极速扫描并下载保存在云端的照片、通讯录、备忘录等实时数据。";
        public string BackupCardTitle => "iCloud备份";
        public string BackupDescription => "适用于复杂数据丢失场景。从您的 iCloud 整机备份中深度解析并提取更全面的数据，包含各类第三方应用记录等。";
        public string ArrowText => "→";

        /// <summary>
        /// Each read of these expression-bodied properties builds a new RelayCommand.
        /// </summary>
        public RelayCommand ExecuteBackHome => new RelayCommand(OnBackHome);
        public RelayCommand ExecuteOpenCloudData => new RelayCommand(OnOpenCloudData);
        public RelayCommand ExecuteOpenBackup => new RelayCommand(OnOpenBackup);

        public RelayCommand ExecuteLoaded => new RelayCommand(OnLoaded);

        private void OnLoaded()
        {
            iCloudMethodAction.NotifyGa("iCloudV1_Home", "Show_iCloud_Sel");
        }

        private void OnBackHome()
        {
            iCloudMethodAction.NavigateHome();
        }

        private void OnOpenCloudData()
        {
            // Set before navigating so the login view and later steps see this choice.
            ICloudFunctionState.CurrentType = ICloudFunctionType.CloudData;
            iCloudMethodAction.NotifyGa("iCloudV1_Home", "Click_iCloudAcc");
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudLoginView);
        }

        private void OnOpenBackup()
        {
            ICloudFunctionState.CurrentType = ICloudFunctionType.Backup;
            iCloudMethodAction.NotifyGa("iCloudV1_Home", "Click_iCloudBackup");
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudLoginView);
        }
    }
}
