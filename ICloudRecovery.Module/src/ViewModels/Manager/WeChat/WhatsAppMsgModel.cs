/*
 * Defines the stored, observable record for one chat message and the empty per-app subclasses
 * built on it. ServiceStack attributes decide which properties become columns and indexes. Data
 * and Info are marked Ignore and hold runtime state: the parsed message and its attachment
 * download state. When an attachment reports a finished download, the model rewrites Content and
 * raises a change notification. The IPreview members work out path, name, size, thumbnail and file
 * type from Data and MessageType instead of storing them.
 */
using System;
using System.IO;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager;
using ServiceStack.DataAnnotations;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat;

public class MsgModel : ViewModelBaseOld, IPreview
{
    public MsgModel()
    {
    }

    private string _content = string.Empty;
    private bool _isSelected;

    /// <summary>
    /// Id is the auto-incremented row key. UniqId has its own unique index, so storing two messages
    /// with the same UniqId fails at the database.
    /// </summary>
    [PrimaryKey]
    [Required]
    [Index(Unique = true)]
    [AutoIncrement]
    public long Id { get; set; }

    [Required]
    [Index(Unique = true)]
    public int UniqId { get; set; }

    /// <summary>
    /// Ignored by the ORM, so it is not restored when a row is loaded. Path, FileName and
    /// PreviewImage read it with null-conditional access.
    /// </summary>
    [Ignore]
    public StructWechatMessage Data { get; set; }

    [Index(Unique = false)]
    [StringLength(100)]
    public string MsgKey { get; set; }

    [StringLength(int.MaxValue)]
    public string DataStruct { get; set; }

    public bool IsMine { get; set; }

    [Index(Unique = false)]
    public DateTime SendTime { get; set; }

    public bool ShowSendTime { get; set; }

    [Index(Unique = false)]
    public MsgType MessageType { get; set; }

    public AttachmentsType AttachType { get; set; }

    /// <summary>
    /// The setter raises a notification even when the value has not changed.
    /// </summary>
    [StringLength(int.MaxValue)]
    public string Content
    {
        get { return _content; }
        set
        {
            _content = value;
            RaisePropertyChanged(nameof(Content));
        }
    }

    [StringLength(int.MaxValue)]
    public string TitleContent { get; set; }

    [StringLength(int.MaxValue)]
    public string Tag { get; set; }

    [StringLength(100)]
    public string SenderDisplayName { get; set; }

    public bool IsDelete { get; set; }

    [Index(Unique = false)]
    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            RaisePropertyChanged(nameof(IsSelected));
        }
    }

    public bool IsSendOrRecSuccess { get; set; }

    [StringLength(100)]
    public string FileSize { get; set; }


    private InsFileInfo _info;

    [Ignore]
    public InsFileInfo Info
    {
        get => _info;
        set
        {
            // Assigning the same instance again returns early, so the handler is never attached
            // twice.
            if (_info == value)
            {
                return;
            }

            // Detaching from the previous file stops its later status changes from rewriting this
            // message's Content.
            if (_info != null)
            {
                _info.PropertyChanged -= FileInfo_PropertyChanged;
            }

            _info = value;
            if (_info != null)
            {
                _info.PropertyChanged += FileInfo_PropertyChanged;
            }
            RaisePropertyChanged(nameof(Info));
        }
    }


    private void FileInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is InsFileInfo fileInfo)
        {
            // Only changes to Status or VideoImage are handled. Changes to any other property are
            // ignored.
            if (Equals("Status", e.PropertyName) || Equals("VideoImage", e.PropertyName))
            {
                if (DownloadFileStatus.DownloadSuccess.Equals(fileInfo.Status) ||
                    DownloadFileStatus.FileExpired.Equals(fileInfo.Status))
                {
                    // An expired file passes the outer test but leaves Content unchanged; only a
                    // successful download writes it.
                    if (DownloadFileStatus.DownloadSuccess.Equals(fileInfo.Status))
                    {
                        // Image, sticker, emoji and video messages all take the image string from
                        // the file. For example, a finished video shows its image string as
                        // Content.
                        if (MsgType.Image.Equals(MessageType) || MsgType.Sticker.Equals(MessageType) ||
                            MsgType.Emoji.Equals(MessageType) || MsgType.Video.Equals(MessageType))
                        {
                            Content = fileInfo.GetImage;
                        }
                        else if (MsgType.Audio.Equals(MessageType))
                        {
                            // For audio, Content becomes the duration from Data rather than
                            // anything from the downloaded file.
                            Content = Data.duration;
                        }
                    }
                }
            }
        }
    }

    public string Path
    {
        // The backup copy's path is what previews open. The setter discards assignments.
        get => Data?.media_backup;
        set { }
    }

    public string FileName
    {
        get
        {
            if (!string.IsNullOrEmpty(Data?.media_path))
            {
                // The name comes from media_path, not media_backup. For example, "x/y/a.jpg" gives
                // "a.jpg". Without a media_path the name is an empty string.
                return System.IO.Path.GetFileName(Data?.media_path);
            }

            return "";
        }
        set { }
    }

    private long _fileSize = 0;

    long IPreview.FileSize
    {
        get
        {
            // Only a positive length is cached, so a zero-length or missing file is measured again
            // on every read.
            if (_fileSize > 0)
            {
                return _fileSize;
            }

            try
            {
                // A null or missing Path makes FileInfo or Length throw. The catch swallows that
                // and the size stays 0.
                _fileSize = new FileInfo(Path).Length;
            }
            catch
            {
            }

            return _fileSize;
        }
        set { }
    }


    public string PreviewImage
    {
        // Recomputed on every read through AnalysisUtil, with no caching.
        get => AnalysisUtil.GetVideoImage(Data?.media_backup);
        set { }
    }

    public FileType Type
    {
        get
        {
            // Location counts as an image and Instant_Video as a video. Every other type,
            // including Text and None, counts as a document.
            switch (MessageType)
            {
                case MsgType.Image:
                case MsgType.Sticker:
                case MsgType.Emoji:
                case MsgType.Location:
                    return FileType.Image;
                case MsgType.Audio:
                    return FileType.Audio;
                case MsgType.Video:
                case MsgType.Instant_Video:
                    return FileType.Video;
                default:
                    return FileType.Document;
            }
        }
        set { }
    }
}

/// <summary>
/// Adds no members. As a separate type it has the same columns under its own type name, which
/// OrmLite uses as the default table name.
/// </summary>
public class WeChatMessageModel : MsgModel
{

}

public class WhatsAppMessageModel : MsgModel
{

}

public class LineMessageModel : MsgModel
{

}

public class ViberMessageModel : MsgModel
{

}

public class InstagramMessageModel : MsgModel
{

}

public class KakaoTalkMessageModel : MsgModel
{

}

public class KikMessageModel : MsgModel
{

}
