/*
 * Keeps the in-memory result of an iCloud scan as a folder tree with flat lookups by id. Callers
 * build the tree with InitiCloudFolder, start the background parser with InitThread, and then feed
 * buffers through AddBufferToQueue. For each buffer, the parse thread runs the stored save action,
 * then sorts the buffer's files under the tree lock and adds their counts and sizes to every
 * folder up to the root. A pending counter goes up on enqueue and down after each parse or drop,
 * which lets WaitQueueCompleted know when all buffers are done. RecoveryFiles is a separate path
 * that checks payment, destination and free space before opening the recover dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.RecoverFromiCloud;
using ICloudRecovery.Themes.Controls;
using TS.Common.Helper;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Holds the result of an iCloud scan. The scan (or a saved history) hands in buffers, each a
    /// serialized DiskDataWrapper; a parse thread saves each buffer through the save action given
    /// to InitiCloudFolder and sorts its files into the folder tree: root, one folder per
    /// category, and for iCloud Drive one folder per kind of file.
    /// </summary>
    public static class ICloudDataHelper
    {
        /// <summary>
        /// Buffers waiting to be parsed. The parse thread blocks on this collection, so it idles
        /// rather than spins when nothing is queued.
        /// </summary>
        private static readonly BlockingCollection<byte[]> _queue = new BlockingCollection<byte[]>();
        /// <summary>
        /// Set means parsing may go on. It starts set, so parsing runs until PauseParseJson(true)
        /// is called.
        /// </summary>
        private static readonly ManualResetEventSlim _parseAllowed = new ManualResetEventSlim(true);
        /// <summary>
        /// Guards the tree and the file dictionaries, so that one buffer's files go in as a single
        /// step and ClearAllDic cannot run halfway through a buffer.
        /// </summary>
        private static readonly object _treeLock = new object();
        /// <summary>
        /// Each distinct folder of a source path, at the index SaveSourcePathToDic handed out for
        /// it. _sourceDirIndex maps each folder back to that index, ignoring case.
        /// </summary>
        private static readonly List<string> _sourceDirs = new List<string>();
        private static readonly Dictionary<string, int> _sourceDirIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The single background parser, kept so that InitThread and WaitQueueCompleted can tell
        /// whether it is still alive.
        /// </summary>
        private static Thread _parseThread;
        /// <summary>
        /// Set by InitiCloudFolder and run on each buffer before that buffer is parsed.
        /// </summary>
        private static Action<byte[]> _saveAction;
        /// <summary>
        /// One counter serves both files and folders, so an id never appears in both FileDic and
        /// TypeFolderDic. It starts at 0, so the first id is 1, and ClearAllDic does not reset it.
        /// </summary>
        private static int _lastId;
        /// <summary>
        /// Buffers added but not yet parsed or dropped; WaitQueueCompleted polls this value.
        /// </summary>
        private static long _pending;
        /// <summary>
        /// Totals cover only the files that were placed in the tree. They are read through
        /// Interlocked because the parse thread writes them.
        /// </summary>
        private static long _scanTotalFileCount;
        private static long _scanTotalFileSize;

        /// <summary>
        /// Frees memory; given the scan's memory clean-up.
        /// </summary>
        public static Action<bool, bool> GCAction { get; set; }

        /// <summary>
        /// Reports an error of the parse thread.
        /// </summary>
        public static Action<string, Exception> ErrorAction { get; set; }

        /// <summary>
        /// Called with false after each parsed buffer and with true once the queue is done.
        /// </summary>
        public static Action<bool> ScanFileAction { get; set; }

        public static bool IsCancelUpdated { get; set; }

        public static bool IsUpdateDataing { get; set; }

        public static bool IsRefreshDataing { get; set; }

        public static bool IsCheckeding { get; set; }

        /// <summary>
        /// Every scanned file by id.
        /// </summary>
        public static SafeDictionary<int, DiskFile> FileDic { get; } = new SafeDictionary<int, DiskFile>();

        /// <summary>
        /// Every folder of the tree by id.
        /// </summary>
        public static SafeDictionary<int, DiskFolder> TypeFolderDic { get; } = new SafeDictionary<int, DiskFolder>();

        /// <summary>
        /// Note attachments by attachment id (the file's Key).
        /// </summary>
        public static SafeDictionary<string, DiskFile> NoteFileDic { get; } = new SafeDictionary<string, DiskFile>();

        /// <summary>
        /// Null until InitiCloudFolder runs and null again after ClearAllDic. While it is null,
        /// AddFile drops every file.
        /// </summary>
        public static DiskFolder TypeFolderRoot { get; private set; }

        public static long ScanTotalFileCount => Interlocked.Read(ref _scanTotalFileCount);

        /// <summary>
        /// Total size of the scanned files in bytes.
        /// </summary>
        public static long ScanTotalFileSize => Interlocked.Read(ref _scanTotalFileSize);

        /// <summary>
        /// Builds the root and the category folders for the categories the scan asked for, and
        /// keeps the action that saves each buffer to the scan history.
        /// </summary>
        public static DiskFolder InitiCloudFolder(List<ICloudCategoryType> categories, Action<byte[]> saveAction)
        {
            // Clears the previous scan first, so its files, folders and totals do not mix into the
            // new tree.
            ClearAllDic();
            _saveAction = saveAction;
            // The root has no parent, so its ParentId is 0 and its Level is 0.
            var root = NewFolder(Components.LanSer.GetString("iCloud"), ICloudCategoryType.None, FolderType.AllType, null);
            TypeFolderRoot = root;
            // Each requested category expands to one or more folder categories, and Distinct keeps
            // one folder for each. For example, App and Notes give four folders: photos, videos,
            // notes and note attachments.
            foreach (var category in categories.SelectMany(GetFolderCategories).Distinct())
            {
                var folder = NewFolder(GetCategoryName(category), category, FolderType.AllType, root);
                root.Children.Add(folder);
            }
            return root;
        }

        /// <summary>
        /// Starts the parse thread unless it runs already.
        /// </summary>
        public static void InitThread()
        {
            // Clears any pause left over from an earlier scan, even when the thread is already
            // running.
            _parseAllowed.Set();
            if (_parseThread != null && _parseThread.IsAlive)
            {
                return;
            }
            // Runs as a background thread, so it does not keep the process alive; ParseLoop never
            // returns on its own.
            _parseThread = new Thread(ParseLoop) { IsBackground = true, Name = "iCloudDataParse" };
            _parseThread.Start();
        }

        public static void AddBufferToQueue(byte[] buffer)
        {
            if (buffer != null)
            {
                // The buffer is counted before it is queued, so WaitQueueCompleted never sees zero
                // while the buffer sits in the queue. Null buffers are ignored and not counted.
                Interlocked.Increment(ref _pending);
                _queue.Add(buffer);
            }
        }

        /// <summary>
        /// Pauses (true) or resumes (false) the parse thread.
        /// </summary>
        public static void PauseParseJson(bool pause)
        {
            if (pause)
            {
                // The thread finishes the buffer it is parsing, then holds the next buffer it
                // takes until parsing resumes. The pending count stays above zero in the meantime.
                _parseAllowed.Reset();
            }
            else
            {
                _parseAllowed.Set();
            }
        }

        /// <summary>
        /// Drops the buffers not parsed yet.
        /// </summary>
        public static void ClearJsonQueue()
        {
            byte[] buffer;
            // Each dropped buffer is neither saved nor parsed, and is taken off the pending count.
            // A buffer the thread has already taken is still parsed.
            while (_queue.TryTake(out buffer))
            {
                Interlocked.Decrement(ref _pending);
            }
        }

        /// <summary>
        /// Waits until every queued buffer is parsed, then runs the action and reports completion.
        /// </summary>
        public static void WaitQueueCompleted(Action completed)
        {
            // While parsing is paused, the thread holds its buffer, so this loop keeps polling
            // until PauseParseJson(false) is called.
            while (Interlocked.Read(ref _pending) > 0)
            {
                // With no live parse thread, the queue is drained here on the caller's thread, so
                // the wait can still end.
                if (_parseThread == null || !_parseThread.IsAlive)
                {
                    ParseQueued();
                    continue;
                }
                Thread.Sleep(50);
            }
            // The given action runs before ScanFileAction(true), so it finishes its work before
            // listeners hear that the queue is done.
            completed?.Invoke();
            ScanFileAction?.Invoke(true);
        }

        public static void RemoveAllEvent()
        {
            GCAction = null;
            ErrorAction = null;
            ScanFileAction = null;
        }

        public static void ClearAllDic()
        {
            lock (_treeLock)
            {
                FileDic.Clear();
                TypeFolderDic.Clear();
                NoteFileDic.Clear();
                _sourceDirs.Clear();
                _sourceDirIndex.Clear();
                TypeFolderRoot = null;
                Interlocked.Exchange(ref _scanTotalFileCount, 0);
                Interlocked.Exchange(ref _scanTotalFileSize, 0);
            }
            // Runs after the lock is released, so the memory clean-up does not hold up the parse
            // thread's next lock.
            GCAction?.Invoke(false, true);
        }

        /// <summary>
        /// Sorts the files of one buffer into the folder tree.
        /// </summary>
        public static void ParseBuffer(byte[] buffer)
        {
            // When the buffer holds no file list, nothing is added and ScanFileAction is not
            // called.
            var data = buffer.ProtoBufDerialize<DiskDataWrapper>();
            if (data?.File_list == null)
            {
                return;
            }
            lock (_treeLock)
            {
                foreach (var file in data.File_list)
                {
                    AddFile(file);
                }
            }
            // Called outside the lock, once per buffer rather than once per file.
            ScanFileAction?.Invoke(false);
        }

        /// <summary>
        /// The phones that can receive the verification code, as the sign-in sends them.
        /// </summary>
        public static List<PhoneInfo> ParsePhoneInfo(byte[] buffer)
        {
            return buffer.ProtoBufDerialize<List<PhoneInfo>>();
        }

        /// <summary>
        /// iCloud time (milliseconds, or seconds for small values, since 1970 UTC) as local time.
        /// </summary>
        public static DateTime? TimestampToDataTime(long? timestamp)
        {
            if (timestamp == null)
            {
                return null;
            }
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Values above 99999999999 are read as milliseconds and smaller ones as seconds. For
            // example, 1500000000000 goes through AddMilliseconds and 1500000000 goes through
            // AddSeconds.
            var time = timestamp.Value > 99999999999L ? epoch.AddMilliseconds(timestamp.Value) : epoch.AddSeconds(timestamp.Value);
            return time.ToLocalTime();
        }

        /// <summary>
        /// Keeps the folder of a path once; returns its index and gives the file name.
        /// </summary>
        public static int SaveSourcePathToDic(string path, out string name)
        {
            if (path == null)
            {
                name = null;
                return -1;
            }
            name = Path.GetFileName(path);
            // A path with no folder part keeps the empty string as its folder.
            string dir = Path.GetDirectoryName(path) ?? string.Empty;
            // This locks the index map rather than _treeLock, so callers outside the parse thread
            // do not wait on tree updates.
            lock (_sourceDirIndex)
            {
                int index;
                // Folders match ignoring case, so C:\A\x.jpg and c:\a\y.jpg share index 0, and
                // both come back under the first spelling, C:\A.
                if (!_sourceDirIndex.TryGetValue(dir, out index))
                {
                    index = _sourceDirs.Count;
                    _sourceDirs.Add(dir);
                    _sourceDirIndex.Add(dir, index);
                }
                return index;
            }
        }

        /// <summary>
        /// The path kept by SaveSourcePathToDic.
        /// </summary>
        public static string UnCompressSourcePath(string name, int index)
        {
            if (name == null)
            {
                return null;
            }
            lock (_sourceDirIndex)
            {
                // An index outside the list, such as the -1 given for a null path, returns the
                // bare name. A folder stored as the empty string also combines to the bare name.
                return index >= 0 && index < _sourceDirs.Count ? Path.Combine(_sourceDirs[index], name) : name;
            }
        }

        /// <summary>
        /// Recovers the files: contacts to the connected device, or everything to a folder the
        /// user picks. Only a paying user can recover.
        /// </summary>
        public static void RecoveryFiles(List<DiskFile> files, long size, bool recoverToDevice, RecoveryType type)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }
            // Users who have not paid get the upgrade dialog instead, marked as coming from
            // preview or recovery according to the given type, and nothing is recovered.
            if (!iCloudMethodAction.IsPayUser)
            {
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    LimitValue = "iCloudRecover",
                    Owner = Application.Current.MainWindow,
                    GetShowUpgradeSource = ShowUpgradeSource.ClickRecover,
                    GetShowPageSource = type == RecoveryType.Preview ? ShowUpgradePageSource.Preview : ShowUpgradePageSource.Recovery,
                    StartupLocation = WindowStartupLocation.CenterOwner
                });
                return;
            }

            // Stays null when recovering to the device, which skips both the folder choice and the
            // free-space check.
            string recoveryPath = null;
            if (!recoverToDevice)
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                // The dialog opens at the last folder chosen. The new choice is stored even when
                // the space check below then refuses it.
                dialog.SelectedPath = ICR_ConfigHelper.GetKeyValue(@"SelectedRecoverPath");
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                ICR_ConfigHelper.AddKey(@"SelectedRecoverPath", dialog.SelectedPath);
                // size is the total the caller passes for the selected files. The first character
                // of the chosen path names the drive in the warning.
                if (DiskHelper.GetSpecifyDirectoryFreeSpace(dialog.SelectedPath) < size)
                {
                    OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("RecoverToPC_ChangePath"), dialog.SelectedPath.Substring(0, 1), FileSizeHelper.GetFileSize(size)), "",
                        Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return;
                }
                // Each run gets its own folder under the chosen path, named by the current time
                // with dots in place of colons, since Windows does not allow colons in folder
                // names.
                recoveryPath = Path.Combine(dialog.SelectedPath, Components.AppConfig.Name, "iCloud", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
            }

            var recoverDialog = new iCloudRecoverDialog();
            // The Closed action lets the view model close the dialog it belongs to.
            recoverDialog.DataContext = new iCloudRecoverDialogVM
            {
                Files = files,
                RecoverToDevice = recoverToDevice,
                RecoveryPath = recoveryPath,
                Closed = () => recoverDialog.Close()
            };
            recoverDialog.Owner = Application.Current.MainWindow;
            recoverDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog is modal, so this returns only once the recover dialog has closed.
            recoverDialog.ShowDialog();
        }

        private static void ParseLoop()
        {
            while (true)
            {
                // Blocks until a buffer arrives. The pause is checked after the buffer is taken,
                // so a buffer taken while paused is held, not lost.
                var buffer = _queue.Take();
                _parseAllowed.Wait();
                ParseOne(buffer);
            }
        }

        private static void ParseQueued()
        {
            byte[] buffer;
            // Used only by WaitQueueCompleted, when no parse thread is alive.
            while (_queue.TryTake(out buffer))
            {
                ParseOne(buffer);
            }
        }

        private static void ParseOne(byte[] buffer)
        {
            try
            {
                // The buffer is saved before it is parsed, so the history keeps it even when
                // parsing throws.
                _saveAction?.Invoke(buffer);
                ParseBuffer(buffer);
            }
            catch (Exception ex)
            {
                // The error is reported, and the loop goes on with the next buffer.
                ErrorAction?.Invoke("ICloudDataHelper.ParseBuffer", ex);
            }
            finally
            {
                // Lowered whether or not parsing failed, so WaitQueueCompleted can still end.
                Interlocked.Decrement(ref _pending);
            }
        }

        private static void AddFile(DiskFile file)
        {
            var category = GetCategory(file.ScanType);
            // Files whose category has no folder are dropped with no id and no count. This covers
            // a calendar file when calendars were not asked for, and any scan type that
            // GetCategory maps to None.
            var categoryFolder = TypeFolderRoot?.Children.FirstOrDefault(p => p.CategoryType == category);
            if (categoryFolder == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(file.FileName))
            {
                file.FileName = Path.GetFileName(file.SourcePath ?? file.TempFullPath);
            }
            file.CategoryType = category;
            file.FolderType = GetFileFolderType(file);
            // The id comes from the counter shared with folders.
            file.SetId(Interlocked.Increment(ref _lastId));

            var folder = categoryFolder;
            // Only iCloud Drive files get a kind folder, which is created the first time that kind
            // appears. All other files sit directly in their category folder.
            if (file.ScanType == FileScanType.ICLOUD_DISK_SCAN)
            {
                var kind = GetKindFolder(file.FolderType);
                // The kind folder is keyed by the kind's name in ChildFolderDic and is reached
                // only through that dictionary, not through Children.
                folder = categoryFolder.ChildFolderDic.GetOrAdd(kind.ToString(), key => NewFolder(GetKindName(kind), category, kind, categoryFolder));
            }
            file.ParentId = folder.Id;
            // The scan screen finds the folder holding a file, to update its tick, by this key.
            file.ParentTypeId = folder.Id;
            FileDic[file.Id] = file;
            // Note attachments can also be found by their Key. A later file with the same Key
            // replaces the earlier one.
            if (file.ScanType == FileScanType.ICLOUD_NOTE_ATTACH_SCAN && !string.IsNullOrEmpty(file.Key))
            {
                NoteFileDic[file.Key] = file;
            }

            folder.ChildFileIds.Add(file.Id);
            var parent = folder;
            // Adds one file and its size to the folder and to each ancestor; a Drive photo, for
            // example, raises its kind folder, the Drive folder and the root. The root's ParentId
            // of 0 matches no folder id, and that ends the walk.
            while (true)
            {
                parent.Count++;
                parent.Size = (parent.Size ?? 0) + (file.Size ?? 0);
                if (parent.ParentId == parent.Id || !TypeFolderDic.TryGetValue(parent.ParentId, out parent))
                {
                    break;
                }
            }
            Interlocked.Increment(ref _scanTotalFileCount);
            Interlocked.Add(ref _scanTotalFileSize, (long)(file.Size ?? 0));
        }

        private static DiskFolder NewFolder(string name, ICloudCategoryType category, FolderType folderType, DiskFolder parent)
        {
            var folder = new DiskFolder
            {
                FileName = name,
                CategoryType = category,
                FolderType = folderType,
                Level = parent == null ? 0 : parent.Level + 1
            };
            // Uses the same counter as files, so a folder's id is never also a file id.
            folder.SetId(Interlocked.Increment(ref _lastId));
            folder.ParentId = parent == null ? 0 : parent.Id;
            TypeFolderDic[folder.Id] = folder;
            if (parent != null)
            {
                // Category folders are keyed by category name and kind folders by kind name, which
                // matches the keys AddFile uses to find them.
                parent.ChildFolderDic[folderType == FolderType.AllType ? category.ToString() : folderType.ToString()] = folder;
            }
            return folder;
        }

        /// <summary>
        /// The folders shown for a category the scan was asked for.
        /// </summary>
        private static IEnumerable<ICloudCategoryType> GetFolderCategories(ICloudCategoryType category)
        {
            // Categories not listed give no folder at all.
            switch (category)
            {
                case ICloudCategoryType.App:
                    return new[] { ICloudCategoryType.ICloudPhoto, ICloudCategoryType.ICloudVideo };
                case ICloudCategoryType.Document:
                    return new[] { ICloudCategoryType.ICloudDisk };
                case ICloudCategoryType.Contacts:
                    return new[] { ICloudCategoryType.ICloudContact };
                case ICloudCategoryType.Notes:
                    return new[] { ICloudCategoryType.ICloudNote, ICloudCategoryType.ICloudNoteAttach };
                case ICloudCategoryType.Calendar:
                    return new[] { ICloudCategoryType.ICloudCalendar, ICloudCategoryType.ICloudCalendarAttach };
                case ICloudCategoryType.Reminder:
                    return new[] { ICloudCategoryType.ICloudReminder };
                default:
                    return Enumerable.Empty<ICloudCategoryType>();
            }
        }

        /// <summary>
        /// Scan types not listed map to None. No category folder has None, so AddFile drops such
        /// files.
        /// </summary>
        private static ICloudCategoryType GetCategory(FileScanType scanType)
        {
            switch (scanType)
            {
                case FileScanType.ICLOUD_DISK_SCAN:
                    return ICloudCategoryType.ICloudDisk;
                case FileScanType.ICLOUD_PHOTO_SCAN:
                    return ICloudCategoryType.ICloudPhoto;
                case FileScanType.ICLOUD_VIDEO_SCAN:
                    return ICloudCategoryType.ICloudVideo;
                case FileScanType.ICLOUD_CONTACT_SCAN:
                    return ICloudCategoryType.ICloudContact;
                case FileScanType.ICLOUD_NOTE_SCAN:
                    return ICloudCategoryType.ICloudNote;
                case FileScanType.ICLOUD_NOTE_ATTACH_SCAN:
                    return ICloudCategoryType.ICloudNoteAttach;
                case FileScanType.ICLOUD_REMINDER_SCAN:
                    return ICloudCategoryType.ICloudReminder;
                case FileScanType.ICLOUD_CALENDAR_SCAN:
                    return ICloudCategoryType.ICloudCalendar;
                case FileScanType.ICLOUD_CALENDAR_ATTACH_SCAN:
                    return ICloudCategoryType.ICloudCalendarAttach;
                default:
                    return ICloudCategoryType.None;
            }
        }

        private static string GetCategoryName(ICloudCategoryType category)
        {
            switch (category)
            {
                case ICloudCategoryType.ICloudDisk:
                    return Components.LanSer.GetString("iCloud");
                case ICloudCategoryType.ICloudPhoto:
                    return Components.LanSer.GetString("ListView_Parameter_Photo");
                case ICloudCategoryType.ICloudVideo:
                    return Components.LanSer.GetString("ListView_Parameter_PhotoVideo");
                case ICloudCategoryType.ICloudContact:
                    return Components.LanSer.GetString("ListView_Parameter_Contacts");
                case ICloudCategoryType.ICloudNote:
                    return Components.LanSer.GetString("ListView_Parameter_Notes");
                case ICloudCategoryType.ICloudNoteAttach:
                    return Components.LanSer.GetString("ListView_Parameter_NoteAttachements");
                case ICloudCategoryType.ICloudReminder:
                    return Components.LanSer.GetString("ListView_Parameter_Reminders");
                case ICloudCategoryType.ICloudCalendar:
                    return Components.LanSer.GetString("ListView_Parameter_Calendar");
                case ICloudCategoryType.ICloudCalendarAttach:
                    return Components.LanSer.GetString("ListView_Parameter_CalendarAttachements");
                default:
                    // Categories without a translated text show the enum name.
                    return category.ToString();
            }
        }

        /// <summary>
        /// Photos and videos by scan, notes, contacts, reminders and events as notes, other files
        /// by extension.
        /// </summary>
        private static FolderType GetFileFolderType(DiskFile file)
        {
            // Note attachments, calendar attachments and iCloud Drive files fall through to the
            // extension checks.
            switch (file.ScanType)
            {
                case FileScanType.ICLOUD_PHOTO_SCAN:
                    return FolderType.BPhoto;
                case FileScanType.ICLOUD_VIDEO_SCAN:
                    return FolderType.CVideo;
                case FileScanType.ICLOUD_CONTACT_SCAN:
                case FileScanType.ICLOUD_NOTE_SCAN:
                case FileScanType.ICLOUD_REMINDER_SCAN:
                case FileScanType.ICLOUD_CALENDAR_SCAN:
                    return FolderType.GNote;
            }
            // The extension is taken without its dot and in lower case, so Photo.JPG gives jpg.
            // The lists are tried in order and the first match wins; no match gives IOther.
            string ext = Path.GetExtension(file.FileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            if (CommonVar.Images.Contains(ext))
            {
                return FolderType.BPhoto;
            }
            if (CommonVar.Videos.Contains(ext))
            {
                return FolderType.CVideo;
            }
            if (CommonVar.Audios.Contains(ext))
            {
                return FolderType.EAudio;
            }
            if (CommonVar.Docs.Contains(ext))
            {
                return FolderType.DDocument;
            }
            if (CommonVar.Files.Contains(ext))
            {
                return FolderType.FArchive;
            }
            return FolderType.IOther;
        }

        private static FolderType GetKindFolder(FolderType fileType)
        {
            // Notes and any other file types all go to the same FileFolder.
            switch (fileType)
            {
                case FolderType.BPhoto:
                    return FolderType.PhotoFolder;
                case FolderType.CVideo:
                    return FolderType.VideoFolder;
                case FolderType.EAudio:
                    return FolderType.AudioFolder;
                case FolderType.DDocument:
                    return FolderType.CallFolder;
                case FolderType.FArchive:
                    return FolderType.ArchiveFolder;
                default:
                    return FolderType.FileFolder;
            }
        }

        private static string GetKindName(FolderType kind)
        {
            switch (kind)
            {
                case FolderType.PhotoFolder:
                    return Components.LanSer.GetString("ListView_Document_Photos");
                case FolderType.VideoFolder:
                    return Components.LanSer.GetString("ListView_Document_Videos");
                case FolderType.AudioFolder:
                    return Components.LanSer.GetString("ListView_Document_Audios");
                case FolderType.CallFolder:
                    return Components.LanSer.GetString("ListView_Document_Phone");
                case FolderType.ArchiveFolder:
                    return Components.LanSer.GetString("Archives");
                default:
                    return Components.LanSer.GetString("ListView_Document_Others");
            }
        }
    }
}
