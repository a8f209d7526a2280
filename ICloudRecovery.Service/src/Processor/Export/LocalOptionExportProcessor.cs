/*
 * Copies one kind of exported item, such as photos, media, voicemails, voice memos, app files or
 * attachments, from local source paths into a target folder. The constructor maps the
 * RestoreOptionType to a ProcessorType, and both Weight and Process switch on that value to pick a
 * matching Weight* and Export* pair. Every element of Files must be of the type that pair casts
 * to. Weight computes and caches the total byte count in TotalSpace; Process calls it before
 * exporting so that each Export* method's own Weight call returns the cached total. The export
 * loops report byte-based progress through this class's IProgressor methods, which forward it to
 * the caller's progressor unchanged. Per-item copy failures are only logged.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Core;

using TS.Foundation;
using TS.Foundation.Data.Restore;
using TS.Foundation.Data.Attachment;
using TS.Foundation.Data.Media;
using TS.Foundation.Data.MetaData;
using TS.Foundation.Data.Photo;
using TS.Foundation.Data.Message;
using TS.Foundation.Data.Voice;
using TS.Foundation.Data.AppFile;

namespace ICloudRecovery.Service.Processor.Export
{
    public class LocalOptionExportProcessor : IProcessor, IProgressor
    {
        private ApplicationContext _AppContext;

        /// <summary>
        /// The converters are taken from the application context once, here. The photo export uses
        /// them for HEIC and HEVC items.
        /// </summary>
        public LocalOptionExportProcessor(ApplicationContext objAppContext,
                                          List<object> files, RestoreOptionType type, string localPath)
        {
            this._AppContext = objAppContext;
            this._HEICConverter = objAppContext.GetHeicConverter();
            this._MediaConverter = objAppContext.GetMediaConverter();

            this.Files = files;
            this.ExportPath = localPath;
            // A type not listed here becomes Unknown. With Unknown, Weight matches no case and
            // returns 0, and Process matches no case and returns Success without copying anything.
            this.TypeOfProcessor = (type == RestoreOptionType.VOICEMAIL) ? ProcessorType.LocalVoicemailExporter :
                                   (type == RestoreOptionType.PHOTO) ? ProcessorType.LocalPhotoExporter :
                                   (type == RestoreOptionType.MUSIC) ? ProcessorType.LocalMusicExporter :
                                   (type == RestoreOptionType.MOVE) ? ProcessorType.LocalVideoExporter :
                                   (type == RestoreOptionType.VOICEMEMO) ? ProcessorType.LocalVoiceMemosExporter :
                                   (type == RestoreOptionType.APPPHOTO) ? ProcessorType.LocalAppPhotoExporter : 
                                   (type == RestoreOptionType.APPVIDEO) ? ProcessorType.LocalAppVideoExporter :
                                   (type == RestoreOptionType.APPDOCUMENT) ? ProcessorType.LocalAppDocumentExporter :
                                   (type == RestoreOptionType.MESSAGEATTACHMENT) ? ProcessorType.LocalMessageAttachmentExporter :
                                   (type == RestoreOptionType.NOTEATTACHMENT) ? ProcessorType.LocalNoteAttachmentExporter :
                                   (type == RestoreOptionType.WHATSAPPATTACHMENT) ? ProcessorType.LocalWhatsAppAttachmentExporter :
                                   (type == RestoreOptionType.KIKATTACHMENT) ? ProcessorType.LocalKikAttachmentExporter : 
                                   (type == RestoreOptionType.VIBERATTACHMENT) ? ProcessorType.LocalViberAttachmentExporter : ProcessorType.Unknown;
            this.Progressor = null;
            this.Interrupted = false;
            this.TotalSpace = 0;
        }

        /// <summary>
        /// Resets only the progressor and stop flag. TotalSpace is left as is, so a computed weight
        /// carries over to later runs.
        /// </summary>
        private void Initializer()
        {
            this.Progressor = null;
            this.Interrupted = false;
        }

        private ProcessorType TypeOfProcessor { get; set; }
        private IProgressor Progressor { get; set; }
        private bool Interrupted { get; set; }
        private List<object> Files { get;   set; }
        private string ExportPath { get; set; }

        /// <summary>
        /// Cached result of Weight. Zero means "not computed yet", so a genuinely empty total is
        /// recomputed on every call.
        /// </summary>
        private ulong TotalSpace { get; set; }

        /// <summary>
        /// Returns the part after the last '\\', '/' or ':'. For example, "x/y:z.mov" gives
        /// "z.mov". Null or empty input is returned unchanged, and a trailing separator yields an
        /// empty string.
        /// </summary>
        private static string LeafName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            int index = name.LastIndexOfAny(new[] { '\\', '/', ':' });
            return (index >= 0) ? name.Substring(index + 1) : name;
        }

        #region IProcessor
        public ProcessorType Type()
        {
            return this.TypeOfProcessor;
        }

        /// <summary>
        /// Returns the cached total when it is non-zero. Otherwise it sums sizes with the Weight*
        /// method for the processor type and stores the result. A null or empty Files list gives 0
        /// without caching.
        /// </summary>
        public ulong Weight()
        {
            if (this.TotalSpace > 0)
            {
                return this.TotalSpace;
            }

            if (this.Files == null || this.Files.Count <= 0)
            {
                return 0;
            }

            ulong totalSize = 0;

            switch (this.TypeOfProcessor)
            {
                // This case sums with WeightVoicemails, so its elements are read as
                // MessageInfoWrapper.
                case ProcessorType.LocalMessageExporter:
                    totalSize = this.WeightVoicemails(this.Files);
                    break;

                case ProcessorType.LocalMessageAttachmentExporter:
                case ProcessorType.LocalNoteAttachmentExporter:
                case ProcessorType.LocalWhatsAppAttachmentExporter:
                case ProcessorType.LocalKikAttachmentExporter:
                    totalSize = this.WeightAttachments(this.Files);
                    break;

                case ProcessorType.LocalPhotoExporter:
                    totalSize = this.WeightPhotos(this.Files);
                    break;

                case ProcessorType.LocalMusicExporter:
                case ProcessorType.LocalVideoExporter:
                    totalSize = this.WeightMedias(this.Files);
                    break;

                case ProcessorType.LocalAppPhotoExporter:
                case ProcessorType.LocalAppVideoExporter:
                case ProcessorType.LocalAppDocumentExporter:
                case ProcessorType.LocalViberAttachmentExporter:
                    totalSize = this.WeightAppFiles(this.Files);
                    break;

                case ProcessorType.LocalVoicemailExporter:
                    totalSize = this.WeightVoicemails(this.Files);
                    break;

                case ProcessorType.LocalVoiceMemosExporter:
                    totalSize = this.WeightVoicememos(this.Files);
                    break;    
            }

            this.TotalSpace = totalSize;
            return totalSize;
        }

        /// <summary>
        /// Returns an EiPhoneDeviceState code as int. OnProgressStarted and OnProgressCompleted are
        /// always sent, with OnProgressFailured just before completion on any non-Success result.
        /// </summary>
        public int Process(IProgressor progressor)
        {
            int iResult = (int)EiPhoneDeviceState.Success;
            this.Initializer();

            this.Progressor = progressor;
            this.OnProgressStarted(null);

            if (this.Files == null)
            {
                iResult = (int)EiPhoneDeviceState.InvalidArgument;
            }
            else if (this.Files.Count <= 0)
            {
                iResult = (int)EiPhoneDeviceState.NullOrEmpty;
            }
            else if (string.IsNullOrEmpty(this.ExportPath))
            {
                iResult = (int)EiPhoneDeviceState.InvalidPath;
            }
            else
            {
                if (!Directory.Exists(this.ExportPath))
                {
                    try
                    {
                        // A creation error is only logged. The Directory.Exists check that follows
                        // turns it into DirectoryCreateFailed.
                        Directory.CreateDirectory(this.ExportPath);
                    }
                    catch (Exception ex)
                    {
                        this._AppContext.WriteLog("Local Option Export Processor : Directory Create Failed. {0}", ex.Message);
                    }
                }

                if (!Directory.Exists(this.ExportPath))
                {
                    iResult = (int)EiPhoneDeviceState.DirectoryCreateFailed;
                }
                else
                {
                    // Fills the TotalSpace cache so the Export* methods below use one consistent
                    // total.
                    if (this.TotalSpace <= 0)
                    {
                        this.Weight();
                    }

                    switch (this.TypeOfProcessor)
                    {
                        case ProcessorType.LocalVoicemailExporter:
                            iResult = this.ExportVoicemails(this.Files, this.ExportPath);
                            break;

                        case ProcessorType.LocalMessageAttachmentExporter:
                        case ProcessorType.LocalNoteAttachmentExporter:
                        case ProcessorType.LocalWhatsAppAttachmentExporter:
                        case ProcessorType.LocalKikAttachmentExporter:
                            iResult = this.ExportAttachments(this.Files, this.ExportPath);
                            break;

                        case ProcessorType.LocalPhotoExporter:
                            iResult = this.ExportPhotos(this.Files, this.ExportPath);
                            break;

                        case ProcessorType.LocalMusicExporter:
                        case ProcessorType.LocalVideoExporter:
                            iResult = this.ExportMedias(this.Files, this.ExportPath);
                            break;

                        case ProcessorType.LocalAppPhotoExporter:
                        case ProcessorType.LocalAppVideoExporter:
                        case ProcessorType.LocalAppDocumentExporter:
                        case ProcessorType.LocalViberAttachmentExporter:
                            iResult = this.ExportAppFiles(this.Files, this.ExportPath);
                            break;

                        case ProcessorType.LocalVoiceMemosExporter:
                            iResult = this.ExportVoicememos(this.Files, this.ExportPath);
                            break;
                    }
                }
            }

            if (iResult != (int)EiPhoneDeviceState.Success)
            {
                this.OnProgressFailured(iResult, null);
            }

            this.OnProgressCompleted(null);
            return iResult;
        }

        /// <summary>
        /// Only sets a flag, which the Export* loops read through OnProgressCancelled or
        /// Interrupted.
        /// </summary>
        public void Stop()
        {
            this.Interrupted = true;
        }
        #endregion

        #region IProgressor
        public void OnProgressStarted(object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressStarted(this.TypeOfProcessor);
            }
        }

        public void OnProgressCompleted(object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressCompleted(this.TypeOfProcessor);
            }
        }

        /// <summary>
        /// Forwards the fraction unchanged, so each export loop's own ratio is the overall
        /// progress.
        /// </summary>
        public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressUpdated(dblProgress, args);
            }
        }

        public void OnProgressSucceed(object obj)
        {
        }

        public void OnProgressFailured(int iError, object obj)
        {
            if (this.Progressor != null)
            {
                this.Progressor.OnProgressFailured(iError, this.TypeOfProcessor);
            }
        }

        /// <summary>
        /// True if Stop was called. Otherwise the caller's progressor decides, and with no
        /// progressor the result is false.
        /// </summary>
        public bool OnProgressCancelled()
        {
            bool isCanceled = this.Interrupted;

            if (!isCanceled)
            {
                if (this.Progressor != null)
                {
                    isCanceled = this.Progressor.OnProgressCancelled();
                }
            }
            return isCanceled;
        }
        #endregion

        #region Attachments

        /// <summary>
        /// Each element is cast to AttachmentInfoWrapper by the foreach, so an element of another
        /// type throws InvalidCastException.
        /// </summary>
        public ulong WeightAttachments(List<object> attachments)
        {
            ulong totalSize = 0;

            foreach (AttachmentInfoWrapper messageAttachment in attachments)
            {
                totalSize += (ulong)messageAttachment.Size;
            }

            return totalSize;
        }

        /// <summary>
        /// Always returns Success. Cancellation ends the loop early, and copy failures are logged
        /// per item.
        /// </summary>
        private int ExportAttachments(List<object> attachments, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int messageContentTotalCount = attachments.Count;
            int messageContentCount = 0;

            ulong valueTotalMessageContentSpace = this.Weight();
            ulong valueTotalMessageContentProcessed = 0;

            foreach (AttachmentInfoWrapper attachment in attachments)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }

                messageContentCount++;
                valueTotalMessageContentProcessed += (ulong)attachment.Size;

                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total        = messageContentTotalCount;
                args.Current      = messageContentCount;
                args.TotalSpace   = valueTotalMessageContentSpace;
                args.TotalProcessed = valueTotalMessageContentProcessed;
                args.Obj          = this.TypeOfProcessor;
                // Byte-weighted progress, sent before the item is copied. With sizes 100 and 300,
                // the first item reports 0.25 and the second 1.0.
                OnProgressUpdated((double)valueTotalMessageContentProcessed / valueTotalMessageContentSpace, args);

                try
                {
                    string fileTitle = LeafName(attachment.Name);

                    if (string.IsNullOrEmpty(fileTitle))
                    {
                        fileTitle = Path.GetFileName(attachment.Path);
                    }

                    fileTitle = Extentions.Combined(localPath, fileTitle);
                    // File.Copy without overwrite throws if the destination already exists. That
                    // is logged, and the loop moves on to the next attachment.
                    File.Copy(attachment.Path, fileTitle);
                }
                catch (Exception ex)
                {
                    this._AppContext.WriteLog("LocalAttachmentExportProcessor : Export Failed. Exception = {0}", ex.Message);
                }
            }
            return iResult;
        }
        #endregion

        #region VoiceMails

        /// <summary>
        /// Counts each content item of each message as 100 KiB, since no real sizes are read. For
        /// example, messages with 3 and 1 items give 4 × 102400 = 409600.
        /// </summary>
        public ulong WeightVoicemails(List<object> voices)
        {
            ulong totalSize = 0;

            foreach (MessageInfoWrapper voice in voices)
            {
                if (voice.Contents != null)
                {
                    totalSize += 100UL * 1024 * (uint)voice.Contents.Count;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Returns Success in every case. Copy errors are logged per content item, and cancellation
        /// ends the loops early.
        /// </summary>
        private int ExportVoicemails(List<object> voices, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int messageContentTotalCount = 0;
            int messageContentCount = 0;

            ulong valueTotalMessageContentSpace = this.Weight();
            ulong valueTotalMessageContentProcessed = 0;

            // Total Message Content Size
            foreach (MessageInfoWrapper voice in voices)
            {
                if (voice.Contents != null)
                {
                    messageContentTotalCount += voice.Contents.Count;
                }
            }

            // Export Message Contents
            foreach (MessageInfoWrapper voice in voices)
            {
                // The caller's cancellation is polled once per message. Inside a message, only
                // this instance's Stop flag is checked.
                if (this.OnProgressCancelled())
                {
                    break;
                }

                if (voice.Contents != null && voice.Contents.Count > 0)
                {
                    foreach (MessageContentWrapper voiceContent in voice.Contents)
                    {
                        if (this.Interrupted)
                        {
                            break;
                        }

                        messageContentCount++;
                        // Matches the fixed 100 KiB per item used by WeightVoicemails, so the
                        // ratio reaches 1.0 at the last item.
                        valueTotalMessageContentProcessed += 100 * 1024;

                        ProgressMsgArgs args = new ProgressMsgArgs();
                        args.Total = messageContentTotalCount;
                        args.Current = messageContentCount;
                        args.TotalSpace = valueTotalMessageContentSpace;
                        args.TotalProcessed = valueTotalMessageContentProcessed;
                        args.Obj = this.TypeOfProcessor;
                        OnProgressUpdated((double)valueTotalMessageContentProcessed / valueTotalMessageContentSpace, args);

                        try
                        {
                            // The file name is the leaf of the content Title, falling back to the
                            // file name of the source path stored in Content.
                            string fileTitle = LeafName(voiceContent.Title);

                            if (string.IsNullOrEmpty(fileTitle))
                            {
                                fileTitle = Path.GetFileName(voiceContent.Content);
                            }

                            fileTitle = Extentions.Combined(localPath, fileTitle);
                            File.Copy(voiceContent.Content, fileTitle);
                        }
                        catch (Exception ex)
                        {
                            this._AppContext.WriteLog("LocalVoicemailExportProcessor : Export Failed. Exception = {0}", ex.Message);
                        }
                    }
                }
            }
            return iResult;
        }
        #endregion

        #region Photos

        /// <summary>
        /// Sums ImageSize for each element, which must be a PhotoInfo.
        /// </summary>
        public ulong WeightPhotos(List<object> photos)
        {
            ulong totalSize = 0;

            foreach (PhotoInfo photo in photos)
            {
                totalSize += photo.ImageSize;
            }

            return totalSize;
        }

        private IHeicConverter _HEICConverter;
        private IMediaConverter _MediaConverter;

        /// <summary>
        /// Chooses among HEIC conversion, HEVC handling and a plain copy for each photo. It returns
        /// Success whatever happens per item.
        /// </summary>
        private int ExportPhotos(List<object> photos, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int totalPhotos    = photos.Count;
            int currentPhotos  = 0;

            ulong valueTotalSpace = this.Weight();
            ulong valueProcessed  = 0;

            foreach (PhotoInfo photo in photos)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }

                currentPhotos++;
                valueProcessed += photo.ImageSize;

                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total = totalPhotos;
                args.Current = currentPhotos;
                args.TotalSpace = valueTotalSpace;
                args.TotalProcessed = valueProcessed;
                args.Obj = this.TypeOfProcessor;
                // Progress is weighted by ImageSize. It is reported before the photo is written,
                // so the last photo reports 1.0 while its conversion or copy is still ahead.
                OnProgressUpdated((double)valueProcessed / valueTotalSpace, args);

                try
                {
                    string photoTitle = LeafName(photo.Title);
                    if (string.IsNullOrEmpty(photoTitle))
                    {
                        photoTitle = Path.GetFileName(photo.LocalPath);
                    }

                    // The HEIC flag takes precedence over the HEVC flag when both bits are set.
                    if ((photo.UniformType & (uint)MetaDataRawType.FileIsHeic) != 0)
                    {
                        // The destination keeps the title's base name with a ".JPG" extension. For
                        // example, "IMG_1.HEIC" gives the base name "IMG_1" plus ".JPG".
                        photoTitle = Extentions.Combined(localPath, Path.GetFileNameWithoutExtension(photoTitle), ".JPG");
                        int conver = this._HEICConverter.Heic2Jpg(photo.LocalPath, photoTitle, 90);
                        // A non-zero result from the converter is logged as an error code. The
                        // loop continues.
                        if (conver != 0)
                        {
                            this._AppContext.WriteLog("LocalPhotoExportProcessor : HEIC Convert Failed. Error Code = {0:D}", conver);
                        }
                    }
                    else if ((photo.UniformType & (uint)MetaDataRawType.FileIsHEVC) != 0)
                    {
                        photoTitle = Extentions.Combined(localPath, photoTitle);
                        string sFormat = null;
                        IMediaAnalysizer ianalysizer = this._AppContext.GetMediaAnalysizer();
                        if (ianalysizer != null)
                        {
                            sFormat = ianalysizer.GetMediaFormat(photo.LocalPath);
                        }

                        // Falls back to a plain copy when no analyzer is available, the format is
                        // unknown, or the format is not HEVC. The format check ignores case.
                        if (string.IsNullOrEmpty(sFormat) || string.Compare("HEVC", sFormat, true) != 0)
                        {
                            File.Copy(photo.LocalPath, photoTitle);
                        }
                        else
                        {
                            // This branch is reached only with a non-null analyzer, because a null
                            // analyzer leaves sFormat null and takes the copy branch above.
                            long duration = ianalysizer.GetMediaDuration(photo.LocalPath);
                            int nRes = this._MediaConverter.HEVC2H264(photo.LocalPath, photoTitle, duration);
                            if (nRes != 0)
                            {
                                this._AppContext.WriteLog("LocalPhotoExportProcessor : HEVC Convert Failed. Error Code = {0:D}", nRes);
                            }
                        }
                    }
                    else
                    {
                        photoTitle = Extentions.Combined(localPath, photoTitle);
                        File.Copy(photo.LocalPath, photoTitle);
                        // Only this plain-copy branch calls UpdateCreateTime with the photo's
                        // DateTimeCreated on the destination path. Converted files do not get it.
                        photoTitle.UpdateCreateTime(photo.DateTimeCreated);
                    }
                }
                catch(Exception ex)
                {
                    this._AppContext.WriteLog("LocalPhotoExportProcessor : Export Failed. Exception = {0}", ex.Message);
                }
            }
            return iResult;
        }
        #endregion

        #region Medias

        /// <summary>
        /// Each element must be a DeviceMediaItem. FileSize is summed as ulong.
        /// </summary>
        public ulong WeightMedias(List<object> medias)
        {
            ulong totalSize = 0;

            foreach (DeviceMediaItem media in medias)
            {
                totalSize += (ulong)media.FileSize;
            }

            return totalSize;
        }

        private int ExportMedias(List<object> medias, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int totalMedias = medias.Count;
            int currentMedias = 0;

            ulong valueTotalSpace = this.Weight();
            ulong valueProcessed = 0;

            foreach (DeviceMediaItem media in medias)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }

                currentMedias++;
                valueProcessed += (ulong)media.FileSize;

                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total = totalMedias;
                args.Current = currentMedias;
                args.TotalSpace = valueTotalSpace;
                args.TotalProcessed = valueProcessed;
                args.Obj = this.TypeOfProcessor;
                OnProgressUpdated((double)valueProcessed / valueTotalSpace, args);

                try
                {
                    // The name comes from the Title without its extension, plus the extension of
                    // the source file. For example, Title "Song" with a FilePath ending in ".mp3"
                    // passes "Song" and ".mp3".
                    string fileName = Extentions.Combined(localPath, 
                                                          Path.GetFileNameWithoutExtension(media.Title),
                                                          Path.GetExtension(media.FilePath));
                    File.Copy(media.FilePath, fileName);
                }
                catch (Exception ex)
                {
                    this._AppContext.WriteLog("LocalMediaExportProcessor : Export Failed. Exception = {0}", ex.Message);
                }
            }

            return iResult;
        }
        #endregion

        #region Voicememos
        /// <summary>
        /// Each element must be a VoiceInfoWrapper. Its Size is summed.
        /// </summary>
        public ulong WeightVoicememos(List<object> voices)
        {
            ulong totalSize = 0;

            foreach (VoiceInfoWrapper voice in voices)
            {
                totalSize += (ulong)voice.Size;
            }

            return totalSize;
        }

        private int ExportVoicememos(List<object> voices, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int totalVoiceMemoesCount = voices.Count;
            int currentVoiceMemoesCount = 0;

            ulong valueTotalSpace = this.Weight();
            ulong valueProcessed = 0;

            foreach (VoiceInfoWrapper voice in voices)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }

                currentVoiceMemoesCount++;
                valueProcessed += (ulong)voice.Size;

                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total = totalVoiceMemoesCount;
                args.Current = currentVoiceMemoesCount;
                args.TotalSpace = valueTotalSpace;
                args.TotalProcessed = valueProcessed;
                args.Obj = this.TypeOfProcessor;
                OnProgressUpdated((double)valueProcessed / valueTotalSpace, args);

                try
                {
                    // Uses only the leaf of Name, with no fallback to the source file name when
                    // that leaf is empty.
                    string fileTitle = Extentions.Combined(localPath, LeafName(voice.Name));
                    File.Copy(voice.Path, fileTitle);
                }
                catch (Exception ex)
                {
                    this._AppContext.WriteLog("LocalVoiceExportProcessor : Export Failed. Exception = {0}", ex.Message);
                }
            }

            return iResult;
        }
        #endregion

        #region App InformationsFiles
        /// <summary>
        /// Each element must be an AppFileInfo. Its Size is summed.
        /// </summary>
        public ulong WeightAppFiles(List<object> files)
        {
            ulong totalSize = 0;

            foreach (AppFileInfo file in files)
            {
                totalSize += (ulong)file.Size;
            }

            return totalSize;
        }

        /// <summary>
        /// Copies app files one by one, naming each by the leaf of its Title or the source file
        /// name. It always returns Success and logs failures per file.
        /// </summary>
        private int ExportAppFiles(List<object> files, string localPath)
        {
            int iResult = (int)EiPhoneDeviceState.Success;

            int totalAppFiles = files.Count;
            int currentAppFiles = 0;

            ulong valueTotalSpace = this.Weight();
            ulong valueProcessed = 0;

            foreach (AppFileInfo file in files)
            {
                if (this.OnProgressCancelled())
                {
                    break;
                }

                currentAppFiles++;
                valueProcessed += (ulong)file.Size;

                ProgressMsgArgs args = new ProgressMsgArgs();
                args.Total = totalAppFiles;
                args.Current = currentAppFiles;
                args.TotalSpace = valueTotalSpace;
                args.TotalProcessed = valueProcessed;
                args.Obj = this.TypeOfProcessor;
                // The ratio uses the total cached by Weight, so it reaches 1.0 on the last file
                // when sizes do not change in between.
                OnProgressUpdated((double)valueProcessed / valueTotalSpace, args);

                try
                {
                    string fileName = LeafName(file.Title);

                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = Path.GetFileName(file.LocalPath);
                    }

                    fileName = Extentions.Combined(localPath, fileName);
                    File.Copy(file.LocalPath, fileName);
                }
                catch (Exception ex)
                {
                    this._AppContext.WriteLog("LocalAppFileExportProcessor : Export Failed. Exception = {0}", ex.Message);
                }
            }

            return iResult;
        }
        #endregion
    }
}
