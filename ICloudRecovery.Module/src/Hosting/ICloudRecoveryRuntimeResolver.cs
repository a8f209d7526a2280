/*
 * Sets up where the module's managed and native dependencies are found. Initialize builds ordered,
 * existing, duplicate-free probe lists from a private runtime folder, Modules\ICloudRecovery under
 * the host and plugin folders, and the host and plugin folders themselves. It then registers the
 * native folders with the Windows DLL search, hooks AssemblyResolve and preloads
 * SQLite.Interop.dll. The resolve handler and the preload read those lists. ResolveExistingFile
 * and the config helpers build their own root list and can run before Initialize.
 */
namespace ICloudRecovery.Module.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using ICloudRecovery.Module.Helper;

    internal static class ICloudRecoveryRuntimeResolver
    {
        private const string PreferredConfigDirectoryName = "iCloudCommonConfig";
        private const string LegacyConfigDirectoryName = "config";
        private const string LegacyConfigDirectoryNameUpper = "Config";
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Assemblies with these simple names are loaded only from the plugin and host folders,
        /// never from a runtime root's managed folder.
        /// </summary>
        private static readonly HashSet<string> WpfResourceAssemblyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ICloudRecovery.Module",
            "ICloudRecovery.Themes",
            "TS.UI"
        };
        private static bool _initialized;
        private static string _privateRuntimeDirectory;
        /// <summary>
        /// These stay empty until Initialize fills them, so probing finds nothing before then.
        /// </summary>
        private static string[] _managedProbeDirectories = new string[0];
        private static string[] _uiManagedProbeDirectories = new string[0];
        private static string[] _nativeProbeDirectories = new string[0];

        /// <summary>
        /// Windows LOAD_LIBRARY_SEARCH flags for the default directories plus folders added with
        /// AddDllDirectory; combined they give 0x1400.
        /// </summary>
        private const uint LoadLibrarySearchDefaultDirs = 0x00001000;
        private const uint LoadLibrarySearchUserDirs = 0x00000400;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDefaultDllDirectories(uint directoryFlags);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr AddDllDirectory(string newDirectory);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Can be called more than once, and each call rebuilds the lists from the folders that
        /// exist at that moment. Example for a 64-bit process: a root R adds R, R\resources,
        /// R\resources\ffmpegs and R\native\x64 to the native list. R\native\X64 is then dropped as
        /// a case-insensitive duplicate.
        /// </summary>
        public static void Initialize(string privateRuntimeDirectory)
        {
            lock (SyncRoot)
            {
                if (!string.IsNullOrWhiteSpace(privateRuntimeDirectory))
                {
                    // Only a non-blank argument replaces the stored private runtime folder;
                    // otherwise the helper resolves it from the host base directory.
                    iCloudPurchaseInitHelper.SetPrivateRuntimeDirectory(privateRuntimeDirectory);
                }

                // The plugin folder is the one holding this assembly, which can differ from the
                // application base directory.
                string hostPluginDirectory = Path.GetDirectoryName(typeof(ICloudRecoveryRuntimeResolver).Assembly.Location);
                string hostBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string architecture = Environment.Is64BitProcess ? "x64" : "x86";
                _privateRuntimeDirectory = iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory(hostBaseDirectory);

                string[] runtimeRoots = DistinctExistingDirectories(new[]
                {
                    _privateRuntimeDirectory,
                    Path.Combine(hostBaseDirectory, "Modules", "ICloudRecovery"),
                    Path.Combine(hostPluginDirectory ?? string.Empty, "Modules", "ICloudRecovery")
                });

                // Order matters because the resolver takes the first hit: each root's managed
                // folder comes first, then the plugin folder, then the host folder.
                _managedProbeDirectories = DistinctExistingDirectories(
                    runtimeRoots.Select(root => Path.Combine(root, "managed"))
                        .Concat(new[]
                        {
                            hostPluginDirectory,
                            hostBaseDirectory
                        })
                        .ToArray());
                _uiManagedProbeDirectories = DistinctExistingDirectories(new[]
                {
                    hostPluginDirectory,
                    hostBaseDirectory
                });
                _nativeProbeDirectories = DistinctExistingDirectories(
                    runtimeRoots.SelectMany(root => new[]
                        {
                            root,
                            Path.Combine(root, "resources"),
                            Path.Combine(root, "resources", "ffmpegs"),
                            Path.Combine(root, "native", architecture),
                            Path.Combine(root, "native", architecture.ToUpperInvariant())
                        })
                        .Concat(new[]
                        {
                            Path.Combine(hostBaseDirectory, architecture),
                            Path.Combine(hostBaseDirectory, architecture.ToUpperInvariant()),
                            Path.Combine(hostPluginDirectory ?? string.Empty, architecture),
                            Path.Combine(hostPluginDirectory ?? string.Empty, architecture.ToUpperInvariant())
                        })
                        .ToArray());

                ConfigureNativeSearchDirectories(_nativeProbeDirectories);
                // Removing the handler before adding it keeps a single subscription when
                // Initialize runs again.
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                // Loading SQLite.Interop.dll early from the probe folders lets later loads of that
                // module name reuse the copy already in the process.
                PreloadNativeLibrary("SQLite.Interop.dll");
                // On the first run this is set last, so the resolve handler ignores requests
                // raised while the lists are still being built.
                _initialized = true;
            }
        }

        /// <summary>
        /// Returns the first existing file, trying each relative path in turn under one root before
        /// moving to the next root. Blank entries are skipped, and null or no paths return null.
        /// </summary>
        internal static string ResolveExistingFile(params string[] relativePaths)
        {
            string hostPluginDirectory = Path.GetDirectoryName(typeof(ICloudRecoveryRuntimeResolver).Assembly.Location);
            string hostBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string[] roots = DistinctExistingDirectories(new[]
            {
                _privateRuntimeDirectory,
                iCloudPurchaseInitHelper.ResolvePrivateRuntimeDirectory(hostBaseDirectory),
                Path.Combine(hostBaseDirectory, "Modules", "ICloudRecovery"),
                Path.Combine(hostPluginDirectory ?? string.Empty, "Modules", "ICloudRecovery"),
                hostBaseDirectory,
                hostPluginDirectory
            });

            foreach (string root in roots)
            {
                foreach (string relativePath in relativePaths ?? new string[0])
                {
                    if (string.IsNullOrWhiteSpace(relativePath))
                    {
                        continue;
                    }

                    string candidatePath = Path.GetFullPath(Path.Combine(root, relativePath));
                    if (File.Exists(candidatePath))
                    {
                        return candidatePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks in iCloudCommonConfig, then config, then Config under each root; on a
        /// case-insensitive file system the last two name the same folder.
        /// </summary>
        internal static string ResolveConfigFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            return ResolveExistingFile(
                Path.Combine(PreferredConfigDirectoryName, fileName),
                Path.Combine(LegacyConfigDirectoryName, fileName),
                Path.Combine(LegacyConfigDirectoryNameUpper, fileName));
        }

        /// <summary>
        /// Returns the folder of the first file found among AppConfig.dat, log.config and Links.db,
        /// checked in that order, or null when none exists.
        /// </summary>
        internal static string ResolveConfigDirectory()
        {
            string resolvedFile = ResolveConfigFile("AppConfig.dat")
                ?? ResolveConfigFile("log.config")
                ?? ResolveConfigFile("Links.db");

            if (!string.IsNullOrWhiteSpace(resolvedFile))
            {
                return Path.GetDirectoryName(resolvedFile);
            }

            return null;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (!_initialized || string.IsNullOrEmpty(args?.Name))
            {
                return null;
            }

            AssemblyName assemblyName = new AssemblyName(args.Name);
            // Satellite .resources requests are not probed and get null back.
            if (assemblyName.Name != null && assemblyName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string fileName = assemblyName.Name + ".dll";
            string[] probeDirectories = WpfResourceAssemblyNames.Contains(assemblyName.Name)
                ? _uiManagedProbeDirectories
                : _managedProbeDirectories;
            foreach (string directory in probeDirectories)
            {
                string filePath = Path.Combine(directory, fileName);
                if (File.Exists(filePath))
                {
                    return Assembly.LoadFrom(filePath);
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers AddDllDirectory for every folder. Once that is unavailable or fails,
        /// SetDllDirectory is called for the current folder only, because it holds a single folder.
        /// Example: for A, B and C where adding B fails, A is added, B is set through
        /// SetDllDirectory, and C is not registered.
        /// </summary>
        private static void ConfigureNativeSearchDirectories(IEnumerable<string> directories)
        {
            bool modernDirectoryApiEnabled = TryEnableUserDllDirectories();
            bool legacyDirectoryConfigured = false;

            foreach (string directory in directories)
            {
                if (modernDirectoryApiEnabled)
                {
                    if (TryAddDllDirectory(directory))
                    {
                        continue;
                    }

                    modernDirectoryApiEnabled = false;
                }

                if (!legacyDirectoryConfigured)
                {
                    TrySetDllDirectory(directory);
                    legacyDirectoryConfigured = true;
                }
            }
        }

        /// <summary>
        /// A missing kernel32 export or library is reported as false so the caller falls back to
        /// SetDllDirectory; a false return from the API itself has the same effect.
        /// </summary>
        private static bool TryEnableUserDllDirectories()
        {
            try
            {
                return SetDefaultDllDirectories(LoadLibrarySearchDefaultDirs | LoadLibrarySearchUserDirs);
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// A zero handle means the folder was not added.
        /// </summary>
        private static bool TryAddDllDirectory(string directory)
        {
            try
            {
                return AddDllDirectory(directory) != IntPtr.Zero;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        private static void TrySetDllDirectory(string directory)
        {
            try
            {
                SetDllDirectory(directory);
            }
            catch (EntryPointNotFoundException)
            {
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Tries each native folder in order and stops at the first copy that loads. A copy that
        /// fails to load sends the search on to the next folder, and nothing happens when no copy
        /// exists.
        /// </summary>
        private static void PreloadNativeLibrary(string fileName)
        {
            foreach (string directory in _nativeProbeDirectories)
            {
                string candidatePath = Path.Combine(directory, fileName);
                if (!File.Exists(candidatePath))
                {
                    continue;
                }

                IntPtr moduleHandle = LoadLibrary(candidatePath);
                if (moduleHandle != IntPtr.Zero)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Drops blank entries, makes paths absolute, keeps only folders that exist and removes
        /// case-insensitive duplicates, keeping the first occurrence.
        /// </summary>
        private static string[] DistinctExistingDirectories(IEnumerable<string> directories)
        {
            return directories
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Select(Path.GetFullPath)
                .Where(Directory.Exists)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }
    }
}
