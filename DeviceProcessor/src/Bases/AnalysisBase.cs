/*
 * AnalysisBase collects records that subclasses parse into per-app concurrent queues and hands
 * them out in batches from a background polling loop. Subclasses feed data through AnalysisData,
 * AnalysisMedia, AnalysisContact, AnalysisReminder, AnalysisCalendar and AnalysisCallHistory.
 * SessionTimer then calls Push about once a second, which raises the media, chat, progress,
 * contact, reminder, calendar and call-history events in that order. The loop ends when Finished
 * or OnAnalysisError sets _isFinish, or when StopAnalysis sets IsStop. It then does one last Push
 * and raises FinishEvent, and afterwards resets the shared flags and the progress counter. Init
 * starts the loop right away in BackupFiles mode, while StartAnalysis starts it for folder
 * analysis.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.EventArgs;
using DeviceProcessor.Interfaces;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Models.Infos.Interlayers;
using DeviceProcessor.Utils;

namespace DeviceProcessor.Bases
{
    public abstract class AnalysisBase : IAnalysis
    {
        /// <summary>
        /// Sleep between polls in SessionTimer, in milliseconds. It sets how often queued data is
        /// pushed out and how late a stop or finish is noticed.
        /// </summary>
        private readonly int _millisecondsTimeout = 1000;//解析间隔
        /// <summary>
        /// Raw progress counter that subclasses advance. GetProgress scales it by 0.98 before
        /// reporting it. ResetAll and the loop's continuation set it back to 0.
        /// </summary>
        protected int _currentProgress = 0;
        /// <summary>
        /// Denominator reported with the progress; it also caps the raw counter, see GetProgress.
        /// </summary>
        protected int _totalProgress = 100;

        /// <summary>
        ///     聊天数据队列
        /// </summary>
        private ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisChatInfo>> _sessions =
            new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisChatInfo>>();

        /// <summary>
        ///     媒体数据队列
        /// </summary>
        private ConcurrentQueue<AnalysisMediaInfo> _medias =
            new ConcurrentQueue<AnalysisMediaInfo>();

        /// <summary>
        ///     通讯录数据队列
        /// </summary>
        private ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisContactInfo>> _contacts =
            new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisContactInfo>>();

        /// <summary>
        ///     备忘录数据队列
        /// </summary>
        private ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisReminderInfo>> _reminders =
            new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisReminderInfo>>();

        /// <summary>
        ///     日历数据队列
        /// </summary>
        private ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisCalendarInfo>> _calendars =
            new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisCalendarInfo>>();

        /// <summary>
        ///     通话记录数据队列
        /// </summary>
        private ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisCallHistoryInfo>>
            _callHistorys =
                new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisCallHistoryInfo>>();

        protected ConcurrentDictionary<ChatContentType, string> _lastMessageConfigs =
            new ConcurrentDictionary<ChatContentType, string>();

        /// <summary>
        /// Set by Finished or OnAnalysisError. It ends SessionTimer's loop and keeps
        /// OnAnalysisError from raising FinishEvent twice. It is cleared again once the loop task
        /// completes.
        /// </summary>
        private bool _isFinish = false;

        /// <summary>
        /// Marks that FinishEvent has already been raised with an error, so the loop's exit does
        /// not raise a second, successful FinishEvent.
        /// </summary>
        private bool _isErrorFinish = false;

        /// <summary>
        /// One instance is reused for every progress event, so a handler that keeps the reference
        /// sees it overwritten on the next tick.
        /// </summary>
        private AnalysisProgressChangedEventArgs _progressChanged =
            new AnalysisProgressChangedEventArgs();

        public virtual DeviceType DeviceType { get; }

        public AnalysisInitInfo InitInfo { get; set; }

        /// <summary>
        /// Set only by StopAnalysis in this class and never cleared here, neither by ResetAll nor
        /// by the loop's continuation. Once set, every enqueue method drops its input.
        /// </summary>
        public bool IsStop { get; protected set; }

        /// <summary>
        /// EndTime is written only when the polling loop exits, so until then this uses EndTime's
        /// default or a previous run's value.
        /// </summary>
        public TimeSpan Take
        {
            get { return EndTime - StartTime; }
        }

        /// <summary>
        ///     本地媒体文件文件夹
        /// </summary>
        public string LocalMediaFolderPath { get; protected set; }

        /// <summary>
        /// 聊天数据
        /// </summary>
        public event EventHandler<ChatDataEventArgs> ChatEvent;

        /// <summary>
        /// 媒体数据
        /// </summary>
        public event EventHandler<AnalysisMediaEventArgs> MediaEvent;

        /// <summary>
        /// 解析进度
        /// </summary>
        public event EventHandler<AnalysisProgressChangedEventArgs> ProgressEvent;

        /// <summary>
        /// 解析完成
        /// </summary>
        public event EventHandler<AnalysisFinishEventArgsBase> FinishEvent;


        /// <summary>
        /// 通讯录
        /// </summary>
        public event EventHandler<ContactDataEventArgs> ContactEvent;


        /// <summary>
        /// 备忘录
        /// </summary>
        public event EventHandler<ReminderDataEventArgs> ReminderEvent;


        /// <summary>
        /// 日历数据
        /// </summary>
        public event EventHandler<CalendarDataEventArgs> CalendarEvent;

        /// <summary>
        /// 通话记录
        /// </summary>
        public event EventHandler<CallHistoryDataEventArgs> CallHistoryEvent;


        /// <summary>
        /// Set by Init and again by StartAnalysis.
        /// </summary>
        protected DateTime StartTime { get; set; }//解析开始
        protected DateTime EndTime { get; set; }//解析结束


        /// <summary>
        /// Each missing setting throws a plain Exception before any folder is created. The log and
        /// temp folders are created if absent. In BackupFiles mode the polling loop starts here,
        /// because files are delivered later through AddAnalysisFile.
        /// </summary>
        public virtual void Init()
        {
            if (InitInfo == null)
            {
                throw new Exception("info not value");
            }

            if (string.IsNullOrEmpty(InitInfo.LogPath))
            {
                throw new Exception("LogPath not value");
            }

            if (string.IsNullOrEmpty(InitInfo.ConfigPath))
            {
                throw new Exception("ConfigPath not value");
            }

            if (string.IsNullOrEmpty(InitInfo.TempPath))
            {
                throw new Exception("TempPath not value");
            }

            // At least one scan type is required; null and empty are both rejected.
            if (InitInfo.ScanTypes == null || !InitInfo.ScanTypes.Any())
            {
                throw new Exception("ScanTypes not value");
            }

            //创建文件夹
            if (!Directory.Exists(InitInfo.LogPath))
            {
                Directory.CreateDirectory(InitInfo.LogPath);
            }

            //创建文件夹
            if (!Directory.Exists(InitInfo.TempPath))
            {
                Directory.CreateDirectory(InitInfo.TempPath);
            }

            // Only BackupFiles starts the timer here; the folder mode waits for StartAnalysis.
            switch (InitInfo.Model)
            {
                case AnalysisModel.BackupFiles:
                    SessionTimer();
                    break;
            }

            // Set after the loop task is launched, so the first one-second tick falls after this
            // time.
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Starts the polling loop first and returns early if already stopped. It then checks the
        /// mode and path. The timer is already running if those checks throw.
        /// </summary>
        public virtual void StartAnalysis()
        {
            StartTime = DateTime.Now;
            SessionTimer();
            if (IsStop)
            {
                return;
            }

            // Swapping in new chat and media queues discards anything queued before this call.
            // Push reads the fields on each tick, so it picks up the new queues. The contact,
            // reminder, calendar and call-history queues are left as they are.
            _sessions = new ConcurrentDictionary<AppType, ConcurrentQueue<AnalysisChatInfo>>();
            _medias = new ConcurrentQueue<AnalysisMediaInfo>();

            if (InitInfo.Model != AnalysisModel.BackupFolder)
            {
                throw new Exception("The parsing mode is incorrect");
            }

            if (string.IsNullOrEmpty(InitInfo.AnalysisPath))
            {
                throw new Exception("folderPath not null");
            }
        }


        /// <summary>
        /// Stores the delivered file's local name as the current AnalysisPath; overrides extend
        /// this to parse the file. Calls made after a stop are ignored.
        /// </summary>
        public virtual void AddAnalysisFile(BackupFinishOneFileEventArgsBase file)
        {
            if (IsStop)
            {
                return;
            }

            InitInfo.AnalysisPath = file.LocalFileName;

            // Only valid in BackupFiles mode, which Init has already put into polling.
            if (InitInfo?.Model != AnalysisModel.BackupFiles)
            {
                throw new Exception("The parsing mode is incorrect");
            }

            if (file == null)
            {
                throw new Exception("file not null");
            }
        }

        /// <summary>
        /// Marks the end of the file stream in BackupFiles mode. The base method only checks the
        /// mode; it does not end polling.
        /// </summary>
        public virtual void AddAnalysisFileFinish()
        {
            if (IsStop)
            {
                return;
            }

            if (InitInfo?.Model != AnalysisModel.BackupFiles)
            {
                throw new Exception("The parsing mode is incorrect");
            }
        }


        /// <summary>
        /// Can be called more than once. Setting IsStop makes the loop exit after its current
        /// sleep; the loop still does a final Push and reports Code 0 unless an error was already
        /// raised.
        /// </summary>
        public virtual void StopAnalysis()
        {
            if (IsStop)
            {
                return;
            }

            IsStop = true;
        }

        /// <summary>
        ///     停止数据轮询
        /// </summary>
        protected void Finished()
        {
            // The loop notices this after its current sleep and Push, then does one more Push to
            // drain what is left.
            if (_isFinish)
            {
                return;
            }

            _isFinish = true;
        }


        /// <summary>
        /// Clears the same state as the loop's continuation. It does not touch IsStop or the
        /// queues.
        /// </summary>
        protected void ResetAll()
        {
            _isErrorFinish = false;
            _isFinish = false;
            _currentProgress = 0;
        }


        /// <summary>
        /// Raises FinishEvent with the caller's error args at most once per run. Setting _isFinish
        /// also ends the polling loop, and _isErrorFinish suppresses the loop's success event.
        /// EndTime here still holds its earlier value, because the loop sets it only on exit.
        /// </summary>
        protected virtual void OnAnalysisError(AnalysisFinishEventArgsBase args)
        {
            LogUtil.Info("OnAnalysisError 222:" + args.Code.ToString() + ", " + args.Message.ToString());
            if (_isFinish)
            {
                return;
            }

            _isErrorFinish = true;
            _isFinish = true;
            args.StartTime = StartTime;
            args.EndTime = EndTime;
            FinishEvent?.Invoke(this, args);
        }


        /// <summary>
        /// Appends a batch to the queue for its app type and creates that queue on first use. The
        /// batch is dropped when stopped or when it is null or empty.
        /// </summary>
        protected virtual void AnalysisData(AppType type, List<AnalysisChatInfo> datas)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (datas == null || !datas.Any())
            {
                return;
            }

            if (_sessions.ContainsKey(type))
            {
                if (_sessions.TryGetValue(type, out var queue2))
                {
                    foreach (var d in datas)
                    {
                        queue2.Enqueue(d);
                    }
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisChatInfo>();
                foreach (var d in datas)
                {
                    queue.Enqueue(d);
                }

                _sessions.TryAdd(type, queue);
            }
        }


        /// <summary>
        /// Single-record form of the batch method above. There is no null check, so a null record
        /// is queued as it is.
        /// </summary>
        protected virtual void AnalysisData(AnalysisChatInfo data, AppType type)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (_sessions.ContainsKey(type))
            {
                if (_sessions.TryGetValue(type, out var queue2))
                {
                    queue2.Enqueue(data);
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisChatInfo>();
                queue.Enqueue(data);
                _sessions.TryAdd(type, queue);
            }
        }


        /// <summary>
        /// Every media item is queued unless stopped. The readiness check on BackupPath happens
        /// later, in GetMedias.
        /// </summary>
        protected virtual void AnalysisMedia(AnalysisMediaInfo info)
        {
            if (IsStop)
            {
                return;
            }

            if (InitInfo.IsBeforehand && File.Exists(info.BackupPath))
            {
                // These reads discard their values; they only run the getters before the item is
                // queued. Other media types fall through the switch untouched.
                switch (info.MediaType)
                {
                    case MediaType.Document:
                        _ = info.FileSize;
                        break;
                    case MediaType.Image:
                        _ = info.FileSize;
                        break;
                    case MediaType.Audio:
                        _ = info.Duration;
                        _ = info.FileSize;
                        break;
                    case MediaType.Video:
                        _ = info.VideoImage;
                        _ = info.FileSize;
                        _ = info.Duration;
                        break;

                }

                _medias.Enqueue(info);
            }
            else
            {
                _medias.Enqueue(info);

            }
        }


        /// <summary>
        /// Same per-app queue pattern as the chat batch method. Contacts are later emitted without
        /// any file check.
        /// </summary>
        protected virtual void AnalysisContact(AppType type, List<AnalysisContactInfo> datas)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (datas == null || !datas.Any())
            {
                return;
            }

            if (_contacts.ContainsKey(type))
            {
                if (_contacts.TryGetValue(type, out var queue2))
                {
                    foreach (var d in datas)
                    {
                        queue2.Enqueue(d);
                    }
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisContactInfo>();
                foreach (var d in datas)
                {
                    queue.Enqueue(d);
                }

                _contacts.TryAdd(type, queue);
            }
        }

        /// <summary>
        /// Same per-app queue pattern, for reminders.
        /// </summary>
        protected virtual void AnalysisReminder(AppType type, List<AnalysisReminderInfo> datas)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (datas == null || !datas.Any())
            {
                return;
            }

            if (_reminders.ContainsKey(type))
            {
                if (_reminders.TryGetValue(type, out var queue2))
                {
                    foreach (var d in datas)
                    {
                        queue2.Enqueue(d);
                    }
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisReminderInfo>();
                foreach (var d in datas)
                {
                    queue.Enqueue(d);
                }

                _reminders.TryAdd(type, queue);
            }
        }

        /// <summary>
        /// Same per-app queue pattern, for calendar entries.
        /// </summary>
        protected virtual void AnalysisCalendar(AppType type, List<AnalysisCalendarInfo> datas)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (datas == null || !datas.Any())
            {
                return;
            }

            if (_calendars.ContainsKey(type))
            {
                if (_calendars.TryGetValue(type, out var queue2))
                {
                    foreach (var d in datas)
                    {
                        queue2.Enqueue(d);
                    }
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisCalendarInfo>();
                foreach (var d in datas)
                {
                    queue.Enqueue(d);
                }

                _calendars.TryAdd(type, queue);
            }
        }

        /// <summary>
        /// Same per-app queue pattern, for call-history records.
        /// </summary>
        protected virtual void AnalysisCallHistory(AppType type, List<AnalysisCallHistoryInfo> datas)
        {
            if (IsStop)
            {
                LogUtil.Info("AnalysisData  Stop!!!!");
                return;
            }

            if (datas == null || !datas.Any())
            {
                return;
            }

            if (_callHistorys.ContainsKey(type))
            {
                if (_callHistorys.TryGetValue(type, out var queue2))
                {
                    foreach (var d in datas)
                    {
                        queue2.Enqueue(d);
                    }
                }
            }
            else
            {
                var queue = new ConcurrentQueue<AnalysisCallHistoryInfo>();
                foreach (var d in datas)
                {
                    queue.Enqueue(d);
                }

                _callHistorys.TryAdd(type, queue);
            }
        }


        /// <summary>
        ///     计时器
        /// </summary>
        protected void SessionTimer()
        {
            // Runs on a thread-pool task. Because it sleeps before each Push, the first batch goes
            // out about one second after the start.
            Task.Run(() =>
            {
                LogUtil.Info("SessionTimer 111:" + _isFinish.ToString() + ", " + IsStop.ToString());
                // Finishing and stopping both end the loop, but the check only happens once per
                // interval.
                while (!_isFinish)
                {
                    if (IsStop)
                    {
                        break;
                    }
                    Thread.Sleep(_millisecondsTimeout);
                    Push();
                }

                // Final Push after the last sleep; items still waiting for media files stay
                // queued. EndTime is taken after this drain.
                Push();
                EndTime = DateTime.Now;
                // The "mm:ss" format drops hours, so a run of 1h05m logs as 05:00.
                LogUtil.Info("StartTime:" + StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n  EndTime:" + EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n  耗时：" + (EndTime - StartTime).ToString("mm\\:ss"));
                // Completion is reported as Code 0 "Success" whether the loop ended by finishing
                // or by stopping, unless OnAnalysisError already raised FinishEvent.
                if (!_isErrorFinish)
                {
                    FinishEvent?.Invoke(this, new AnalysisFinishEventArgsBase { Code = 0, Message = "Success", StartTime = StartTime, EndTime = EndTime });
                }
            }).ContinueWith(t =>
            {
                // ContinueWith without options runs whether the task succeeded or faulted, so the
                // next SessionTimer always starts with cleared flags and zero progress.
                _isErrorFinish = false;
                _isFinish = false;
                _currentProgress = 0;
            });
        }


        /// <summary>
        /// Media is emitted before chats in each tick. All events are raised synchronously on the
        /// loop thread, so a slow handler delays the next poll.
        /// </summary>
        protected virtual void Push()
        {
            GetMedias();
            GetSessions();
            GetProgress();
            GetContacts();
            GetReminders();
            GetCalendars();
            GetCallHistorys();
        }


        /// <summary>
        /// 获取聊天数据
        /// </summary>
        private void GetSessions()
        {
            // For each app type, only the items present at the start of the pass are processed.
            // Items re-queued during the pass are left for the next tick.
            foreach (var data in _sessions)
            {
                var c = data.Value.Count;
                for (var i = 0; i < c; i++)
                {
                    // A chat item is emitted only when every non-text message that has a
                    // MediaBackup path points to an existing non-empty file. Otherwise it goes
                    // back to the tail. For a queue of [1,2,3] where item 2 waits on a file, 1 and
                    // 3 are emitted and 2 is retried next tick.
                    if (data.Value.TryDequeue(out var item))
                    {
                        bool isDown = true;
                        // Null session or message lists count as empty, so such items are emitted
                        // at once.
                        foreach (var se in item.Sessions ?? Enumerable.Empty<AnalysisChatSessionInfo>())
                        {
                            foreach (var m in se.Messages ?? Enumerable.Empty<AnalysisChatMessageInfo>())
                            {
                                if (m.ContentType != ChatContentType.Text)
                                {
                                    // Non-text messages with a blank MediaBackup do not hold the
                                    // item back.
                                    if (!string.IsNullOrWhiteSpace(m.MediaBackup))
                                    {
                                        if (!File.Exists(m.MediaBackup) || new FileInfo(m.MediaBackup).Length <= 0)
                                        {
                                            isDown = false;
                                            // This leaves only the message loop; the check below
                                            // leaves the session loop as well.
                                            break;

                                        }
                                    }
                                }
                            }
                            if (!isDown)
                            {
                                break;
                            }
                        }


                        if (isDown)
                        {
                            // One ChatEvent is raised per queued item, not per app type.
                            ChatDataEventArgs args = new ChatDataEventArgs { AppType = data.Key, Data = item };
                            ChatEvent?.Invoke(this, args);
                        }
                        else
                        {
                            data.Value.Enqueue(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取媒体数据
        /// </summary>
        private void GetMedias()
        {
            // Uses the same snapshot-count pass as GetSessions. All ready items, across media
            // types, are sent in one MediaEvent. An item whose file never appears or stays empty
            // is re-queued on every tick.
            List<AnalysisMediaInfo> datas = new List<AnalysisMediaInfo>();
            var c = _medias.Count;
            for (var i = 0; i < c; i++)
            {
                if (_medias.TryDequeue(out var item))
                {
                    string path = item.BackupPath;
                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path) && new FileInfo(path).Length > 0)
                    {
                        datas.Add(item);
                    }
                    else
                    {
                        _medias.Enqueue(item);
                    }
                }
            }

            if (datas.Count > 0)
            {
                AnalysisMediaEventArgs args = new AnalysisMediaEventArgs { Data = datas };
                MediaEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// 获取联系人
        /// </summary>
        private void GetContacts()
        {
            // Drains each contact queue until it is empty, so records added during the drain join
            // this batch. Each app type with data gets one ContactEvent, and no readiness check is
            // made.
            foreach (var data in _contacts)
            {
                List<AnalysisContactInfo> datas = new List<AnalysisContactInfo>();
                while (true)
                {
                    if (!data.Value.TryDequeue(out var item))
                    {
                        break;
                    }
                    datas.Add(item);
                }

                if (!datas.Any())
                {
                    continue;
                }

                ContactDataEventArgs args = new ContactDataEventArgs { AppType = data.Key, Data = datas };
                ContactEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// 获取备忘录
        /// </summary>
        private void GetReminders()
        {
            // Same drain-until-empty pattern as GetContacts, one ReminderEvent per app type.
            foreach (var data in _reminders)
            {
                List<AnalysisReminderInfo> datas = new List<AnalysisReminderInfo>();
                while (true)
                {
                    if (!data.Value.TryDequeue(out var item))
                    {
                        break;
                    }
                    datas.Add(item);
                }

                if (!datas.Any())
                {
                    continue;
                }

                ReminderDataEventArgs args = new ReminderDataEventArgs { AppType = data.Key, Data = datas };
                ReminderEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// 获取日历
        /// </summary>
        private void GetCalendars()
        {
            // Same drain-until-empty pattern, one CalendarEvent per app type.
            foreach (var data in _calendars)
            {
                List<AnalysisCalendarInfo> datas = new List<AnalysisCalendarInfo>();
                while (true)
                {
                    if (!data.Value.TryDequeue(out var item))
                    {
                        break;
                    }
                    datas.Add(item);
                }

                if (!datas.Any())
                {
                    continue;
                }

                CalendarDataEventArgs args = new CalendarDataEventArgs { AppType = data.Key, Data = datas };
                CalendarEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// 获取通话记录
        /// </summary>
        private void GetCallHistorys()
        {
            // Same drain-until-empty pattern, one CallHistoryEvent per app type.
            foreach (var data in _callHistorys)
            {
                List<AnalysisCallHistoryInfo> datas = new List<AnalysisCallHistoryInfo>();
                while (true)
                {
                    if (!data.Value.TryDequeue(out var item))
                    {
                        break;
                    }
                    datas.Add(item);
                }

                if (!datas.Any())
                {
                    continue;
                }

                CallHistoryDataEventArgs args = new CallHistoryDataEventArgs { AppType = data.Key, Data = datas };
                CallHistoryEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// 发送解析进度
        /// </summary>
        private void GetProgress()
        {
            // Checked first, so a run that never advanced progress reports 0/100 even after
            // finishing or stopping.
            if (_currentProgress <= 0)
            {
                _progressChanged._currentProgress = 0;
                _progressChanged._totalProgress = 100;
                ProgressEvent?.Invoke(this, _progressChanged);
                return;
            }

            // Reports full progress (total/total) once finished or stopped.
            if (_isFinish || IsStop)
            {
                _progressChanged._currentProgress = _totalProgress;
                _progressChanged._totalProgress = _totalProgress;
                ProgressEvent?.Invoke(this, _progressChanged);
                return;
            }

            if (_currentProgress >= _totalProgress)
            {
                // A raw counter at or past the total is held at 98/100, whatever _totalProgress
                // is, until the run finishes.
                _progressChanged._currentProgress = 98;
                _progressChanged._totalProgress = 100;
                ProgressEvent?.Invoke(this, _progressChanged);
                return;
            }

            // Scales to 98%. For example, 50 of 100 gives 49/100, and 45 gives
            // Convert.ToInt32(44.1) = 44. Convert.ToInt32 rounds halves to even.
            _progressChanged._currentProgress = Convert.ToInt32(_currentProgress * 0.98);
            _progressChanged._totalProgress = _totalProgress;
            ProgressEvent?.Invoke(this, _progressChanged);
        }
    }

    /// <summary>
    /// SessionTimer raises this with Code 0 and "Success". Other codes and messages come from
    /// whatever is passed to OnAnalysisError.
    /// </summary>
    public class AnalysisFinishEventArgsBase : System.EventArgs
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Elapsed time between the StartTime and EndTime copied into the args when FinishEvent is
        /// raised.
        /// </summary>
        public TimeSpan Take
        {
            get { return EndTime - StartTime; }
        }
    }
}
