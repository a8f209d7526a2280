namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Kind of a note item as the notes database numbers it.
    /// </summary>
    public enum NoteTypeFromDb
    {
        NOTE_ITEM_TYPE_TEXT = 1,
        NOTE_ITEM_TYPE_PHOTO = 2,
        NOTE_ITEM_TYPE_VIDEO = 4,
        NOTE_ITEM_TYPE_AUDIO = 5
    }
}
