/*
 * Supplies WPF value converters that turn bound data into Visibility, booleans or display text for
 * the module's views, plus a debug host application that runs the module in a window of its own.
 * At startup the host resolves a private runtime directory, registers services in SimpleIoc and a
 * MEF CompositionContainer, loads the language dictionaries, sets module-wide helpers and
 * resources, and then places the entry view in a new window. The container built in
 * RegisterRequiredTypes backs the GetInstance, GetAllInstances and BuildUp delegates handed to
 * TS.Common.Helper.IoC, so those lookups depend on that composition having run. The entry view
 * factory requires iCloudPurchaseInitHelper to be initialized first, and OnStartup does that just
 * before calling it.
 */
using System.Linq;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Maps a bound value to Visibility by whether it is null or prints as empty, with the
    /// converter parameter choosing the mode; ConvertBack throws, so only one-way bindings work.
    /// </summary>
    public class NullableToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibility = System.Windows.Visibility.Visible;
            // A parameter that is not a string becomes null through the as cast and falls to the
            // default branch.
            switch (parameter as string)
            {
                case "Inverse":
                    // Inverse: a value present collapses the element, and null or empty shows it;
                    // for example "abc" gives Collapsed and "" gives Visible.
                    visibility = value != null && !(string.IsNullOrEmpty(value.ToString())) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    break;
                case "Hidden":
                    // Hidden: a value present shows the element, and a missing one hides it while
                    // keeping its layout space.
                    visibility = value != null && !(string.IsNullOrEmpty(value.ToString())) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                    break;
                case "InverseAndHidden":
                case "HiddenAndInverse":
                    // Both spellings behave the same way: a value present hides the element but
                    // keeps its space, and a missing one shows it.
                    visibility = value != null && !(string.IsNullOrEmpty(value.ToString())) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                    break;
                default:
                    // Only this branch uses IsNullOrWhiteSpace, so a value whose ToString is "  "
                    // counts as empty here and collapses, while the other modes treat it as
                    // present.
                    visibility = value != null && !(string.IsNullOrWhiteSpace(value.ToString())) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    break;
            }
            return visibility;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Shows a tip only when four bound values agree: values[0] is a count above one, values[1] is
    /// a BindableCollection of DataModel with at least one iCloud SwitchType, values[2] is boxed
    /// true and values[3] is boxed false. The binding must supply at least four values.
    /// </summary>
    public class SelectRecordTipCollapsedConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 accepts any IConvertible, so a count bound as a string or a long
            // works; a null gives 0, which fails the greater-than-one test.
            var selectedCount = System.Convert.ToInt32(values[0]);
            TS.ControlLibV2.Extends.BindableCollection<ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataModel> lstSwitchModel = values[1] as TS.ControlLibV2.Extends.BindableCollection<ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataModel>;
            // object.Equals against boxed literals makes a null or non-bool in slots 2 or 3 fail
            // the test instead of throwing. Example: count 2, one iCloud entry, true, false gives
            // Visible; count 1 with the same rest gives Collapsed.
            if (selectedCount > 1
                && lstSwitchModel != null
                && lstSwitchModel.Any(x => object.Equals(ICloudRecovery.Module.Enum.DataManageType.iCloud, x.SwitchType))
                && object.Equals(true, values[2])
                && object.Equals(false, values[3]))
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Collapsed;
            }
        }
        public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Decides whether a bound path is an SVG the view can render. With the parameter "svg" a
    /// supported SVG gives Visible; with any other parameter the result is inverted, so two
    /// bindings to the same path get opposite results.
    /// </summary>
    public class SvgViewboxVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = value != null ? value.ToString() : null;
            // The extension test ignores case, so "photo.SVG" passes; a null, empty or whitespace
            // path fails before any file check.
            bool isSvg = !string.IsNullOrWhiteSpace(path)
                         && path.EndsWith(".svg", System.StringComparison.OrdinalIgnoreCase);

            bool isSupportedSvg = false;
            if (isSvg)
            {
                System.Uri absoluteUri;
                // An absolute pack URI points into application resources, which File.Exists cannot
                // see, so it is accepted by its scheme alone and its content is not checked.
                if (System.Uri.TryCreate(path, System.UriKind.RelativeOrAbsolute, out absoluteUri) && absoluteUri.IsAbsoluteUri && string.Equals(absoluteUri.Scheme, "pack", System.StringComparison.OrdinalIgnoreCase))
                {
                    isSupportedSvg = true;
                }
                else if (System.IO.File.Exists(path) && ICloudRecovery.Module.Helper.ICR_FilePathHelper.IsSvgValid(path))
                {
                    // Any other path must exist on disk and pass IsSvgValid; File.Exists resolves
                    // a relative path against the current working directory.
                    isSupportedSvg = true;
                }
            }

            // object.Equals compares strings by value, so only a string parameter of exactly "svg"
            // (case-sensitive) takes this branch.
            if (object.Equals("svg", parameter))
            {
                return isSupportedSvg ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            // In the inverted case a missing file, a non-SVG path or a null value all give
            // Visible.
            return isSupportedSvg ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Combines the bound booleans with a logical AND. All returns true on an empty array, so no
    /// values means enabled, and the unboxing cast throws for any entry that is not a bool.
    /// </summary>
    public class SwicthViewIsEnabledConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values.Select(x => (bool)x).All(x => x);
        }
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 联系人/通话记录切换转换器
    /// </summary>
    public class ContactSwitchConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The parameter names which element asks, compared ignoring case. A value that is not a
        /// ContactRelateMode, a parameter that is not a string, or an unknown name all leave the
        /// result Collapsed, as does any exception caught below.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibility = System.Windows.Visibility.Collapsed;
            try
            {
                if (value is ICloudRecovery.Module.Enum.ContactRelateMode mode && parameter is string mark)
                {
                    if (mark.Equals("showCall", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        visibility = mode == ICloudRecovery.Module.Enum.ContactRelateMode.ShowCall ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    else if (mark.Equals("showContact", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        visibility = mode == ICloudRecovery.Module.Enum.ContactRelateMode.ShowContact ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    else if (mark.Equals("contactPanel", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // contactPanel is visible in every mode except ShowContact, while
                        // callPanel below is visible only in ShowContact, so for a given mode the
                        // two panels always get opposite results.
                        visibility = mode != ICloudRecovery.Module.Enum.ContactRelateMode.ShowContact ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    else if (mark.Equals("callPanel", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        visibility = mode == ICloudRecovery.Module.Enum.ContactRelateMode.ShowContact ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                }
            }catch { }

            return visibility;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Produces a voice memo's display size and caches it on the model, so only the first
    /// conversion computes it and later ones return voice.Size directly.
    /// </summary>
    public class VoiceFileSizeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ICloudRecovery.Module.ViewModels.Manager.Voice.VoiceMemoModel voice)
            {
                if (!string.IsNullOrEmpty(voice.Size))
                {
                    return voice.Size;
                }
                // A recorded filesize in the data takes priority; it is cast to ulong and
                // formatted by StorageConverterHelper.
                if(voice.Data.filesize > 0)
                {
                    var converter = new ICloudRecovery.Module.Helper.StorageConverterHelper();
                    voice.Size = converter.FromSizeToStorage((ulong)voice.Data.filesize);
                }else if(voice.Data.media_backup.Length > 0 && System.IO.File.Exists(voice.Data.media_backup))
                {
                    // Otherwise the size is read from the backup media file on disk. Only this
                    // branch sets SortSize; the filesize branch leaves SortSize unchanged.
                    voice.Size = ICloudRecovery.Module.Helper.FileSizeHelper.GetFileSize(voice.Data.media_backup);
                    voice.SortSize = ICloudRecovery.Module.Helper.FileSizeHelper.GetSortSize(voice.Data.media_backup);
                }
                // If neither source gave a size, Size is still null or empty as it was on entry,
                // so the next conversion tries again.
                return voice.Size;
            }
            // Any value that is not a VoiceMemoModel shows as an empty string.
            return "";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

namespace ICloudRecovery.Module.Hosting
{
    /// <summary>
    /// Hosts the module in a window of its own. It wires up IoC and MEF services, language
    /// resources and the module's static helpers, and then shows the entry view.
    /// </summary>
    public sealed class ICloudRecoveryDebugApp : AppService.TSApplication, AppService.ITSApplication
    {
        private object _appContext;
        private System.ComponentModel.Composition.Hosting.CompositionContainer _container;

        /// <summary>
        /// Runs once before the type is first used, so the purchase helper and the runtime resolver
        /// point at the private runtime directory before any instance code looks up files.
        /// </summary>
        static ICloudRecoveryDebugApp()
        {
            var runtimeDirectory = ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory(null);
            ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.SetPrivateRuntimeDirectory(runtimeDirectory);
            ICloudRecoveryRuntimeResolver.Initialize(runtimeDirectory);
        }

        /// <summary>
        /// Each URI is a component-relative pack path to a language resource dictionary in this
        /// assembly; the list goes to the language service's Init.
        /// </summary>
        private static System.Collections.Generic.List<System.Uri> CreateLanguageResourceUris()
        {
            return new System.Collections.Generic.List<System.Uri>
            {
                new System.Uri("/ICloudRecovery.Module;component/Languages/de.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/en.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/es.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/fr.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/ja.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/pt.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/ru.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/ar.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/it.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/id.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/nl.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/th.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/tr.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/zhcn.xaml", System.UriKind.RelativeOrAbsolute),
                new System.Uri("/ICloudRecovery.Module;component/Languages/zhtw.xaml", System.UriKind.RelativeOrAbsolute)
            };
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Resolves the directory again and sets the resolver before base.OnStartup runs; the
            // same directory is passed to Initialize and used as the FFmpeg fallback below.
            var runtimeDirectory = ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory(null);
            ICloudRecoveryRuntimeResolver.Initialize(runtimeDirectory);
            base.OnStartup(e);

            // DispatcherHelper takes the current dispatcher here, on the startup thread.
            TS.MvvmLight.Threading.DispatcherHelper.Initialize();
            EnsureHostServicesInitialized();

            // Services are registered first so this lookup can find the ILog registration; the
            // fallback DefaultLogger covers the case where registration threw and was only logged.
            Logger = TS.MvvmLight.Ioc.SimpleIoc.Default.IsRegistered<AppService.Component.ILog>()
                ? TS.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<AppService.Component.ILog>()
                : new ICloudRecovery.Module.Helper.DefaultLogger();

            InitLanguageService();
            // The language service is initialized before the switch to zhcn; security and access
            // errors from the change are ignored.
            TryChangeLanguageForHost(AppService.Core.IoC.Get<AppService.Component.ILanguageService>(), "zhcn");

            var hostWindow = new System.Windows.Window
            {
                Title = "ICloud Recovery Host",
                Width = 1180,
                Height = 760,
                MinWidth = 980,
                MinHeight = 640,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };

            // The window is passed as both the first and second argument, along with the runtime
            // directory and a Logs folder under the application base directory. This call must
            // come before CreateEntryView, which throws otherwise.
            ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.Initialize(hostWindow, hostWindow, runtimeDirectory, System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Logs"));
            ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.SetNavigation(true);
            // Navigating home from anywhere in the module goes back to the entry view.
            ICloudRecovery.Module.Helper.iCloudMethodAction.NavigateHomeAction = ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.NavigateToEntryView;
            ICloudRecovery.Module.Helper.iCloudMethodAction.ShowRegisterLimitDialog += ShowRegisterLimitDialog;
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetProductInfo(new ICloudRecovery.Module.Helper.CommonProductInfo { Brand = "Peldabex", Product = "ICloudRecovery", ProductID = 0, ProductName = "iCloud Recovery" });
            // Uses FFmpegHelper's path, or resources/ffmpegs/ffmpeg.exe under the runtime
            // directory when that helper returns null.
            DeviceProcessor.Utils.ConfigUtil.SetFfmpegPath(ICloudRecovery.Module.Helper.FFmpegHelper.GetFFmpegPath() ?? System.IO.Path.Combine(runtimeDirectory, "resources", "ffmpegs", "ffmpeg.exe"));
            DeviceProcessor.Utils.DeviceLanguageUtil.GetString = AppService.Component.Components.LanSer.GetString;

            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetiCloudWebImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetCloudBackupImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetMainSelectBGImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetCloudBackupImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBackupFieFailImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBackupFileNetErrorFailImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBackupFileSuccessImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBackupListImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBakupListNullImgImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetGetBackupListFailImg(null);
            ICloudRecovery.Module.Helper.iCloudResourceResetHelper.SetAccentcolor("#3883FE");

            // The log manager starts before the entry view is built. MainView is read after
            // CreateEntryView has navigated, and the window becomes MainWindow before it is shown.
            ICloudRecoveryLogManager.Initialize();
            hostWindow.Content = ICloudRecoveryEntryViewFactory.CreateEntryView();
            ICloudRecovery.Module.Model.CommonVar.MainView = ICloudRecovery.Module.ViewModels.MainViewModel.Instance.MainView;
            MainWindow = hostWindow;
            hostWindow.Show();
        }

        /// <summary>
        /// The host's answer to a free limit: ICloudRecovery.Themes' register dialog with the
        /// request's text; buy and register go where the module's own buy and register commands go.
        /// </summary>
        private static void ShowRegisterLimitDialog(ICloudRecovery.Module.Helper.RegisterLimitDialogRequest request)
        {
            var result = ICloudRecovery.Themes.Controls.RegisterMessageDialogCustom.ShowMessage(request.LimitValue, string.Empty,
                AppService.Component.Components.LanSer.GetString("ICR_menu_buy"), AppService.Component.Components.LanSer.GetString("ICR_menu_register"),
                System.Windows.MessageBoxImage.Exclamation, request.Owner);
            // Yes runs BuyProduct and No runs the register command; any other result, such as
            // closing the dialog, does nothing.
            if (result == TS.UI.Controls.MessageBoxResult.Yes)
            {
                ICloudRecovery.Module.ViewModels.Common.BuyProduct();
            }
            else if (result == TS.UI.Controls.MessageBoxResult.No)
            {
                ICloudRecovery.Module.MenuCommands.MenuRegisterCommand.Execute(null);
            }
        }

        /// <summary>
        /// Returns early once _appContext is set. Otherwise it registers the required types, and a
        /// failure is logged through a new DefaultLogger so startup can continue.
        /// </summary>
        private void EnsureHostServicesInitialized()
        {
            if (_appContext != null)
            {
                return;
            }

            try
            {
                RegisterRequiredTypes(TS.MvvmLight.Ioc.SimpleIoc.Default);
            }
            catch (System.Exception ex)
            {
                new ICloudRecovery.Module.Helper.DefaultLogger().Error("EnsureHostServicesInitialized", ex);
            }
        }

        /// <summary>
        /// Only security and access exceptions are swallowed; any other exception from
        /// ChangeLanguage reaches OnStartup.
        /// </summary>
        private static void TryChangeLanguageForHost(AppService.Component.ILanguageService languageService, string languageName)
        {
            if (languageService == null || string.IsNullOrWhiteSpace(languageName))
            {
                return;
            }

            try
            {
                languageService.ChangeLanguage(languageName);
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Returns null when the resolved path is blank or the file is missing, when deserializing
        /// throws, or when the result is not an AppConfig. On success Version and BuildTime are
        /// overwritten from this assembly, so the file's own values for them are never returned.
        /// </summary>
        public AppService.AppConfig InitCustomConfig()
        {
            var configPath = ICloudRecoveryRuntimeResolver.ResolveConfigFile("AppConfig.dat");
            if (string.IsNullOrWhiteSpace(configPath) || !System.IO.File.Exists(configPath))
            {
                return null;
            }

            // FileShare.ReadWrite lets the file open even while another handle has it open for
            // writing.
            using (var stream = new System.IO.FileStream(configPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                try
                {
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new AppConfigBinder() };
                    if (formatter.Deserialize(stream) is AppService.AppConfig config)
                    {
                        config.Version = typeof(ICloudRecoveryDebugApp).Assembly.GetName().Version;
                        // BuildTime is the assembly file's last write time, formatted as a short
                        // date in the current culture.
                        config.BuildTime = System.IO.File.GetLastWriteTime(typeof(ICloudRecoveryDebugApp).Assembly.Location).ToShortDateString();
                        return config;
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Lets the config file name only the config type and its Version, so the file cannot
        /// make the formatter build any other object.
        /// </summary>
        private sealed class AppConfigBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Matches on the full type name alone and ignores the assembly name. Any other type
            /// throws SerializationException, which the catch in InitCustomConfig turns into a null
            /// result.
            /// </summary>
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(AppService.AppConfig).FullName)
                {
                    return typeof(AppService.AppConfig);
                }
                if (typeName == typeof(System.Version).FullName)
                {
                    return typeof(System.Version);
                }
                throw new System.Runtime.Serialization.SerializationException(typeName);
            }
        }

        /// <summary>
        /// Registers ILog in the given container, then builds the MEF container. One batch exports
        /// the event aggregator, the application context (after SimplestToolInitializer runs), the
        /// container and the catalog, and the catalog scans the assembly of SystemContextImpl.
        /// </summary>
        public void RegisterRequiredTypes(TS.MvvmLight.Ioc.ISimpleIoc ioc)
        {
            ioc.Register<AppService.Component.ILog>(() => new ICloudRecovery.Module.Helper.DefaultLogger());

            var eventAggregator = new ICloudRecovery.Service.MessageHandler.EventAggregator();
            var applicationContext = ICloudRecovery.Service.ApplicationContext.SignAppContext;
            applicationContext.SimplestToolInitializer();

            var batch = new System.ComponentModel.Composition.Hosting.CompositionBatch();
            System.ComponentModel.Composition.AttributedModelServices.AddExportedValue(batch, eventAggregator);
            System.ComponentModel.Composition.AttributedModelServices.AddExportedValue(batch, applicationContext);

            var catalog = new System.ComponentModel.Composition.Hosting.AggregateCatalog(
                new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(CYSAREX.Implement.SystemContextImpl).Assembly));
            _container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog);
            System.ComponentModel.Composition.AttributedModelServices.AddExportedValue(batch, _container);
            System.ComponentModel.Composition.AttributedModelServices.AddExportedValue(batch, catalog);

            // Compose must finish before the delegates below are used, because each of them reads
            // _container.
            _container.Compose(batch);
            // From here on TS.Common.Helper.IoC lookups go to this container; calling
            // RegisterRequiredTypes again replaces both _container and these delegates.
            TS.Common.Helper.IoC.GetInstance = GetInstance;
            TS.Common.Helper.IoC.GetAllInstances = GetAllInstances;
            TS.Common.Helper.IoC.BuildUp = BuildUp;
        }

        public void OnCheckFilesBeModified()
        {
        }

        public void OnRestart()
        {
        }

        public void OnExceptionExitMessage(System.Exception ex)
        {
            // Logger may still be null if startup failed before it was set; the null-conditional
            // call then logs nothing.
            Logger?.Error(ex);
        }

        /// <summary>
        /// Returns 1 on success and 0 when no language service is registered or setup throws. The
        /// handler is attached before Init, so any change raised during Init already updates
        /// App.CurrentLang.
        /// </summary>
        private int InitLanguageService()
        {
            var languageService = AppService.Core.IoC.Get<AppService.Component.ILanguageService>();
            if (languageService == null)
            {
                return 0;
            }

            try
            {
                App.CurrentLang = languageService.CurrentInfo;
                languageService.LanguageChangedEvent += Lan_LanguageChangedEvent;
                languageService.Init(CreateLanguageResourceUris());
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        private void Lan_LanguageChangedEvent(object sender, AppService.Component.LanguageChangedEventArgs e)
        {
            App.CurrentLang = e.NewValue;
            // A null NewValue passes a null culture on to InitLanguageResource.
            ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.InitLanguageResource(e.NewValue?.Culture);
        }

        /// <summary>
        /// With no key the contract name comes from the service type; a key replaces it. Returns
        /// the first matching export, or null when there is none.
        /// </summary>
        private object GetInstance(System.Type service, string key)
        {
            var contractName = string.IsNullOrEmpty(key)
                ? System.ComponentModel.Composition.AttributedModelServices.GetContractName(service)
                : key;
            return _container.GetExportedValues<object>(contractName).FirstOrDefault();
        }

        private System.Collections.Generic.IEnumerable<object> GetAllInstances(System.Type service)
        {
            // Returns every export under the type's contract name, or an empty sequence when
            // nothing matches.
            return _container.GetExportedValues<object>(
                System.ComponentModel.Composition.AttributedModelServices.GetContractName(service));
        }

        private void BuildUp(object instance)
        {
            if (instance != null)
            {
                // SatisfyImportsOnce fills the instance's imports without registering it for later
                // recomposition; a null instance is skipped.
                System.ComponentModel.Composition.AttributedModelServices.SatisfyImportsOnce(_container, instance);
            }
        }
    }
    public static class ICloudRecoveryEntryViewFactory
    {
        /// <summary>
        /// Throws unless iCloudPurchaseInitHelper.Initialize has already run; otherwise it sets the
        /// module's navigation to the entry view and returns a new root view.
        /// </summary>
        public static System.Windows.FrameworkElement CreateEntryView()
        {
            if (!ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.IsInitialized)
            {
                throw new System.InvalidOperationException("Call iCloudPurchaseInitHelper.Initialize(...) before creating the entry view.");
            }

            ICloudRecovery.Module.Helper.iCloudPurchaseInitHelper.NavigateToEntryView();
            return new ICloudRecoveryRootView();
        }
    }
}
