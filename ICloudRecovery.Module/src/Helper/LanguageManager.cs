using AppService.Component;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Text lookup by key through the shell's language service.
    /// </summary>
    public static class LanguageManager
    {
        public static string GetValue(string key)
        {
            return Components.LanSer.GetString(key);
        }
    }
}
