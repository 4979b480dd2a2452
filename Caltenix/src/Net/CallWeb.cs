/*
 * Fetches the body of a URL as a string. Callers set Url and optionally the Method, proxy and
 * PostData properties, then call Get. Get configures a WebRequest from those fields, writes a
 * form-encoded body for POST, and reads the whole response with MyEncoding.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace Caltenix.Net
{
    /// <summary>
    /// CallWeb 调用某个页面的内容
    /// </summary>
    public class CallWeb
    {
        private string url = null;
        /// <summary>
        /// Get uses a proxy only when this is 1; any other value sends the request directly.
        /// </summary>
        private int proxyState = 0;
        private string proxyAddress = null;
        private string proxyPort = null;
        private string proxyAccount = null;
        private string proxyPassword = null;
        private string proxyDomain = null;
        private string _Method;
        private string[] _PostData;
        /// <summary>
        /// Used both to encode the POST body and to decode the response; defaults to UTF-8.
        /// </summary>
        private Encoding _MyEncoding = Encoding.UTF8;

        public string Url
        {
            set { url = value; }
            get { return url; }
        }

        public int ProxyState
        {
            set { proxyState = value; }
            get { return proxyState; }
        }
        public string ProxyAddress
        {
            set { proxyAddress = value; }
            get { return proxyAddress; }
        }
        public string ProxyPort
        {
            set { proxyPort = value; }
            get { return proxyPort; }
        }
        public string ProxyAccount
        {
            set { proxyAccount = value; }
            get { return proxyAccount; }
        }
        public string ProxyPassword
        {
            set { proxyPassword = value; }
            get { return proxyPassword; }
        }
        public string ProxyDomain
        {
            set { proxyDomain = value; }
            get { return proxyDomain; }
        }

        public string Method
        {
            get { return _Method; }
            set { _Method = value; }
        }

        public string[] PostData
        {
            get { return _PostData; }
            set { _PostData = value; }
        }

        public Encoding MyEncoding
        {
            get { return _MyEncoding; }
            set { _MyEncoding = value; }
        }

        /// <summary>
        /// 获取页面内容
        /// </summary>
        public string Get()
        {
            //定义返回
            string content = string.Empty;

            //创建连接
            WebRequest request = WebRequest.Create(this.url);


            if (Method != null && Method != string.Empty)
            {
                request.Method = Method;
            }

            if (proxyState == 1)
            {
                // A missing port defaults to "80" and is written back to ProxyPort, so it persists
                // for later calls.
                if (proxyPort == null) ProxyPort = "80";

                WebProxy proxy = new WebProxy();
                // The address is joined with ':' and the port, so ProxyAddress must hold a scheme
                // and host that form a valid absolute URI once the port is appended.
                proxy.Address = new Uri(ProxyAddress + ":" + ProxyPort);
                proxy.Credentials = new NetworkCredential(proxyAccount, proxyPassword, ProxyDomain);
                request.Proxy = proxy;
            }

            // The comparison is case-sensitive, so only "POST" in upper case writes a body, and
            // PostData must then be non-null.
            if (Method == "POST")
            {
                string postData = string.Empty;
                // Items are joined as given, without URL-encoding, so each should already be a
                // "key=value" pair: ["a=1","b=2"] gives "a=1&b=2".
                for (int i = 0; i < PostData.Length; i++)
                {
                    postData += PostData[i] + "&";
                }

                postData = postData.TrimEnd(new char[] { '&' });

                byte[] data = MyEncoding.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                // The body has to be written and its stream closed before GetResponse below.
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
            }//End

            //响应流
            WebResponse response = request.GetResponse();

            //取到远程页面的响应，并加载到本地的stream
            Stream stream_recv = response.GetResponseStream();

            // 转为字符流。你也可以选择其他形式的流如字符buffer数组流等等。
            // StreamReader并不是唯一的读取方法，只是一个强类型的reader类型
            StreamReader reader = new StreamReader(stream_recv, MyEncoding);

            //取到远程取得的网页内容
            content = reader.ReadToEnd();

            //关闭stream
            stream_recv.Close();
            reader.Close();

            return content;
        }

    }//End class
}//End namespace
