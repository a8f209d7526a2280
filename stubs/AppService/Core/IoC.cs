// Stand-in for the host shell's service locator (AppService.Core.IoC): hands out the shell's services.
using AppService.Component;

namespace AppService.Core
{
    public static class IoC
    {
        public static T Get<T>() where T : class
        {
            foreach (var service in new object[] { Components.LanSer, Components.Logger, Components.AppConfig })
            {
                if (service is T t)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
