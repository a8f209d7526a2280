/*
 * Holds one integer, LimitNum, which is zero until set.
 */
namespace ICloudRecovery.Module.Helper
{
    public sealed class ICloudAccountLimitRequest
    {
        public int LimitNum { get; set; } 
    }
}
