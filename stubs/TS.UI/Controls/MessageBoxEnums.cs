// Stand-in for the UI library's message box enums (TS.UI.Controls.MessageBoxButton / MessageBoxResult).
namespace TS.UI.Controls
{
    public enum MessageBoxButton
    {
        OK,
        YesNo
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Yes,
        No
    }
}
