/*
 * Exported as IPhotoManager, this partial class holds a native photo manager pointer, a native
 * sync-callback pointer and an id-to-UUID map. Dispose(true) runs free, which deletes the callback
 * through libts.service.ios.Module1.delete and then clears the pointer, so disposing twice frees
 * it only once. Every album, import and database method here returns 0 whatever its arguments, and
 * none of them touch the native pointers or the map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data.Photo;
using TS.Foundation.Data.DecreaseSqlite;
using libts.service.ios;
using System.ComponentModel.Composition;
using TS.Foundation.Data;
namespace CYSAREX.Implement
{
    [Export(typeof (IPhotoManager))]
    public partial class PhotoManagerImpl : IPhotoManager,IDisposable
    {
        private unsafe TSPhotoManager* m_pPhotoManager;
        private unsafe TSPhotoSyncCallback* m_pPhotoSyncCallback;
        /// <summary>
        /// Maps an integer id to a UUID string. Because the field is readonly, only a constructor
        /// or field initializer can set the reference, although the dictionary's contents can still
        /// change.
        /// </summary>
        private readonly Dictionary<int, string> m_idToUUid;
        private unsafe void free()
        {
            if (m_pPhotoSyncCallback != null)
            {
                libts.service.ios.Module1.delete(m_pPhotoSyncCallback, 8);
                // Resetting to null makes a repeated free or Dispose skip the delete, so the same
                // callback is never released twice.
                m_pPhotoSyncCallback = (TSPhotoSyncCallback*)(IntPtr)0;
            }
        }
        public virtual uint AddPhotosToAlbumByApp(string deviceID,string albumsId,string[] photo_uuid,uint photo_count)
        {
            uint result;
            uint ret = 0;
            result = ret;
            return result;
        }
        public virtual uint RemovePhotosFormAlbumByApp(string deviceID,string albumsId,string[] photo_uuid,uint photo_count)
        {
            uint result;
            uint ret = 0;
            result = ret;
            return result;
        }
        public virtual uint CreateAlbumByApp(string deviceID,string AlbumNmae)
        {
            uint result;
            uint ret = 0;
            result = ret;
            return result;
        }
        public virtual uint ImportLivePhotosByApp(string deviceID,string[] photo_path,uint photo_count,string albumuuid)
        {
            uint ret = 0;
            return ret;
        }
        public virtual long DecreaseRecoverySqlite(string deviceId,string restore_path)
        {
            long result;
            long ret = 0;
            result = ret;
            return result;
        }
        public virtual long SetCancelFlag(int iPid)
        {
            long result = 0;
            return result;
        }
        public virtual long DecreaseGetSqlite(string deviceId,string sqlPath,enumDecreaseType dbType)
        {
            long result = 0;
            return result;
        }
        public virtual long DecreasePhotoSqlite(string deviceId,string sqlPath,enumDecreaseType dbType)
        {
            long result = 0;
            return result;
        }
        public virtual long DecreasePutSqlite(string deviceId,string sqlPath,string sqlShmPath,string sqlWalPath,int iType,enumDecreaseType dbType)
        {
            long result = 0;
            return result;
        }
        /// <summary>
        /// Only the disposing path calls free, and with false the native callback is left alone.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
