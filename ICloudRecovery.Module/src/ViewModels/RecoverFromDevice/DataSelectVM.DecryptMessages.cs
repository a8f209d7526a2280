/*
 * Handles the end of an automatic iTunes backup decryption for the device data-selection view
 * model, and keeps dialog and checkbox state in step. The end handler runs on the WPF dispatcher
 * and is gated by the ReceiveDecryptEnd flag. On success with backup solution 3 or 5, it starts a
 * background analysis of the decrypted backup folder. On failure, it shows the data view. Helpers
 * close the password dialogs and downgrade "all selected" states to partial.
 */
using AppService.VVM;
using DeviceProcessor;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Message.iTunesDecrypt;
using UltDataLibs;
using UltDataLibs.DataAnalysis;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>,
        IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>,
        IHandle<iTunesBackupDecryptErrorMessage>
    {
        private static readonly object _lockObj = new object();

        /// <summary>
        ///     自动备份解密完成
        /// </summary>
        /// <param name="message"></param>
        public void Handle(iTunesBackupDecryptEndMessage message)
        {
            // Queued onto the UI dispatcher, so the flag check and the state changes below run on
            // the UI thread in queue order.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // ReceiveDecryptEnd works as a one-shot latch: only the first end message after it
                // is set proceeds, and it is cleared at once so later duplicates return early.
                if (ReceiveDecryptEnd)
                    ReceiveDecryptEnd = false;
                else
                    return;

                DataManageVM.Instance.KillTimer();
                Logger.Info("Auto Decrypt End: " + (message.DecryptResult ? "1" : "0"));
                if (message.DecryptResult)
                {
                    // Only solutions 3 and 5 start an analysis; a successful decrypt under any
                    // other value does nothing further here.
                    if (BackupSolution == 3 || BackupSolution == 5)
                    {
                        //分析解密后的整机数据
                        Task.Factory.StartNew(() =>
                        {
                            var BackupFileFolder = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "BackupDecrypt");
                            // The third argument is 0.2 for solution 3 and 0.15 for solution 5;
                            // this view model is passed as the progress receiver.
                            var analysiser = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFolder, this, BackupSolution == 3 ? 0.2 : 0.15, false);
                            foreach (var item in ScanDataTypeIOS13)
                            {
                                analysiser.AddAnalysisType(item);
                            }
                            // Both finished flags are reset and the folder is recorded before
                            // StartAnalysis, so completion checks start from a clean state.
                            AnalysisFinished = false;
                            AnalysisFinished_Dll = false;
                            FolderToAnalysis = BackupFileFolder;
                            analysiser.StartAnalysis(BackupFileFolder);
                        });
                    }
                }
                else
                {
                    BeginShowDataView();
                }
            }));
        }

        public void Handle(iTunesBackupDecryptProgressMessage message)
        {
        }

        public void Handle(iTunesBackupDecryptErrorMessage message)
        {
        }

        public void CloseInputPwdDialog()
        {
            // Nulling the field after closing makes a repeated call a no-op.
            if (inputPwdDialog != null)
            {
                inputPwdDialog.Close();
                inputPwdDialog = null;
            }
        }

        public void CloseRemoveDeviceBackupPwdDialog()
        {
            if (removeDeviceBackupPwdDialog != null)
            {
                removeDeviceBackupPwdDialog.Close();
                removeDeviceBackupPwdDialog = null;
            }
        }

        public void CloseYesNoMessageDialogCustom()
        {
            YesNoMessageDialogCustom.CloseDialog();
        }

        public void UpdateMainCheckStatus(DataManageType dmt)
        {
            // Looks in DataTypeItems first, then in ThreePartDataTypeItems, and takes the first
            // item whose SwitchType matches.
            var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == dmt);
            if (dataModel == null) dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == dmt);
            // Only AllSelect is downgraded: deselecting one entry turns a fully checked category
            // and the global select-all into PartSelect, and other states stay as they are.
            if (dataModel != null && dataModel.SelectedType == DataSelectedType.AllSelect)
            {
                dataModel.SelectedType = DataSelectedType.PartSelect;
            }
            if (DataManageVM.Instance.SelectAllSelectType == DataSelectedType.AllSelect)
            {
                DataManageVM.Instance.SelectAllSelectType = DataSelectedType.PartSelect;
            }
        }
    }
}
