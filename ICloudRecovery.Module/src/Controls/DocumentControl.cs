/*
 * Previews a file inside a Document-derived control by picking one of three routes. A path
 * converted earlier is shown at once from the shared DocumentHelper.AllDocs cache. A text file is
 * decoded from its first 3 KB and shown in a wrapping, scrolled TextBlock. HWP, Office and PDF
 * files are rendered to a temporary PNG through TS.Document.NamedPipeDoc, and the result is then
 * cached. Background work runs on thread-pool tasks, and changes to Content and State made from
 * those tasks go back through the Dispatcher.
 */
using global::Helper.CharsetDetector;
using ICloudRecovery.Module.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Enums;
using CYSAREX.Preview.Controls;

namespace ICloudRecovery.Module.Controls
{
    public class DocumentControl : Document
    {
        /// <summary>
        /// Defaults to false. It is set to true when a file takes the render-to-PNG route and to
        /// false for text; cache hits and early failures leave it as it was.
        /// </summary>
        public static readonly DependencyProperty IsImageProperty = DependencyProperty.Register(nameof(IsImage), typeof(bool), typeof(DocumentControl), new PropertyMetadata(false));
        public bool IsImage
        {
            get { return (bool)GetValue(IsImageProperty); }
            set { SetValue(IsImageProperty, value); }
        }

        /// <summary>
        /// One Image element is reused for every rendered or cached preview; only its SourceImage
        /// changes between loads.
        /// </summary>
        private Image _img = new Image();
        /// <summary>
        /// Restarted by each SaveAsImage call and read on failure to tell a timeout apart from any
        /// other failure.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();

        /// <summary>
        /// Sets State to Loading before anything else; the cache, text, converter and unsupported
        /// routes each set the final state separately, mostly from a background task through the
        /// Dispatcher.
        /// </summary>
        protected override void ReadFile(string path)
        {
            SetValue(StatePropertyKey, FileLoadedState.Loading);
            if(string.IsNullOrEmpty(path))
            {
                SetValue(StatePropertyKey, FileLoadedState.Fail);
                return;
            }
            // A hit means this path was converted before, so the stored PNG path is reused without
            // calling the converter again.
            if(Helper.DocumentHelper.AllDocs.TryGetValue(path, out var outFile))
            {
                _img.SourceImage = outFile;
                this.Content = _img;
                // State becomes Success only after a 200 ms background pause and is posted back
                // with Dispatcher.Invoke, so it is not set while ReadFile is still running.
                Task.Run(() => {
                    Thread.Sleep(200);
                    this.Dispatcher.Invoke(() => {
                        this.SetValue(StatePropertyKey, FileLoadedState.Success);
                    });
                });
                return;
            }
            SetValue(StatePropertyKey, FileLoadedState.Loading);
            if (!File.Exists(path))
            {
                SetValue(StatePropertyKey, FileLoadedState.Fail);
                return;
            }
            var fileName = System.IO.Path.GetFileName(path);
            // A name without an extension cannot be classified, so the name from an IPreview data
            // context is used for the type checks, while path still names the file on disk.
            // Example: a stored file named 0A1B whose preview name is notes.txt is read as text.
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(fileName)))
            {
                if (this.DataContext is CYSAREX.Preview.Interfaces.IPreview preview)
                {
                    fileName = preview.FileName;
                }
            }
            if (IsTxt(fileName))
            {
                IsImage = false;
                Task.Run(new Action(() =>
                {
                    var str = new StringBuilder();
                    using (var sr = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Reads at most 3 * 1024 = 3072 bytes. A 10,000-byte file shows only its
                        // first 3072 bytes, while a 500-byte file is read whole.
                        byte[] bytes = new byte[sr.Length > 3*1024 ? 3*1024 : sr.Length];
                        int len = sr.Read(bytes, 0, bytes.Length);
                        // UTF-8 stays the encoding when detection returns nothing or throws.
                        Encoding encoding = Encoding.UTF8;
                        try
                        {
                            var info = UtfUnknown.CharsetDetector.DetectFromBytes(bytes);
                            if (info?.Detected != null)
                            {
                                encoding = info.Detected.Encoding;
                            }
                        }
                        catch
                        {
                        }
                        // Only the len bytes actually read are decoded, not the rest of the
                        // buffer.
                        str.Append(encoding.GetString(bytes, 0, len));
                    }
                    var content = str.ToString();
                   
                    // The TextBlock and ScrollViewer are built on the UI thread because WPF
                    // elements belong to the thread that creates them.
                    this.Dispatcher.Invoke(() =>
                    {
                        var tb = new System.Windows.Controls.TextBlock();
                        tb.Text = content;
                        tb.TextWrapping = TextWrapping.Wrap;
                        var sv = new System.Windows.Controls.ScrollViewer();
                        sv.Style = (Style)App.Current.FindResource("ICR_SV_CommonStyle");
                        sv.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                        // Horizontal scrolling is disabled so the TextBlock gets the viewport
                        // width and its wrapping takes effect.
                        sv.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
                        sv.Content = tb;
                        this.Content = sv;
                        this.SetValue(StatePropertyKey, FileLoadedState.Success);
                    });

                }));
            }
            else
            {
                // HWP and Office files also need their matching support flag, while PDF files go
                // to the converter unconditionally. Any other type fails after a 200 ms pause.
                if(
                    (Helper.DocumentHelper.IsHwp(fileName) && Helper.DocumentHelper.IsSupportHwp) || 
                    (Helper.DocumentHelper.IsSupportOfficePreview(fileName) && Helper.DocumentHelper.IsSupportOffice) ||
                    Helper.DocumentHelper.IsPdf(fileName)
                )
                {
                     SaveAsImage(path, fileName);
                }
                else
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(200);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.SetValue(StatePropertyKey, FileLoadedState.Fail);
                        });
                    });
                }
              
            }
        }

        /// <summary>
        /// Cancel is called on the shared NamedPipeDoc instance before the new request. A
        /// background task then waits 1000 ms and asks for a PNG at a new GUID-named file in the
        /// temp folder. On success it caches path to the output file and shows it.
        /// </summary>
        private void SaveAsImage(string path, string fileName)
        {
            IsImage = true;
            // base.Timeout is multiplied by 1000, so it is taken as seconds. For example, 15 gives
            // 15000 ms, which is passed to the converter and used in the timeout test below.
            int timeOut = base.Timeout * 1000;
            sw.Restart();
            TS.Document.NamedPipeDoc.Instance.Cancel();
            Task.Run(new Action(() =>
            {
                Thread.Sleep(1000);
                var outFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                TS.ControlLibV2.Utils.LogUtil.Info("Start SaveAsImage");
                // outFile is passed by ref, so the path that is shown and cached is whatever the
                // converter leaves in it, not necessarily the generated name.
                if (!TS.Document.NamedPipeDoc.Instance.SaveAsImage(path, System.IO.Path.GetExtension(fileName), ref outFile, timeOut))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.SetValue(StatePropertyKey, FileLoadedState.Fail);
                        // The stopwatch started before the 1000 ms pause. With a 15000 ms limit, a
                        // failure at 14500 ms counts as a timeout (14500 + 1000 > 15000), but one
                        // at 5000 ms does not.
                        if (sw.ElapsedMilliseconds + 1000 > timeOut) // PDF打开超时
                        {
                            TS.ControlLibV2.Utils.LogUtil.Info("Timeout");
                            base.TimeoutCmd?.Execute(null);
                        };
                    });

                    TS.ControlLibV2.Utils.LogUtil.Info($"Fail SaveAsImage");
                    return;
                }
                TS.ControlLibV2.Utils.LogUtil.Info($"Success SaveAsImage:{outFile}");

                // TryAdd keeps an entry already stored for this path, so a repeated conversion
                // does not replace the cached file name.
                Helper.DocumentHelper.AllDocs.TryAdd(path, outFile);
                this.Dispatcher.Invoke(() =>
                {
                    _img.SourceImage = outFile;
                    this.Content = _img;
                    this.SetValue(StatePropertyKey, FileLoadedState.Success);
                });
            }));
        }
    }
}
