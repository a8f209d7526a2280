/*
 * Keeps HistoryRecord rows in the database reached through the base class's Db handle, with at
 * most one row per FolderPath as Insert enforces. Create opens the base store under the name
 * Common and makes sure the table exists before the other methods use it. Every method logs and
 * swallows database errors, returning an empty list, 0 or false instead of throwing.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ICloudRecovery.Module.Helper
{
    internal class HistoryRecordSqliteHelper : SqliteHelperBase<HistoryRecordSqliteHelper>
    {
        log4net.ILog logger = log4net.LogManager.GetLogger("HistoryRecordSqliteHelper");

        /// <summary>
        /// The dbFile argument is not passed on; the base is always created with "Common". A failed
        /// table creation is silently ignored and only surfaces later as logged errors from the
        /// other methods.
        /// </summary>
        protected override void Create(string dbFile, bool isAutoClose = true)
        {
            base.Create("Common");
            try
            {
                Db.CodeFirst.InitTables(typeof(HistoryRecord));
            }
            catch { }
        }

        /// <summary>
        /// 获取数据库记录
        /// </summary>
        /// <returns></returns>
        public List<HistoryRecord> ReadAll()
        {
            // An empty table and a failed query both yield an empty list, so callers cannot tell
            // them apart.
            try
            {
                return Db.Queryable<HistoryRecord>().ToList();
            }
            catch (Exception ex)
            {
                logger.Error("ReadAll", ex);
                return new List<HistoryRecord>();
            }
        }

        /// <summary>
        /// 插入数据库记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int Insert(HistoryRecord item)
        {
            try
            {
                // The FolderPath lookup comes first, so inserting the same folder twice returns
                // the existing row's Id instead of adding a second row. A new row returns its
                // generated identity, and 0 means failure.
                var info = Db.Queryable<HistoryRecord>().First(x => x.FolderPath == item.FolderPath);
                if (info == null)
                {                   
                    return Db.Insertable<HistoryRecord>(item).ExecuteReturnIdentity();
                }
                else
                {
                    return info.Id;
                }
             
            }
            catch (Exception ex)
            {
                logger.Error("Insert", ex);
                return 0;
            }
        }

        /// <summary>
        /// 更新数据库记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int Update(HistoryRecord item)
        {
            try
            {
                // The result is the number of rows changed; 0 covers both "no matching row" and a
                // logged failure.
                return Db.Updateable<HistoryRecord>(item).ExecuteCommand();
            }
            catch (Exception ex)
            {
                logger.Error("Insert", ex);
                return 0;
            }

        }


        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Delete(HistoryRecord item)
        {
            // Makes up to three attempts and succeeds on the first delete that affects a row. A
            // delete that runs cleanly but matches nothing is retried as well, so deleting an
            // absent record runs three commands and returns false.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (Db.Deleteable<HistoryRecord>(item).ExecuteCommand() > 0)
                        return true;
                }
                catch (Exception exc)
                {
                    logger.Error("ICR_Delete", exc);
                }
            }
            return false;
        }

    }
}
