using System;
using System.Collections.Generic;
using TS.Foundation.Message.Photo;

namespace CYSAREX.Implement
{
    public partial class PhotoManagerImpl
    {
        /// <summary>
        /// Publishes the export messages through the system context.
        /// </summary>
        private readonly Action<object> m_dispatchMessage;

        public unsafe PhotoManagerImpl(Action<object> dispatchMessage, libts.service.ios.TSPhotoManager* pPhotoManager)
        {
            m_pPhotoManager = pPhotoManager;
            m_idToUUid = new Dictionary<int, string>();
            m_dispatchMessage = dispatchMessage;
        }

        /// <summary>
        /// Copies the device photos to the local paths through the native photo manager and returns its
        /// result. Without a native photo manager (no device is connected) nothing is copied and -1 is
        /// returned.
        /// </summary>
        public virtual unsafe int ExportPhotos(string deviceId, string[] localPaths, string[] devicePaths, int count)
        {
            m_dispatchMessage(new PhotoExportBeginMessage());
            int result = m_pPhotoManager == null ? -1 : libts.service.ios.Module1.export_photos(m_pPhotoManager, deviceId, localPaths, devicePaths, count);
            m_dispatchMessage(new PhotoExportFinishMessage());
            return result;
        }
    }
}
