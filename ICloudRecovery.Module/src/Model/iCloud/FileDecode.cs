namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Decryption state of a scanned iCloud file.
    /// </summary>
    public enum FileDecode
    {
        Normal,
        Fail
    }
}
