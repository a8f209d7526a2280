/*
 * Declares the callbacks an implementer receives through a photo export's start, calculation,
 * progress and completion stages.
 */
using System;

namespace ICloudRecovery.Service.Process
{
    public interface IPhotoExportProcessCallback
    {
        void OnPhotoExportStarted();
        void OnPhotoExportCalculateStarted();
        /// <summary>
        /// Sizes are UInt64 throughout, so they can never be negative.
        /// </summary>
        void OnPhotoExportCalculateCompleted(int totalCount, UInt64 totalSize,string[] path);
        void OnPhotoExportProgressUpdated(int currentIndex, UInt64 currentSize, UInt64 currentTotalSize);
        void OnPhotoExportCompleted(string remoteName);
    }
}
