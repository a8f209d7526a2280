/*
 * Exposes one shared command that logs a URL and downloads it through the
 * InsFileRecordSqliteHelper singleton. The command is enabled only while that URL's record is
 * neither downloading nor downloaded.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using AppService.Component;
using TS.MvvmLight.Command;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Commands
{
    public class DownloadCommand
    {
        public static RelayCommand<string> DownloadInsFileCmd { get; } = new RelayCommand<string>(
            url => ExecuteDownloadInsFile(url),
            url => CanExecuteDownloadInsFile(url),
            false);

        private static void ExecuteDownloadInsFile(string url)
        {
            Components.Logger.Info($"DownloadInsFile:" + url);
            ICloudRecovery.Module.Base.SqliteHelperBase<ICloudRecovery.Module.Helper.InsFileRecordSqliteHelper>.Instance.Download(url);
        }

        private static bool CanExecuteDownloadInsFile(string url)
        {
            var inf = ICloudRecovery.Module.Base.SqliteHelperBase<ICloudRecovery.Module.Helper.InsFileRecordSqliteHelper>.Instance.FirstOrDefault(url)?.Status;
            // A URL with no record yields a null status, which matches neither pattern, so the
            // command is enabled; every status other than these two also enables it.
            if (inf is ICloudRecovery.Module.Enum.DownloadFileStatus.DownloadSuccess || inf is ICloudRecovery.Module.Enum.DownloadFileStatus.Downloading)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
