namespace ICloudRecovery.Service.Data
{
    /// <summary>
    /// Unknown is 0 and is the default value of this enum. The other values follow declaration
    /// order, so inserting or reordering members changes the numbers of every later entry. Append
    /// new exporters at the end if these values are ever stored or compared as numbers. Each
    /// exporter with attachments has its own separate entry.
    /// </summary>
    public enum ProcessorType
    {
        Unknown,
        LocalContactExporter,                                    // contact exporter
        LocalMessageExporter,                                    // message exporter
        LocalMessageAttachmentExporter,                          // message attachment exporter
        LocalCallHistoryExporter,                                // call history exporter
        LocalNoteExporter,                                       // note exporter
        LocalNoteAttachmentExporter,                             // note attachment exporter
        LocalCalendarExporter,                                   // calendar exporter
        LocalReminderExporter,                                   // reminder exporter
        LocalVoicemailExporter,                                  // voicemail exporter
        LocalBookmarkExporter,                                   // bookmark exporter
        LocalPhotoExporter,                                      // photo exporter
        LocalAlbumExporter,                                      // album exporter
        LocalMediaExporter,                                      // media exporter
        LocalMusicExporter,                                      // music exporter
        LocalVideoExporter,                                      // video exporter
        LocalVoiceMemosExporter,                                 // voice memo exporter
        LocalAppPhotoExporter,                                   // app photo exporter
        LocalAppVideoExporter,                                   // app video exporter
        LocalAppDocumentExporter,                                // app document exporter
        LocalWhatsAppExporter,                                   // WhatsApp exporter
        LocalWhatsAppAttachmentExporter,                         // WhatsApp Attachment exporter
        LocalKikExporter,                                        // Kik exporter
        LocalKikAttachmentExporter,                              // Kik Attachment exporter
        LocalViberExporter,                                      // Viber exporter
        LocalViberAttachmentExporter,                            // Viber Attachment exporter
        LocalTangoExporter,                                      // Tango exporter
    }
}
