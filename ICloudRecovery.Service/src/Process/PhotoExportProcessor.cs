/*
 * Exports the photos of a device's albums to a local folder, one subfolder per album.
 * ProcessDataSource counts the photos and caps the count by a trial allowance kept in
 * Trail.config. It then builds parallel source and destination path lists, reports the totals to
 * the callback, and runs the photo manager's export while a PhotoExportMessage forwards its
 * progress events. SetCallback has to be called before Process, since the callback is used without
 * a null check.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Photo;
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Process
{
	public class PhotoExportProcessor : AbstractDeviceDataSourceProcessor
	{
		private string deviceId;

		private string path;

		private IPhotoManager photoManager;

		private IEventAggregator eventAggregator;

		private IPhotoExportProcessCallback callback;

		private ApplicationContext _application;

		public bool IsStop { get; private set; }

		public PhotoExportProcessor(ApplicationContext application, string deviceId, string path)
			: base(application)
		{
			_application = application;
			this.deviceId = deviceId;
			this.path = path;
			photoManager = application.GetSystemContext().GetPhotoManager();
			eventAggregator = application.GetEventAggregator();
		}

		public PhotoExportProcessor SetCallback(IPhotoExportProcessCallback callback)
		{
			this.callback = callback;
			return this;
		}

		/// <summary>
		/// Every item of dataSource is cast to PhotoAlbum. list holds destination paths and list2
		/// the matching device source paths at the same index; num is the photo count, num2 the
		/// number allowed, num3 the summed ImageSize.
		/// </summary>
		protected override int ProcessDataSource(IDataSource dataSource)
		{
			int result = 0;
			int num = 0;
			int num2 = 0;
			ulong num3 = 0uL;
			List<string> list = new List<string>();
			List<string> list2 = new List<string>();
			callback.OnPhotoExportCalculateStarted();
			int num4 = 0;
			for (int i = 0; i < dataSource.GetItemCount(); i++)
			{
				PhotoAlbum photoAlbum = (PhotoAlbum)dataSource.GetItem(i);
				if (photoAlbum.Photos != null)
				{
					num4 += photoAlbum.Photos.Count;
				}
			}
			num = num4;
			if (num != 0)
			{
				num2 = num;
				// Without Trail.config no cap applies and num2 stays equal to num.
				if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Trail.config")))
				{
					_application.WriteLog("{0} Failed to Find the \"Trail.config\" File", GetType());
				}
				else
				{
					AppConfigHelper appConfigHelper = new AppConfigHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Trail.config"));
					int num5 = 0;
					try
					{
						num5 = int.Parse(appConfigHelper.ReadConfig("ExportPhotosRemaindFiles"));
					}
					catch (Exception)
					{
						_application.WriteLog("{0} Failed to parse the trail reminded files", GetType());
					}
					// A remaining count of -1 means no cap. Otherwise num2 becomes the smaller of
					// the photo count and the allowance, and the allowance minus num2 is written
					// back: 50 photos with 20 left gives num2 = 20 and writes 0. If parsing
					// failed, num5 is 0, so num2 is 0 and the export call below is skipped.
					if (num5 != -1)
					{
						num2 = ((num2 > num5) ? num5 : num2);
						try
						{
							AppConfigHelper obj = appConfigHelper;
							KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("ExportPhotosRemaindFiles", (num5 - num2).ToString());
							obj.WriteConfig(kvp);
						}
						catch (Exception ex2)
						{
							_application.WriteLog("{0}: Failed to rewrited the trail reminded files, \r\n {1}", GetType(), ex2.Message);
						}
						_application.WriteLog("{0} has rewrited the trail reminded files", GetType());
					}
				}
				int num6 = 0;
				for (int j = 0; j < dataSource.GetItemCount(); j++)
				{
					PhotoAlbum photoAlbum2 = (PhotoAlbum)dataSource.GetItem(j);
					if (photoAlbum2.Photos == null)
					{
						continue;
					}
					// The album name, with characters invalid in file names joined by "_", names
					// the subfolder, so "A/B" becomes "A_B".
					string text = Path.Combine(path, string.Join("_", photoAlbum2.AlbumName.Split(Path.GetInvalidFileNameChars())));
					if (!Directory.Exists(text))
					{
						// Characters invalid in a file name are replaced in the album name first.
						// The characters invalid in a path are then replaced, only when the
						// directory does not exist yet.
						string invalidPathChars = new string(Path.GetInvalidPathChars());
						int num7 = 0;
						while (num7 < invalidPathChars.Length)
						{
							char c = invalidPathChars[num7];
							text = text.Replace(c.ToString(), "_");
							num7++;
						}
						Directory.CreateDirectory(text);
					}
					for (int k = 0; k < photoAlbum2.Photos.Count; k++)
					{
						PhotoInfo photoInfo = photoAlbum2.Photos[k];
						// Photos with Adjustments export AdjustPath unless flagged as slow motion,
						// burst or photo stream; all others export Path.
						if (photoInfo.Adjustments > 0 && (photoInfo.UniformType & MediaType.SlowMotion) == 0 && (photoInfo.UniformType & MediaType.PhotoBurst) == 0 && (photoInfo.UniformType & MediaType.PhotoStream) == 0)
						{
							list2.Add(photoInfo.AdjustPath);
							list.Add(Path.Combine(text, Path.GetFileName(photoInfo.AdjustPath)));
						}
						else
						{
							list2.Add(photoInfo.Path);
							list.Add(Path.Combine(text, Path.GetFileName(photoInfo.Path)));
						}
						// A live photo also exports its video: the extension of Path is replaced
						// by MOV, so "IMG_1.HEIC" adds "IMG_1.MOV". num6 still counts it as one
						// photo, and only ImageSize is added to num3.
						if ((photoInfo.UniformType & MediaType.LivePhoto) != 0)
						{
							int num8 = photoInfo.Path.LastIndexOf(".");
							string text2 = photoInfo.Path.Substring(0, num8);
							string text3 = $"{text2}.{"MOV"}";
							list2.Add(text3);
							list.Add(Path.Combine(text, Path.GetFileName(text3)));
						}
						num6++;
						num3 += photoInfo.ImageSize;
						if (num6 == num2)
						{
							break;
						}
					}
					if (num6 == num2)
					{
						break;
					}
				}
			}
			// The reported count is list.Count, which includes the MOV entries, so it can exceed
			// num2.
			callback.OnPhotoExportCalculateCompleted(list.Count(), num3, list.ToArray());
			// IsStop is checked only here; StopExportPhotos called later does not interrupt the
			// ExportPhotos call made below.
			if (num2 > 0 && !IsStop)
			{
				// The message object subscribes in its constructor, before ExportPhotos is called,
				// and WaitForMessageCompleted blocks until the finish message arrives. The method
				// returns ExportPhotos' result, or 0 when nothing is exported.
				PhotoExportMessage photoExportMessage = new PhotoExportMessage(eventAggregator, callback);
				result = photoManager.ExportPhotos(deviceId, list.ToArray(), list2.ToArray(), list.Count());
				photoExportMessage.WaitForMessageCompleted();
			}
			return result;
		}

		public void StopExportPhotos()
		{
			IsStop = true;
		}
	}
}
