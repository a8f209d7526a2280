using DllWrapper.Weblog;
using System;
using TSCommon;
using TSQuestionnaireLib.Helpers;
using TSQuestionnaireLib.Service;
using System.Globalization;
namespace TSQuestionnaireLibBack
{
    /// <summary>
    /// 上下文操作类。
    /// </summary>
    public class ContextHelers : IPlatformMethods
    {
        /// <summary>
        /// 本地化语言修改之后的操作
        /// </summary>
        /// <param name="culture"></param>
        public void ChangedLanguage(CultureInfo culture)
        {
            // Forwards the new culture so the host can re-localize; no check is made here, so a
            // null culture reaches the host as is.
            BaseContextHelpers.Instance().ChangedLanguage(culture);
        }

        /// <summary>
        /// 发送同步GA
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="label"></param>
        /// <param name="dimension">自定义的维度</param>
        /// <param name="regEmail">自定义的维度的值</param>
        /// <returns></returns>
        public int GAReport(int pid, string category, string action, string label, string dimension, string regEmail = "")
        {
            // Blocks until the weblog wrapper returns; the int result comes back unchanged to the
            // caller.
            return WeblogWrapper.Instance().GAReport(pid, category, action, label, dimension, regEmail);
        }

        /// <summary>
        /// 发送异步GA
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="label"></param>
        /// <param name="dimension"></param>
        /// <param name="regEmail"></param>
        /// <returns></returns>
        public int GAReportAsyn(int pid, string category, string action, string label, string dimension, string regEmail = "")
        {
            // Same arguments as GAReport, but handed to the asynchronous path; the returned int
            // comes from that call.
            return WeblogWrapper.Instance().GAReportAsyn(pid, category, action, label, dimension, regEmail);
        }

        /// <summary>
        /// 获取pid
        /// </summary>
        /// <returns></returns>
        public int GetPID()
        {
            // The product id is read from the host each call, never cached here.
            return BaseContextHelpers.Instance().GetPID();
        }

        /// <summary>
        /// Jump 网页
        /// </summary>
        /// <param name="linkkey"></param>
        public void JumpLinkOther(string linkkey)
        {
            // Always opens the link as LINK_TYPE_OTHER; linkkey selects which page.
            BaseContextHelpers.Instance().JumpLink(ProductLinkType.LINK_TYPE_OTHER, linkkey);
        }

        /// <summary>
        /// 设置Versions
        /// </summary>
        /// <param name="versions"></param>
        public void SetVersion(Version versions)
        {
            // Passes the version object through to the host.
            BaseContextHelpers.Instance().SetVersion(versions);
        }
    }
}
