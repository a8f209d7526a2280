namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Kind of files an iCloud folder groups.
    /// </summary>
    public enum FolderType
    {
        AllType,
        BPhoto,
        CVideo,
        DDocument,
        EAudio,
        FArchive,
        FAudio,
        GNote,
        IOther,
        JAll,
        Document,
        PhotoFolder,
        VideoFolder,
        AudioFolder,
        CallFolder,
        ArchiveFolder,
        FileFolder
    }
}
