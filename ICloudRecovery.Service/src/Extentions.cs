/*
 * Extension helpers used across the service: character counting, choosing a free file path that
 * stays under 255 characters, setting a file's creation time, a ping check, applying an action to
 * a sequence, and formatting a date without zero padding. The two Combined overloads follow the
 * same steps and differ only in how the extension is supplied.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;

namespace ICloudRecovery.Service
{
	public static class Extentions
	{
		private static readonly int MAX_PATH = 255;

		/// <summary>
		/// Returns 0 for a null or empty string.
		/// </summary>
		public static int Count(this string str, char ch)
		{
			int count = 0;
			if (!string.IsNullOrEmpty(str))
			{
				string text = str;
				foreach (char c in text)
				{
					if (c == ch)
					{
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Returns directory plus name when that is shorter than MAX_PATH and no file exists there.
		/// Otherwise the whole combined path without extension is cut to maxBaseLength = 255 −
		/// extension length − 5 (246 for ".jpg") and the extension re-added. If that path is taken,
		/// or the first one only existed, "(1)" to "(99)" is tried before the extension: an
		/// existing "a.jpg" gives "a(1).jpg". If all 99 are taken, text keeps the value it had
		/// before the loop.
		/// </summary>
		public static string Combined(this string localDirectory, string tempNameWithExtend)
		{
			string text = Path.Combine(localDirectory, tempNameWithExtend);
			if (text.Length < MAX_PATH && !File.Exists(text))
			{
				return text;
			}
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(tempNameWithExtend);
			string extension = Path.GetExtension(tempNameWithExtend);
			int extensionLength = string.IsNullOrEmpty(extension) ? 0 : extension.Length;
			int maxBaseLength = MAX_PATH - extensionLength - 5;
			if (text.Length >= MAX_PATH)
			{
				text = Path.Combine(localDirectory, fileNameWithoutExtension);
				if (text.Length > maxBaseLength)
				{
					text = text.Substring(0, maxBaseLength);
				}
				if (extensionLength > 0)
				{
					text += extension;
				}
				if (!File.Exists(text))
				{
					return text;
				}
			}
			int suffix = 1;
			while (true)
			{
				string path = Path.Combine(localDirectory, fileNameWithoutExtension);
				if (path.Length > maxBaseLength)
				{
					path = path.Substring(0, maxBaseLength);
				}
				path = $"{path}({suffix:D})";
				if (extensionLength > 0)
				{
					path += extension;
				}
				if (!File.Exists(path))
				{
					text = path;
					break;
				}
				suffix++;
				if (suffix >= 100)
				{
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// Same steps as the overload above with name and extension passed separately; tempExtend
		/// is appended as given, so it has to carry its own dot.
		/// </summary>
		public static string Combined(this string localDirectory, string tempName, string tempExtend)
		{
			string text = Path.Combine(localDirectory, tempName + tempExtend);
			if (text.Length < MAX_PATH && !File.Exists(text))
			{
				return text;
			}
			int extensionLength = string.IsNullOrEmpty(tempExtend) ? 0 : tempExtend.Length;
			int maxBaseLength = MAX_PATH - extensionLength - 5;
			if (text.Length >= MAX_PATH)
			{
				text = Path.Combine(localDirectory, tempName);
				if (text.Length > maxBaseLength)
				{
					text = text.Substring(0, maxBaseLength);
				}
				if (extensionLength > 0)
				{
					text += tempExtend;
				}
				if (!File.Exists(text))
				{
					return text;
				}
			}
			int suffix = 1;
			while (true)
			{
				string path = Path.Combine(localDirectory, tempName);
				if (path.Length > maxBaseLength)
				{
					path = path.Substring(0, maxBaseLength);
				}
				path = $"{path}({suffix:D})";
				if (extensionLength > 0)
				{
					path += tempExtend;
				}
				if (!File.Exists(path))
				{
					text = path;
					break;
				}
				suffix++;
				if (suffix >= 100)
				{
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// dt is stored as the UTC creation time; failures such as a missing file are logged, not
		/// thrown.
		/// </summary>
		public static void UpdateCreateTime(this string path, DateTime dt)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(path);
				fileInfo.CreationTimeUtc = dt;
			}
			catch (Exception ex)
			{
				LogManager.GetLogger("Extentions").Error("UpdateCreateTime exception:" + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only on IPStatus.Success; any exception, such as a host that cannot be
		/// resolved, yields false.
		/// </summary>
		public static bool NetworkPing(string url)
		{
			bool result = false;
			Ping ping = new Ping();
			try
			{
				if (ping.Send(url).Status == IPStatus.Success)
				{
					result = true;
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Runs action on every item immediately, in enumeration order.
		/// </summary>
		public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action)
		{
			foreach (T item in enumerable)
			{
				action(item);
			}
		}

		/// <summary>
		/// Parts are not zero-padded, so month 3 prints as "3" rather than "03", and the compact
		/// yyyyMMddHHmmss form varies in length. A null or unlisted format uses year-month-day
		/// hour:minute:second.
		/// </summary>
		public static string GetStr(this DateTime date, string format = null)
		{
			switch (format)
			{
			case "yyyy-MM-dd":
				return $"{date.Year}-{date.Month}-{date.Day}";
			case "HH:mm:ss":
				return $"{date.Hour}:{date.Minute}:{date.Second}";
			case "yyyyMMddHHmmss":
				return $"{date.Year}{date.Month}{date.Day}{date.Hour}{date.Minute}{date.Second}";
			case "yyyy-MM-dd HH.mm.ss":
				return $"{date.Year}-{date.Month}-{date.Day} {date.Hour}.{date.Minute}.{date.Second}";
			case "yyyy-MM-dd HH-mm-ss":
				return $"{date.Year}-{date.Month}-{date.Day} {date.Hour}-{date.Minute}-{date.Second}";
			default:
				return $"{date.Year}-{date.Month}-{date.Day} {date.Hour}:{date.Minute}:{date.Second}";
			}
		}
	}
}
