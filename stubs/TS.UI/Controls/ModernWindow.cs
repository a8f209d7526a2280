// Stand-in for the UI library's window base (TS.UI.Controls.ModernWindow): a plain WPF Window.
using System.Windows;

namespace TS.UI.Controls
{
    public class ModernWindow : Window
    {
    }
}
