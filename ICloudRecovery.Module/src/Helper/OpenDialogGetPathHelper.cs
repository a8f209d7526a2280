/*
 * Declares an internal class with no members.
 */
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ICloudRecovery.Module.Helper
{
    class OpenDialogGetPathHelper
    {

    }
}
