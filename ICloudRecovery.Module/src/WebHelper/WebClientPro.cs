/*
 * Extends WebClient so each request uses one configurable timeout for both the connection and
 * reads, and adds a retrying file download. GetWebResponse records a 200 response in _isSuccess,
 * which Download checks after each attempt; an exception during an attempt clears it.
 */
using DeviceProcessor.Utils;
using System;
using System.IO;
using System.Net;

namespace ICloudRecovery.Module.WebHelper
{
    public class WebClientPro : WebClient
    {
        /// <summary>
        /// Shared across calls: set by GetWebResponse, cleared by a failed attempt, and not reset
        /// when Download starts.
        /// </summary>
        private bool _isSuccess;

        public int Timeout { set; get; }

        public WebClientPro(int timeout = 30000)
        {
            Timeout = timeout;
        }

        /// <summary>
        /// Scales the timeout at 1 ms per 100 units of size with a 30000 ms floor: a size of
        /// 5,000,000 gives 50000 ms, while 1,000,000 gives 10000 and is raised to 30000.
        /// </summary>
        public WebClientPro(long size)
        {
            var timeout = 30000;
            if (size > 0)
                timeout = Convert.ToInt32(size / 100);
            if (timeout < 30000)
                timeout = 30000;
            Timeout = timeout;
        }

        /// <summary>
        /// An existing file counts as downloaded. Makes up to num attempts, and none when num is
        /// zero or less. Success means a 200 response was seen and the transfer finished without
        /// an exception.
        /// </summary>
        public bool Download(string address, string fileName, int num = 3)
        {
            for (int i = 0; i < num; i++)
            {
                try
                {
                    // This is checked on every attempt, so an existing file returns true at once
                    // without touching _isSuccess.
                    if (File.Exists(fileName))
                        return true;
                    DownloadFile(address, fileName);
                }
                catch (Exception e)
                {
                    LogUtil.Error(address, e);
                    _isSuccess = false;
                }

                if (_isSuccess)
                    break;
            }

            if (!_isSuccess)
            {
                LogUtil.Info("下载失败：" + address);
            }

            return _isSuccess;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Timeout bounds getting the response and ReadWriteTimeout bounds reading the stream,
            // both in milliseconds.
            var request = (HttpWebRequest) base.GetWebRequest(address);
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var response = base.GetWebResponse(request);
            if (response is HttpWebResponse httpWebResponse && Equals(HttpStatusCode.OK, httpWebResponse.StatusCode))
            {
                _isSuccess = true;
            }

            return response;
        }
    }
}
