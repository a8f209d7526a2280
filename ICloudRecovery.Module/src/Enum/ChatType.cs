/*
 * Kinds of chat entry, from text and media to calls, system notices and none.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum ChatType
    {
        Message,
        Image,
        Video,
        Location,
        Audio,
        File,
        ContactSingle,
        System,
        Url,
        AudioCall,
        VideoCall,
        None
    }
}
