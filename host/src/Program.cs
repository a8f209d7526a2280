using System;
using ICloudRecovery.Module.Hosting;

namespace ICloudRecovery.Host
{
    /// <summary>
    /// The start: runs the module in its debug host application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new ICloudRecoveryDebugApp().Run();
        }
    }
}
