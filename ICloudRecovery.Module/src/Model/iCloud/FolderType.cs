namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Kind of an iCloud file (lettered in display order: photos, videos, documents, audio,
    /// archives, notes, others, all) and kind of the file-kind folders of iCloud Drive.
    /// </summary>
    public enum FolderType
    {
        AllType,
        BPhoto,
        CVideo,
        DDocument,
        EAudio,
        FArchive,
        GNote,
        IOther,
        JAll,
        PhotoFolder,
        VideoFolder,
        AudioFolder,
        CallFolder,
        ArchiveFolder,
        FileFolder
    }
}
