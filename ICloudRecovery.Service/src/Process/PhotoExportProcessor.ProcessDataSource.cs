/*
 * Forwards photo export events from the event aggregator to an IPhotoExportProcessCallback: begin,
 * progress and per-file success messages call the matching callback methods. It subscribes in its
 * constructor. The finish message marks the async message complete, which releases
 * WaitForMessageCompleted in PhotoExportProcessor, and then unsubscribes, so one instance serves
 * one export.
 */
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Message;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Photo;
using TS.Foundation.Message.Photo;

namespace ICloudRecovery.Service.Process
{
	internal class PhotoExportMessage : AsyncEventMessage, IHandle<PhotoExportBeginMessage>, IHandle, IHandle<PhotoExportingMessage>, IHandle<PhotoExportFinishMessage>, IHandle<PhotoExportSuccessMessage>
	{
		private IPhotoExportProcessCallback callback;

		public PhotoExportMessage(IEventAggregator eventAggregator, IPhotoExportProcessCallback callback)
			: base(eventAggregator)
		{
			this.callback = callback;
			Subscribe();
		}

		public void Handle(PhotoExportBeginMessage message)
		{
			callback.OnPhotoExportStarted();
		}

		public void Handle(PhotoExportingMessage message)
		{
			callback.OnPhotoExportProgressUpdated(message.CurrentIndex, message.CurrentSize, message.CurrentTotalSize);
		}

		public void Handle(PhotoExportFinishMessage message)
		{
			NotifyCompleteMessage();
			Unsubscribe();
		}

		public void Handle(PhotoExportSuccessMessage message)
		{
			callback.OnPhotoExportCompleted(message.FileName);
		}
	}
}
