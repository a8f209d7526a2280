/*
 * Records scan data into a per-user compressed archive and remembers that archive in a history
 * table so it can be reloaded later. A write session runs InitSaveFile, then Add for each buffer,
 * then Close. Close finishes the ZIP and upserts a JSON-serialized ICloudHistoryInfo keyed by the
 * MD5 of the current user name. Read replays an archive by decompressing each entry and passing
 * its bytes to ICloudDataHelper.ParseBuffer, raising static progress events and a throttled
 * callback. Writes are serialized on one lock and reads on another, and IsLoading is shared
 * through an interlocked field.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Model.iCloud;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Readers.Zip;
using SharpCompress.Writers.Zip;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;

namespace ICloudRecovery.Module.Helper
{


    /// <summary>
    /// 可恢复历史记录
    /// 历史记录保存同时只能一个文件进行保存
    /// </summary>
    public class ICloudHistoryHepler : SqliteHelperBase<ICloudHistoryHepler>
    {
        static readonly object _objLock = new object();
        /// <summary>
        /// Serializes Read calls so that only one archive is replayed at a time. It is separate
        /// from the write lock, so reading and writing do not block each other.
        /// </summary>
        static readonly object _readLock = new object();
        static readonly object _writeLock = new object();

        /// <summary>
        /// Holds 1 while Read is running and 0 otherwise. It is a long so Interlocked.Read and
        /// Interlocked.Exchange give other threads a consistent view.
        /// </summary>
        static long _lsLoading = 0;
        public static event Action<double> ReadProgress;
        public static event Action ReadStarted;
        public static event Action ReadCompleted;

        /// <summary>
        /// Writer, stream and output path for the archive opened by InitSaveFile. All stay null if
        /// that setup fails, which turns Add into a no-op.
        /// </summary>
        ZipWriter _zipWriter;
        FileStream _zipStream;
        string _outFile;
        /// <summary>
        /// Lowercase MD5 hex of the user name; it names the archive file and is the row key in the
        /// history table.
        /// </summary>
        string _key;
        /// <summary>
        /// Entry counter for archive names, incremented before each write so entries are 1.bin,
        /// 2.bin and so on. It is never reset, so a second session on the same instance continues
        /// the numbering.
        /// </summary>
        int _fileIndex = 0;
        protected override void Create(string dbFile, bool isAutoClose = true)
        {
            // The fixed name "Common" and true are passed to the base instead of the given
            // arguments. The history table is then created code-first if missing, and errors from
            // table setup are swallowed.
            base.Create("Common", true);
            try
            {
                Db.CodeFirst.InitTables(typeof(ICloudHistory));
            }
            catch { }
        }

        //判断是否正在加载
        public static bool IsLoading
        {
            get { return Interlocked.Read(ref _lsLoading) == 1; }
            private set { Interlocked.Exchange(ref _lsLoading, value ? 1 : 0); }
        }

        public void InitSaveFile()
        {
            try
            {
                _key = CmdHelper.GenerateMD5ForString(NamedPipeiCloudScan.Instance.UserName);
                string savePath = ICR_DiskSpaceHelper.GetiCloudSave();

                // The file name is the user key plus a yyyyMMddHHmmss local timestamp. Two
                // sessions started within the same second target the same file, and
                // FileMode.Create overwrites the first.
                string filename = _key + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                _outFile = Path.Combine(savePath, filename + ".rsf");


                // FileShare.ReadWrite lets other handles open the archive while it is still being
                // written.
                _zipStream = new FileStream(_outFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                ZipWriterOptions writerOption = new ZipWriterOptions(CompressionType.Deflate);
                // Entry names use UTF-8, matching the UTF-8 reader options in Read.
                writerOption.ArchiveEncoding.Default = Encoding.UTF8;
                _zipWriter = new ZipWriter(_zipStream, writerOption);
            }
            catch { }

        }


        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static void Read(string filePath, Action<bool> progressAction, Action afterAction)//读取文件历史记录 ReadFile
        {
            lock (_readLock)
            {
                // Set inside the lock, so a second caller waits before raising the flag; the
                // finally block clears it even on early return or exception.
                IsLoading = true;
                try
                {
                    // Missing, blank or zero-length files return at once. The finally block still
                    // runs, so afterAction, progressAction(true) and ReadCompleted fire even
                    // though ReadStarted did not.
                    if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                    {
                        return;
                    }

                    ReadStarted?.Invoke();
                    // Starting two seconds in the past makes the first processed entry trigger the
                    // throttled callback immediately. After that, progressAction(false) fires at
                    // most every two seconds.
                    DateTime main_tempTime = DateTime.UtcNow.AddSeconds(-2);

                    //加载data数据===>压缩文件的数据decode,解压

                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        ReaderOptions options = new ReaderOptions();
                        options.ArchiveEncoding.Default = Encoding.UTF8;
                        double curPos = 0;
                        double fileSize = fs.Length;
                        using (ZipReader reader = ZipReader.Open(fs, options))
                        {
                            while (reader.MoveToNextEntry())
                            {
                                if (!reader.Entry.IsDirectory)
                                {
                                    // Entries with no compressed data are skipped without parsing
                                    // or progress.
                                    if (reader.Entry.CompressedSize <= 0)
                                    {
                                        continue;
                                    }

                                    // Progress is the running sum of compressed entry sizes over
                                    // the archive length, e.g. 300 of 1,000 bytes reports 30.
                                    // Because headers count toward the length, the total stays a
                                    // little under 100.
                                    curPos += reader.Entry.CompressedSize;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        // Each entry is fully decompressed into memory and handed
                                        // to the parser as one buffer, matching the
                                        // one-buffer-per-entry layout that Add writes.
                                        reader.WriteEntryTo(ms);
                                        ICloudDataHelper.ParseBuffer(ms.ToArray());
                                        ReadProgress?.Invoke(curPos / fileSize * 100);
                                        if (DateTime.UtcNow - main_tempTime >= TimeSpan.FromSeconds(2))
                                        {
                                            main_tempTime = DateTime.UtcNow;
                                            if (progressAction != null)
                                            {
                                                progressAction(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Completion order is: IsLoading cleared, afterAction, progressAction(true),
                    // then ReadCompleted. Exceptions from reading or parsing are swallowed, so
                    // this sequence still runs.
                    IsLoading = false;
                    if (afterAction != null)
                    {
                        afterAction();
                    }
                    if (progressAction != null)
                    {
                        progressAction(true);
                    }
                    ReadCompleted?.Invoke();
                }
            }
        }

        public void Add(byte[] buffer)
        {
            // Shares the write lock with Close, so an entry cannot be written while the writer is
            // being disposed.
            lock (_writeLock)
            {
                try
                {
                    if (_zipWriter == null)
                    {
                        return;
                    }
                    using (MemoryStream fs = new MemoryStream(buffer))
                    {
                        _zipWriter.Write(string.Format("{0}.bin", ++_fileIndex), fs, DateTime.Now);
                    }

                    // Flushing after each entry pushes its bytes to the file, but the ZIP
                    // directory is only written when the writer is disposed in Close.
                    _zipStream.Flush();
                }
                catch (Exception ex)
                {
                }
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public void Close(ICloudHistoryInfo info)
        {
            lock (_writeLock)
            {
                try
                {
                    if (_zipWriter != null)
                    {
                        // Disposing the writer first lets it write the closing ZIP directory
                        // before the underlying file stream is disposed. Each step has its own
                        // try, so a failure in one still lets the other run.
                        _zipWriter.Dispose();
                        _zipWriter = null;
                    }

                }
                catch (Exception ex) { }

                try
                {
                    if (_zipStream != null)
                    {
                        _zipStream.Dispose();
                        _zipStream = null;
                    }
                }
                catch (Exception ex) { }
            }

            //读取过程中会引起死锁问题，这里先忽略掉
            try
            {
                // The history row is written only when the archive file exists. The path is stored
                // into the caller's info object before it is serialized, so that object is
                // modified.
                if (!string.IsNullOrWhiteSpace(_outFile) && File.Exists(_outFile))
                {
                    info.SaveFilePath = _outFile;
                    UpdateHistory(_key, SerializableHelper.JsonSerialize(info));
                }
            }
            catch (Exception ex)
            {

            }
        }

        void UpdateHistory(string key, string value)
        {
            // Keeps one row per user key; an existing row has its JSON replaced, so only the
            // latest archive path is remembered.
            var history = Db.Queryable<ICloudHistory>().First(x => x.Key == key);
            if (history == null)
            {
                history = new ICloudHistory();
                history.Key = key;
                history.Value = value;

                //未查找到就新建一条记录
                Db.Insertable(history).ExecuteCommandAsync();
                return;
            }
            history.Value = value;
            // Insert and update are started asynchronously and not awaited, so the row may not be
            // written yet when this method returns.
            Db.Updateable(history).ExecuteCommandAsync();
        }



        public ICloudHistoryInfo ReadHistory()
        {
            // Looks up the row for the current user's key. Returns null when there is no row, no
            // stored JSON, no saved path, or the archive file is no longer there.
            string tempKey = CmdHelper.GenerateMD5ForString(NamedPipeiCloudScan.Instance.UserName);
            ICloudHistory info = Db.Queryable<ICloudHistory>().First(x => x.Key == tempKey);
            ICloudHistoryInfo history = info?.Value == null ? null : SerializableHelper.JsonDerialize<ICloudHistoryInfo>(info.Value);
            if (history == null || history.SaveFilePath == null || !File.Exists(history.SaveFilePath))
            {
                return null;
            }
            return history;
        }

        public bool Delete()
        {
            try
            {
                ICloudHistoryInfo history = ReadHistory();
                if (history == null)
                {
                    return false;
                }
                // Removes only the archive file, through DelFile, which clears read-only flags.
                // The history row stays, and ReadHistory then returns null because the file is
                // gone.
                CmdHelper.DelFile(history.SaveFilePath);
            }
            catch (Exception ex)
            {
            }

            return false;
        }
    }
}
