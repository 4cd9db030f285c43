/*
 * Exercises the running site end to end: it fetches Default.aspx over HTTP on the local port and
 * opens the response bytes in memory as a docx package. It then checks the filled bookmarks in the
 * body, header and footer, and the added HTML chunk part, using the package-reading helpers from
 * WordMLTests.
 */
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Xml;
using Xunit;

namespace WordTemplate.Tests
{
    // needs the site as ./start serves it
    public class PageTests
    {
        [Fact]
        public void DefaultPageDownloadsTheFilledTemplate()
        {
            using (WebClient client = new WebClient())
            {
                byte[] download = client.DownloadData("http://127.0.0.1:8080/Default.aspx");

                // The file name must be only digits plus .docx, such as 4711.docx.
                Assert.Matches(@"^attachment; filename=\d+\.docx$", client.ResponseHeaders["Content-Disposition"]);
                using (Package pkg = Package.Open(new MemoryStream(download), FileMode.Open, FileAccess.Read))
                {
                    XmlDocument body = WordMLTests.ReadPart(pkg, "/word/document.xml");
                    XmlDocument footer = WordMLTests.ReadPart(pkg, "/word/footer1.xml");
                    Assert.Equal("Adress line 1", WordMLTests.Inside(body, "S_ADDRESS_V1"));
                    Assert.Equal("Adress line 2", WordMLTests.Inside(body, "S_ADDRESS_V2"));
                    Assert.Equal("Inserted Header Text", WordMLTests.Inside(WordMLTests.ReadPart(pkg, "/word/header1.xml"), "HEADER5"));
                    Assert.Equal("Inserted Footer Text", WordMLTests.Inside(footer, "FOOTER_1_1"));
                    Assert.Equal("123", WordMLTests.Inside(footer, "FOOTER_1_2"));
                    // Only the part's presence is checked here, not its HTML or its relationship.
                    Assert.True(pkg.PartExists(new System.Uri("/word/S_Teste.html", System.UriKind.Relative)));
                }
            }
        }
    }
}
