// Stand-in for TSCommon.ProductLinkType: the product web pages the code asks the host to open.
namespace TSCommon
{
    public enum ProductLinkType
    {
        LINK_TYPE_OTHER,
        Contact,
        Contact_us,
        ContactSupport_Label4,
        Feedback,
        ProductID_Feedback,
        SyncIcloud_UnLockAccount,
        iCloud,
        AccountLimitation,
        Industry,
        RecoveryAndUnlock,
        iCloudUnlocker,
    }
}
