// Stand-in for the data-analysis engine UltDataLibs.DataAnalysis.DataAnalysisWrapper (a wrapper of the native parser of
// iTunes/iCloud backups). The engine is not here: it accepts every call, finds no records, and reports through the
// callbacks the code registers that the run made full progress and finished.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UltDataLibs.DataAnalysis
{
    public delegate void AnalysisProgressEventHandler(object sender, double curPercent);
    public delegate void AnalysisFinishEventHandler(object sender);
    public delegate void AnalysisErrorEventHandler(object sender, int errorCode);
    public delegate void AnalysisUninitEventHandler(object sender);
    public delegate void AnalysisUndoneEventHandler(object sender, int flag, int type);
    public delegate void AnalysisOneTypeFinishEventHandler(object sender, Enum dataType);
    public delegate string DownloadMediaEventHandler(object sender, DownloadMedia data);

    public class DataAnalysisWrapper
    {
        private readonly int _mode;
        private readonly List<EnumScanType> _scanTypes = new List<EnumScanType>();

        /// <param name="mode">0 unknown, 1 backup folder, 2 backup files</param>
        public DataAnalysisWrapper(int mode)
        {
            _mode = mode;
        }

        public event AnalysisProgressEventHandler eventAnalysisProgress;
        public event AnalysisFinishEventHandler eventAnalysisFinish;
        public event AnalysisErrorEventHandler eventAnalysisError;
        public event AnalysisUninitEventHandler eventAnalysisUninit;
        public event AnalysisUndoneEventHandler eventAnalysisUndone;
        public event AnalysisOneTypeFinishEventHandler eventAnalysisOneTypeFinish;
        public event DownloadMediaEventHandler eventDownloadMedia;
        public event Action<object, string, string> eventVideoImage;
        public event Action<object, List<StructPhotoData>, bool> eventAnalysisPhoto;
        public event Action<object, List<StructPhotoData>, bool> eventAnalysisVideos;
        public event Action<object, List<StructPhotoData>, bool> eventAnalysisMusic;
        public event Action<object, StructMediaData, Enum> eventAnalysisMedia;
        public event Action<object, StructContactData> eventAnalysisContact;
        public event Action<object, StructContactData> eventAnalysisMessenger;
        public event Action<object, StructCallData> eventAnalysisCall;
        public event Action<object, StructSMSData> eventAnalysisSMS;
        public event Action<object, StructNoteData> eventAnalysisNote;
        public event Action<object, StructNoteData> eventAnalysisCallRecording;
        public event Action<object, StructNoteData> eventAnalysisCalculatorMathNotes;
        public event Action<object, StructCalculatorData> eventAnalysisCalculator;
        public event Action<object, StructCalendarData> eventAnalysisCalendar;
        public event Action<object, StructReminderData> eventAnalysisReminder;
        public event Action<object, StructSafariBookmarkData> eventAnalysisSafariBookmark;
        public event Action<object, StructSafariHistoryData> eventAnalysisSafariHistory;
        public event Action<object, StructVoiceMemoData> eventAnalysisVoiceMemo;
        public event Action<object, StructVoiceMailData> eventAnalysisVoiceMail;
        public event Action<object, StructViberCallData> eventAnalysisViberCall;
        public event Action<object, StructWechatSession> eventAnalysisViberMsg;
        public event Action<object, StructWechatSession> eventAnalysisWhatsapp;
        public event Action<object, StructWechatSession> eventAnalysisKakaoTalk;
        public event Action<object, StructWechatData> eventAnalysisWechat;
        public event Action<object, StructWechatData> eventAnalysisLine;
        public event Action<object, StructWechatData> eventAnalysisKik;
        public event Action<object, StructWechatData> eventAnalysisInstagram;

        public int GetAnalysisMode()
        {
            return _mode;
        }

        public void Init(string logPath, string frameworkPath, string analysisPath)
        {
        }

        public void StartCallback()
        {
        }

        public void AddScanType(EnumScanType type)
        {
            _scanTypes.Add(type);
        }

        public void AddExportPhotoDir(string path)
        {
        }

        public void AddExportVoiceMemoDir(string path)
        {
        }

        /// <summary>
        /// File mode: a file to parse, as the JSON the code serializes with its length.
        /// </summary>
        public void AddFile(string json, int len)
        {
        }

        /// <summary>
        /// File mode: no more files; the run ends.
        /// </summary>
        public void AddFinish()
        {
            Finish();
        }

        /// <summary>
        /// Folder mode: parses the folder; the run ends.
        /// </summary>
        public void StartAnalysis(string folder)
        {
            Finish();
        }

        public void StopAnalysis_UI()
        {
        }

        public void StopAnalysis_Dll()
        {
        }

        /// <summary>
        /// Like the engine, reports from its own thread: full progress, each scan type finished,
        /// then the run finished.
        /// </summary>
        private void Finish()
        {
            Task.Run(() =>
            {
                eventAnalysisProgress?.Invoke(this, 100);
                foreach (var type in _scanTypes.ToArray())
                {
                    eventAnalysisOneTypeFinish?.Invoke(this, type);
                }
                eventAnalysisFinish?.Invoke(this);
            });
        }
    }

    /// <summary>
    /// Stand-in: a media file the engine asks the code to download (answered through eventDownloadMedia).
    /// </summary>
    public class DownloadMedia
    {
        public EnumScanType Type { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Stand-in: imported statically by the code; none of its members is called.
    /// </summary>
    public static class BackupFileAnalysisHelper
    {
    }
}
