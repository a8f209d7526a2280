namespace ICloudRecovery.Module.Helper;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DeviceProcessor.Enums.Interlayers;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;

/// <summary>
/// Records of app files kept at a web address (Instagram media, head images): where each one is
/// downloaded to and how far its download got. Records are kept in memory and in the InsFileRecord
/// database; downloads go through ICR_FileHelper.
/// </summary>
public class InsFileRecordSqliteHelper : SqliteHelperBase<InsFileRecordSqliteHelper>
{
    private readonly ConcurrentDictionary<string, InsFileInfo> _records = new ConcurrentDictionary<string, InsFileInfo>();

    /// <summary>
    /// Folder the files are downloaded to.
    /// </summary>
    public static string DownloadDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseDirectoryName, "InsFiles");

    protected override void Create(string dbFile = "InsFileRecord", bool isAutoClose = true)
    {
        base.Create("InsFileRecord", false);
        try
        {
            this.Db.CodeFirst.InitTables(typeof(InsFileInfo));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Adds a record for the address unless it has one. An address that is a file on this computer
    /// counts as downloaded; a record whose downloaded file is gone is set back to not downloaded.
    /// </summary>
    public void Insert(string url, MediaType type)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        var info = FirstOrDefault(url);
        if (info != null)
        {
            if (info.Status == DownloadFileStatus.DownloadSuccess && !File.Exists(info.Path))
            {
                info.Status = DownloadFileStatus.NotDownload;
            }
            return;
        }

        info = new InsFileInfo(type) { Url = url, FileName = GetFileName(url) };
        if (File.Exists(url))
        {
            info.Path = url;
            info.Status = DownloadFileStatus.DownloadSuccess;
        }
        else
        {
            info.Path = Path.Combine(DownloadDirectory, GetLocalName(url, type));
            info.Status = File.Exists(info.Path) ? DownloadFileStatus.DownloadSuccess : DownloadFileStatus.NotDownload;
        }
        if (_records.TryAdd(url, info))
        {
            Track(info);
            this.Db.Insertable(info).ExecuteCommand();
        }
    }

    /// <summary>
    /// The record of the address, or null.
    /// </summary>
    public InsFileInfo FirstOrDefault(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }
        if (_records.TryGetValue(url, out var info))
        {
            return info;
        }
        info = this.Db.Queryable<InsFileInfo>().First(x => x.Url == url);
        if (info == null)
        {
            return null;
        }
        // A download that was running when the program closed did not finish.
        if (info.Status == DownloadFileStatus.Downloading)
        {
            info.Status = DownloadFileStatus.NotDownload;
        }
        if (_records.TryAdd(url, info))
        {
            Track(info);
            return info;
        }
        return _records[url];
    }

    /// <summary>
    /// The downloaded file of the address, or defaultPath when it is not downloaded.
    /// </summary>
    public string GetPath(string url, string defaultPath)
    {
        var info = FirstOrDefault(url);
        if (info != null && info.Status == DownloadFileStatus.DownloadSuccess && File.Exists(info.Path))
        {
            return info.Path;
        }
        return defaultPath;
    }

    /// <summary>
    /// Queues the download of one address that has a record and is not downloaded yet.
    /// </summary>
    public void Download(string url)
    {
        var info = FirstOrDefault(url);
        if (info != null && NeedsDownload(info))
        {
            ICR_FileHelper.Push(info);
        }
    }

    /// <summary>
    /// Queues the downloads of the addresses that have a record and are not downloaded yet;
    /// returns how many were queued.
    /// </summary>
    public int DownloadRange(List<string> urls)
    {
        var items = urls.Distinct().Select(FirstOrDefault).Where(x => x != null && NeedsDownload(x)).ToList();
        ICR_FileHelper.PushRange(items);
        return items.Count;
    }

    private static bool NeedsDownload(InsFileInfo info)
    {
        return info.Status != DownloadFileStatus.Downloading
            && !(info.Status == DownloadFileStatus.DownloadSuccess && File.Exists(info.Path));
    }

    /// <summary>
    /// Keeps the database row in step with the record's download state.
    /// </summary>
    private void Track(InsFileInfo info)
    {
        info.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(InsFileInfo.Status) || e.PropertyName == nameof(InsFileInfo.Path) || e.PropertyName == nameof(InsFileInfo.VideoImage))
            {
                this.Db.Updateable(info).ExecuteCommandAsync();
            }
        };
    }

    private static string GetFileName(string url)
    {
        Uri uri;
        string name = Uri.TryCreate(url, UriKind.Absolute, out uri) ? Path.GetFileName(uri.LocalPath) : Path.GetFileName(url);
        return string.IsNullOrEmpty(name) ? null : name;
    }

    /// <summary>
    /// A name unique to the address, with the address's extension or one for the media type.
    /// </summary>
    private static string GetLocalName(string url, MediaType type)
    {
        string hash;
        using (var md5 = MD5.Create())
        {
            hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty);
        }
        string ext = Path.GetExtension(GetFileName(url) ?? string.Empty);
        if (string.IsNullOrEmpty(ext))
        {
            switch (type)
            {
                case MediaType.Image:
                    ext = ".jpg";
                    break;
                case MediaType.Video:
                    ext = ".mp4";
                    break;
                case MediaType.Audio:
                    ext = ".m4a";
                    break;
            }
        }
        return hash + ext;
    }
}
