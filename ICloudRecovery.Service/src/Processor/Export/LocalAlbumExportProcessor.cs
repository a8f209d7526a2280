/*
 * Copies the photos and videos of a set of named albums into one subfolder per album under a
 * target folder, turning HEIC-flagged stills into JPEG and HEVC videos into H.264 on the way. The
 * constructor works out the total byte weight and photo count once. Process then walks the albums,
 * reports progress to the supplied IProgressor as a fraction of those bytes, and checks for
 * cancellation before each album and each photo. Every album folder and output file is checked
 * with IsInsideFolder so that writes stay under the export folder. Errors on a single photo are
 * logged and skipped, while setup failures return negative codes that are reported through
 * OnProgressFailured before OnProgressCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using TS.Common;
using TS.Foundation;
using TS.Foundation.Data.Photo;

namespace ICloudRecovery.Service.Processor.Export
{
    public class LocalAlbumExportProcessor : IProcessor, IProgressor
    {
        #region Constructor

        public LocalAlbumExportProcessor(ApplicationContext objAppContext, Dictionary<string, PhotoAlbum> listAlbums, string localFolder)
        {
            _AppContext = objAppContext;
            _HEICConverter = objAppContext.GetHeicConverter();
            _MediaConverter = objAppContext.GetMediaConverter();
            this.Albums = listAlbums;
            this.Folder = localFolder;
            TypeOfProcessor = ProcessorType.LocalAlbumExporter;
            // Albums must be assigned before this call, because Weight reads them to total the
            // ImageSize of every photo and, as a side effect, fills Count. Space is still 0 here,
            // so Weight does the full pass rather than returning a cached value.
            Space = Weight();
            Progressor = null;
            Interrupted = false;
        }

        #endregion

        #region Initializer

        /// <summary>
        /// Clears the callback target and the stop flag so a second Process call does not start in
        /// a cancelled state. Space and Count are kept from construction.
        /// </summary>
        void Initializer()
        {
            Progressor = null;
            Interrupted = false;
        }

        #endregion

        #region Private Members

        ApplicationContext _AppContext = null;
        IHeicConverter _HEICConverter = null;
        IMediaConverter _MediaConverter = null;
        private ProcessorType TypeOfProcessor { get; set; }
        private IProgressor Progressor { get; set; }
        private bool Interrupted { get; set; }
        private Dictionary<string, PhotoAlbum> Albums { get; set; }
        private string Folder { get; set; }
        private ulong Space { get; set; }
        private int Count { get; set; }

        #endregion

        #region IProcessor Members

        public ProcessorType Type()
        {
            return TypeOfProcessor;
        }

        /// <summary>
        /// Once Space is non-zero it is returned as it stands, and Count is not touched again.
        /// Otherwise the sizes are summed over albums that have photos, so two albums with 3 MB and
        /// 9 MB of photos give a weight of 12 MB.
        /// </summary>
        public ulong Weight()
        {
            ulong u64Weight = 0;
            if (Space > 0)
            {
                u64Weight = Space;
            }
            else if (Albums != null && Albums.Count > 0)
            {
                foreach (KeyValuePair<string, PhotoAlbum> pair in Albums)
                {
                    if (pair.Value != null && pair.Value.Photos != null && pair.Value.Photos.Count > 0)
                    {
                        this.Count += pair.Value.Photos.Count;
                        foreach (PhotoInfo photo in pair.Value.Photos)
                        {
                            u64Weight += photo.ImageSize;
                        }
                    }
                }
            }
            return u64Weight;
        }

        /// <summary>
        /// Result codes are 0 for a run that got as far as exporting, -1 for a null album map, -2
        /// for an empty one, -3 for a missing folder and -4 for a folder that could not be created.
        /// Individual photo failures do not change the result.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            int iResult = 0;
            Initializer();
            this.Progressor = progressor;
            this.OnProgressStarted(null);
            string strFolder = Folder;
            if (Albums == null)
            {
                iResult = -1;
            }
            else if (Albums.Count <= 0)
            {
                iResult = -2;
            }
            else if (string.IsNullOrEmpty(strFolder))
            {
                iResult = -3;
            }
            else
            {
                // A creation failure is only logged here. The Exists check that follows decides
                // whether the run goes on, so a folder created in the meantime by someone else is
                // still accepted.
                if (!Directory.Exists(strFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(strFolder);
                    }
                    catch (Exception e)
                    {
                        _AppContext.WriteLog("LocalAlbumExportProcessor : Directory Create Failed. {0}", e.Message);
                    }
                }
                if (!Directory.Exists(strFolder))
                {
                    iResult = -4;
                }
                else
                {
                    ulong TotalSpace = Space;
                    ulong u64Exported = 0;
                    int total = Count;
                    int iSeek = 0;
                    // A cancel inside the photo loop below only leaves that inner loop, and this
                    // check then ends the whole run before the next album.
                    foreach (KeyValuePair<string, PhotoAlbum> item in Albums)
                    {
                        if (OnProgressCancelled())
                        {
                            break;
                        }
                        PhotoAlbum album = item.Value;
                        if (album != null && album.Photos != null && album.Photos.Count > 0)
                        {
                            // Each character that is not valid in a file name is replaced with
                            // "_", so "Trip:2020" becomes "Trip_2020". A key such as ".." contains
                            // no such character, combines to the parent folder and is rejected by
                            // IsInsideFolder.
                            string strAlbum = Path.Combine(strFolder, string.Join("_", item.Key.Split(Path.GetInvalidFileNameChars())));
                            if (!IsInsideFolder(strFolder, strAlbum))
                            {
                                _AppContext.WriteLog("LocalAlbumExportProcessor : Album Path Outside Export Folder. {0}", item.Key);
                                // A skipped album still moves the byte and item counters forward,
                                // so later progress lines up with the totals worked out up front.
                                foreach (PhotoInfo photo in album.Photos)
                                {
                                    u64Exported += photo.ImageSize;
                                }
                                iSeek += album.Photos.Count;
                                continue;
                            }
                            if (!Directory.Exists(strAlbum))
                            {
                                try
                                {
                                    Directory.CreateDirectory(strAlbum);
                                }
                                catch (Exception e)
                                {
                                    _AppContext.WriteLog("LocalAlbumExportProcessor : Directory Create Failed. {0}", e.Message);
                                }
                                if (!Directory.Exists(strAlbum))
                                {
                                    foreach (PhotoInfo photo in album.Photos)
                                    {
                                        u64Exported += photo.ImageSize;
                                    }
                                    iSeek += album.Photos.Count;
                                    continue;
                                }
                            }
                            for (int i = 0; i < album.Photos.Count; i++)
                            {
                                if (OnProgressCancelled())
                                {
                                    break;
                                }
                                PhotoInfo photo = album.Photos[i];
                                // The counters and the progress report move forward before the
                                // export is tried, so a photo that fails or is skipped still
                                // counts. With 3 MB done out of 12 MB, the fraction passed on is
                                // 0.25.
                                u64Exported += photo.ImageSize;
                                iSeek++;
                                ProgressMsgArgs args = new ProgressMsgArgs();
                                args.Total = total;
                                args.Current = iSeek;
                                args.TotalSpace = TotalSpace;
                                args.TotalProcessed = u64Exported;
                                args.Obj = TypeOfProcessor;
                                this.OnProgressUpdated(((double)(u64Exported) / (TotalSpace)), args);
                                try
                                {
                                    // When the photo has no title, the file name of its local path
                                    // is used as the output name.
                                    string strTitle = string.IsNullOrEmpty(photo.Title) ? Path.GetFileName(photo.LocalPath) : photo.Title;
                                    if ((photo.UniformType & UniformTypes.HEIC) != 0)
                                    {
                                        // The output name keeps the title's stem but takes a
                                        // ".JPG" extension, since the content is re-encoded at
                                        // quality 90.
                                        strTitle = Extentions.Combined(strAlbum, Path.GetFileNameWithoutExtension(strTitle), ".JPG");
                                        if (!IsInsideFolder(strAlbum, strTitle))
                                        {
                                            _AppContext.WriteLog("LocalAlbumExportProcessor : Photo Path Outside Album Folder. {0}", strTitle);
                                            // This continue only skips the current photo, whose
                                            // counters were already advanced above.
                                            continue;
                                        }
                                        int iRet = _HEICConverter.Heic2Jpg(photo.LocalPath, strTitle, 90);
                                        if (iRet != 0)
                                        {
                                            _AppContext.WriteLog("LocalAlbumExportProcessor : HEIC Convert Failed. Error Code = {0:D}", iRet);
                                        }
                                    }
                                    else if ((photo.UniformType & UniformTypes.MOV) != 0)
                                    {
                                        strTitle = Extentions.Combined(strAlbum, strTitle);
                                        if (!IsInsideFolder(strAlbum, strTitle))
                                        {
                                            _AppContext.WriteLog("LocalAlbumExportProcessor : Photo Path Outside Album Folder. {0}", strTitle);
                                            continue;
                                        }
                                        string strFormat = null;
                                        IMediaAnalysizer MediaAnalycizer = _AppContext.GetMediaAnalysizer();
                                        if (MediaAnalycizer != null)
                                        {
                                            strFormat = MediaAnalycizer.GetMediaFormat(photo.LocalPath);
                                        }
                                        // Videos whose format is unknown or is not HEVC (compared
                                        // case-insensitively) are copied unchanged. In the else
                                        // branch strFormat is non-empty, which can only happen
                                        // when an analyzer was obtained, so MediaAnalycizer is
                                        // non-null there.
                                        if (string.IsNullOrEmpty(strFormat) || string.Compare("HEVC", strFormat, true) != 0)
                                        {
                                            // File.Copy without the overwrite flag throws if the
                                            // target already exists. The catch below logs that
                                            // case, and the loop moves on to the next photo.
                                            File.Copy(photo.LocalPath, strTitle);
                                        }
                                        else
                                        {
                                            long iDuration = MediaAnalycizer.GetMediaDuration(photo.LocalPath);
                                            int iRet = _MediaConverter.HEVC2H264(photo.LocalPath, strTitle, iDuration);
                                            if (iRet != 0)
                                            {
                                                _AppContext.WriteLog("LocalPhotoExportProcessor : HEVC Convert Failed. Error Code = {0:D}", iRet);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        strTitle = Extentions.Combined(strAlbum, strTitle);
                                        if (!IsInsideFolder(strAlbum, strTitle))
                                        {
                                            _AppContext.WriteLog("LocalAlbumExportProcessor : Photo Path Outside Album Folder. {0}", strTitle);
                                            continue;
                                        }
                                        File.Copy(photo.LocalPath, strTitle);
                                    }
                                }
                                catch (Exception e)
                                {
                                    _AppContext.WriteLog("LocalAlbumExportProcessor : Export Failed. Exception = {0}", e.Message);
                                }
                            }
                        }
                    }
                }
            }
            if (iResult != 0)
            {
                this.OnProgressFailured(iResult, null);
            }
            this.OnProgressCompleted(null);
            return iResult;
        }

        public void Stop()
        {
            Interrupted = true;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator, so
        /// "C:\Out" does not match "C:\Output\a.jpg". A path equal to the folder itself also gives
        /// false. The comparison ignores case, and any exception from resolving a path counts as
        /// outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string strBase = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string strFull = Path.GetFullPath(path);
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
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
            if (Progressor != null)
            {
                Progressor.OnProgressUpdated(dblProgress, args);
            }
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
