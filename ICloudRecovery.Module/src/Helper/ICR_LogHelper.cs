using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// The module's log: messages and errors go to a file in the module's log folder.
    /// </summary>
    public static class ICR_LogHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger("ICloudRecovery.Module");

        /// <summary>
        /// Configures log4net from the given config file (its appenders can use %property{LogDir});
        /// without a config file, a rolling log file is written in the log folder.
        /// </summary>
        public static void SetConfig(FileInfo configFile, string logDirectory)
        {
            GlobalContext.Properties["LogDir"] = logDirectory;
            if (configFile != null && configFile.Exists)
            {
                XmlConfigurator.Configure(configFile);
                return;
            }

            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = Path.Combine(logDirectory, "ICloudRecovery.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }

        public static void WriteLog(Exception ex)
        {
            _logger.Error(ex?.Message, ex);
        }

        public static void WriteLog(string message, Exception ex = null)
        {
            if (ex == null)
            {
                _logger.Info(message);
            }
            else
            {
                _logger.Error(message, ex);
            }
        }
    }
}
