/*
 * Handles an encrypted device backup during data selection. It asks for the password in a modal
 * dialog and, once decryption succeeds, starts analysing the decrypted folder. When decryption is
 * not allowed or not completed, it falls back to BeginShowDataView instead of analysing.
 */
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using System.Windows;
using UltDataLibs.DataAnalysis;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using ICloudRecovery.Module.Manager;
using TS.UI.Presentations;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Service.Core;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 手机数据类型选择界面
    /// </summary>
    public partial class DataSelectVM : ViewModelBase, IProgressor,
        IHandle<iTunesBackupDecryptBeginMessage>,
        IHandle<iTunesBackupDecryptEndMessage>,
        IHandle<iTunesBackupDecryptProgressMessage>,
        IHandle<iTunesBackupDecryptErrorMessage>
    {

        /// <summary>
        /// 跳出解密弹框 如果解密成功后在解密分析备份
        /// </summary>
        /// <param name="bfi"></param>
        private void ShowDecryptDialog(BackupFileInfo bfi)
        {
            // If EnsureBackupDecryptCapability rejects "InteractiveBackupDecrypt", no dialog
            // appears and the data view is shown without decryption.
            if (!EnsureBackupDecryptCapability("InteractiveBackupDecrypt"))
            {
                BeginShowDataView();
                return;
            }

            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BackupEncrypt);

            var dlg = new ICloudRecovery.Module.Dialogs.BackupDecryptDialog(bfi, true)
            {
                Owner = App.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks until the dialog closes; IsDecrypted, DecryptedFolder and
            // CorrectPassword are read from it afterward.
            dlg.ShowDialog();
            if (!dlg.IsDecrypted)
            {
                BeginShowDataView();
                return;
            }

            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BackupEncryptSuccess);
            // Analysis runs in BackupFolder mode with this object as the IProgressor and
            // dbAnalysisRatio, over every type listed in ScanDataTypeIOS13.
            DataAnalysisHelper dah = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFolder, this, dbAnalysisRatio, false);
            foreach (EnumScanType sct in ScanDataTypeIOS13)
            {
                dah.AddAnalysisType(sct);
            }
            // Both finish flags are cleared before StartAnalysis so they begin false for this run.
            AnalysisFinished = false;
            AnalysisFinished_Dll = false;
            dah.StartAnalysis(dlg.DecryptedFolder);
            FolderToAnalysis = dlg.DecryptedFolder;

            // The confirmed password is kept in m_strPwd only when BackupSolution is 2.
            if (BackupSolution == 2)
            {
                m_strPwd = dlg.CorrectPassword;
            }
        }
    }
}
