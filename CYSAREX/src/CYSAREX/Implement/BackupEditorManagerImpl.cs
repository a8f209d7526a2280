using TS.Foundation;

namespace CYSAREX.Implement
{
    /// <summary>
    /// Backup editors handed out by the system context; no member of theirs is called.
    /// </summary>
    public class BackupEditorManagerImpl : IBackupEditor
    {
    }

    public class BackupEditorExManagerImpl : IBackupEditorEx
    {
    }

    public class AppdataBackupEditorExManagerImpl : IBackupEditorEx
    {
    }
}
