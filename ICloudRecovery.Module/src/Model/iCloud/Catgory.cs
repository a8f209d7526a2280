namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Kinds of contact fields; indexes the per-kind column counts of the contact export.
    /// </summary>
    public enum Catgory
    {
        PHONE,
        EMAIL,
        URL,
        ADR,
        ANNIVERSARY,
        RELATED,
        IMPP
    }
}
