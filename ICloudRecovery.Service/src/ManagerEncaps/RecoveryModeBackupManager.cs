/*
 * Runs Export for a device ID and backup path on a thread-pool task and logs its result under the
 * "PRD" logger. StartBackupAllFunction returns without waiting for the task. Export builds an
 * MExporter over the drive folder and returns 0.
 */
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Exporter;
using log4net;
using System.Threading.Tasks;
using TS.Foundation.Data.Contact;
using TS.Foundation.Message.Contact;

namespace ICloudRecovery.Service.ManagerEncaps
{
    public class RecoveryModeBackupManager
    {
        private static ILog _log = LogManager.GetLogger("PRD");

        public void StartBackupAllFunction(string id, string backupPath)
        {
            var t = Task.Run(() =>
            {
                var result = Export(id, backupPath);
                _log.InfoFormat("Export Finish, result = " + result);
            });
        }

        public int Export(string ecid, string driveDir)
        {
            #region Contact

            var contactExporter = new MExporter(driveDir);

            #endregion

            return 0;
        }
    }
}
