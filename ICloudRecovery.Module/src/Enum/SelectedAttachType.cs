namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Source whose attachments are shown in the attachments view.
    /// </summary>
    public enum SelectedAttachType
    {
        Whatsapp,
        KakaoTalk,
        Line,
        Wechat,
        Viber,
        Message,
        Note,
        Reminder,
        Calendar,
        AppPhoto,
        AppVideo,
        AppAudio,
        AppDocument,
        iCloud,
        Calculator,
        CallRecording,
        Instagram,
        Kik
    }
}
