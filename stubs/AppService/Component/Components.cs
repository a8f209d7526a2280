// Stand-in for the host shell's component registry (AppService.Component.Components).
using System.Windows;

namespace AppService.Component
{
    public static class Components
    {
        public static ILanguageService LanSer { get; } = new LanguageService();

        /// <summary>The running shell's logger.</summary>
        public static ILog Logger => (Application.Current as TSApplication)?.Logger;

        /// <summary>Set by the shell at start-up from the application's own config.</summary>
        public static AppConfig AppConfig { get; set; } = AppConfig.FromEntryAssembly();
    }
}
