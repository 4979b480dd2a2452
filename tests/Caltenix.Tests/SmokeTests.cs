using Xunit;

namespace Caltenix.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void XmlContentEscapes()
        {
            Assert.Equal("&lt;a&gt;", Caltenix.Text.XmlContent.Encode("<a>"));
        }
    }
}
