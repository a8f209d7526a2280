// Stand-in for the base library's logging contract (TS.Base.ILogBase / LogLevel); the host supplies the logger.
using System;

namespace TS.Base
{
    public enum LogLevel
    {
        Info,
        Error
    }

    public interface ILogBase
    {
        void Error(string msg, Exception ex);

        void Info(string format, params object[] args);

        void Log(object msgObj, LogLevel level);
    }
}
