/*
 * Builds outbound HTTP requests with a fixed user agent, a referer and a 30-second timeout, and
 * reads a response body as text. CreateRequest prepares the request.
 * GetResponseText(HttpWebRequest) sends it and passes the response to the overload that decodes
 * and closes it.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using Pismire;
using Pismire.Components;

namespace Pismire.Helper {
	/// <summary>
	/// 跨域远程访问请求
	/// </summary>
	public class WebRequest {
		/// <summary>
		/// 连接超时
		/// </summary>
		private const int Timeout = 30000;
		/// <summary>
		/// 默认的参照页
		/// </summary>
		private static string DefaultReferer = PismireContext.Current.RawUrl;
		/// <summary>
		/// 用户代理信息
		/// </summary>
		private static readonly string UserAgent = "Pismire 1.0 Bate1 Build070719 http://www.maker-site.example (" + Environment.OSVersion.ToString() + "; .NET CLR " + Environment.Version.ToString() + ")";

		/// <summary>
		/// 获取请求对象
		/// </summary>
		/// <param name="RequestUrl">请求Url</param>
		/// <returns>HttpWebRequest</returns>
		public static HttpWebRequest CreateRequest(string RequestUrl) {
			// The default referer is read from PismireContext.Current once, when this class is
			// first used, so later calls reuse that first request's RawUrl.
			return CreateRequest(RequestUrl, DefaultReferer);
		}

		/// <summary>
		/// 获取请求对象
		/// </summary>
		/// <param name="RequestUrl">请求Url</param>
		/// <param name="Referral">参照页</param>
		/// <returns>HttpWebRequest</returns>
		public static HttpWebRequest CreateRequest(string RequestUrl, string Referral) {
			// The cast throws if the URL's scheme does not produce an HTTP request.
			HttpWebRequest Request = (HttpWebRequest)System.Net.WebRequest.Create(RequestUrl);
			if(null != Request) {
				Request.UserAgent = UserAgent;
				Request.Referer = Referral;
				Request.Timeout = Timeout;
			}
			return Request;
		}

		/// <summary>
		/// 根据请求获取响应文本
		/// </summary>
		/// <param name="Request">请求</param>
		/// <returns>响应文本</returns>
		public static string GetResponseText(HttpWebRequest Request) {
			return GetResponseText((HttpWebResponse)Request.GetResponse());
		}

		/// <summary>
		/// 根据响应获取响应文本
		/// </summary>
		/// <param name="Response">响应</param>
		/// <returns>响应文本</returns>
		public static string GetResponseText(HttpWebResponse Response) {
			string Text;
			using(Stream ResponseStream = Response.GetResponseStream()) {
				System.Text.Encoding Encoding;
				// The charset is used only when the Content-Type header names one. For example,
				// "text/html; charset=utf-8" is decoded as utf-8, while "text/html" falls back to
				// the application's response encoding. An unrecognized charset name makes
				// GetEncoding throw.
				string encodingTrim = Response.ContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase) < 0 ? string.Empty : Response.CharacterSet.Trim();
				if(String.IsNullOrEmpty(encodingTrim)) {
					//如果响应中未明确指定编码，则使用系统响应默认编码
					Encoding = PismireContext.Current.Application.ResponseEncoding;
				} else {
					//自动确认编码
					Encoding = System.Text.Encoding.GetEncoding(encodingTrim);
				}
				using(StreamReader Reader = new StreamReader(ResponseStream, Encoding)) {
					Text = Reader.ReadToEnd();
				}
			}
			// Closing releases the connection; the body has already been read into Text.
			Response.Close();
			return Text;
		}
	}
}
