namespace ICloudRecovery.Module.Manager
{
    /// <summary>
    /// How a device backup is made and read (DataSelectVM.BackupSolution): 1 and 4 analyse the files
    /// while they are backed up, 3 analyses the backup folder afterwards, 2 reads no backup files.
    /// </summary>
    public enum BackupSolution
    {
        C30 = 1,
        NeteaseBackup = 2,
        UltDataWeiXinBackup = 3,
        Mixed = 4
    }
}
