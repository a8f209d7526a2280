using System.Linq;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    public static class ICR_WindowsHelper
    {
        /// <summary>
        /// The first open window of the application whose class has the given name, or null.
        /// </summary>
        public static Window GetWindowByTypeName(string typeName)
        {
            return Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.GetType().Name == typeName);
        }
    }
}
