namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Result codes of the iCloud scan service; 7 is the code of a stopped scan.
    /// </summary>
    public enum PipCommandResult
    {
        Success = 0,
        Fail = 1,
        AbortScan = 7
    }
}
