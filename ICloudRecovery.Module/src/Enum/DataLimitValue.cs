namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Limits shown by the register-limit dialog (passed as LimitValue text).
    /// </summary>
    public enum DataLimitValue
    {
        PreviewData
    }
}
