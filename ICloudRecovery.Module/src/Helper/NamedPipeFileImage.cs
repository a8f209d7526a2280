/*
 * Client side of an image preview helper process: it sends JSON requests over a pair of named
 * pipes and, for decodes, reads the pixel bytes left in a shared memory mapping. The pipe names,
 * the mapping name and the launch argument all carry the current process id, which ties one helper
 * to this process. Base-class members (CheckProcess, ConnectPipe, SendMsg) are called before and
 * during each request, while this class supplies the names, the launch directory and PATH, and
 * three requests. A single shared instance runs every request under one lock, and a failure
 * disposes the pipes and mapping so that the next call reconnects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.Model;

namespace ICloudRecovery.Module.Helper;

public class NamedPipeFileImage : NamedPipeBase
{
    /// <summary>
    /// True only for OS version 6.1 on a 64-bit OS; DecodeBuffer then returns null without
    /// contacting the helper.
    /// </summary>
    private static readonly bool _isWin764;
    /// <summary>
    /// The mapping and its view are opened on the first decode and kept until Dispose, which nulls
    /// both so that the next decode reopens them.
    /// </summary>
    private MemoryMappedFile _mappedFile;
    private MemoryMappedViewStream _mappedStream;
    /// <summary>
    /// Guards creation of the singleton; it is static because the instance does not exist yet when
    /// it is needed.
    /// </summary>
    private static readonly object _objLock;

    static NamedPipeFileImage()
    {
        _isWin764 = false;
        _objLock = new object();
        var version = Environment.OSVersion.Version;
        if (version.Major == 6 && version.Minor == 1 && Environment.Is64BitOperatingSystem)
        {
            _isWin764 = true;
        }
    }

    public override string ProcessName => "PicturePreviewService";

    /// <summary>
    /// The same process id appears in both pipe names, the shared-memory name and Arguments.
    /// </summary>
    public override string WritePipeName => $"picture_preview_service_receive_{ICR_Win32Helper.CurrentProcessPid}";

    public override string ReadPipeName => $"picture_preview_service_return_{ICR_Win32Helper.CurrentProcessPid}";

    public override string Arguments => $"UltData_for_iOS_Win {ICR_Win32Helper.CurrentProcessPid}";

    public override uint ReveiveBufferSize => 1024 * 1024;

    /// <summary>
    /// Prefers a preview-service folder under the private runtime directory when that directory
    /// resolves and exists; otherwise it falls back to the base class's directory.
    /// </summary>
    protected override string ProcessDirectory
    {
        get
        {
            var privateRuntimeDirectory = iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory();
            var serviceDirectory = string.IsNullOrWhiteSpace(privateRuntimeDirectory)
                ? null
                : Path.Combine(privateRuntimeDirectory, "preview-service");
            if (!string.IsNullOrWhiteSpace(serviceDirectory) && Directory.Exists(serviceDirectory))
            {
                return serviceDirectory;
            }

            return base.ProcessDirectory;
        }
    }

    /// <summary>
    /// Rebuilds the helper's PATH so that the service, application and runtime folders are searched
    /// before the inherited PATH.
    /// </summary>
    protected override void ConfigureProcessStartInfo(ProcessStartInfo startInfo)
    {
        if (startInfo == null)
        {
            return;
        }

        var privateRuntimeDirectory = iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory();
        // Picks the native subfolder by this process's bitness; for example, runtime directory R
        // in a 64-bit process gives R\native\x64.
        var platform = Environment.Is64BitProcess ? "x64" : "x86";
        var applicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var existingPath = startInfo.EnvironmentVariables["PATH"] ?? string.Empty;
        var pathEntries = new[]
        {
            ProcessDirectory,
            applicationDirectory,
            privateRuntimeDirectory,
            string.IsNullOrWhiteSpace(privateRuntimeDirectory)
                ? null
                : Path.Combine(privateRuntimeDirectory, "native", platform),
            string.IsNullOrWhiteSpace(privateRuntimeDirectory)
                ? null
                : Path.Combine(privateRuntimeDirectory, "managed")
        };

        // Blank entries are dropped and duplicates are removed case-insensitively, with Distinct
        // keeping the first occurrence, and the inherited PATH goes last as one entry. Example:
        // with ProcessDirectory equal to the application directory and runtime R, the result is
        // dir;R;R\native\x64;R\managed;oldPATH.
        startInfo.EnvironmentVariables["PATH"] = string.Join(
            ";",
            pathEntries
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Concat(new[] { existingPath })
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase));
    }

    private static NamedPipeFileImage _instance;
    public static NamedPipeFileImage Instance
    {
        get
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two racing threads from each creating one.
            if (_instance == null)
            {
                lock (_objLock)
                {
                    if (_instance == null)
                    {
                        _instance = new NamedPipeFileImage();
                    }
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Taken by every request, so requests never interleave on the shared pipes and mapping; a
    /// decode's bytes are read from shared memory before another request can be sent.
    /// </summary>
    private readonly object _decodeLock = new object();
    private NamedPipeFileImage()
    {
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public byte[] DecodeBuffer(string filePath, int maxPixelSize, out bool hasAlpha)
    {
        // hasAlpha is set to true on this and every other failure path.
        if (_isWin764)
        {
            hasAlpha = true;
            return null;
        }
        // An error from File.Exists counts as a missing file; both checks run before the lock, so
        // a missing file never waits behind other requests.
        try
        {
            if (!File.Exists(filePath))
            {
                hasAlpha = true;
                return null;
            }
        }
        catch
        {
            hasAlpha = true;
            return null;
        }
        lock (_decodeLock)
        {
            hasAlpha = true;
            try
            {
                if (!CheckProcess())
                {
                    return null;
                }
                // Pipes are rebuilt only when the write pipe is absent or disconnected; if either
                // connect fails within TimeOut, everything is disposed and null is returned.
                if (_writePipe == null || !_writePipe.IsConnected)
                {
                    _writePipe = new NamedPipeClientStream(
                        ".", WritePipeName, PipeDirection.InOut);
                    _readPipe = new NamedPipeClientStream(
                        ".", ReadPipeName, PipeDirection.InOut);
                    if (!ConnectPipe(_writePipe, TimeOut) || !ConnectPipe(_readPipe, TimeOut))
                    {
                        Dispose();
                        return null;
                    }
                }

                if (_mappedFile == null)
                {
                    // The mapping must already exist under the id-based name, otherwise
                    // OpenExisting throws and the catch disposes and returns null. The view covers
                    // the first 6291456 bytes (6 MiB).
                    _mappedFile = MemoryMappedFile.OpenExisting(
                        $"picture_preview_service_shared_mem_{ICR_Win32Helper.CurrentProcessPid}",
                        MemoryMappedFileRights.ReadWrite);
                    _mappedStream = _mappedFile.CreateViewStream(0, 6291456, MemoryMappedFileAccess.ReadWrite);
                }
                if (_mappedFile == null || _mappedStream == null)
                {
                    Dispose();
                    return null;
                }


                // Decode requests send Cmd 0 and size requests send Cmd 1.
                var json = SerializableHelper.JsonSerializeCaseName(new FreeImageDecodeMethod
                {
                    Cmd = 0,
                    Max_pixel_size = maxPixelSize,
                    File_path = filePath
                });
                var pipeMsg = SendMsg<FreeImageDecodeResult>(json);
                // A null reply or any nonzero Code counts as failure, and hasAlpha then stays
                // true.
                if (pipeMsg == null || pipeMsg.Code != 0)
                {
                    return null;
                }
                hasAlpha = pipeMsg.Data.Need_alpha;

                // The reply holds only metadata; the bytes sit in the mapping as a 4-byte length
                // at offset 4, followed by the data from offset 8.
                _mappedStream.Seek(4, SeekOrigin.Begin);
                var lenBuffer = new byte[4];
                _mappedStream.Read(lenBuffer, 0, lenBuffer.Length);
                // BitConverter uses the machine's byte order, which is little-endian on x86 and
                // x64.
                var len = BitConverter.ToInt32(lenBuffer, 0);

                var buffer = new byte[len];
                var offset = 0;
                // Read may return fewer bytes than requested, so it loops until len bytes are
                // copied.
                while (offset < len)
                {
                    var readCount = _mappedStream.Read(buffer, offset, len - offset);
                    offset += readCount;
                }

                return buffer;
            }
            catch (Exception ex)
            {
                // Any exception drops the pipes and mapping, so the next call starts from a fresh
                // connection.
                Dispose();
                ICR_LogHelper.WriteLog("DecodeImage", ex);
            }
            return null;
        }
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public BitmapSource DecodeImage(string filePath, int maxPixelSize, out bool hasAlpha)
    {
        // Same request path as DecodeBuffer, but without its OS and file-existence checks; the
        // bytes are turned into a BitmapSource by ToBitmap.
        lock (_decodeLock)
        {
            hasAlpha = true;
            try
            {
                if (!CheckProcess())
                {
                    return null;
                }
                if (_writePipe == null || !_writePipe.IsConnected)
                {
                    _writePipe = new NamedPipeClientStream(
                        ".", WritePipeName, PipeDirection.InOut);
                    _readPipe = new NamedPipeClientStream(
                        ".", ReadPipeName, PipeDirection.InOut);
                    if (!ConnectPipe(_writePipe, TimeOut) || !ConnectPipe(_readPipe, TimeOut))
                    {
                        Dispose();
                        return null;
                    }
                }

                if (_mappedFile == null)
                {
                    _mappedFile = MemoryMappedFile.OpenExisting(
                        $"picture_preview_service_shared_mem_{ICR_Win32Helper.CurrentProcessPid}",
                        MemoryMappedFileRights.ReadWrite);
                    _mappedStream = _mappedFile.CreateViewStream(0, 6291456, MemoryMappedFileAccess.ReadWrite);
                }
                if (_mappedFile == null || _mappedStream == null)
                {
                    Dispose();
                    return null;
                }

                var json = SerializableHelper.JsonSerializeCaseName(new FreeImageDecodeMethod
                {
                    Cmd = 0,
                    Max_pixel_size = maxPixelSize,
                    File_path = filePath
                });
                var pipeMsg = SendMsg<FreeImageDecodeResult>(json);
                if (pipeMsg == null || pipeMsg.Code != 0)
                {
                    return null;
                }
                hasAlpha = pipeMsg.Data.Need_alpha;

                _mappedStream.Seek(4, SeekOrigin.Begin);
                var lenBuffer = new byte[4];
                _mappedStream.Read(lenBuffer, 0, lenBuffer.Length);
                var len = BitConverter.ToInt32(lenBuffer, 0);

                var buffer = new byte[len];
                var offset = 0;
                while (offset < len)
                {
                    var readCount = _mappedStream.Read(buffer, offset, len - offset);
                    offset += readCount;
                }

                return buffer.ToBitmap();
            }
            catch (Exception ex)
            {
                Dispose();
                ICR_LogHelper.WriteLog("DecodeImage", ex);
            }
            return null;
        }
    }

    /// <summary>
    /// Sends Cmd 1 and builds the size from the reply's Width and Height without opening the
    /// mapping; every failure returns Size.Empty.
    /// </summary>
    public Size GetImageSize(string path)
    {
        lock (_decodeLock)
        {
            try
            {
                if (!CheckProcess())
                {
                    return Size.Empty;
                }
                if (_writePipe == null || !_writePipe.IsConnected)
                {
                    _writePipe = new NamedPipeClientStream(
                        ".", WritePipeName, PipeDirection.InOut);
                    _readPipe = new NamedPipeClientStream(
                        ".", ReadPipeName, PipeDirection.InOut);
                    if (!ConnectPipe(_writePipe, TimeOut) || !ConnectPipe(_readPipe, TimeOut))
                    {
                        Dispose();
                        return Size.Empty;
                    }
                }

                var json = SerializableHelper.JsonSerializeCaseName(new FreeImageSizeMethod
                {
                    Cmd = 1,
                    File_path = path
                });
                var pipeMsg = SendMsg<FreeImageDecodeResult>(json);
                if (pipeMsg == null || pipeMsg.Code != 0)
                {
                    return Size.Empty;
                }
                return new Size(pipeMsg.Data.Width, pipeMsg.Data.Height);
            }
            catch (Exception ex)
            {
                Dispose();
                ICR_LogHelper.WriteLog("GetImageSize", ex);
            }
            return Size.Empty;
        }
    }

    /// <summary>
    /// Releases the base resources, then the view, then the mapping it belongs to; errors are
    /// swallowed and both fields are nulled in any case, so later requests reopen them.
    /// </summary>
    public override void Dispose()
    {
        try
        {
            base.Dispose();
            _mappedStream?.Dispose();
            _mappedFile?.Dispose();
        }
        catch (Exception)
        {
        }
        _mappedFile = null;
        _mappedStream = null;
    }
}
