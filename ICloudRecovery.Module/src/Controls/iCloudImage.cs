/*
 * Displays the image of an iCloud file, downloading the file when no local source is given.
 * LoadImage hands a supplied path to the base loader. Otherwise it reports Loading, obtains a
 * download URL when the node has none, and calls Download. Download first looks the file up in the
 * SQLite record by DownloadID, then tries up to three downloads into the iCloud save folder. Each
 * image state is mirrored into the bound model's Status, and _isLoaded is rechecked before each
 * stage so an unloaded control stops further work.
 */
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.WebHelper;
using System;
using System.Threading;
using System.Windows;
using TS.ControlLibV2.Enums;

namespace ICloudRecovery.Module.Controls;

public class iCloudImage : ICloudRecovery.Module.Controls.Image
{
    //加载图片
    protected override void OnLoaded(string sourceImage, int width = 0, int height = 0)
    {
        LoadImage(sourceImage, width, height);
    }

    private void LoadImage(string sourceImage, int width = 0, int height = 0)
    {
        // Waits 100 ms on the calling thread before checking _isLoaded, so a control unloaded
        // during that delay does nothing.
        Thread.Sleep(100);
        if (!_isLoaded)
        {
            return;
        }
        if (!string.IsNullOrEmpty(sourceImage))
        {
            base.OnLoaded(sourceImage, width, height);
            return;
        }
        // State changes are run on the application's dispatcher thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            ImageStateChanged(ImageState.Loading);
        });

        // A missing model or node returns with the state left at Loading.
        if (!_isLoaded || VM?.Node == null) return;
        if (string.IsNullOrEmpty(VM.Node.URL))
        {
            if (!_isLoaded)
            {
                return;
            }
            // A node without a URL gets one from the signed-in iCloud session; an empty result
            // reports LoadError without any download attempt.
            VM.Node.URL = SignIniCloudVM.Instance.iCloud.DownloadDiskFile(VM.Node.DownloadID, VM.Node.Name);
            if (!string.IsNullOrEmpty(VM.Node.URL))
            {
                Download();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ImageStateChanged(ImageState.LoadError);
                });
            }
        }
        else
        {
            Download();
        }
    }

    /// <summary>
    /// OnLoad reads the whole bitmap into memory at load time, so the downloaded file is not held
    /// open afterwards.
    /// </summary>
    protected override System.Windows.Media.Imaging.BitmapCacheOption GetCacheOption()
    {
        return System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
    }

    protected override void OnUnLoaded()
    {
        base.OnUnLoaded();
    }

    protected override void ImageStateChanged(ImageState e)
    {
        base.ImageStateChanged(e);

        // Only an iCloudFileModel data context is updated, and each image state maps to one
        // download status.
        if (this.DataContext is iCloudFileModel model)
        {
            switch (e)
            {
                case ImageState.Default:
                    model.Status = DownloadFileStatus.NotDownload;
                    break;
                case ImageState.Loading:
                    model.Status = DownloadFileStatus.Downloading;
                    break;
                case ImageState.Loaded:
                    model.Status = DownloadFileStatus.DownloadSuccess;
                    // Records the model's path under its DownloadID, which Download looks up
                    // before fetching again.
                    NetworkFileInfoSqliteHelper.Instance.AddOrReplace(model.Node.DownloadID, model.Path, null);
                    break;
                case ImageState.LoadError:
                    model.Status = DownloadFileStatus.DownloadFailed;
                    break;
            }
        }
    }

    //加载Image方法
    void Download()
    {
        if (!_isLoaded)
        {
            return;
        }
        // A stored entry skips the download. The path becomes the stored video image if there is
        // one, or else the stored file path, and no further state change is raised.
        var mediaInfo = NetworkFileInfoSqliteHelper.Instance.GetItemByUrl(VM.Node.DownloadID);
        if (mediaInfo != null)
        {
            VM.Path = string.IsNullOrEmpty(mediaInfo.VideoImage) ? mediaInfo.Path : mediaInfo.VideoImage;
            return;
        }
        //文件本地保存地址
        string locPath = System.IO.Path.Combine(CommonVar.iColudSavePath, FileUtil.RemoveInvalidChar(VM.Node.Name, "_") + "." + VM.Node.Extension);
        using (WebClientPro client = new WebClientPro(VM.Node.Size))
        {
            var success = false;

            // At most three attempts; an unload between attempts returns without reporting a final
            // state.
            for (int i = 0; i < 3; i++)
            {
                //客户终止下载
                if (!_isLoaded)
                {
                    return;
                }
                try
                {
                    // A false result clears the URL and requests a fresh one for the next attempt.
                    success = client.Download(VM.Node.URL, locPath, 1);
                }
                catch (Exception e)
                {
                    LogUtil.Error($"Download Error:{VM.Node.URL}\r\n{e.Message}", e);
                    // After an exception a fresh URL is stored and the next attempt uses it; if all
                    // attempts fail, LoadError is raised after the loop.
                    VM.Node.URL = null;
                    VM.Node.URL = SignIniCloudVM.Instance.iCloud.DownloadDiskFile(VM.Node.DownloadID, VM.Node.Name);
                    continue;
                }

                if (success)
                {
                    if (VM != null)
                    {
                        VM.Path = locPath;
                    }
                    break;
                }
                else
                {
                    VM.Node.URL = null;
                    VM.Node.URL = SignIniCloudVM.Instance.iCloud.DownloadDiskFile(VM.Node.DownloadID, VM.Node.Name);
                }
            }

            // success stays false unless an attempt succeeded, so three failed attempts report
            // LoadError.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ImageStateChanged(success ? ImageState.Loaded : ImageState.LoadError);
            });
        }
    }

    private iCloudFileModel VM
    {
        get
        {
            return GetPhoto();
        }
    }

    private iCloudFileModel _vm;
    /// <summary>
    /// Reads the data context on the dispatcher thread and caches it once it is an iCloudFileModel,
    /// so later data context changes are not picked up. A context of another type yields null and
    /// is read again on the next access.
    /// </summary>
    private iCloudFileModel GetPhoto()
    {

        if (_vm != null)
        {
            return _vm;
        }
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (this.DataContext is iCloudFileModel model)
            {
                _vm = model;
            }
        });

        return _vm;
    }
}
