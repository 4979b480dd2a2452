/*
 * Rewrites an incoming request path by regex rules read from Rewriter.config in the configuration
 * folder. The entry point loads the rules, from the cache when the high object-cache level is
 * enabled, and tests them in file order against the request's authority plus path. The first match
 * becomes a target URL that is passed to HttpContext.RewritePath. Any exception in this process is
 * caught and discarded, so the request keeps its original path. ResolveUrl turns a leading "~/"
 * into the application path for both patterns and targets.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HeyCacher.Components.Expirations;
using HeyCacher;
using Pismire.Components;

namespace Pismire.Utils
{
    /// <summary>
    /// URL重写
    /// </summary>
    public class UrlRewriter
    {
        /// <summary>
        /// 重写URL
        /// </summary>
        /// <param name="context">PismireContext</param>
        internal static void RewriteUrl(PismireContext context)
        {
            Uri uri;
            string pathAuthority, appPath, rewriteUrl, destinationUrl;            
            List<Rules> rules;
            Regex regex = null;
            try
            { 
                context.HttpContext.Trace.Write(typeof(UrlRewriter).ToString(), "开始重写.");
                uri = context.HttpContext.Request.Url;
                // Patterns are matched against host, port and path together, as in
                // "host:8080/app/news/5.aspx". The query string is left out here and attached
                // again later.
                pathAuthority = uri.Authority + context.HttpContext.Request.Path;

                appPath = context.HttpContext.Request.ApplicationPath;
                rules = GetRules();

                // Raised before the IsRewrited check, so it fires even for contexts already
                // rewritten or that match no rule.
                PismireEvents.UrlRewrittenPre(context.HttpContext);
                if (!context.IsRewrited)
                {
                    for (int i = 0; i < rules.Count; i++)
                    {
                        rewriteUrl = ResolveUrl(appPath, rules[i].LookFor);

                        // IsMatch is unanchored, so a pattern can match anywhere in pathAuthority
                        // unless it uses ^ or $.
                        regex = new Regex(rewriteUrl, RegexOptions.IgnoreCase);
                        if (regex != null && regex.IsMatch(pathAuthority))
                        {
                            // Replace puts SendTo, with any $1-style group references, in place of
                            // each match, and the result is resolved again for a leading "~/".
                            destinationUrl = ResolveUrl(appPath, regex.Replace(pathAuthority, rules[i].SendTo));
                            context.HttpContext.Trace.Write(typeof(UrlRewriter).ToString(), "Rewriting URL to " + destinationUrl);
                            // Setting the flag and then breaking out of the loop means at most one
                            // rule applies to a context.
                            context.IsRewrited = true;

                            RewriteUrl(context.HttpContext, destinationUrl);
                            break;
                        }                       
                    }
                }

                context.HttpContext.Trace.Write(typeof(UrlRewriter).ToString(), "重写完毕.");
            }
            catch
            {
            }
        }


        /// <summary>
        ///   重写 Url
        /// </summary>
        /// <param name="context">当前 HttpContext </param>
        /// <param name="sendToUrl">目标URL</param>
        private static void RewriteUrl(HttpContext context, string sendToUrl)
        {
            string queryString = string.Empty;            
            string path = sendToUrl;

            // The request's query is appended with '&' if the target already has '?', else with
            // '?'. For example, target "/app/news.aspx?id=5" with request query "page=2" gives
            // "/app/news.aspx?id=5&page=2".
            if (context.Request.QueryString.Count > 0)
            {
                //改写url中含有参数
                if (sendToUrl.IndexOf('?') != -1)
                    sendToUrl = sendToUrl + "&" + context.Request.QueryString.ToString();
                else
                    sendToUrl = sendToUrl + "?" + context.Request.QueryString.ToString();
            }

            queryString = string.Empty;
            path = sendToUrl;

            // Splitting at the first '?' gives path "/app/news.aspx" and query "id=5&page=2". A
            // '?' at index 0 is not split, so the whole string stays the path.
            if (sendToUrl.IndexOf('?') > 0)
            {
                path = sendToUrl.Substring(0, sendToUrl.IndexOf('?'));
                queryString = sendToUrl.Substring(sendToUrl.IndexOf('?') + 1);
            }

            context.RewritePath(path, string.Empty, queryString);
        }


        /// <summary>
        /// 解释URL路径中的"~/"符号
        /// </summary>
        /// <param name="AppUrl">当前应用程序URL</param>
        /// <param name="CurrentUrl">当前URL</param>
        /// <returns>URL</returns>
        internal static string ResolveUrl(string AppUrl, string CurrentUrl)
        {
            if (CurrentUrl.Length == 0)
                return CurrentUrl;

            if (CurrentUrl == "~") //当为根目录时
                return AppUrl;

            //当为 ~\目录\文件.aspx 或 ~/目录/文件.aspx 时
            if (((CurrentUrl.IndexOf("~/") == 0) || (CurrentUrl.IndexOf("~\\") == 0)))
            {
                CurrentUrl = CurrentUrl.Substring(2);

                // A one-character application path is the site root "/", so "~/a.aspx" becomes
                // "/a.aspx"; under "/app" it becomes "/app/a.aspx".
                if (AppUrl.Length > 1)
                    return AppUrl + "/" + CurrentUrl;
                else
                    return "/" + CurrentUrl;
            }

            //当为其它格式时返回原值
            return CurrentUrl;
        }

        /// <summary>
        /// 获取Url的重写规则集
        /// </summary>
        /// <returns>List <Rules></returns>
        private static List<Rules> GetRules()
        {
            string key = PismireRuntime.Application.CacheName + "_UrlRewriterRules";
            List<Rules> rules;
            // With the high cache level the parsed list is stored with a FileDependency on
            // Rewriter.config; otherwise the file is read and parsed on every call.
            if (PismireRuntime.Application.CheckObjectCache(ObjectCache.High))
            {
                rules = Caches.Get(key, CacheTack.Normal) as List<Rules>;

                if (rules == null)
                {
                    string configPath = PismireRuntime.ConfigPath + "\\Rewriter.config";
                    rules = new List<Rules>();
                    XmlDocument document = new XmlDocument();
                    // A null XmlResolver keeps the load from resolving external DTDs or entities.
                    document.XmlResolver = null;
                    document.Load(configPath);
                    XmlNodeList ruleNodes = document.SelectNodes("//configuration//Rewriter//Rule");

                    Rules rule = null;
                    for (int i = 0; i < ruleNodes.Count; i++)
                    {
                        rule = new Rules();
                        // Each Rule needs both LookFor and SendTo children. A missing child throws
                        // here, which RewriteUrl's catch swallows, so no rule applies and nothing
                        // is cached.
                        rule.LookFor = ruleNodes[i].SelectSingleNode("LookFor").InnerText;
                        rule.SendTo = ruleNodes[i].SelectSingleNode("SendTo").InnerText;
                        rules.Add(rule);
                    }

                    Caches.Set(key, rules, CacheTack.Normal, new FileDependency(configPath));
                    PismireEvents.UrlRewriteConfigLoaded(key, CacheTack.Normal);
                }
            }
            else
            {
                string configPath = PismireRuntime.ConfigPath + "\\Rewriter.config";
                rules = new List<Rules>();
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(configPath);
                XmlNodeList ruleNodes = document.SelectNodes("//configuration//Rewriter//Rule");

                Rules rule = null;
                for (int i = 0; i < ruleNodes.Count; i++)
                {
                    rule = new Rules();
                    rule.LookFor = ruleNodes[i].SelectSingleNode("LookFor").InnerText;
                    rule.SendTo = ruleNodes[i].SelectSingleNode("SendTo").InnerText;
                    rules.Add(rule);
                }
            }

            return rules;
        }

        #region 类型

        /// <summary>
        /// 重写规则类
        /// </summary>
        [Serializable]
        public class Rules
        {
            private string m_LookFor;
            private string m_SendTo;

            /// <summary>
            /// 匹配Url规则
            /// </summary>
            public string LookFor
            {
                get { return m_LookFor; }
                set { m_LookFor = value; }
            }


            /// <summary>
            /// 匹配Url后继续发送到如下Url
            /// </summary>
            public string SendTo
            {
                get { return m_SendTo; }
                set { m_SendTo = value; }

            }
        }
        #endregion
    }
}
