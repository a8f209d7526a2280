// Stand-in for the host shell's application config (AppService.AppConfig).
using System;
using System.Reflection;

namespace AppService
{
    [Serializable]
    public class AppConfig
    {
        public string Name { get; set; }

        public string Site { get; set; }

        public string GA_Id { get; set; }

        public Version Version { get; set; }

        public string BuildTime { get; set; }

        /// <summary>The config the shell uses until the application supplies its own.</summary>
        internal static AppConfig FromEntryAssembly()
        {
            var name = (Assembly.GetEntryAssembly() ?? typeof(AppConfig).Assembly).GetName();
            return new AppConfig { Name = name.Name, Site = string.Empty, GA_Id = string.Empty, Version = name.Version };
        }
    }
}
