namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// Token枚举
    /// </summary>
    public enum TypeCheckToken
    {
        /// <summary>
        /// Single member with value 0.
        /// </summary>
        Checked
    }
}
