/*
 * Exposed to COM so a hosted page's script can call getOrderInfo and getAgreementUrl, which pass
 * the string to the matching Action when one is set.
 */
using System;
using System.Runtime.InteropServices;

namespace ICloudRecovery.Module.WebHelper
{
    [ComVisible(true)]
    public class BuyObjForScript
    {
        public Action<string> ActionGetOrderInfo;

        public Action<string> ActionGetAgreementUrl;

        public void getOrderInfo(string msg)
        {
            ActionGetOrderInfo?.Invoke(msg);
        }

        public void getAgreementUrl(string url)
        {
            ActionGetAgreementUrl?.Invoke(url);
        }
    }
}
