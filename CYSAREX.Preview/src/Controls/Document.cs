/*
 * A WPF content control that shows the text of a file as its Content whenever FilePath changes.
 * Setting FilePath runs ReadFile, which moves State to Loading and then checks that the file
 * exists, that it is within the size limit built from MaxSize and FileSizeUnit, and that its
 * extension is in the text-extension table. If all checks pass, the file is read on a background
 * task and the result is applied through the dispatcher. Each real change of State is passed to
 * LoadResultCmd. A version counter stops an older, slower read from overwriting the result of a
 * newer one.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TS.ControlLibV2.Enums;
using CYSAREX.Preview.Enums;

namespace CYSAREX.Preview.Controls
{
    public class Document : ContentControl
    {
        /// <summary>
        /// Picks the PropertyMetadata overload from the callbacks given. A coerce callback is
        /// ignored when no change callback is supplied, because the first branch returns before it
        /// is looked at.
        /// </summary>
        private static DependencyProperty Register<T>(string key, T defaultValue,
            PropertyChangedCallback propertyChangedCallback = null,
            CoerceValueCallback coerceValueCallback = null)
        {
            if (propertyChangedCallback == null)
            {
                return DependencyProperty.Register(key, typeof(T), typeof(Document),
                    new PropertyMetadata(defaultValue));
            }

            if (coerceValueCallback == null)
            {
                return DependencyProperty.Register(key, typeof(T), typeof(Document),
                    new PropertyMetadata(defaultValue, propertyChangedCallback));
            }

            return DependencyProperty.Register(key, typeof(T), typeof(Document),
                new PropertyMetadata(defaultValue, propertyChangedCallback, coerceValueCallback));
        }

        /// <summary>
        /// The default is null, so reading starts only once a path is assigned; assigning the same
        /// string again raises no change and so causes no reload.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            Register<string>("FilePath", null, OnFilePathChanged);

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get => (string) GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            Register<CornerRadius>("CornerRadius", new CornerRadius());

        public CornerRadius CornerRadius
        {
            get => (CornerRadius) GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The key is protected, so only this class and subclasses can write State. The default is
        /// Loading, so the first SetValue(Loading) in ReadFile raises no change notification.
        /// </summary>
        protected static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly("State",
            typeof(FileLoadedState), typeof(Document),
            new PropertyMetadata(FileLoadedState.Loading, OnStateChanged));

        public static DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;

        /// <summary>
        /// 加载状态
        /// </summary>
        public FileLoadedState State => (FileLoadedState) GetValue(StateProperty);

        /// <summary>
        /// WPF calls this only when the new value differs from the old one. The new state is passed
        /// to the command without checking CanExecute.
        /// </summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Document document)
            {
                if (document.LoadResultCmd != null)
                {
                    document.LoadResultCmd.Execute((FileLoadedState)e.NewValue);
                }
            }
        }

        public static readonly DependencyProperty LoadResultCmdProperty =
            Register<System.Windows.Input.ICommand>("LoadResultCmd", null);

        /// <summary>
        /// 加载状态变更通知。LoadResultCmd.Execute((FileLoadedState)param)。
        /// </summary>
        public System.Windows.Input.ICommand LoadResultCmd
        {
            get => (System.Windows.Input.ICommand)GetValue(LoadResultCmdProperty);
            set => SetValue(LoadResultCmdProperty, value);
        }

        public static readonly DependencyProperty TimeoutCmdProperty =
            Register<System.Windows.Input.ICommand>("TimeoutCmd", null);

        public System.Windows.Input.ICommand TimeoutCmd
        {
            get => (System.Windows.Input.ICommand)GetValue(TimeoutCmdProperty);
            set => SetValue(TimeoutCmdProperty, value);
        }

        public static readonly DependencyProperty TimeoutProperty = Register<int>("Timeout", 40);

        public int Timeout
        {
            get => (int)GetValue(TimeoutProperty);
            set => SetValue(TimeoutProperty, value);
        }

        /// <summary>
        /// Zero or a negative value turns the size limit off; GetFileSize then returns 0.
        /// </summary>
        public static readonly DependencyProperty MaxSizeProperty = Register<int>("MaxSize", 0);

        public int MaxSize
        {
            get => (int) GetValue(MaxSizeProperty);
            set => SetValue(MaxSizeProperty, value);
        }

        public static readonly DependencyProperty FileSizeUnitProperty =
            Register<FileSizeUnit>("FileSizeUnit", FileSizeUnit.MB);

        public FileSizeUnit FileSizeUnit
        {
            get => (FileSizeUnit) GetValue(FileSizeUnitProperty);
            set => SetValue(FileSizeUnitProperty, value);
        }

        private static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Document image)
            {
                image.ReadFile(e.NewValue?.ToString());
            }
        }

        /// <summary>
        /// Counts calls to ReadFile. Each background read captures the count it started with and
        /// applies its result only if the count is still the same. The counter is written in
        /// ReadFile and read inside Dispatcher.Invoke, so in the code shown it is touched on the
        /// dispatcher thread.
        /// </summary>
        private int _readVersion;

        protected virtual void ReadFile(string path)
        {
            // Example: path A takes version 1 and path B takes version 2 before A's read finishes.
            // A's callback then sees 1 != 2 and drops its content.
            int version = ++_readVersion;
            try
            {
                // Going through Loading first means a Fail or Success that repeats the previous
                // result is still a change, so LoadResultCmd hears about it.
                SetValue(StatePropertyKey,FileLoadedState.Loading);

                // This also covers null or empty paths, for which File.Exists returns false.
                if (!File.Exists(path))
                {
                    SetValue(StatePropertyKey,FileLoadedState.Fail);
                    return;
                }

                long configSize = GetFileSize();

                long fileSize = 0;

                // If the length cannot be read, fileSize stays 0 and the size check below lets the
                // file through.
                try
                {
                    fileSize = new FileInfo(path).Length;
                }
                catch { }

                // Example: MaxSize 2 with MB gives 2,097,152 bytes, so a 3,000,000-byte file fails
                // here, while with MaxSize 0 no file fails this check.
                if (configSize > 0 && configSize < fileSize)
                {
                    SetValue(StatePropertyKey,FileLoadedState.Fail);
                    return;
                }

                if (!IsTxt(path))
                {
                    SetValue(StatePropertyKey,FileLoadedState.Fail);
                    return;
                }

                // The read runs on the thread pool. Dispatcher.Invoke blocks that worker until the
                // UI thread has applied the result.
                Task.Run(() =>
                {
                    string content;
                    try
                    {
                        content = File.ReadAllText(path);
                    }
                    catch
                    {
                        // A failed read is reported only if no newer read has started since.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (version == _readVersion)
                            {
                                SetValue(StatePropertyKey,FileLoadedState.Fail);
                            }
                        });
                        return;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        if (version != _readVersion)
                        {
                            return;
                        }
                        // The whole file text becomes the Content string. An RTF file, for
                        // example, is shown as its raw markup.
                        this.Content = content;
                        SetValue(StatePropertyKey,FileLoadedState.Success);
                    });
                });
            }
            catch
            {
                // Catches exceptions thrown on the calling thread before the task starts.
                // Exceptions inside the task are handled by its own try/catch.
                SetValue(StatePropertyKey,FileLoadedState.Fail);
            }
        }

        /// <summary>
        /// Path.GetExtension keeps the dot. Because the table compares with OrdinalIgnoreCase,
        /// "notes.TXT" gives ".TXT", which matches ".txt". A name with no extension gives "", which
        /// matches nothing.
        /// </summary>
        protected virtual bool IsTxt(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return _textPreviewDic.ContainsKey(Path.GetExtension(path));
        }

        /// <summary>
        /// Converts MaxSize to bytes. The cast to long comes before the multiplication so the
        /// result is not limited to the int range. For example, 4 with GB is 4,294,967,296, which
        /// an int cannot hold. Units not listed in the switch treat MaxSize as a byte count.
        /// </summary>
        private long GetFileSize()
        {
            if (MaxSize <= 0)
            {
                return 0;
            }

            switch (FileSizeUnit)
            {
                case FileSizeUnit.KB:
                    return (long)MaxSize * 1024;
                case FileSizeUnit.MB:
                    return (long)MaxSize * 1024 * 1024;
                case FileSizeUnit.GB:
                    return (long)MaxSize * 1024 * 1024 * 1024;
                case FileSizeUnit.TB:
                    return (long)MaxSize * 1024 * 1024 * 1024 * 1024;
                default:
                    return MaxSize;
            }
        }

        //临时文件预览只支持文本文件
        private readonly Dictionary<string, byte> _textPreviewDic = new Dictionary<string, byte>(System.StringComparer.OrdinalIgnoreCase)
        {
            {".csv", 0}, //CSV（逗号分隔）(.csv)	
            {".rtf", 0}, //RichText格式(.rtf)
            {".txt", 0}, //文本文件(.txt)	
            {".xml", 0}, //XML 格式(.xml)	
            {".xaml", 0}, //XAML 文件(.xaml)
            {".h", 0},
            {".c", 0},
            {".cpp", 0},
            {".dsp", 0},
            {".dsw", 0},
            {".java", 0},
            {".cs", 0},
            {".bat", 0},
            {".bas", 0},
            {".com", 0},
            {".lrc", 0},
            {".cmd", 0},
            {".json", 0},
            {".py", 0},
            {".log", 0},
            {".reg", 0},
            {".ini", 0},
            {".inf", 0},
            {".config", 0},
            { ".js",0 },
            { ".css",0 },
            { ".asp",0 },
            { ".aspx",0 },
            { ".htm",0 },
            { ".html",0 },
            { ".xhtml",0 },
            { ".php",0 }
        };
    }
}
