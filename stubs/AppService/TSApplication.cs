// Stand-in for the host shell's application base (AppService.TSApplication / ITSApplication).
using System.Windows;
using AppService.Component;

namespace AppService
{
    public interface ITSApplication
    {
        /// <summary>The application's own config, or null to keep the shell's.</summary>
        AppConfig InitCustomConfig();
    }

    public class TSApplication : Application
    {
        public ILog Logger { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (this is ITSApplication app)
            {
                Components.AppConfig = app.InitCustomConfig() ?? Components.AppConfig;
            }
        }
    }
}
