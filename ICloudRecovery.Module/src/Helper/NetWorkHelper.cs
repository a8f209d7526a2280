/*
 * Sends one ping to the given host or address and returns true only on a Success reply; any
 * exception gives false.
 */
using System.Net.NetworkInformation;

namespace ICloudRecovery.Module.Helper
{
    public static class NetWorkHelper
    {
        //校验网络连接;
        public static bool NetworkPing(string url)
        {
            bool result = false;
            Ping p = new Ping();
            try
            {
                PingReply reply = p.Send(url);  //向指定IP或者主机名的计算机发送ping包
                if (reply.Status == IPStatus.Success) //判断状态
                {
                    result = true;
                }
            }
            catch
            { }
            return result;
        }
    }
}
