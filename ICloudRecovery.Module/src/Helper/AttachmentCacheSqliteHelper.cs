/*
 * Stores AttachmentCache records in SQLite through the Db object inherited from SqliteHelperBase.
 * Construction ensures the table exists and ReadAll returns every row. Insert writes a list in
 * batches of 50 rows, retrying a batch after a zero row count or an exception.
 */
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Base;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace ICloudRecovery.Module.Helper
{
    internal class AttachmentCacheSqliteHelper : SqliteHelperBase
    {
        ILog logger = LogManager.GetLogger("AttachmentCacheSqliteHelper");
        /// <summary>
        /// 创建SqliteHelper实例
        /// </summary>
        /// <param name="dbFile">数据库文件</param>
        public AttachmentCacheSqliteHelper(string dbFile) : base(dbFile)
        {

        }

        /// <summary>
        /// Passes true for isAutoClose whatever the caller supplied, and swallows table-creation
        /// errors so construction does not fail if InitTables throws.
        /// </summary>
        protected override void Create(string dbFile, bool isAutoClose = true)
        {
            base.Create(dbFile, true);
            try
            {
                Db.CodeFirst.InitTables(typeof(AttachmentCache));
            }
            catch
            {
            }
        }
        public List<AttachmentCache> ReadAll()
        {
            return Db.Queryable<AttachmentCache>().ToList();
        }
        public void Insert(List<AttachmentCache> items)
        {
            var group = 50;
            // The batch count is rounded up: 120 items give 120 / 50 = 2 with remainder 20, so
            // three batches of 50, 50 and 20. An empty list gives zero batches and writes nothing.
            var num = items.Count / group;
            if (items.Count % group > 0)
                num++;
            for (int i = 0; i < num; i++)
            {
                var itmpList = items.Skip(i * group).Take(group).ToList();
                // Each batch gets up to five attempts with a one-second pause after each miss;
                // after the fifth miss the batch is left unwritten and the loop moves on without
                // raising an error.
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        if (Db.Insertable(itmpList).ExecuteCommand() > 0)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("ICR_Delete", ex);                        
                        Thread.Sleep(1000);
                    }
                }
            }

        }
    }

}
