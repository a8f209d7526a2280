// Stand-in for TSCommon.AgentSupportImpl, which opens the product's web pages (support, feedback, shop) in the
// browser. The product's link table is not here and no run may reach the internet, so no page is opened.
namespace TSCommon
{
    public class AgentSupportImpl
    {
        public void JumpLink(ProductLinkType linkType, string linkKey = "")
        {
        }
    }

    /// <summary>
    /// Link keys passed with a ProductLinkType.
    /// </summary>
    public static class ProductLinkTypeNameList
    {
        public const string ProductIDFeedbackDirectTicketCreate = "ProductIDFeedbackDirectTicketCreate";
    }
}
