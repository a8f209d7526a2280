/*
 * Sets up the module inside a WPF host and keeps its process-wide static state. Initialize stores
 * the owner window or host element and the runtime and log paths, and merges a fixed list of
 * resource dictionaries into Application.Current.Resources once. It then copies the language
 * dictionary for the current culture into the application resources and reloads it whenever the
 * language service reports a change. Runtime paths resolve from an explicit setting, then a marker
 * file, then a default folder. iCloudResourceResetHelper keeps the host-overridable images,
 * colors, product info and owner context.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.ViewModels;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using TS.ControlLibV2.Controls;
using TS.Foundation.Data.Backup;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Every member is static, so settings and load state are shared across the whole AppDomain and
    /// reused by repeated Initialize calls.
    /// </summary>
    public class iCloudPurchaseInitHelper
    {
        /// <summary>
        /// Looked up in the base directory by ResolvePrivateRuntimeDirectory when no directory was
        /// set explicitly. Its trimmed text becomes the runtime path, with relative paths resolved
        /// against that base directory.
        /// </summary>
        internal const string PrivateRuntimePathMarkerFileName = "ICloudRecovery.PrivateRuntimeDir.txt";
        /// <summary>
        /// Written into Application.Current.Resources only after every host dictionary merged, so a
        /// later EnsureResourcesLoaded returns at once. If a merge failed, the marker is absent and
        /// the next call retries.
        /// </summary>
        private const string ResourcesLoadedMarker = "__ICloudRecoveryModuleResourcesLoaded";
        /// <summary>
        /// Holds an absolute path or null; SetPrivateRuntimeDirectory normalizes the value before
        /// storing it here.
        /// </summary>
        private static string _privateRuntimeDirectory;
        private static string _logOutputRootPath;
        /// <summary>
        /// Keeps the language-changed handler attached once, even when Initialize runs more than
        /// once.
        /// </summary>
        private static bool _languageHooked;
        private static bool _useStandaloneNavigation;
        /// <summary>
        /// Merged in this order, and WPF searches merged dictionaries from last to first, so for a
        /// duplicate key the later entry wins. Language entries copied by LoadXamlLanguageResource
        /// go into the application dictionary itself, so they take precedence over every entry
        /// here, including the English file.
        /// </summary>
        private static readonly string[] HostResourceDictionaries =
        {
            "/ICloudRecovery.Module;component/Languages/en.xaml",
            "/ICloudRecovery.Themes;component/Themes/Colors.xaml",
            "/ICloudRecovery.Themes;component/Themes/Default.xaml",
            "/ICloudRecovery.Themes;component/Themes/Images.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/DrawImages.xaml",
            "/ICloudRecovery.Themes;component/Themes/Controls/Buttons.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/Window.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ToolTip.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/CheckBox.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/RadioButton.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ImageBrowser.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ItemsControl.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/CircleProgressBar.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ComboBox.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/Button.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ContextMenu.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/TextBox.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/Geometry.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ScrollViewer.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/MessageBox.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/ListBox.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/PasswordBoxStyle.xaml",
            "/ICloudRecovery.Module;component/Themes/Controls/DataGrid.xaml",
            "/ICloudRecovery.Themes;component/Themes/Controls/MessageDialog.xaml",
            "/ICloudRecovery.Themes;component/Themes/Controls/ProgressBar.xaml",
            "/ICloudRecovery.Module;component/Resources/ModuleHostResources.xaml"
        };
        private static readonly object ResourceLoadSyncRoot = new object();
        private static readonly HashSet<string> LoadedResourceSources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// iCloud 购买标志变化事件（true=已购买，false=未购买）
        /// 供宿主应用订阅。
        /// </summary>
        public static event EventHandler<bool> RegisterStateChangedEvent;

        /// <summary>
        /// iCloud 模块是否已完成初始化（Initialize 已调用）
        /// </summary>
        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// 内部调用：通知注册状态发生变化
        /// </summary>
        internal static void NotifyRegisterStateChanged(bool isRegistered)
        {
            // Raised with a null sender because the event is static; with no subscribers, nothing
            // happens.
            RegisterStateChangedEvent?.Invoke(null, isRegistered);
        }

        /// <summary>
        /// 读取当前保存的模块导航方式。
        /// </summary>
        public static bool UseStandaloneNavigation()
        {
            return _useStandaloneNavigation;
        }

        /// <summary>
        /// 显式设置模块导航方式。
        /// </summary>
        public static void SetNavigation(bool useStandaloneNavigation)
        {
            _useStandaloneNavigation = useStandaloneNavigation;
        }

        /// <summary>
        /// 初始化 iCloud 模块：注册 WPF 资源字典、初始化语言资源。
        /// 必须在 WPF Application 启动后调用一次。
        ///
        /// 独立模式：
        /// - ownerWindow：非 null，WPF MainWindow，用作模态对话框的 Owner
        ///
        /// 页面模式：
        /// - ownerWindow：传 null
        /// - hostElement：宿主内部的 FrameworkElement（UserControl/Page/Border 等）
        /// </summary>
        public static void Initialize(Window ownerWindow, FrameworkElement hostElement, string privateRuntimeDirectory = null, string logOutputRootPath = null)
        {
            if (Application.Current == null)
            {
                // Thrown before any state is stored, so a failed call leaves earlier settings
                // intact.
                throw new InvalidOperationException(
                    "iCloudPurchaseInitHelper.Initialize must be called after a WPF Application exists.");
            }

            // 保存上下文句柄
            iCloudResourceResetHelper.SetMainWindow(ownerWindow);
            // Runs after SetMainWindow, which sets HostElement to the window; this call then
            // replaces it with hostElement. In standalone mode a null hostElement clears it again,
            // leaving ResolveOwnerWindow to rely on MainWindow.
            iCloudResourceResetHelper.SetHostElement(hostElement);
            // The stored copy is normalized against the application base directory, while the
            // runtime resolver and log manager below receive the arguments as passed.
            SetPrivateRuntimeDirectory(privateRuntimeDirectory);
            SetLogOutputRootPath(logOutputRootPath);

            if (ownerWindow != null)
            {
                // In page mode (null ownerWindow), the host's MainWindow is left untouched.
                Application.Current.MainWindow = ownerWindow;
            }

            ICloudRecoveryRuntimeResolver.Initialize(privateRuntimeDirectory);
            ICloudRecoveryLogManager.Initialize(logOutputRootPath);

            // 模块初始化：资源字典先合并，再初始化语言资源。
            EnsureResourcesLoaded();
            // Comes after the merge, so the language entries written into the application
            // dictionary override the same keys from the merged English file.
            EnsureLanguageState();
            // Set after both steps whatever their outcome, including a merge that stopped early or
            // a missing language service.
            IsInitialized = true;
        }

        /// <summary>
        /// 将 MainViewModel 导航到入口页（不带返回上下文）。
        /// 适合从宿主某个菜单进入 iCloud 功能。
        /// </summary>
        public static void NavigateToEntryView()
        {
            // Resets the shared MainViewModel to iCloud backup mode before showing the function
            // selection page. The title receives the prefixed string "ICR_iCloud".
            MainViewModel.Instance.IsOneSwitch = false;
            MainViewModel.Instance.ScanAppType = BackupOptionType.iCloudBackup;
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.FromiCloud;
            MainViewModel.Instance.TitleString.Value = "ICR_iCloud";
            MainViewModel.Instance.IsTitleVisibilty = Visibility.Collapsed;
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
        }

        /// <summary>
        /// 返回宿主提供的上下文（MainWindow 或 HostElement）。
        /// </summary>
        public static void NavigateHome()
        {
            // When a Window was stored (standalone mode), iCloudMethodAction.NavigateHome takes
            // over; in page mode the module returns to its own entry view.
            if (iCloudResourceResetHelper.MainWindow != null)
            {
                iCloudMethodAction.NavigateHome();
            }
            else
            {
                NavigateToEntryView();
            }
        }

        /// <summary>
        /// 重置为模块内置默认样式。
        /// </summary>
        private static void ResetDefaultResources()
        {
            // Passing null makes each setter fall back to the image stored under its default
            // resource key.
            iCloudResourceResetHelper.SetiCloudWebImg(null);
            iCloudResourceResetHelper.SetCloudBackupImg(null);
            iCloudResourceResetHelper.SetMainSelectBGImg(null);
            iCloudResourceResetHelper.SetCloudBackupImg(null);
            iCloudResourceResetHelper.SetGetBackupFieFailImg(null);
            iCloudResourceResetHelper.SetGetBackupFileNetErrorFailImg(null);
            iCloudResourceResetHelper.SetGetBackupFileSuccessImg(null);
            iCloudResourceResetHelper.SetGetBackupListImg(null);
            iCloudResourceResetHelper.SetGetBakupListNullImgImg(null);
            iCloudResourceResetHelper.SetGetBackupListFailImg(null);
            // Restores the module's default accent color under iCloudPurchase_Accentcolor.
            iCloudResourceResetHelper.SetAccentcolor("#3883FE");
        }

        private static void EnsureResourcesLoaded()
        {
            if (Application.Current.Resources.Contains(ResourcesLoadedMarker))
            {
                return;
            }

            foreach (string dictionary in HostResourceDictionaries)
            {
                // The loop stops at the first dictionary that fails and leaves the marker unset.
                // Dictionaries merged so far stay merged and are skipped by
                // MergeDictionaryIfMissing on the next attempt.
                if (!MergeDictionaryIfMissing(dictionary))
                {
                    ICR_LogHelper.WriteLog("EnsureResourcesLoaded failed to merge host dictionary. Source=" + dictionary);
                    return;
                }
            }

            Application.Current.Resources[ResourcesLoadedMarker] = true;
            // Reached only after a complete merge, so the message box style is registered once per
            // successful load.
            TS.ControlLibV2.Controls.MessageBox.Init("ICR_MessageBoxBaseStyle", null, null);
        }

        private static bool MergeDictionaryIfMissing(string source)
        {
            // Returns false, which EnsureResourcesLoaded treats as a failed merge.
            if (Application.Current?.Resources == null || string.IsNullOrWhiteSpace(source))
            {
                return false;
            }

            var normalizedSource = NormalizePackUri(source);
            // The check, load and add happen under one lock, so two callers cannot merge the same
            // source twice.
            lock (ResourceLoadSyncRoot)
            {
                if (LoadedResourceSources.Contains(normalizedSource))
                {
                    return true;
                }

                var dictionary = LoadResourceDictionary(normalizedSource);
                if (dictionary == null)
                {
                    return false;
                }

                // Appended last, so its keys take precedence over dictionaries merged earlier.
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
                LoadedResourceSources.Add(normalizedSource);
                return true;
            }
        }

        /// <summary>
        /// Lets other module code merge an extra dictionary through the same de-duplication. A
        /// failure is only logged by LoadResourceDictionary and is not reported to the caller.
        /// </summary>
        internal static void EnsureDictionaryLoaded(string source)
        {
            MergeDictionaryIfMissing(source);
        }

        /// <summary>
        /// Returns null for a blank source, a component whose root is not a ResourceDictionary, or
        /// any exception, logging each case.
        /// </summary>
        private static ResourceDictionary LoadResourceDictionary(string source)
        {
            try
            {
                var componentUri = CreateComponentUri(source);
                if (componentUri == null)
                {
                    ICR_LogHelper.WriteLog("LoadResourceDictionary skipped empty source. Source=" + source);
                    return null;
                }

                // Application.LoadComponent takes a relative component URI, which is why
                // CreateComponentUri strips the pack prefix.
                var loaded = Application.LoadComponent(componentUri);
                if (loaded is ResourceDictionary dictionary)
                {
                    return dictionary;
                }

                ICR_LogHelper.WriteLog("LoadResourceDictionary unexpected component type. Source=" + source + ", Type=" + (loaded?.GetType().FullName ?? "null"));
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(string.Format("LoadResourceDictionary failed. Source={0}, Exception={1}", source, ex));
            }

            return null;
        }

        /// <summary>
        /// Example: "/ICloudRecovery.Module;component/Languages/en.xaml" is first turned into its
        /// pack form, then the prefix is cut off again, giving a relative Uri with the original
        /// text. Strings that are not component paths pass through as RelativeOrAbsolute.
        /// </summary>
        private static Uri CreateComponentUri(string source)
        {
            var normalized = NormalizePackUri(source);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return null;
            }

            const string packPrefix = "pack://application:,,,";
            if (normalized.StartsWith(packPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(normalized.Substring(packPrefix.Length), UriKind.Relative);
            }

            return new Uri(normalized, UriKind.RelativeOrAbsolute);
        }

        private static void EnsureLanguageState()
        {
            // Without a registered language service the method returns early: CurrentCulture stays
            // as it was and no handler is attached.
            var languageService = IoC.Get<ILanguageService>();
            if (languageService == null)
            {
                return;
            }

            // Applied on every call, even once the handler is hooked; InitLanguageResource itself
            // skips a culture instance it already loaded.
            App.CurrentLang = languageService.CurrentInfo;
            InitLanguageResource(languageService.CurrentInfo?.Culture);

            if (_languageHooked)
            {
                return;
            }

            languageService.LanguageChangedEvent += LanguageService_LanguageChangedEvent;
            _languageHooked = true;
        }

        private static void LanguageService_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            // The null-conditional passes a null culture when NewValue is null.
            App.CurrentLang = e.NewValue;
            InitLanguageResource(e.NewValue?.Culture);
        }

        public static void SetiCloudServerRegion(ICloudBackupServerRegion region)
        {
            NamedPipeiCloudBackup.Instance.SetServerRegion(region);
        }

        public static void SetPrivateRuntimeDirectory(string privateRuntimeDirectory)
        {
            // Blank input stores null, so ResolvePrivateRuntimeDirectory falls back to the marker
            // file and then the default folder.
            _privateRuntimeDirectory = string.IsNullOrWhiteSpace(privateRuntimeDirectory)
                ? null
                : NormalizeRuntimeDirectory(AppDomain.CurrentDomain.BaseDirectory, privateRuntimeDirectory);
        }

        public static string GetPrivateRuntimeDirectory()
        {
            return _privateRuntimeDirectory;
        }

        public static string ResolvePrivateRuntimeDirectory(string baseDirectory = null)
        {
            // Resolution order is the stored directory, then the marker file, then
            // Modules\ICloudRecovery under the base directory. With base C:\App\ and neither set,
            // the result is C:\App\Modules\ICloudRecovery.
            var resolvedBaseDirectory = string.IsNullOrWhiteSpace(baseDirectory)
                ? AppDomain.CurrentDomain.BaseDirectory
                : baseDirectory;

            if (!string.IsNullOrWhiteSpace(_privateRuntimeDirectory))
            {
                // The stored value is already rooted, so baseDirectory has no effect on this
                // branch.
                return NormalizeRuntimeDirectory(resolvedBaseDirectory, _privateRuntimeDirectory);
            }

            // Any exception while checking or reading the marker is swallowed, and the default
            // folder is returned.
            try
            {
                var markerPath = Path.Combine(resolvedBaseDirectory, PrivateRuntimePathMarkerFileName);
                if (File.Exists(markerPath))
                {
                    var markerValue = File.ReadAllText(markerPath).Trim();
                    if (!string.IsNullOrWhiteSpace(markerValue))
                    {
                        return NormalizeRuntimeDirectory(resolvedBaseDirectory, markerValue);
                    }
                }
            }
            catch
            {
            }

            return Path.GetFullPath(Path.Combine(resolvedBaseDirectory, "Modules", "ICloudRecovery"));
        }

        public static void SetLogOutputRootPath(string logOutputRootPath)
        {
            // Stored as given, without the normalization applied to the runtime directory.
            _logOutputRootPath = logOutputRootPath;
        }

        public static string GetLogOutputRootPath()
        {
            return _logOutputRootPath;
        }

        private static string NormalizeRuntimeDirectory(string baseDirectory, string runtimeDirectory)
        {
            if (string.IsNullOrWhiteSpace(runtimeDirectory))
            {
                return runtimeDirectory;
            }

            var resolvedBaseDirectory = string.IsNullOrWhiteSpace(baseDirectory)
                ? AppDomain.CurrentDomain.BaseDirectory
                : baseDirectory;

            // Rooted paths are kept, relative ones are joined to the base, and GetFullPath
            // collapses dot segments: base C:\App\ with ..\Runtime gives C:\Runtime.
            return Path.GetFullPath(Path.IsPathRooted(runtimeDirectory)
                ? runtimeDirectory
                : Path.Combine(resolvedBaseDirectory, runtimeDirectory));
        }

        /// <summary>
        /// Holds the last culture passed to InitLanguageResource; it is null until then, in which
        /// case the language helpers fall back to "en".
        /// </summary>
        public static CultureInfo CurrentCulture { get; private set; }

        public static void InitLanguageResource(CultureInfo culture)
        {
            // CultureInfo has no == overload, so this compares references. A new instance for the
            // same culture reloads, and a null culture on the first call returns without loading
            // anything.
            if (culture == CurrentCulture)
            {
                return;
            }

            try
            {
                // Assigned before loading because GetCurrentLangugeFlag reads it to pick the file.
                // If loading throws, the new culture is still recorded, and a repeat call with the
                // same instance will not retry.
                CurrentCulture = culture;
                ICR_LogHelper.WriteLog(string.Format("InitLanguageResource CultureInfo={0}", culture));

                // 读取 Languages XAML 覆盖当前 Application 资源表
                LoadXamlLanguageResource();
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("InitLanguageResource exception:" + ex.Message);
            }
        }

        /// <summary>
        /// 读取语言资源（XML 方式，保留扩展兼容）。
        /// 当前版本实际走 LoadXamlLanguageResource()（XAML 方式），此方法不被调用。
        /// </summary>
        private static void LoadXmlLanguageResource()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // 语言资源保存在该程序中
            var langCode = GetCurrentLangugeFlag();
            // Manifest resource names are built from the language flag, with the English file as
            // fallback; if neither exists, nothing changes.
            var stream = assembly.GetManifestResourceStream("ICloudRecoveryModule.Languages." + langCode + ".xml");
            if (stream == null)
            {
                // not found, use en
                stream = assembly.GetManifestResourceStream("ICloudRecoveryModule.Languages.en.xml");
                if (stream == null)
                {
                    return;
                }
            }

            var reader = XmlReader.Create(stream);
            if (reader == null || Application.Current == null)
            {
                return;
            }

            try
            {
                while (reader.Read())
                {
                    if (XmlNodeType.Element == reader.NodeType && reader.Name.Equals("item"))
                    {
                        // The Key attribute is read before ReadElementString, which consumes the
                        // element and moves the reader past it.
                        var key = reader.GetAttribute("Key");
                        var resource = reader.ReadElementString().Trim();
                        if (!Application.Current.Resources.Contains(key))
                        {
                            Application.Current.Resources.Add(key, resource);
                        }
                        else
                        {
                            Application.Current.Resources[key] = resource;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A parse error ends the read silently, keeping the entries already written.
                return;
            }
            finally
            {
                reader.Dispose();
            }
        }

        /// <summary>
        /// 加载当前语言对应的 .xaml 语言资源字典，并覆盖 Application.Current.Resources 中的同名项。
        /// 语言资源文件固定位于本程序集内（Languages/{code}.xaml）。
        ///
        /// 兼容说明：
        /// - 本方法是 iCloud 模块初次加载和语言切换时的核心刷新入口
        /// - 它只更新 Application.Current.Resources，不负责宿主自己的资源绑定刷新
        /// </summary>
        private static void LoadXamlLanguageResource()
        {
            // For zh-Hans the flag is zhcn, giving
            // "/ICloudRecovery.Module;component/Languages/zhcn.xaml". If that file cannot be
            // loaded, the method returns and the previously loaded strings stay in place.
            var source = "/ICloudRecovery.Module;component/Languages/" + GetCurrentLangugeFlag() + ".xaml";
            var languageResource = LoadResourceDictionary(NormalizePackUri(source));
            if (languageResource == null)
            {
                return;
            }

            var resources = Application.Current?.Resources;
            // Updates are bracketed by BeginInit and EndInit, with EndInit in finally so it runs
            // even if enumeration throws.
            resources?.BeginInit();
            try
            {
                foreach (var item in languageResource)
                {
                    // A failing entry is skipped so the rest of the dictionary is still applied.
                    try
                    {
                        if (item is DictionaryEntry entry)
                        {
                            UpdateLanguageResourceEntry(entry.Key.ToString(), entry.Value);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                resources?.EndInit();
            }
        }

        /// <summary>
        /// Writes the entry under its own key and, for keys with the module prefix, also under the
        /// plain key. For example, "ICR_Cancel" is stored as both "ICR_Cancel" and "Cancel",
        /// overwriting any existing resource with that plain name.
        /// </summary>
        private static void UpdateLanguageResourceEntry(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key) || Application.Current?.Resources == null)
            {
                return;
            }

            if (!Application.Current.Resources.Contains(key))
            {
                Application.Current.Resources.Add(key, value);
            }
            else
            {
                Application.Current.Resources[key] = value;
            }

            if (!key.StartsWith(ICloudLanguageKeyHelper.Prefix, StringComparison.Ordinal))
            {
                return;
            }

            var plainKey = key.Substring(ICloudLanguageKeyHelper.Prefix.Length);
            // A key equal to the bare prefix leaves nothing to copy.
            if (string.IsNullOrWhiteSpace(plainKey))
            {
                return;
            }

            if (!Application.Current.Resources.Contains(plainKey))
            {
                Application.Current.Resources.Add(plainKey, value);
            }
            else
            {
                Application.Current.Resources[plainKey] = value;
            }
        }

        /// <summary>
        /// 获取当前语言对应的文件名后缀
        /// </summary>
        /// <returns></returns>
        internal static string GetCurrentLangugeFlag()
        {
            if (CurrentCulture == null)
            {
                return "en";
            }
            // Chinese cultures are matched by their Windows three-letter language name, so
            // regional variants sharing that name map to the same file. Other cultures use the
            // two-letter ISO code, for example fr-FR gives fr.
            var zhhans = new CultureInfo("zh-Hans");
            var zhhant = new CultureInfo("zh-TW");
            if (zhhans.ThreeLetterWindowsLanguageName == CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                return "zhcn";
            }
            if (zhhant.ThreeLetterWindowsLanguageName == CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                return "zhtw";
            }

            return CurrentCulture.TwoLetterISOLanguageName;
        }

        internal static string GetCurrentCultureName()
        {
            if (CurrentCulture == null)
            {
                return "en";
            }

            // Chinese keeps the full lower-cased culture name, for example zh-TW gives zh-tw,
            // while other languages reduce to the two-letter code, for example de-DE gives de.
            // This differs from GetCurrentLangugeFlag, which returns zhtw.
            if (CurrentCulture.TwoLetterISOLanguageName.Equals("zh", StringComparison.InvariantCultureIgnoreCase))
            {
                return CurrentCulture.Name.ToLower();
            }
            else
            {
                return CurrentCulture.TwoLetterISOLanguageName.ToLower();
            }
        }

        private static string NormalizePackUri(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return source;
            }

            if (source.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
            {
                return source;
            }

            // Only absolute component paths such as "/Asm;component/x.xaml" gain the prefix.
            // Relative paths, file paths and strings without ";component/" after the first
            // character are returned unchanged.
            if (source.StartsWith("/", StringComparison.Ordinal) &&
                source.IndexOf(";component/", StringComparison.OrdinalIgnoreCase) > 0)
            {
                return "pack://application:,,," + source;
            }

            return source;
        }
    }

    /// <summary>
    /// A plain data holder that the host passes to iCloudResourceResetHelper.SetProductInfo.
    /// </summary>
    public class CommonProductInfo
    {
        /// <summary>
        /// 商品所属系列：iphone,mac,win
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// 商品类型，如iphone,ipad等
        /// </summary>
        public string Product { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public int ProductID { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName { get; set; }
    }

    /// <summary>
    /// iCloud 模块自定义资源覆盖方法集合。
    /// 宿主可以通过这些方法覆盖首页横幅图、底部图标、颜色等。
    /// </summary>
    public class iCloudResourceResetHelper
    {
        /// <summary>
        /// Backing field for MainWindowIcon; null until the icon is first read or set.
        /// </summary>
        private static ImageSource _mainWindowIcon;

        /// <summary>
        /// 独立模式下的主窗口引用。页面模式下为 null。
        /// 模态对话框（PopWindow、iCloudWNDDialog 等）的 Owner 来源。
        /// </summary>
        internal static Window MainWindow { get; private set; }

        /// <summary>
        /// 页面模式下宿主窗口内部的起始元素（Grid/Panel/ContentPresenter 等）。
        /// 导航方法的返回上下文和 Owner 查找用到。
        /// </summary>
        internal static FrameworkElement HostElement { get; private set; }

        internal static CommonProductInfo ProductInfo { get; private set; }
        /// <summary>
        /// Takes object: a Window sets both MainWindow and HostElement, another FrameworkElement
        /// sets only HostElement, and anything else, including null, clears both.
        /// </summary>
        public static void SetMainWindow(object window)
        {
            MainWindow = window as Window;
            HostElement = window as FrameworkElement;
        }

        /// <summary>
        /// 设置页面模式的宿主起始元素。
        /// </summary>
        public static void SetHostElement(FrameworkElement hostElement)
        {
            HostElement = hostElement;
        }

        /// <summary>
        /// 解析当前模块可用的 WPF Owner 窗口。
        /// 页面模式下优先查找宿主元素所在窗口，找不到再回退 Application.Current.MainWindow。
        /// </summary>
        internal static Window ResolveOwnerWindow()
        {
            // The owner is looked up from the stored MainWindow, then the window containing
            // HostElement, then Application.Current.MainWindow. Window.GetWindow returns null for
            // an element not yet in a window, which falls through to the last step.
            if (MainWindow != null)
            {
                return MainWindow;
            }

            if (HostElement != null)
            {
                var hostWindow = (HostElement as Window) ?? Window.GetWindow(HostElement);
                if (hostWindow != null)
                {
                    return hostWindow;
                }
            }

            return Application.Current?.MainWindow;
        }

        public static void SetProductInfo(CommonProductInfo productInfo)
        {
            ProductInfo = productInfo;
        }

        /// <summary>
        /// 模块主窗口图标。
        /// 宿主可通过 SetMainWindowIcon 覆盖。
        /// 默认值在首次访问时由 CreateDefaultMainWindowIcon 根据网点加载图标资源。
        /// </summary>
        internal static ImageSource MainWindowIcon
        {
            get
            {
                // Created lazily on first read, so the site setting is consulted only when the
                // icon is needed.
                if (_mainWindowIcon == null)
                {
                    _mainWindowIcon = CreateDefaultMainWindowIcon();
                }
                return _mainWindowIcon;
            }
            private set { _mainWindowIcon = value; }
        }

        /// <summary>
        /// 宿主设置主窗口图标。
        /// 传 null 时恢复模块默认图标。
        /// </summary>
        public static void SetMainWindowIcon(ImageSource icon)
        {
            // Null recomputes the default icon rather than leaving the field empty.
            MainWindowIcon = icon ?? CreateDefaultMainWindowIcon();
        }

        /// <summary>
        /// Tips 区域横幅。
        /// 传 null 时使用资源中的默认图。
        /// </summary>
        internal static ImageSource iCloudWebImg { get; private set; }
        public static void SetiCloudWebImg(ImageSource banner)
        {
            // The default is looked up on every call, even when a banner is supplied. It comes
            // from Application.Current, so it is null when no resource with that key can be found.
            // The other image setters below follow the same pattern.
            var defaultSource = GetImageResource("iCloudWebBitmapImage");
            iCloudWebImg = banner ?? defaultSource;
        }

        /// <summary>
        /// 云备份图标。
        /// 传 null 时使用资源中的默认图。
        /// </summary>
        internal static ImageSource iCloudBackupImg { get; private set; }
        public static void SetCloudBackupImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBackupBitmapImage");
            iCloudBackupImg = banner ?? defaultSource;
        }

        /// <summary>
        /// 首页的背景图。
        /// 传 null 时使用资源中的默认图。
        /// </summary>
        internal static ImageSource MainSelectBGImg { get; private set; }
        public static void SetMainSelectBGImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudMainBGBitmapImage");
            MainSelectBGImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupListImg { get; private set; }
        public static void SetGetBackupListImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakuploadingBitmapImage");
            GetBackupListImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupListFailImg { get; private set; }
        public static void SetGetBackupListFailImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupFailBitmapImage");
            GetBackupListFailImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBakupListNullImg { get; private set; }
        public static void SetGetBakupListNullImgImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupListNullBitmapImage");
            GetBakupListNullImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupFileImg { get; private set; }
        public static void SetGetBackupFileImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupDownBackupBitmapImage");
            GetBackupFileImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupFileSuccessImg { get; private set; }
        public static void SetGetBackupFileSuccessImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupDownSuccessBitmapImage");
            GetBackupFileSuccessImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupFileFailImg { get; private set; }
        public static void SetGetBackupFieFailImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupDownFailBitmapImage");
            GetBackupFileFailImg = banner ?? defaultSource;
        }

        internal static ImageSource GetBackupFileNetErrorFailImg { get; private set; }
        public static void SetGetBackupFileNetErrorFailImg(ImageSource banner)
        {
            var defaultSource = GetImageResource("iCloudBakupDownNetworkErrorBitmapImage");
            GetBackupFileNetErrorFailImg = banner ?? defaultSource;
        }

        internal static ImageSource DeviceIcon { get; private set; }
        /// <summary>
        /// 设备类型图标（未悬停状态）。
        /// 传 null 时使用资源中的默认图。
        /// </summary>
        public static void SetDeviceIcon(ImageSource banner)
        {
            var defaultSource = GetImageResource("DeviceIconBitmapImage");
            DeviceIcon = banner ?? defaultSource;
            // Unlike the setters above, this one also writes the chosen image back under its
            // resource key through CommonBase.ResetResource. That step is skipped when neither a
            // banner nor a default exists.
            if (DeviceIcon != null)
            {
                CommonBase.ResetResource("DeviceIconBitmapImage", DeviceIcon);
            }
        }

        internal static ImageSource HoverDeviceIcon { get; private set; }
        /// <summary>
        /// 设备类型图标（鼠标悬停状态）。
        /// 传 null 时使用资源中的默认图。
        /// </summary>
        public static void SetHoverDeviceIcon(ImageSource banner)
        {
            var defaultSource = GetImageResource("HoverDeviceIconBitmapImage");
            HoverDeviceIcon = banner ?? defaultSource;
            if (HoverDeviceIcon != null)
            {
                CommonBase.ResetResource("HoverDeviceIconBitmapImage", HoverDeviceIcon);
            }
        }

        internal static string TipBgcolor { get; private set; }
        /// <summary>
        /// 设置背景色（十六进制，如 "#3883FE"）。
        /// </summary>
        public static void SetTipBgcolor(string color)
        {
            // The hex string is converted by CommonBase.GetStrColor and stored under
            // iCloudPurchase_BGBase.
            var newColor = CommonBase.GetStrColor(color);
            CommonBase.ResetResource("iCloudPurchase_BGBase", newColor);
        }

        public static void SetAccentcolor(string color)
        {
            var newColor = CommonBase.GetStrColor(color);
            CommonBase.ResetResource("iCloudPurchase_Accentcolor", newColor);
        }

        public static void SePurchase_ButtonBasetcolor(string color)
        {
            // One color is applied to both button resource keys.
            var newColor = CommonBase.GetStrColor(color);
            CommonBase.ResetResource("iCloudPurchase_ButtonBase", newColor);
            CommonBase.ResetResource("iCloudPurchase_ButtonWhite", newColor);
        }
        private static ImageSource CreateDefaultMainWindowIcon()
        {
            var site = string.Empty;
            try
            {
                // Any failure reading the site, or a null site, leaves an empty string and selects
                // the default icon.
                site = Components.AppConfig.Site?.ToLowerInvariant() ?? string.Empty;
            }
            catch
            {
            }

            // Matching uses the lower-cased site value: one value selects its own icon, two others
            // select any.ico, and every other value gets ts.ico.
            if (site.Equals("4ddignet"))
            {
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Icon/4ddignet.ico", UriKind.RelativeOrAbsolute));
            }

            var useUltIcon = site.Equals("galtanix") || site.Equals("galtanixnet");
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(useUltIcon
                ? "pack://application:,,,/ICloudRecovery.Module;component/Themes/Icon/any.ico"
                : "pack://application:,,,/ICloudRecovery.Module;component/Themes/Icon/ts.ico", UriKind.RelativeOrAbsolute));
        }

        private static ImageSource GetImageResource(string resourceKey)
        {
            try
            {
                // Returns null when there is no Application, the key is missing, or the resource
                // is not an ImageSource. Lookup exceptions are logged and also give null.
                return Application.Current?.TryFindResource(resourceKey) as ImageSource;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("GetImageResource failed. Key=" + resourceKey, ex);
                return null;
            }
        }
    }
}
