/*
 * Converts media files in place next to their originals: a ".HEIC" path gets a JPEG at the same
 * name with a "jpg" extension, a ".MOV" path gets an H.264 copy with "_s" added, and other
 * extensions are left alone. Process walks the path list once, checks for cancellation before each
 * file and reports progress as a percentage, and a failed conversion is logged without stopping
 * the run. Weight returns 0, so this processor adds no byte size to any total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using TS.Common;
using TS.Foundation;
using TS.Foundation.Data.Photo;

namespace ICloudRecovery.Service.Processor.Photo
{
    public class PhotoConvertProcessor : IProcessor, IProgressor
    {
        #region Initializer

        public PhotoConvertProcessor(ApplicationContext objAppContext, List<string> photoPaths)
        {
            _AppContext = objAppContext;
            _MediaConverter = objAppContext.GetMediaConverter();
            _HeicConverter = objAppContext.GetHeicConverter();
            _MediaAnalysizer = objAppContext.GetMediaAnalysizer();
            _EventAggregator = objAppContext.GetEventAggregator();
            this.PhotoPaths = photoPaths;
            Progressor = null;
            Interrupted = false;
            TotalSpace = 0;
            ExportedSpace = 0;
            CurrentIndex = 0;
        }

        void Initializer()
        {
            Progressor = null;
            Interrupted = false;
        }

        #endregion

        #region Private Members

        ApplicationContext _AppContext = null;
        IHeicConverter _HeicConverter = null;
        IMediaConverter _MediaConverter = null;
        IMediaAnalysizer _MediaAnalysizer = null;
        IEventAggregator _EventAggregator = null;
        private ProcessorType TypeOfProcessor { get; set; }
        private IProgressor Progressor { get; set; }
        private bool Interrupted { get; set; }
        private List<string> PhotoPaths { get; set; }
        private ulong TotalSpace { get; set; }
        private ulong ExportedSpace { get; set; }
        private int CurrentIndex { get; set; }

        #endregion

        #region IProcessor Members

        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        public ulong Weight()
        {
            return 0;
        }

        public int Process(IProgressor progressor)
        {
            int iResult = 0;
            Initializer();
            this.Progressor = progressor;
            // The converters are checked only after the start notice has gone out. A missing HEIC
            // converter ends the run with -1 and a missing media converter with -2, and neither
            // path reaches OnProgressCompleted.
            this.OnProgressStarted(TypeOfProcessor);
            if (_HeicConverter == null)
            {
                return -1;
            }
            if (_MediaConverter == null)
            {
                return -2;
            }
            for (int i = 0; i < PhotoPaths.Count; i++)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }
                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total = PhotoPaths.Count;
                args.Current = i + 1;
                args.Obj = Path.GetFileName(PhotoPaths[i]);
                // Unlike the export processors, progress is passed as a percentage rather than a
                // fraction, so file 3 of 4 reports 75.0 before that file is converted.
                this.OnProgressUpdated(((double)args.Current / args.Total) * 100.0, args);
                string strExt = Path.GetExtension(PhotoPaths[i]);
                // A path with no extension is skipped, but it has already been counted in the
                // progress report.
                if (!string.IsNullOrEmpty(strExt))
                {
                    try
                    {
                        int iRet = -1;
                        // The extension is upper-cased, so ".heic" and ".mov" match as well.
                        switch (strExt.ToUpper())
                        {
                            case ".HEIC":
                                // The extension is swapped in the same folder, so "IMG_1.HEIC"
                                // produces "IMG_1.jpg" alongside it at quality 90.
                                string strJpgPath = Path.ChangeExtension(PhotoPaths[i], "jpg");
                                iRet = _HeicConverter.Heic2Jpg(PhotoPaths[i], strJpgPath, 90);
                                if (iRet != 0)
                                {
                                    _AppContext.WriteLog("PhotoConvertProcessor : HEIC Convert Failed. Error Code : {0:D}", iRet);
                                }
                                break;

                            case ".MOV":
                                // Every ".MOV" file goes through HEVC2H264, with no check of its
                                // format first. The duration read here is passed on to the
                                // converter.
                                long iDuration = _MediaAnalysizer.GetMediaDuration(PhotoPaths[i]);
                                // ChangeExtension with null drops the extension, so "clip.mov" is
                                // written as "clip_s.MOV" and the source file is not overwritten.
                                string strH264Path = Path.ChangeExtension(PhotoPaths[i], null) + "_s.MOV";
                                iRet = _MediaConverter.HEVC2H264(PhotoPaths[i], strH264Path, iDuration);
                                if (iRet != 0)
                                {
                                    _AppContext.WriteLog("PhotoConvertProcessor : HEVC Convert Failed. Error Code : {0:D}", iRet);
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception, such as one from a missing analyzer or an unreadable
                        // file, is logged, and the loop carries on with the next path.
                        _AppContext.WriteLog("PhotoConvertProcessor : Convert Failed. Exception : {0}", e.Message);
                    }
                }
            }
            if (iResult != 0)
            {
                this.OnProgressFailured(iResult, TypeOfProcessor);
            }
            this.OnProgressCompleted(TypeOfProcessor);
            return iResult;
        }

        public void Stop()
        {
            Interrupted = true;
        }

        #endregion

        #region IProgressor Members

        public void OnProgressStarted(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressStarted(TypeOfProcessor);
            }
        }

        public void OnProgressCompleted(object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressCompleted(TypeOfProcessor);
            }
        }

        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (Progressor == null)
            {
                return;
            }
            Progressor.OnProgressUpdated(dblProgress, args);
        }

        public void OnProgressSucceed(object obj)
        {
        }

        public void OnProgressFailured(int iError, object obj)
        {
            if (Progressor != null)
            {
                Progressor.OnProgressFailured(iError, TypeOfProcessor);
            }
        }

        /// <summary>
        /// A Stop call on this instance wins. Only if it has not been made is the attached
        /// progressor asked.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool cancelled = this.Interrupted;
            if (!cancelled && Progressor != null)
            {
                cancelled = Progressor.OnProgressCancelled();
            }
            return cancelled;
        }

        #endregion
    }
}
