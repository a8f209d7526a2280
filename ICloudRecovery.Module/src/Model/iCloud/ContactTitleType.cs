namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Kind of a contact detail row.
    /// </summary>
    public enum ContactTitleType
    {
        Email,
        Phone,
        Relate,
        Url,
        Date,
        Address,
        IM,
        Profile
    }
}
