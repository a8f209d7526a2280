// Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog: the Windows Forms folder and file
// dialogs do the work.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool EnsurePathExists { get; set; }
        /// <summary>
        /// AllowNonFileSystemItems and ShowPlacesList are never read here, and a multiselect keeps
        /// only the first file; the library applies both flags and offers FileNames.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public string DefaultDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = DefaultDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog { InitialDirectory = DefaultDirectory ?? string.Empty, Multiselect = Multiselect, CheckPathExists = EnsurePathExists })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
