/*
 * Grid subclass whose only member is an empty public constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ICloudRecovery.Module.Controls
{
    public class ExGrid: Grid
    {
        public ExGrid()
        {
        }
    }
}
