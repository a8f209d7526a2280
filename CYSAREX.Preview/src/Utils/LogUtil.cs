using System;
using TS.Base;

namespace CYSAREX.Preview.Utils
{
	/// <summary>
	/// Static holder that forwards log calls to the host logger supplied through Init.
	/// </summary>
	public class LogUtil
	{
		private static ILogBase Instance;

		/// <summary>
		/// Until this is called, every logging method here silently does nothing.
		/// </summary>
		public static void Init(ILogBase logBase)
		{
			Instance = logBase;
		}

		public static void Error(string msg, Exception ex)
		{
			Instance?.Error(msg, ex);
		}

		public static void Info(string format)
		{
			// Passes a null argument array so the format string goes to the host logger as is.
			Instance?.Info(format, (object[])null);
		}

		public static void Info(string format, params object[] args)
		{
			Instance?.Info(format, args);
		}

		public static void Log(object msgObj,LogLevel level = default(LogLevel))
		{
			Instance?.Log(msgObj, level);
		}
	}
}
