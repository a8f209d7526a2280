/*
 * Central service object of the recovery service. The constructor subscribes the instance to an
 * event aggregator and obtains the system context, and the static SignAppContext creates one
 * shared instance on first use. Many methods are thin accessors that hand out managers from the
 * system context and return null when it is absent. WriteLog formats values and forwards the text
 * to the system context log. Dispose releases the aggregator and the system context, after which
 * the accessors return null.
 */
using ICloudRecovery.Service.MessageHandler;
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.iTunes;
using CYSAREX.Implement;

namespace ICloudRecovery.Service
{
	public class ApplicationContext
	{
		private static readonly object _DeviceServiceLock = new object();

		/// <summary>
		/// 104857600 bytes is 100 × 1024 × 1024, that is 100 MiB.
		/// </summary>
		public const long DEVICE_RESERVED_SPACE = 104857600L;

		private IEventAggregator _EventAggregator;

		private ISystemContext _SystemContext;

		private IBackupAnalysisPool _BackupAnalysisPool;

		private static ApplicationContext _icloudAppContext = null;

		/// <summary>
		/// Gates the device, file, app, bookmark, contact, photo and media manager accessors: while
		/// it is false they return null even when a system context is present.
		/// </summary>
		private bool _iTunesContextInitialized;

		[DllImport("Kernel32.dll")]
		public static extern int FormatMessage(int flag, ref IntPtr source, int msgid, int langid, ref string buf, int size, ref IntPtr args);

		/// <summary>
		/// The instance is subscribed before the same aggregator is passed to
		/// SystemContextImpl.GetInstance.
		/// </summary>
		public ApplicationContext(string appName, IEventAggregator aggregator)
		{
			AppName = appName;
			_EventAggregator = aggregator;
			_EventAggregator.Subscribe(this);
			_SystemContext = SystemContextImpl.GetInstance(aggregator);
		}

		/// <summary>
		/// The first get builds an instance named "UltData" with its own new EventAggregator; later
		/// gets return that same instance.
		/// </summary>
		public static ApplicationContext SignAppContext
		{
			get
			{
				if (_icloudAppContext == null)
				{
					EventAggregator p = new EventAggregator();
					_icloudAppContext = new ApplicationContext("UltData", p);
				}
				return _icloudAppContext;
			}
		}

		public int SimplestToolInitializer()
		{
			return _SystemContext.SimplestToolInitializer();
		}

		public string AppName { get; private set; }

		public iTunesVersion VersionOfComponent { get; set; }

		/// <summary>
		/// Maps null to "Null" and a blank or whitespace-only string to "String.Empty", so such
		/// values stay visible in a log line; any other object gives its ToString().
		/// </summary>
		private string GetNullorEmptyString(object obj)
		{
			if (obj == null)
				return "Null";
			string val = obj.ToString();
			if (obj is string && string.IsNullOrWhiteSpace(val))
			{
				return "String.Empty";
			}
			return obj.ToString();
		}

		/// <summary>
		/// Replaces each element in place and returns the same array, so an array passed directly
		/// as args is changed for the caller. Example: {null, " ", 5} becomes {"Null",
		/// "String.Empty", "5"}. A null array is returned as null.
		/// </summary>
		private object[] FormatArgs(object[] args)
		{
			if (args != null)
			{
				int i = 0;
				while (i < args.Length)
				{
					object val = args[i];
					args[i] = GetNullorEmptyString(val);
					i++;
				}
			}
			return args;
		}

		/// <summary>
		/// Any exception from formatting or writing is swallowed, and nothing is written once the
		/// system context is null, for example after Dispose.
		/// </summary>
		public void WriteLog(string format, params object[] args)
		{
			try
			{
				string value = GetLogString(format, FormatArgs(args));
				if (_SystemContext != null)
				{
					_SystemContext.WriteLog(value);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// When the format and arguments do not match, string.Format throws and the result falls
		/// back to args.ToString(), which for an array gives its type name rather than the values.
		/// </summary>
		private string GetLogString(string format, params object[] args)
		{
			string result = string.Empty;
			try
			{
				result = string.Format(format, args);
			}
			catch (Exception)
			{
				result = args.ToString();
			}
			return result;
		}

		/// <summary>
		/// Writes the type name, then each public property as "Name=value" on its own line inside
		/// braces, e.g. "T:\n{\nA=1\nB=\n}\n". A null value prints as empty, and a property whose
		/// getter throws prints the exception message after its name.
		/// </summary>
		public void WriteLog(object obj)
		{
			Type type = obj.GetType();
			PropertyInfo[] properties = type.GetProperties();
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(type.ToString());
			stringBuilder.Append(":");
			stringBuilder.Append("\n{\n");
			foreach (PropertyInfo prop in properties)
			{
				try
				{
					stringBuilder.Append(prop.Name);
					stringBuilder.Append("=");
					object value = prop.GetValue(obj, null);
					if (value == null)
					{
						value = string.Empty;
					}
					stringBuilder.Append(value.ToString());
				}
				catch (Exception ex)
				{
					stringBuilder.Append(ex.Message);
				}
				finally
				{
					stringBuilder.Append("\n");
				}
			}
			stringBuilder.Append("}\n");
			_SystemContext.WriteLog(stringBuilder.ToString());
		}

		/// <summary>
		/// Each field is released once and then nulled, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (_EventAggregator != null)
			{
				_EventAggregator.Unsubscribe(this);
				_EventAggregator.Dispose();
				_EventAggregator = null;
			}
			if (_SystemContext != null)
			{
				_SystemContext.Dispose();
				_SystemContext = null;
			}
		}

		public IEventAggregator GetEventAggregator()
		{
			return _EventAggregator;
		}

		public ISystemContext GetSystemContext()
		{
			return _SystemContext;
		}

		public IBackupAnalysisPool GetBackupAnalysisPoolImpl()
		{
			return _BackupAnalysisPool;
		}

		public IDeviceManager GetDeviceManager()
		{
			ILog logger = LogManager.GetLogger("GetDeviceManager");
			logger.Info($"this._SystemContext:{_SystemContext}");
			logger.Info($"this._iTunesContextInitialized:{_iTunesContextInitialized}");
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetDeviceManager();
			}
			return null;
		}

		public IFileManager GetFileManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetFileManager();
			}
			return null;
		}

		public IAppManager GetAppManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetAppManager();
			}
			return null;
		}

		public IBookmarkManager GetBookmarkManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetBookmarkManager();
			}
			return null;
		}

		public IContactManager GetContactManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetContactManager();
			}
			return null;
		}

		public IPhotoManager GetPhotoManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetPhotoManager();
			}
			return null;
		}

		public IDeviceMediaManager GetDeviceMediaManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetDeviceMediaManager();
			}
			return null;
		}

		public ILocalMediaManager GetLocalMediaManager()
		{
			if (_SystemContext != null && _iTunesContextInitialized)
			{
				return _SystemContext.GetLocalMediaManager();
			}
			return null;
		}

		/// <summary>
		/// This accessor and the ones below need only the system context, not the initialization
		/// flag.
		/// </summary>
		public IPackageManager GetPackageManager()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetPackageManager();
			}
			return null;
		}

		public IMediaAnalysizer GetMediaAnalysizer()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetMediaAnalysizer();
			}
			return null;
		}

		public IMediaConverter GetMediaConverter()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetMediaConverter();
			}
			return null;
		}

		public IHeicConverter GetHeicConverter()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetHeicConverter();
			}
			return null;
		}

		public IBackupEditor GetBackupEditer()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetBackupEditor();
			}
			return null;
		}

		public IBackupEditorEx GetBackupEditerEx()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetBackupEditorEx();
			}
			return null;
		}

		public iTunesBackupDecrypter GetBackupDecrypter()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetBackupDecrypter();
			}
			return null;
		}

		public iTunesEnvManager GetEnvFitManager()
		{
			if (_SystemContext != null)
			{
				return _SystemContext.GetEnvFitManager();
			}
			return null;
		}

		/// <summary>
		/// Asks the Windows FormatMessage API for the system text of errCode, with language id 0
		/// and size 255, and returns the string the call fills into buf.
		/// </summary>
		public static string GetSysErrMsg(int errCode)
		{
			IntPtr source = IntPtr.Zero;
			string buf = null;
			FormatMessage(4864, ref source, errCode, 0, ref buf, 255, ref source);
			return buf;
		}

		/// <summary>
		/// Debug through Fatal have empty bodies, so anything passed to them is discarded; WriteLog
		/// is the path that reaches the system context log.
		/// </summary>
		public void Debug(object message)
		{
		}

		public void Info(object message)
		{
		}

		public void Warn(object message)
		{
		}

		public void Error(object message)
		{
		}

		public void Fatal(object message)
		{
		}

		public void Warn(object message, Exception ex)
		{
		}

		public void Error(object message, Exception ex)
		{
		}

		public void Fatal(object message, Exception ex)
		{
		}
	}
}
