/*
 * Keeps a SQLite table of NetworkFileInfo rows that map a DownloadID to a local file path and an
 * optional video image path. The base class supplies Db; Create opens the fixed database and
 * ensures the table exists. Reads drop rows whose file no longer exists on disk.
 */
namespace ICloudRecovery.Module.Helper;

using System.Collections.Generic;
using System.IO;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Model;

/// <summary>
/// sqlite操作
/// </summary>
class NetworkFileInfoSqliteHelper : SqliteHelperBase<NetworkFileInfoSqliteHelper>
{
    /// <summary>
    /// Sqlite文件名
    /// </summary>
    protected override void Create(string dbFile = "NetworkFileInfo", bool isAutoClose = true)
    {
        // The database is always NetworkFileInfo, whatever name is passed, and isAutoClose is
        // given as false.
        dbFile = "NetworkFileInfo";
        base.Create(dbFile, false);
        try
        {
            // Errors from table creation are swallowed, so Create still returns if InitTables
            // throws.
            this.Db.CodeFirst.InitTables(typeof(NetworkFileInfo));
        }
        catch
        {
        }
    }

    /// <summary>
    /// 增加或替换项
    /// </summary>
    /// <param name="downloadID"></param>
    /// <param name="path"></param>
    /// <param name="videoImage">短视频路径</param>
    public void AddOrReplace(string downloadID, string path, string videoImage = null)
    {
        // Null or empty IDs are ignored, so no row is stored without a key.
        if (string.IsNullOrEmpty(downloadID))
        {
            return;
        }

        // Inserts when no row has this ID and updates only when the path or video image differs; a
        // repeat call with equal values writes nothing.
        var dbModel = this.Db.Queryable<NetworkFileInfo>().First(x => x.DownloadID == downloadID);
        if (dbModel == null)
        {
            dbModel = new NetworkFileInfo();
            dbModel.DownloadID = downloadID;
            dbModel.Path = path;
            dbModel.VideoImage = videoImage;
            // The write completes before this returns, so the row is stored.
            this.Db.Insertable(dbModel).ExecuteCommand();
        }
        else if (dbModel.Path != path || dbModel.VideoImage != videoImage)
        {
            dbModel.Path = path;
            dbModel.VideoImage = videoImage;
            this.Db.Updateable(dbModel).ExecuteCommand();
        }
    }

    /// <summary>
    /// 获取缓存文件
    /// </summary>
    /// <param name="downloadID"></param>
    /// <returns></returns>
    public NetworkFileInfo GetItemByUrl(string downloadID)
    {
        if (string.IsNullOrEmpty(downloadID))
        {
            return null;
        }

        var dbModel = this.Db.Queryable<NetworkFileInfo>().First(x => x.DownloadID == downloadID);
        // A missing row returns null and a row whose file exists is returned; a row pointing at a
        // deleted file is removed and null is returned.
        if (dbModel == null || File.Exists(dbModel.Path))
        {
            return dbModel;
        }
        else
        {
            // The delete is started without awaiting it.
            this.Db.Deleteable(dbModel).ExecuteCommandAsync();
            return null;
        }

    }

    /// <summary>
    /// 读取所有信息
    /// </summary>
    /// <returns></returns>
    public List<NetworkFileInfo> ReadAll()
    {
        //读取所有
        var allItems = this.Db.Queryable<NetworkFileInfo>().ToList();
        // Rows whose file is missing are collected first, deleted in one call and then removed
        // from the list, so the result holds only rows whose file exists.
        var missItems = new List<NetworkFileInfo>();
        foreach (var item in allItems)
        {
            //缓存中有文件不存在
            if (!File.Exists(item.Path))
            {
                missItems.Add(item);
            }
        }

        //删除不存在项
        this.Db.Deleteable(missItems).ExecuteCommandAsync();
        foreach (var item in missItems)
        {
            allItems.Remove(item);
        }

        return allItems;
    }
}
