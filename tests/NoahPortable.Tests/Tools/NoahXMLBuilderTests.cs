/*
 * Checks that NoahXMLBuilder nests elements under the root its constructor names, with tab
 * indents, CRLF line ends, escaped special characters, and an empty element for a null value.
 */
using Dornebex.Noah.Portable.Tools;
using Xunit;

namespace NoahPortable.Tests.Tools
{
    public class NoahXMLBuilderTests
    {
        [Fact]
        public void PhotoMetadataIsWrittenUnderItsRoot()
        {
            // As the trials screen writes a photo's metadata.
            var xml = new NoahXMLBuilder("metadata", true);
            xml.StartElement("trial");
            xml.WriteValue("id", "T<1>&");
            xml.WriteValue("code", null);
            xml.EndElement();
            xml.Close();
            xml.Dispose();

            // GetXML is read after Close and Dispose, so the written text stays readable
            // afterwards.
            Assert.Equal("<metadata>\r\n\t<trial>\r\n\t\t<id>T&lt;1&gt;&amp;</id>\r\n\t\t<code />\r\n\t</trial>\r\n</metadata>", xml.GetXML());
        }
    }
}
