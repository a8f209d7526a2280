// Stand-in for the host shell's logger contract (AppService.Component.ILog).
using System;

namespace AppService.Component
{
    public interface ILog
    {
        void Info(string message);

        void Error(string message);

        void Error(Exception ex);

        void Error(string message, Exception ex);
    }
}
