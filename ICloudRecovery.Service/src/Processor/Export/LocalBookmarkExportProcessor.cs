using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using TS.Common;
using TS.Foundation;
using TS.Foundation.Data.Bookmark;

namespace ICloudRecovery.Service.Processor.Export
{
	public class LocalBookmarkExportProcessor : IProcessor, IProgressor
	{
		private enum WorkStep
		{
			Format,
			Export
		}

		private const double FORMAT_WEIGHT = 0.85;

		private const double EXPORT_WEIGHT = 0.1;

		private ApplicationContext _AppContext = null;

		private ProcessorType TypeOfProcessor
		{
			get;
			set;
		}

		private IProgressor Progressor
		{
			get;
			set;
		}

		private bool Interrupted
		{
			get;
			set;
		}

		private List<BookmarkInfoWrapper> Bookmarks
		{
			get;
			set;
		}

		private LocalBookmarkExportProcessor.WorkStep Step
		{
			get;
			set;
		}

		private double ValueProcessed
		{
			get;
			set;
		}

		private string ExportPath
		{
			get;
			set;
		}

		public LocalBookmarkExportProcessor(ApplicationContext objAppContext, List<BookmarkInfoWrapper> bookmarks, string localPath)
		{
			this._AppContext = objAppContext;
			this.Bookmarks = bookmarks;
			this.ExportPath = localPath;
			this.TypeOfProcessor = ProcessorType.LocalBookmarkExporter;
			this.Progressor = null;
			this.Interrupted = false;
			this.ValueProcessed = 0.0;
			this.Step = LocalBookmarkExportProcessor.WorkStep.Format;
		}

		private void Initializer()
		{
			this.Progressor = null;
			this.Interrupted = false;
			this.ValueProcessed = 0.0;
			this.Step = LocalBookmarkExportProcessor.WorkStep.Format;
		}

		public ProcessorType Type()
		{
			return this.TypeOfProcessor;
		}

		public ulong Weight()
		{
			ulong result = 0uL;
			if (this.Bookmarks != null && this.Bookmarks.Count > 0)
			{
				result = (ulong)(this.Bookmarks.Count * 1024L);
			}
			return result;
		}

		public int Process(IProgressor progressor)
		{
			int result = 0;
			this.Initializer();
			this.Progressor = progressor;
			this.OnProgressStarted(null);
			if (this.Bookmarks == null)
			{
				result = -1;
			}
			else if (this.Bookmarks.Count <= 0)
			{
				result = -2;
			}
			else if (string.IsNullOrEmpty(this.ExportPath))
			{
				result = -3;
			}
			else
			{
				if (!Directory.Exists(this.ExportPath))
				{
					try
					{
						Directory.CreateDirectory(this.ExportPath);
					}
					catch (Exception ex)
					{
						this._AppContext.WriteLog("LocalBookmarkExportProcessor : Directory Create Failed. {0}", new object[]
						{
							ex.Message
						});
					}
				}
				if (!Directory.Exists(this.ExportPath))
				{
					result = -4;
				}
				else
				{
					result = this.ExportToHtml(this.Bookmarks, this.ExportPath);
				}
			}
			if (result != 0)
			{
				this.OnProgressFailured(result, null);
			}
			this.OnProgressCompleted(null);
			LogManager.GetLogger("LocalBookmarkExportProcessor").Info(string.Format("ExportToHtml Result:{0}", result));
			return result;
		}

		public void Stop()
		{
			this.Interrupted = true;
		}

		public void OnProgressStarted(object obj)
		{
			if (this.Progressor != null)
			{
				this.Progressor.OnProgressStarted(this.TypeOfProcessor);
			}
		}

		public void OnProgressCompleted(object obj)
		{
			if (this.Progressor != null)
			{
				this.Progressor.OnProgressCompleted(this.TypeOfProcessor);
			}
		}

		public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
		{
			if (this.Progressor == null)
			{
				return;
			}
			switch (this.Step)
			{
			case LocalBookmarkExportProcessor.WorkStep.Format:
				dblProgress *= FORMAT_WEIGHT;
				if (dblProgress > FORMAT_WEIGHT)
				{
					dblProgress = FORMAT_WEIGHT;
				}
				break;
			case LocalBookmarkExportProcessor.WorkStep.Export:
				dblProgress *= EXPORT_WEIGHT;
				if (dblProgress > EXPORT_WEIGHT)
				{
					dblProgress = EXPORT_WEIGHT;
				}
				break;
			}
			this.Progressor.OnProgressUpdated(this.ValueProcessed + dblProgress, args);
		}

		public void OnProgressSucceed(object obj)
		{
		}

		public void OnProgressFailured(int iError, object obj)
		{
			if (this.Progressor != null)
			{
				this.Progressor.OnProgressFailured(iError, this.TypeOfProcessor);
			}
		}

		public bool OnProgressCancelled()
		{
			bool cancelled = this.Interrupted;
			if (!cancelled && this.Progressor != null)
			{
				cancelled = this.Progressor.OnProgressCancelled();
			}
			return cancelled;
		}

		private int ExportToHtml(List<BookmarkInfoWrapper> bookmarks, string localPath)
		{
			int result = 0;
			int count = bookmarks.Count;
			int processed = 0;
			this.Step = LocalBookmarkExportProcessor.WorkStep.Format;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<!DOCTYPE NETSCAPE-Bookmark-file-1>\r\n");
			stringBuilder.Append("<!-- This is an automatically generated file.\r\n     It will be read and overwritten.\r\n     DO NOT EDIT! -->\r\n");
			stringBuilder.Append("<META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=UTF-8\">\r\n");
			stringBuilder.Append("<TITLE>Bookmarks</TITLE>\r\n");
			stringBuilder.Append("<H1>Bookmarks</H1>\r\n");
			stringBuilder.Append("<DL><p>\r\n");
			stringBuilder.Append("    <DT><H3>书签栏</H3>\r\n");
			stringBuilder.Append("    <DL><p>\r\n");
			ulong totalSpace = this.Weight();
			ulong processedSpace = 0uL;
			foreach (BookmarkInfoWrapper current in bookmarks)
			{
				if (this.OnProgressCancelled())
				{
					break;
				}
				processed++;
				processedSpace += 1024uL;
				ProgressMsgArgs args = new ProgressMsgArgs
				{
					Total = count,
					Current = processed,
					TotalSpace = totalSpace,
					TotalProcessed = processedSpace,
					Obj = this.TypeOfProcessor
				};
				this.OnProgressUpdated((double)processed / count, args);
				if (!string.IsNullOrEmpty(current.Url) && !string.IsNullOrEmpty(current.Name))
				{
					string value = string.Format("        <DT><A HREF=\"{0}\">{1}</A>\r\n", WebUtility.HtmlEncode(current.Url), WebUtility.HtmlEncode(current.Name));
					stringBuilder.Append(value);
				}
			}
			stringBuilder.Append("    </DL><p>\r\n");
			stringBuilder.Append("</DL><p>\r\n");
			this.ValueProcessed += FORMAT_WEIGHT;
			this.Step = LocalBookmarkExportProcessor.WorkStep.Export;
			FileStream fileStream = null;
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
				fileStream = new FileStream(Path.Combine(localPath, "Bookmarks.html"), FileMode.Create, FileAccess.Write, FileShare.None);
				fileStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception ex)
			{
				result = -5;
				this._AppContext.WriteLog("Local Bookmark Export Processor : HTML Serialize Failed. {0}", new object[]
				{
					ex.Message
				});
			}
			if (fileStream != null)
			{
				fileStream.Dispose();
			}
			return result;
		}
	}
}
