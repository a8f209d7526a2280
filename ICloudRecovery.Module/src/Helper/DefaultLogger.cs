using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// The module's logger when the host registers none: writes to the module log.
    /// </summary>
    public class DefaultLogger : AppService.Component.ILog
    {
        public void Info(string message)
        {
            ICR_LogHelper.WriteLog(message);
        }

        public void Error(string message)
        {
            ICR_LogHelper.WriteLog(message);
        }

        public void Error(Exception ex)
        {
            ICR_LogHelper.WriteLog(ex?.Message, ex);
        }

        public void Error(string message, Exception ex)
        {
            ICR_LogHelper.WriteLog(message, ex);
        }
    }
}
