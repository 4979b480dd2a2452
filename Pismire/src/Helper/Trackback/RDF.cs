/*-------------------------------
用途：自动发现TrackBack Ping服务器端点
-------------------------------*/

using System;
using System.Text.RegularExpressions;

namespace Pismire.Helper.Trackback
{
	/// <summary>
	/// Builds and reads TrackBack auto-discovery RDF blocks embedded in page HTML.
	/// </summary>
	public class RDF
	{
        /// <summary>
        /// Wraps the RDF in an HTML comment so it does not render. Values are inserted as given,
        /// without escaping, so callers must pass text that fits inside an XML attribute.
        /// </summary>
        public static string Build(string Title, string PageUrl, string TrackbackUrl)
        {
            string rdf = Environment.NewLine;
            rdf = rdf + "<!--" + Environment.NewLine;
            rdf = rdf + "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"" + Environment.NewLine;
            rdf = rdf + "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"\nxmlns:trackback=\"http://madskills.com/public/xml/rss/module/trackback/\">" + Environment.NewLine;
            rdf = rdf + "<rdf:Description" + Environment.NewLine;
            rdf = rdf + "rdf:about=\"" + PageUrl + "\"" + Environment.NewLine;
            rdf = rdf + "dc:identifier=\"" + PageUrl + "\"" + Environment.NewLine;
            rdf = rdf + "dc:title=\"" + Title + "\"" + Environment.NewLine;
            rdf = rdf + "trackback:ping=\"" + TrackbackUrl + "\" />" + Environment.NewLine;
            rdf = rdf + "</rdf:RDF>" + Environment.NewLine;
            rdf = rdf + "-->" + Environment.NewLine;
            return rdf;
        }

        /// <summary>
        /// Returns null when the page already contains localUrl (a literal, case-insensitive
        /// search) or when no RDF tag with a trackback:ping attribute is found. Otherwise it
        /// returns the first ping value.
        /// </summary>
        public static string Get(string pageText, string localUrl)
        {
            //检测该页面是否已含指定TrackBack链接
            if (!Regex.IsMatch(pageText, Regex.Escape(localUrl), RegexOptions.IgnoreCase | RegexOptions.Singleline))
            { 
                // Matches one opening rdf: tag up to its first '>', plus an optional closing
                // </rdf:rdf>. Because [^>] also matches line breaks, multi-line tags such as
                // Build's output are matched.
                Regex rdfRegex = new Regex("<rdf:\\w+\\s[^>]*?>(</rdf:rdf>)?", RegexOptions.IgnoreCase);

                Match rdfMatch = rdfRegex.Match(pageText);

                while(rdfMatch.Success){
                    if (rdfMatch.Groups.ToString().Length>0)
                    {
                        string match = rdfMatch.Groups[0].ToString();
                        // This substring test is case-sensitive, while both regexes ignore case.
                        // On Build's output, the rdf:RDF tag is skipped because it has no
                        // trackback:ping, and the rdf:Description tag is chosen.
                        if (match.IndexOf("trackback:ping")>0)
                        {
                            string pingregex  = @"trackback:ping=""([^""]+)""";
                            Regex ping = new Regex(pingregex, RegexOptions.IgnoreCase);
                            Match pingurl =  ping.Match(match);
                            if(pingurl.Success)
                            {
                                // $1 is the quoted value, so trackback:ping="P" yields P.
                                return pingurl.Result("$1");
                            }
                            else
                            {
                                // If the attribute is not written as a double-quoted value, the
                                // whole tag text is returned instead.
                                return match;
                            }

                        }
                    }
                    rdfMatch=rdfMatch.NextMatch();
                }
            }
            
            return null;

        }
	}
}
