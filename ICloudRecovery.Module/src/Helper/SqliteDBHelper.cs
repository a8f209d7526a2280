/*
 * Stores and reads recovered chat messages in one SQLite file through ServiceStack OrmLite, with
 * one table for each of seven message model types. InitDb closes any earlier connection, opens the
 * file, creates the tables and sets the shared _conn field. Every other member works through
 * _conn, so InitDb must succeed first, and after DeleteDatabase _conn is null until InitDb runs
 * again. Most public members pick their table from the Name of the Type argument through a switch,
 * and most queries filter rows by MsgKey. Read paths turn each row's JSON DataStruct text into a
 * StructWechatMessage in Data. Synchronized methods lock on the single instance, so they run one
 * at a time.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Sqlite;
using ServiceStack.OrmLite.Sqlite.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using TS.Common.Helper;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// sqlite 数据库操作类
    /// </summary>
    public class SqliteDBHelper
    {
        /// <summary>
        /// Lock object used only by the Instance getter; the Synchronized methods lock on the
        /// instance itself, not on this object.
        /// </summary>
        private static readonly object objLock = new object();
        private static SqliteDBHelper _instance;
        public static SqliteDBHelper Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test inside the lock stops two threads that both saw null from
                // building two instances.
                if (_instance == null)
                {
                    lock (objLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new SqliteDBHelper();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// 数据库连接字符串 
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// 数据库连接对象
        /// </summary>
        private IDbConnection _conn;

        /// <summary>
        /// 数据库初始化  
        /// </summary>
        /// <param name="dbFile">数据库文件名（相对路径时存放在保存路径的DataBases目录下）或绝对路径</param>
        /// <returns>成功返回0，失败返回1</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int InitDb(string dbFile = null)
        {
            // Any exception below is logged and turned into the return value 1; callers must check
            // it, because _conn may be left null.
            try
            {
                // Drops the previous connection first so that one helper never holds two open
                // database files; because this clears _conn, the setup block further down runs on
                // every call.
                this.Close();
                // When dbFile is null, _file stays empty, so the data source in the connection
                // string is an empty path.
                var _file = string.Empty;
                if (dbFile != null)
                {
                    // A rooted path such as C:\data\chat.db is used as it is; only relative names
                    // are placed under the save folder.
                    if (Path.IsPathRooted(dbFile))          //是否绝对路径
                    {
                        _file = dbFile;
                    }
                    else
                    {
                        // Example: dbFile "chat.db" with an empty FinalBackupPath gives
                        // GetUltdataSavePath() + "\DataBases\chat.db"; when FinalBackupPath is
                        // set, it is used as the base instead.
                        _file = Path.Combine(string.IsNullOrEmpty(DataSelectVM.Instance.FinalBackupPath) ? ICR_DiskSpaceHelper.GetUltdataSavePath() : DataSelectVM.Instance.FinalBackupPath, "DataBases\\" + dbFile);      //转成绝对路径
                    }
                }
                //数据库连接字符串 
                this._connectionString = $"Data Source={_file};Version = 3; Pooling = False; Max Pool Size = 100";
                //创建数据库文件 
                string path = Path.GetDirectoryName(_file);
                // The DataBases folder may not exist yet on a first run, and SQLite cannot create
                // a file in a missing folder.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // CreateFile writes a new empty database file at _file for a relative name, a
                // scan's working database, or when none exists; a rooted path to an existing
                // database is opened as it is. The connection and the tables are then set up on
                // that file.
                if (this._conn == null || !File.Exists(_file))
                {
                    // Path.IsPathRooted(null) is false, so a null dbFile also takes the CreateFile
                    // branch; CreateFile replaces any existing file at that path with an empty
                    // one, so a relative name always starts with no rows.
                    if (!Path.IsPathRooted(dbFile) || !File.Exists(_file))
                    {
                        SQLiteConnection.CreateFile(_file);
                    }
                    // The connection must be open before the CreateTable calls, since each of them
                    // works through _conn.
                    InitConFactory();
                    // The table list has to match the type names handled by the switch statements
                    // below; a model that has no table here makes every query on that type fail or
                    // count zero.
                    CreateTable<WeChatMessageModel>();
                    CreateTable<LineMessageModel>();
                    CreateTable<WhatsAppMessageModel>();
                    CreateTable<ViberMessageModel>();
                    CreateTable<InstagramMessageModel>();
                    CreateTable<KakaoTalkMessageModel>();
                    CreateTable<KikMessageModel>();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace; the caller sees just the return
                // value 1.
                ICR_LogHelper.WriteLog("InitDb exception：" + ex.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>  
        /// 释放数据库占用
        /// </summary>  
        private void Close()
        {
            // Close and Dispose are each guarded on their own, so an error in Close still lets
            // Dispose run, and neither error escapes.
            try { this._conn?.Close(); } catch { }
            try { this._conn?.Dispose(); } catch { }
            // Setting null marks the helper as having no connection.
            this._conn = null;
        }

        private void InitConFactory()
        {
            // Builds a SQLite dialect for OrmLite, registers converters on it and opens _conn with
            // it.
            var dbFactory = new SqliteOrmLiteDialectProvider();
            // OrmLiteConfig.DialectProvider is process-wide, so setting it here affects every
            // OrmLite call in the program, not only this helper.
            OrmLiteConfig.DialectProvider = dbFactory;
            // The converters are registered before the connection is created, so every read and
            // write on _conn maps bool, DateTime and string columns through them.
            dbFactory.RegisterConverter<bool>(new SqliteBoolConverter { DialectProvider = dbFactory });
            dbFactory.RegisterConverter<DateTime>(new ServiceStack.OrmLite.Converters.DateTimeConverter { DialectProvider = dbFactory });
            dbFactory.RegisterConverter<string>(new SqliteStringConverterEx { DialectProvider = dbFactory });
            // The connection string turns pooling off, so closing this connection releases the
            // file instead of keeping it open in a pool.
            _conn = dbFactory.CreateConnection(_connectionString, null);
            // Opened once here and kept open; later methods use _conn without opening it again.
            _conn.Open();
        }

        /// <summary>
        /// 根据类名创建表
        /// </summary>
        private void CreateTable<T>() where T : class
        {
            try
            {
                // CreateTableIfNotExists leaves an existing table and its rows unchanged, so
                // calling InitDb on an existing rooted database keeps its data.
                _conn.CreateTableIfNotExists<T>();
            }
            catch (Exception)
            {
                // Failures are swallowed; a table that could not be created shows up later only as
                // failing or empty queries.
                ;
            }
        }

        #region Query 

        /// <summary>
        /// 根据chatId获取消息总数
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetMessageCountByChatId(string chatId,Type t) 
        {
            // The table name is the bare type name, e.g. typeof(LineMessageModel) queries the
            // table LineMessageModel; unlike the switch-based methods, any type name is accepted
            // here.
            string dbName = t.Name;
            try
            {
                IDbCommand cmd = _conn.CreateCommand();
                // Counts every row of the chat, notify messages included; the chat id is passed as
                // a parameter, not pasted into the SQL.
                cmd.CommandText = string.Format("Select count(*) from {0} where MsgKey=@MsgKey", dbName);
                IDbDataParameter para1 = cmd.CreateParameter();
                para1.DbType = DbType.String;
                para1.ParameterName = "@MsgKey";
                para1.Value = chatId;
                cmd.Parameters.Add(para1);
                // SQLite returns count(*) as a 64-bit integer, so it is converted to int here.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception)
            {
                // Any failure, such as a missing table or a null _conn, is reported as a count of
                // 0, which looks the same as an empty chat.
                return 0;
            }
        }
        /// <summary>
        /// 不包括通知类型统计消息数量
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetMessageCountIgnorNotify(string chatId, Type t)
        {
            string dbName = t.Name;
            // Same seven type names as the tables created in InitDb; each case builds a typed
            // OrmLite query for its own table, and there is no try/catch, so database errors reach
            // the caller.
            switch (dbName)
            {
                case "WeChatMessageModel":
                    {
                        // The lambda becomes SQL: MsgKey equal to chatId and MessageType not equal
                        // to Notify.
                        var predicate = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        // Count returns a long; the cast to int assumes fewer than about 2.1
                        // billion matching rows.
                        return (int)_conn.Count(predicate);
                    }
                case "WhatsAppMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                case "KakaoTalkMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                case "LineMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                case "KikMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                case "ViberMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                case "InstagramMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify);
                        return (int)_conn.Count(predicate);
                    }
                // A type outside the seven known names counts as 0 rather than throwing.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 选中的消息数量
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetSelectedMessageCount(string para, Type t)
        {
            string dbName = t.Name;
            // Same table choice as GetMessageCountIgnorNotify, with one more condition, so the
            // result never exceeds that method's count for the same chat.
            switch (dbName)
            {
                case "WeChatMessageModel":
                    {
                        // Counts only rows whose IsSelected flag is true, leaving notify messages
                        // out, as the UpdateMessage and UpdateChat methods set that flag.
                        var predicate = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "WhatsAppMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "KakaoTalkMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "LineMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "KikMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "ViberMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                case "InstagramMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                       .Where(p => p.MsgKey.Equals(para) && p.MessageType != MsgType.Notify && p.IsSelected == true);
                        return (int)_conn.Count(predicate);
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 根据chatId获取信息uniqueIds    去除通知类型的
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<int> GetMsgIdsIgnorNotifyByChatId(string chatId, Type t) 
        {
            // Exceptions are caught and logged with the full stack trace, and the method then
            // returns an empty list, so callers cannot tell a failure from a chat with no
            // messages.
            try
            {
                string dbName = t.Name;
                switch(dbName)
                {
                    case "WeChatMessageModel":
                        {
                            // Selects only the UniqId column of the matching rows, so SqlList<int>
                            // reads one integer per row.
                            var select = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            // The ids come back in whatever order SQLite returns them; no ORDER BY
                            // is added.
                            return _conn.SqlList<int>(select);
                        }
                    case "WhatsAppMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    case "KakaoTalkMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    case "LineMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    case "KikMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    case "ViberMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    case "InstagramMessageModel":
                        {
                            var select = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                           .Where(p => p.MsgKey.Equals(chatId) && p.MessageType != MsgType.Notify)
                           .Select(x => x.UniqId);
                            return _conn.SqlList<int>(select);
                        }
                    default:
                        return new List<int>();
                }
            }
            catch (Exception e)
            {
                // After logging, control falls through to the empty list returned below.
                ICR_LogHelper.WriteLog("GetMsgIdsIgnorNotifyByChatId ex："+ e.ToString());
            }

            return new List<int>();

        }

        /// <summary>
        /// Loads every message of one chat, notify messages included, and fills each item's Data
        /// from its DataStruct JSON; an unknown type name returns null, and database or JSON errors
        /// are not caught.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<MsgModel> GetList(string para, Type t)
        {
            string dbName = t.Name;
            // Stays null when no case matches, which is what GetListByCommandTextByPage tests for.
            List<MsgModel> listMsg = null;
            switch (dbName) 
            {
                case "WeChatMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para));
                        // Each row type is cast to MsgModel so that all seven tables can return
                        // the same list type.
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        // Items are deserialized in parallel; each iteration writes only its own
                        // item's Data, so the iterations do not touch shared state.
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            // Every table's DataStruct is read as StructWechatMessage, whatever
                            // the chat app; a null DataStruct makes JsonConvert throw.
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "WhatsAppMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "KakaoTalkMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "LineMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "KikMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "ViberMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
                case "InstagramMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para));
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        Parallel.ForEach(listMsg, (item) =>
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        });
                        break;
                    }
            }
            // Null for an unknown type, otherwise a list, which may be empty.
            return listMsg;
        }
        /// <summary>
        /// One page of a chat's messages: Skip and Take become OFFSET and LIMIT in the SQL, e.g.
        /// offset 40 and pagesize 20 return the 41st to 60th matching rows; no sort order is given,
        /// so rows come in the order SQLite returns them.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<MsgModel> GeExatList(string para,int offset, int pagesize, Type t)
        {
            string dbName = t.Name;
            List<MsgModel> listMsg = null;
            switch (dbName)
            {
                case "WeChatMessageModel":
                    {
                        // Unlike GetListByCommandTextByPage, the paging happens in the database,
                        // so only the page's rows are loaded.
                        var predicate = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        // Sequential loop rather than Parallel.ForEach, since a page holds at most
                        // pagesize items.
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "WhatsAppMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "KakaoTalkMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "LineMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "KikMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "ViberMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
                case "InstagramMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para)).Skip(offset).Take(pagesize);
                        listMsg = _conn.Select(predicate).Cast<MsgModel>().ToList();
                        foreach (var item in listMsg)
                        {
                            item.Data = JsonConvert.DeserializeObject<StructWechatMessage>(item.DataStruct);
                        }
                        break;
                    }
            }
            // Null for an unknown type, as in GetList.
            return listMsg;
        }

        /// <summary>
        /// 根据chatId获取消息总数
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetChatMessageCountByChatId(string para, Type t) 
        {
            string dbName = t.Name;
            // Counts all rows of the chat, notify messages included, the same figure as
            // GetMessageCountByChatId but built through OrmLite and with errors passed on instead
            // of turned into 0.
            switch (dbName)
            {
                case "WeChatMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para));
                        // The long from Count is cast to int.
                        return (int)_conn.Count(predicate);
                    }
                case "WhatsAppMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                case "KakaoTalkMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                case "LineMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                case "KikMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                case "ViberMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)
                                           .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                case "InstagramMessageModel":
                    {
                        var predicate = OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)
                                       .Where(p => p.MsgKey.Equals(para));
                        return (int)_conn.Count(predicate);
                    }
                default:
                    // An unknown type name gives 0.
                    return 0;
            }
        }
        #endregion Query 


        #region Insert


        /// <summary>
        /// 添加消息
        /// </summary>
        /// <param name="objs"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InsertAll<T>(IEnumerable<T> objs) where T : class
        {
            try
            {
                // Failures are logged and swallowed, so the caller cannot tell whether any row was
                // written.
                _conn.InsertAll(objs);
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog("锁住异常消息：" + e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InsertMsg<T>(T msg) where T : class
        {
            try
            {
                // The second argument asks OrmLite not to read back the new row's identity; the
                // call returns nothing either way.
                _conn.Insert(msg, false);
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog("锁住异常消息：" + e.Message);
            }
        }

        #endregion Insert

        #region Delete        

        /// <summary>
        /// 清空指定类型对应表中的全部数据
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearAllData<T>() where T : class
        {
            // Removes every row of T's table and keeps the table itself; exceptions are not caught
            // here.
            _conn.DeleteAll<T>();
            // VACUUM rebuilds the database file so that the space freed by the delete is given
            // back to the disk; it can take a while on a large file.
            _conn.ExecuteSql("VACUUM;"); //释放多余空间
        }

        /// <summary>
        /// 关闭连接并删除数据库文件
        /// </summary>
        /// <param name="dbFile"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteDatabase(string dbFile) 
        {
            try
            {
                // Closes only a connection that is still open; a null or already closed connection
                // is left as it is.
                if (this._conn != null && this._conn.State != System.Data.ConnectionState.Closed)
                {
                    ICR_LogHelper.WriteLog("DeleteDatabase Close");
                    _conn?.Close();
                    _conn?.Dispose();
                    this._conn = null;
                }
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog("DeleteDatabase exception：" + e.Message);
            }
            // The file work runs on a background task, so the method returns before the file is
            // gone and callers cannot wait for or see its outcome.
            Task.Run(() => 
            {
                // The path is built from GetUltdataSavePath alone, whereas InitDb's relative case
                // uses FinalBackupPath when that is set.
                var _file = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "DataBases\\" + dbFile);
                if (File.Exists(_file))
                {
                    try
                    {
                        // Renaming to name + "--" first frees the original file name right away,
                        // so a new database can be created at that path while the renamed file is
                        // being deleted.
                        var fl2 = _file + "--";
                        File.Move(_file, fl2);
                        // Deletes the renamed file; a failed move or delete is only logged.
                        DiskHelper.DeleteFile(fl2);
                    }
                    catch (Exception e)
                    {
                        ICR_LogHelper.WriteLog("DeleteDatabase exception：" + e.Message);
                    }
                }
            });
        }

        #endregion Delete        


        #region Update

        /// <summary>
        /// Writes each object back to its table and returns what OrmLite's UpdateAll returns; any
        /// failure is logged and reported as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int UpdateAll<T>(IEnumerable<T> objs) where T : class
        {
            try
            {
                return _conn.UpdateAll(objs);
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog("更新消息失败：" + e.Message);
                return 0;
            }

        }
        /// <summary>
        /// A null object is ignored; database errors are not caught and reach the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update<T>(T info) where T : class
        {
            if (info == null)
            {
                return;
            }
            _conn.Update(info);
        }

        /// <summary>
        /// Sets the IsSelected column of the single row whose Id equals msgId, e.g. value 1 selects
        /// it and 0 clears it, inside a transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateMessage(int msgId, Type t, int value)
        {
            string dbName = t.Name;
            // The transaction is committed only after the update runs; on any exception it is
            // rolled back and the error is dropped, so the caller gets no sign of failure.
            using (var trans = _conn.BeginTransaction())
            {
                try
                {
                    IDbCommand cmd = _conn.CreateCommand();
                    // The table name comes from t.Name, and the values go in as parameters.
                    cmd.CommandText = string.Format("Update {0} set IsSelected=@IsSelected where Id =@Id", dbName);
                    cmd.Prepare();
                    cmd.Transaction = trans;
                    IDbDataParameter param1 = cmd.CreateParameter();
                    param1.DbType = DbType.Int32;
                    param1.ParameterName = "@IsSelected";
                    param1.Value = value;
                    cmd.Parameters.Add(param1);
                    IDbDataParameter param2 = cmd.CreateParameter();
                    param2.DbType = DbType.Int32;
                    param2.ParameterName = "@Id";
                    param2.Value = msgId;
                    cmd.Parameters.Add(param2);
                    cmd.ExecNonQuery();
                    // Commit makes the change permanent; without it, disposing the transaction at
                    // the end of the using block would undo the update.
                    trans.Commit();
                }
                catch (Exception)
                {
                    // Rollback leaves the row as it was before the call.
                    trans.Rollback();
                }
            }
        }

        /// <summary>
        /// Sets IsSelected to value for every message of all the chats in chatIds with one UPDATE
        /// statement inside a transaction; any failure is rolled back silently.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateChats(List<string> chatIds,Type t, int value)
        {
            string dbName = t.Name;
            using (var trans = _conn.BeginTransaction())
            {
                try
                {
                    IDbCommand cmd = _conn.CreateCommand();
                    List<IDbDataParameter> paras = new List<IDbDataParameter>();
                    // The index gives each chat id its own parameter name, so the ids never become
                    // part of the SQL text.
                    int i = 0;
                    foreach (var item in chatIds)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        param.DbType = DbType.String;
                        // Example: chatIds ["a","b"] gives the parameters @MsgKey0 = "a" and
                        // @MsgKey1 = "b".
                        param.ParameterName = "@MsgKey"+i;
                        param.Value = item;
                        i++;
                        paras.Add(param);
                    }
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("Update {0} set IsSelected=@IsSelected where MsgKey in (", dbName));
                    foreach (IDbDataParameter param in paras)
                    {
                        sb.Append(param.ParameterName + ",");
                    }
                    // Drops the trailing comma from the name list, so for the example the
                    // statement ends "MsgKey in (@MsgKey0,@MsgKey1)".
                    sb = sb.Remove(sb.Length - 1, 1);
                    sb.Append(")");
                    cmd.CommandText = sb.ToString();
                    // Prepare runs before any parameter is added; the values are attached below,
                    // before execution.
                    cmd.Prepare();
                    cmd.Transaction = trans;
                    IDbDataParameter param1 = cmd.CreateParameter();
                    param1.DbType = DbType.Int32;
                    param1.ParameterName = "@IsSelected";
                    param1.Value = value;
                    cmd.Parameters.Add(param1);
                    // The id parameters are added after @IsSelected; the names in the SQL, not the
                    // order they are added in, tie each value to its place.
                    foreach (IDbDataParameter param in paras)
                    {
                        cmd.Parameters.Add(param);
                    }
                    // One statement changes all matching rows, however many messages each chat
                    // holds.
                    cmd.ExecNonQuery();
                    trans.Commit();
                }
                catch (Exception )
                {
                    trans.Rollback();
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateChat(string chatId,Type t, int value)
        {
            string dbName = t.Name;
            using (var trans = _conn.BeginTransaction())
            {
                try
                {
                    IDbCommand cmd = _conn.CreateCommand();
                    // Marks every message of one chat, notify messages included, so a later
                    // GetSelectedMessageCount for that chat counts all its non-notify rows when
                    // value is 1.
                    cmd.CommandText = string.Format("Update {0} set IsSelected=@IsSelected where MsgKey =@MsgKey", dbName);
                    cmd.Prepare();
                    cmd.Transaction= trans;
                    IDbDataParameter param1 = cmd.CreateParameter();
                    param1.DbType = DbType.Int32;
                    param1.ParameterName = "@IsSelected";
                    param1.Value = value;
                    cmd.Parameters.Add(param1);
                    IDbDataParameter param2 = cmd.CreateParameter();
                    param2.DbType = DbType.String;
                    param2.ParameterName = "@MsgKey";
                    param2.Value = chatId;
                    cmd.Parameters.Add(param2);
                    cmd.ExecNonQuery();
                    trans.Commit();
                }
                catch (Exception)
                {
                    trans.Rollback();
                }
            }

        }

        #endregion Update

        /// <summary>
        /// Every message of one chat.
        /// </summary>
        public List<MsgModel> GetMessageListByChatId(string chatId, Type t)
        {
            // Not synchronized itself; the lock is taken inside GetList, and a null result means
            // the type name was not recognized.
            return GetList(chatId, t);
        }

        /// <summary>
        /// One page of 20 messages of a chat, counted from the newest: offset 0 gives the newest
        /// 20, offset 20 the 20 before them. Each page is in time order.
        /// </summary>
        public List<MsgModel> GetListByCommandTextByPage(string chatId, Type t, int offset = 0)
        {
            // The whole chat is loaded and deserialized before paging, so each page costs as much
            // as reading the full chat.
            var list = GetList(chatId, t);
            if (list == null)
            {
                return null;
            }
            return list.OrderByDescending(x => x.SendTime).Skip(offset).Take(20).OrderBy(x => x.SendTime).ToList();
        }

        /// <summary>
        /// Ids of the chats with a message whose text, title or subtitle contains the key (case
        /// ignored).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> GetChatIdsBySearchKey(string searchKey, Type t)
        {
            var result = new List<string>();
            // A null or empty key returns no chats rather than matching every chat.
            if (string.IsNullOrEmpty(searchKey))
            {
                return result;
            }
            foreach (var msg in SelectAll(t))
            {
                // An empty DataStruct is skipped without calling the JSON parser; invalid JSON
                // still throws out of the method.
                var data = string.IsNullOrEmpty(msg.DataStruct) ? null : JsonConvert.DeserializeObject<StructWechatMessage>(msg.DataStruct);
                // Chats already in the result are skipped, so each chat id appears once, in the
                // order of its first matching message.
                if (data == null || result.Contains(msg.MsgKey))
                {
                    continue;
                }
                // Example: the key "HELLO" matches a message whose title is "hello there", because
                // the comparison is ordinal and ignores case; null fields are left out of the
                // test.
                if (new[] { data.text, data.title, data.sub_title }.Any(s => s != null && s.IndexOf(searchKey, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    result.Add(msg.MsgKey);
                }
            }
            return result;
        }

        /// <summary>
        /// Every stored message of the type; an unknown type gives none.
        /// </summary>
        private List<MsgModel> SelectAll(Type t)
        {
            // Reads the whole table into memory with no filter; the caller, GetChatIdsBySearchKey,
            // holds the instance lock.
            switch (t.Name)
            {
                case "WeChatMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<WeChatMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "WhatsAppMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<WhatsAppMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "KakaoTalkMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<KakaoTalkMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "LineMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<LineMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "KikMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<KikMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "ViberMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<ViberMessageModel>(_conn)).Cast<MsgModel>().ToList();
                case "InstagramMessageModel":
                    return _conn.Select(OrmLiteReadExpressionsApi.From<InstagramMessageModel>(_conn)).Cast<MsgModel>().ToList();
                default:
                    return new List<MsgModel>();
            }
        }
    }
}
