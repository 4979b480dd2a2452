/*
 * Unit tests pin down the exact outputs of the library's string filtering, format checks, HTML
 * cleaning, random codes, serialization, DES and Base64 round trips, range conversions, tree-node
 * insertion, config-driven replace rules and bitmap helpers. Each test calls the library directly
 * and asserts concrete results, so the tests document edge cases such as null, empty, too-short
 * and too-long input and combined filter flags. The FilterHtml check first sets
 * HttpContext.Current. TextReplaceRulesFromConfig builds a throwaway ASP.NET application folder
 * and runs WebHost inside it through ApplicationHost, reading back only a string. The bitmap test
 * works in a uniquely named temp folder that it always deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Caltenix.Web.HttpModule;
using Xunit;
using FilterType = Caltenix.Strings.FilterType;
using FailReasons = Caltenix.Strings.FailReasons;

namespace Caltenix.Tests
{
    // In-process jobs and the rules they rest on.
    public class LibraryTests
    {
        /// <summary>
        /// Fixes the fallback to "default" and the other flags to false and true, so each test
        /// varies only the length bounds, filter flags, null acceptance and the substring switch.
        /// reasons and failed carry back what went wrong and which filters fired.
        /// </summary>
        static string Filter(string value, int min, int max, FilterType type, bool allowNull, bool substring, out FailReasons reasons, out FilterType failed)
        {
            return Strings.Filter(value, "default", min, max, type, allowNull, false, substring, true, out reasons, out failed);
        }

        [Fact]
        public void FilterLengthAndNullRules()
        {
            FailReasons r; FilterType f;
            // A null without allowNull gives the fallback with reason Null; with allowNull it
            // passes through as null with Succeed.
            Assert.Equal("default", Filter(null, 1, 9, FilterType.NoFilter, false, false, out r, out f));
            Assert.Equal(FailReasons.Null, r);
            Assert.Null(Filter(null, 1, 9, FilterType.NoFilter, true, false, out r, out f));
            Assert.Equal(FailReasons.Succeed, r);
            Assert.Equal("default", Filter("", 1, 9, FilterType.NoFilter, false, false, out r, out f));
            Assert.Equal(FailReasons.Empty, r);
            // With min 0 an empty string is returned as it is, while min 1 turned it into the
            // fallback with reason Empty.
            Assert.Equal("", Filter("", 0, 9, FilterType.NoFilter, false, false, out r, out f));
            Assert.Equal("default", Filter("a", 2, 9, FilterType.NoFilter, false, false, out r, out f));
            Assert.Equal(FailReasons.TooShort, r);
            // With substring on, "abcdef" over max 3 is cut to its first 3 characters and flagged
            // TooLong together with UnSafe; with it off, the same value falls back to "default".
            Assert.Equal("abc", Filter("abcdef", 1, 3, FilterType.NoFilter, false, true, out r, out f));
            Assert.Equal(FailReasons.TooLong | FailReasons.UnSafe, r);
            Assert.Equal("default", Filter("abcdef", 1, 3, FilterType.NoFilter, false, false, out r, out f));
        }

        [Fact]
        public void FilterTypesReportWhatTheyChanged()
        {
            FailReasons r; FilterType f;
            // The tags are escaped and '|' becomes the full-width '｜'. f then holds just Script
            // and SystemChar, not UnSafeHtml, though all three were asked for.
            Assert.Equal("&lt;script&gt;x&lt;/script&gt;a｜b", Filter("<script>x</script>a|b", 1, 99, FilterType.Script | FilterType.SystemChar | FilterType.UnSafeHtml, false, false, out r, out f));
            Assert.Equal(FailReasons.UnSafe, r);
            Assert.Equal(FilterType.Script | FilterType.SystemChar, f);
            // A newline inside the element, or attributes on the opening tag, must not stop the
            // script tags from being escaped.
            Assert.Equal("&lt;script&gt;\nx&lt;/script&gt;", Filter("<script>\nx</script>", 1, 99, FilterType.Script, false, false, out r, out f));
            Assert.Equal("&lt;script src=a&gt;", Filter("<script src=a>", 1, 99, FilterType.Script, false, false, out r, out f));
            // onclick is renamed to _disibledevent; SystemChar changes nothing here, so f holds
            // only UnSafeScript.
            Assert.Equal("<a _disibledevent=x>", Filter("<a onclick=x>", 1, 99, FilterType.UnSafeScript | FilterType.SystemChar, false, false, out r, out f));
            Assert.Equal(FilterType.UnSafeScript, f);
            // Text that merely resembles an event ("on in", "a=b") and a plain link or the word
            // JavaScript in prose must come through unchanged.
            Assert.Equal("Come on in, a=b", Filter("Come on in, a=b", 1, 99, FilterType.UnSafeScript, false, false, out r, out f));
            Assert.Equal("<a href=\"/b\">b</a> JavaScript: c", Filter("<a href=\"/b\">b</a> JavaScript: c", 1, 99, FilterType.UnSafeScript, false, false, out r, out f));
            Assert.Equal("&lt;iframe src=a&gt;&lt;/iframe&gt;", Filter("<iframe src=a></iframe>", 1, 99, FilterType.UnSafeHtml, false, false, out r, out f));
            Assert.Equal("&lt;iframe src=a&gt;", Filter("<iframe src=a>", 1, 99, FilterType.UnSafeHtml, false, false, out r, out f));
            // Only ASCII letters, digits and '_' survive: the space, '!' and the Chinese character
            // are dropped, leaving "ab_1".
            Assert.Equal("ab_1", Filter("a b_1!中", 1, 99, FilterType.NoEnglishAndNumber, false, false, out r, out f));
            // When nothing needs changing the reason is None, not the Succeed seen for an allowed
            // null.
            Assert.Equal("plain", Filter("plain", 1, 99, FilterType.All & ~FilterType.FilterHtml, false, false, out r, out f));
            Assert.Equal(FailReasons.None, r);
            // The FilterHtml case runs only after HttpContext.Current holds a request and a
            // response, which this line supplies.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            Assert.Equal("&lt;b&gt;", Filter("<b>", 1, 99, FilterType.FilterHtml, false, false, out r, out f));
            Assert.Equal(FilterType.FilterHtml, f);
        }

        [Fact]
        public void FormatChecks()
        {
            Assert.True(Strings.IsEmail("a.b@mail.example.com"));
            Assert.True(Strings.IsPhone("010-12345678"));
            Assert.True(Strings.IsIPAddress("127.0.0.1"));
            Assert.False(Strings.IsIPAddress("localhost"));
            // Each format check must match the whole string: an address or number inside other
            // text fails, as does an IP octet above 255.
            Assert.False(Strings.IsEmail("mail a.b@mail.example.com now"));
            Assert.False(Strings.IsPhone("order 13800138000 paid"));
            Assert.False(Strings.IsIPAddress("300.1.1.1"));
        }

        [Fact]
        public void HtmlCleanAndSubstring()
        {
            Assert.Equal("ab", Strings.HtmlClean("<p>a<script>x</script>b</p>", true, true, true, null));
            Assert.Equal("Styled", Strings.HtmlClean("<style>body{color:red}</style>Styled"));
            // With the short overload, markup that leaves no text comes back as "None" rather than
            // an empty string.
            Assert.Equal("None", Strings.HtmlClean("<br/>"));
            Assert.Equal("a", Strings.HtmlClean("<script>\nx\n</script>a"));
            Assert.Equal("c", Strings.HtmlClean("<STYLE type=\"text/css\">b{}</STYLE>c"));
            // Chinese characters count 2 each, so a limit of 5 keeps "中文a" (2+2+1) and then
            // appends "...".
            Assert.Equal("中文a...", Strings.Substring("中文abc", 5, "..."));
        }

        [Fact]
        public void RandomCode()
        {
            string code = Caltenix.Random.Next(6);
            // The pattern leaves out 0, 1, I, O and V, so each of the 6 characters is a digit 2 to
            // 9 or another upper-case letter.
            Assert.Matches("^[2-9A-HJ-NP-UW-Z]{6}$", code);
        }

        [Fact]
        public void SerializeRoundTrips()
        {
            int[] value = { 1, 2, 3 };
            // Each Serialize overload must round-trip when Deserialize is given the same flags.
            Assert.Equal(value, (int[])Serialization.Deserialize(Serialization.Serialize(value, false, true), false, true));
            Assert.Equal(value, (int[])Serialization.Deserialize(Serialization.Serialize(value, true), true));
            System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            Assert.Equal("s", Serialization.Deserialize(Serialization.Serialize("s", latin1, false, true), latin1, false, true));
            // The flags that work with Latin-1 make Serialize throw DecoderFallbackException under
            // UTF-8.
            Assert.Throws<System.Text.DecoderFallbackException>(delegate { Serialization.Serialize("s", System.Text.Encoding.UTF8, false, true); });
        }

        [Fact]
        public void DesRoundTrip()
        {
            string cipher = Security.Cryptography.DES.DesEncode("user=42;中文");
            // With the built-in key the cipher is upper-case hex, and the Chinese text must
            // survive the round trip.
            Assert.Matches("^[0-9A-F]+$", cipher);
            Assert.Equal("user=42;中文", Security.Cryptography.DES.DesDecode(cipher));
            byte[] key = new byte[] { 9, 8, 7, 6, 5, 4, 3, 2, 1, 2, 3, 4, 5, 6, 7, 8 };
            Assert.Equal("k", Security.Cryptography.DES.DesDecode(Security.Cryptography.DES.DesEncode("k", key, null), key, null));
            // Decoding with a different 16-byte key must throw rather than return text.
            Assert.ThrowsAny<Exception>(delegate { Security.Cryptography.DES.DesDecode(cipher, key, null); });
            // A 24-byte key with an explicit 8-byte IV must also round-trip.
            key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
            byte[] iv = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };
            Assert.Equal("k", Security.Cryptography.DES.DesDecode(Security.Cryptography.DES.DesEncode("k", key, iv), key, iv));
        }

        [Fact]
        public void Base64AndXmlContent()
        {
            // gb2312 gives 2 bytes per character here, so 4 bytes encode to 8 Base64 characters.
            Assert.Equal("1tDOxA==", Text.Encoding.Base64.Encode("中文", "gb2312"));
            Assert.Equal("中文", Text.Encoding.Base64.Decode("5Lit5paH", ""));
            // Each escaped entity is wrapped in square brackets, and Decode reverses it exactly.
            Assert.Equal("[&lt;]a[&amp;]b[&gt;]", Text.XmlContent.Encode("<a&b>"));
            Assert.Equal("<a&b>", Text.XmlContent.Decode("[&lt;]a[&amp;]b[&gt;]"));
        }

        [Fact]
        public void TypeCheckIntAndBoolean()
        {
            DataType.TypeCheck check = new DataType.TypeCheck();
            Assert.True(check.IsInt32("12", 0, 100));
            Assert.False(check.IsInt32("200", 0, 100));
            Assert.True(check.IsBoolean("1"));
            Assert.False(check.IsBoolean("yes"));
        }

        [Fact]
        public void ConvertRangesAndDefaults()
        {
            Assert.Equal(50, Convert.ToInt32("50", 0, 100, 7));
            // 150 is over max 100, so the default 7 comes back; likewise, 0 below min 1 gives 10.
            Assert.Equal(7, Convert.ToInt32("150", 0, 100, 7));
            Assert.Equal((short)10, Convert.ToInt16("0", 1, short.MaxValue, 10));
            Assert.True(Convert.ToBoolean("True", false));
            Assert.False(Convert.ToBoolean("maybe", false));
            Assert.Equal(new DateTime(2020, 1, 2), Convert.ToDateTime("2020-01-02", Convert.MixDateTime, Convert.MaxDateTime, DateTime.MinValue));
            // 1700 falls before MixDateTime, so the fallback is returned; the last check keeps
            // both bounds strictly inside DateTime's own range.
            Assert.Equal(DateTime.MinValue, Convert.ToDateTime("1700-01-01", Convert.MixDateTime, Convert.MaxDateTime, DateTime.MinValue));
            Assert.True(DateTime.MinValue < Convert.MixDateTime && Convert.MaxDateTime < DateTime.MaxValue);
        }

        [Fact]
        public void IncreaseNodeUnderValue()
        {
            TreeNode root = new TreeNode("root", "1");
            root.ChildNodes.Add(new TreeNode("a", "2"));
            // The node with value "2" is found one level down and gets the new node as its child;
            // an unknown value "9" gives false.
            Assert.True(Web.ControlHelper.TreeView.IncreaseNode(root, new TreeNode("b", "3"), "2"));
            Assert.Equal("3", root.ChildNodes[0].ChildNodes[0].Value);
            Assert.False(Web.ControlHelper.TreeView.IncreaseNode(root, new TreeNode("c", "4"), "9"));
        }

        /// <summary>
        /// Deriving from MarshalByRefObject lets CreateApplicationHost hand back a proxy, so Rules
        /// runs in the web application's AppDomain and only its string crosses back.
        /// </summary>
        public class WebHost : MarshalByRefObject
        {
            public string Rules()
            {
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
                TextReplaceRulesCollection rules = TextReplaceConfiguration.GetConfig().Rules;
                // The expected "2:foo>bar,456" means two rules: the first replaces foo with bar,
                // and the second sends to 456.
                return rules.Count + ":" + rules[0].LookFor + ">" + rules[0].SendTo + "," + TextReplaceConfiguration.GetConfig().Rules[1].SendTo;
            }
        }

        [Fact]
        public void TextReplaceRulesFromConfig()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
            // The folder is rebuilt on every run. ApplicationHost loads WebHost from the app's bin
            // folder, so both assemblies go there, and the test config becomes web.config, where
            // the rules are read from.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            foreach (string dll in new[] { "Caltenix.dll", "Caltenix.Tests.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(dir, "bin", dll));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Caltenix.Tests.dll.config"), Path.Combine(dir, "web.config"));
            WebHost host = (WebHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", dir);
            Assert.Equal("2:foo>bar,456", host.Rules());
        }

        [Fact]
        public void BitmapAndThumbnail()
        {
            // Colours fill the 2x2 bitmap row by row, so the empty third entry is pixel (0,1),
            // which comes out white.
            Bitmap map = Drawing.Image.BuildBitmap(2, 2, new[] { "ff0000", "00ff00", "", "0000ff" });
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), map.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), map.GetPixel(0, 1).ToArgb());
            string dir = Path.Combine(Path.GetTempPath(), "caltenix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                new Bitmap(40, 20).Save(Path.Combine(dir, "a.png"));
                // A 40x20 source thumbnailed to width 10 keeps its 2:1 ratio, giving 10x5.
                Drawing.Image.MakeThumbnail(Path.Combine(dir, "a.png"), Path.Combine(dir, "t.jpg"), 10);
                // The using block releases the image, which keeps its file open until disposed,
                // before the finally block deletes the folder.
                using (System.Drawing.Image thumb = System.Drawing.Image.FromFile(Path.Combine(dir, "t.jpg")))
                    Assert.Equal(new Size(10, 5), thumb.Size);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
