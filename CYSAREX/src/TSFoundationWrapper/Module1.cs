/*
 * Static handlers for events passed in through callback objects. The events cover app install and
 * uninstall status, bookmark and contact transfers, bookmark and contact import or delete results,
 * backup file filtering, photo import, export and delete, database and thumbnail downloads, and
 * profile queries. Each method takes a pointer to its callback object first, then the event data
 * as raw pointers and integers. Most handlers return without touching their arguments.
 * ShouldBackupFile answers through an out-pointer, and the two download-complete handlers pass
 * their string vector to DestroyStringVector.
 */
namespace TSFoundationWrapper
{
    using System.ComponentModel.Composition;
    using System.Runtime.CompilerServices;
    using System.Security;

    internal partial class Module1
    {
        /// <summary>
        /// The install status handlers receive the state as an untyped pointer and do not read it.
        /// </summary>
        internal static unsafe void OnAppInstallStatus(CAppInstallCallbackImpl* callback, void* pObj, void* pState)
        {
        }

        /// <summary>
        /// The Begin, Complete and Cancel handlers for bookmarks and contacts get the device id as
        /// a raw character pointer and do not read it.
        /// </summary>
        internal static unsafe void OnBookmarkBegin(CBookmarkCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnBookmarkComplete(CBookmarkCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnBookmarkCancel(CBookmarkCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnContactBegin(CContactCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnContactComplete(CContactCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnContactCancel(CContactCallbackImpl* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnInstallStatus(CYSAREX.Implement.AppInstallCallback* callback, void* pObj, void* pState)
        {
        }

        internal static unsafe void OnUninstallStatus(CYSAREX.Implement.AppUninstallCallback* callback, void* pObj, void* pState)
        {
        }

        /// <summary>
        /// dwError arrives as an unsigned code with both the Complete and Error variants, and none
        /// of these handlers inspect it.
        /// </summary>
        internal static unsafe void OnBookmarkImportComplete(CBookmarkImportCallbackImpl* callback, char* lpDeviceId, uint dwError)
        {
        }

        internal static unsafe void OnBookmarkImportError(CBookmarkImportCallbackImpl* callback, char* lpDeviceId, uint dwError)
        {
        }

        internal static unsafe void OnBookmarkDeleteComplete(CBookmarkDeleteCallbackImpl* callback, char* lpDeviceId, uint dwError)
        {
        }

        internal static unsafe void OnBookmarkDeleteError(CBookmarkDeleteCallbackImpl* callback, char* lpDeviceId, uint dwError)
        {
        }

        internal static unsafe void OnContactDeleteComplete(CYSAREX.Implement.CContactDeleteCallbackImpl* callback, char* lpDeviceId, uint dwError)
        {
        }

        /// <summary>
        /// Decides whether a file is included in a backup. It checks the device-side name and the
        /// local name against the callback and writes 1 to *shouldBackupFile if either one matches,
        /// otherwise 0.
        /// </summary>
        internal static unsafe void ShouldBackupFile(DeviceBackupCallback* callback, sbyte* deviceFileName, sbyte* localFileName, int* shouldBackupFile)
        {
            int result;
            // By De Morgan this is MatchesDeviceFile || MatchesLocalFile. Because &&
            // short-circuits, MatchesLocalFile is only called when the device name did not match.
            if (!MatchesDeviceFile(callback, deviceFileName) && !MatchesLocalFile(callback, localFileName))
            {
                // Example: device name not matched and local name not matched, so
                // *shouldBackupFile becomes 0.
                result = 0;
            }
            else
            {
                // Example: device name not matched but local name matched, so the second test
                // fails the && and *shouldBackupFile becomes 1.
                result = 1;
            }
            *shouldBackupFile = result;
        }

        /// <summary>
        /// fail_names is a wide-string vector that this handler neither reads nor releases.
        /// </summary>
        internal static unsafe void OnDeleteFailed(PhotoManagerCallback* callback, std.WStringVector* fail_names)
        {
        }

        /// <summary>
        /// *need_stop is left as the caller set it, so returning from this handler never changes
        /// the stop request.
        /// </summary>
        internal static unsafe void OnDeleteProgress(PhotoManagerCallback* callback, uint idx, char* success_name, int* need_stop)
        {
        }

        internal static unsafe void OnExportFailed(PhotoManagerCallback* callback, std.WStringVector* fail_names)
        {
        }

        /// <summary>
        /// *need_stop is not written here either, so whatever the caller stored before the call is
        /// what it reads back.
        /// </summary>
        internal static unsafe void OnCheckStop(PhotoManagerCallback* callback, int* need_stop)
        {
        }

        internal static unsafe void OnImportBegin(PhotoManagerCallback* callback, uint import_count)
        {
        }

        /// <summary>
        /// current_asset_id is a narrow-character pointer, unlike the wide device ids used by the
        /// bookmark and contact handlers.
        /// </summary>
        internal static unsafe void OnImportProgress(PhotoManagerCallback* callback, uint current_index, sbyte* current_asset_id, int* need_stop)
        {
        }

        internal static unsafe void OnImportEnd(PhotoManagerCallback* callback, uint import_succeed)
        {
        }

        internal static unsafe void OnAlbumImportBegin(PhotoManagerCallback* callback, uint import_count)
        {
        }

        internal static unsafe void OnAlbumImportProgress(PhotoManagerCallback* callback, uint current_index, sbyte* current_asset_id, int* need_stop)
        {
        }

        internal static unsafe void OnAlbumImportEnd(PhotoManagerCallback* callback, uint import_succeed)
        {
        }

        internal static unsafe void OnSyncComplete(PhotoManagerCallback* callback, int success)
        {
        }

        /// <summary>
        /// Neither *stop nor *type is written, so the download continues with the caller's own
        /// values.
        /// </summary>
        internal static unsafe void OnDatabaseDownloadProgress(PhotoManagerCallback* callback, sbyte* remote_name, ulong currnet_size, ulong current_total_size, int* stop, libts.service.ios.GetDBType* type)
        {
        }

        /// <summary>
        /// The completion handlers receive the full list of remote files as a string vector.
        /// </summary>
        internal static unsafe void OnDatabaseDownloadComplete(PhotoManagerCallback* callback, sbyte* remote_name, ulong currnet_size, ulong current_total_size, std.StringVector* remote_total_files)
        {
            // This handler is where the received vector is passed to DestroyStringVector, before
            // returning.
            DestroyStringVector(remote_total_files);
        }

        internal static unsafe void OnThumbnailDownloadProgress(PhotoManagerCallback* callback, sbyte* remote_name, ulong currnet_size, ulong current_total_size, int* stop, libts.service.ios.GetDBType* type)
        {
        }

        /// <summary>
        /// Mirrors OnDatabaseDownloadComplete for thumbnails, including the call to
        /// DestroyStringVector on the received vector.
        /// </summary>
        internal static unsafe void OnThumbnailDownloadComplete(PhotoManagerCallback* callback, sbyte* remote_name, ulong currnet_size, ulong current_total_size, std.StringVector* remote_total_files)
        {
            DestroyStringVector(remote_total_files);
        }

        internal static unsafe void OnDatabaseReady(PhotoManagerCallback* callback)
        {
        }

        /// <summary>
        /// Receives separate paths for the database file and its shm and wal companion files
        /// without using them.
        /// </summary>
        internal static unsafe void OnDatabaseFiles(PhotoManagerCallback* callback, char* sql_path, char* sql_shm_path, char* sql_wal_path)
        {
        }

        internal static unsafe void OnDatabaseError(PhotoManagerCallback* callback, uint dwError)
        {
        }

        internal static unsafe void OnPrepareBegin(PhotoManagerCallback* callback)
        {
        }

        internal static unsafe void OnPrepareEnd(PhotoManagerCallback* callback)
        {
        }

        internal static unsafe void OnAlbumCreated(PhotoManagerCallback* callback, uint id)
        {
        }

        internal static unsafe void OnRefreshBegin(PhotoManagerCallback* callback)
        {
        }

        internal static unsafe void OnRefreshError(PhotoManagerCallback* callback, uint dwError)
        {
        }

        internal static unsafe void OnDatabaseUpdated(PhotoManagerCallback* callback, char* sql_path)
        {
        }

        internal static unsafe void OnCommitBegin(PhotoManagerCallback* callback)
        {
        }

        internal static unsafe void OnCommitError(PhotoManagerCallback* callback, uint dwError)
        {
        }

        internal static unsafe void OnCommitEnd(PhotoManagerCallback* callback)
        {
        }

        internal static unsafe void OnProfileQueryBegin(ProfileQueryCallback* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnProfileQueryEnd(ProfileQueryCallback* callback, char* lpDeviceId)
        {
        }

        internal static unsafe void OnProfileQueryError(ProfileQueryCallback* callback, char* lpDeviceId, uint dwError)
        {
        }

        /// <summary>
        /// pInfo points to a _ProfileInfo record for the device, and it is not dereferenced here.
        /// </summary>
        internal static unsafe void OnProfileFound(ProfileQueryCallback* callback, char* lpDeviceId, libts.service.ios.framework._ProfileInfo* pInfo)
        {
        }
    }
}
