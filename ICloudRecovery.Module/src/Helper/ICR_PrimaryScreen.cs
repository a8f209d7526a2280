using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// The work area of the primary screen (without the taskbar), in WPF units.
    /// </summary>
    public static class ICR_PrimaryScreen
    {
        public static double MaxAreaWidth => SystemParameters.WorkArea.Right;

        public static double MaxAreaHeight => SystemParameters.WorkArea.Bottom;
    }
}
