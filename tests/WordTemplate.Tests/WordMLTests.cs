/*
 * Runs WordML.CreateWordDocument on a fresh copy of the shipped template and inspects the package
 * it returns. Each test copies MyTemplate.docx into its own temporary folder and may first patch a
 * part's XML by text replacement. It then passes body bookmarks, header and footer bookmarks and
 * HTML chunks, and reopens the returned path. ReadPart and Inside are internal so that PageTests
 * can reuse them on the site's download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using MyWordMLHTMLClasses;
using Xunit;

namespace WordTemplate.Tests
{
    public class WordMLTests
    {
        // a copy of the shipped template, alone in a new folder
        static string CopyTemplate()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string template = Path.Combine(folder, "MyTemplate.docx");
            // The source is read from the test run's base directory, so the template must be
            // deployed with the test assembly.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyTemplate.docx"), template);
            return template;
        }

        // replaces one piece of a part's XML in the docx
        static void EditPart(string docx, string name, string from, string to)
        {
            using (Package pkg = Package.Open(docx, FileMode.Open, FileAccess.ReadWrite))
            {
                PackagePart part = pkg.GetPart(new Uri(name, UriKind.Relative));
                string xml;
                using (StreamReader reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read)))
                    xml = reader.ReadToEnd().Replace(from, to);
                // The reader is closed before the part is reopened with FileMode.Create, which
                // empties it; the package is saved when it is disposed at the end of the using.
                using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
                    writer.Write(xml);
            }
        }

        internal static XmlDocument ReadPart(Package pkg, string name)
        {
            XmlDocument xml = new XmlDocument();
            using (Stream stream = pkg.GetPart(new Uri(name, UriKind.Relative)).GetStream(FileMode.Open, FileAccess.Read))
                xml.Load(stream);
            return xml;
        }

        // the text between the bookmark's start and its end
        internal static string Inside(XmlDocument part, string bookmark)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(part.NameTable);
            ns.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            string text = "";
            // Walks only the start's later siblings and stops at the first w:bookmarkEnd whatever
            // its id; a missing bookmark, or an end that is not a later sibling, throws. Example:
            // start, then a run holding 123, then end gives "123".
            for (XmlNode node = part.SelectSingleNode("//w:bookmarkStart[@w:name='" + bookmark + "']", ns).NextSibling; node.Name != "w:bookmarkEnd"; node = node.NextSibling)
                text += node.InnerText;
            return text;
        }

        [Fact]
        public void FillsBodyBookmarksInANewCopyOfTheTemplate()
        {
            string template = CopyTemplate();
            byte[] before = File.ReadAllBytes(template);
            // The value with < and & checks that markup characters come back as literal text, and
            // NOT_IN_TEMPLATE shows that a key without a matching bookmark is ignored rather than
            // failing.
            Dictionary<string, string> bookmarks = new Dictionary<string, string> { { "S_ADDRESS_V1", "a < b & c" }, { "S_ADDRESS_V2", "Line 2" }, { "NOT_IN_TEMPLATE", "unused" } };

            // The arguments are the template path, body bookmarks, header and footer bookmarks,
            // then HTML chunks; the result is the path of the new document.
            string result = WordML.CreateWordDocument(template, bookmarks, new Dictionary<string, string>(), new Dictionary<string, string>());

            // The template must stay byte for byte the same, and its folder must hold just it and
            // the one new document.
            Assert.Equal(before, File.ReadAllBytes(template));
            Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(template)).Length);
            using (Package pkg = Package.Open(result, FileMode.Open, FileAccess.Read))
            {
                XmlDocument body = ReadPart(pkg, "/word/document.xml");
                Assert.Equal("a < b & c", Inside(body, "S_ADDRESS_V1"));
                Assert.Equal("Line 2", Inside(body, "S_ADDRESS_V2"));
                // The whole body text equals the two values joined, so nothing else in the body
                // carries text once it is filled.
                Assert.Equal("a < b & cLine 2", body.DocumentElement.InnerText);
            }
        }

        [Fact]
        public void FillsHeaderAndFooterBookmarksWhereTheyStand()
        {
            Dictionary<string, string> bookmarks = new Dictionary<string, string> { { "HEADER5", "H" }, { "FOOTER_1_1", "F1" }, { "FOOTER_1_2", "F2" } };

            string result = WordML.CreateWordDocument(CopyTemplate(), new Dictionary<string, string>(), bookmarks, new Dictionary<string, string>());

            using (Package pkg = Package.Open(result, FileMode.Open, FileAccess.Read))
            {
                XmlDocument header = ReadPart(pkg, "/word/header1.xml");
                XmlDocument footer = ReadPart(pkg, "/word/footer1.xml");
                Assert.Equal("H", Inside(header, "HEADER5"));
                Assert.Equal("F1", Inside(footer, "FOOTER_1_1"));
                Assert.Equal("F2", Inside(footer, "FOOTER_1_2"));
                Assert.Equal("Footer: F1 | Code: F2", footer.DocumentElement.InnerText);
            }
        }

        [Fact]
        public void FillsABookmarkFirstInItsParagraphAndLeavesOneThatEndsInTheNext()
        {
            string template = CopyTemplate();
            // Puts a paragraph reading Span before the altChunk, with SPAN starting after the text
            // and ending in the following paragraph.
            EditPart(template, "/word/document.xml", "<w:altChunk", "<w:p><w:r><w:t>Span</w:t></w:r><w:bookmarkStart w:id=\"5\" w:name=\"SPAN\"/></w:p><w:p><w:bookmarkEnd w:id=\"5\"/></w:p><w:altChunk");
            // In the footer, FIRST opens and closes as its paragraph's first children, while LAST
            // starts there but ends in the next paragraph.
            EditPart(template, "/word/footer1.xml", "</w:ftr>", "<w:p><w:bookmarkStart w:id=\"6\" w:name=\"FIRST\"/><w:bookmarkEnd w:id=\"6\"/><w:bookmarkStart w:id=\"7\" w:name=\"LAST\"/></w:p><w:p><w:bookmarkEnd w:id=\"7\"/></w:p></w:ftr>");

            string result = WordML.CreateWordDocument(template, new Dictionary<string, string> { { "SPAN", "S" } }, new Dictionary<string, string> { { "FIRST", "F" }, { "LAST", "L" } }, new Dictionary<string, string>());

            using (Package pkg = Package.Open(result, FileMode.Open, FileAccess.Read))
            {
                // Only the inserted literal remains, so SPAN, whose end lies in another paragraph,
                // received no text.
                Assert.Equal("Span", ReadPart(pkg, "/word/document.xml").DocumentElement.InnerText);
                // F follows the existing Code label because FIRST's paragraph was appended after
                // it; L appears nowhere, and the unfilled footer bookmarks stay empty.
                Assert.Equal("Footer:  | Code: F", ReadPart(pkg, "/word/footer1.xml").DocumentElement.InnerText);
            }
        }

        [Fact]
        public void AddsEachHtmlChunkAsAnAltChunkPart()
        {
            Dictionary<string, string> chunks = new Dictionary<string, string> { { "S_Teste", "<b>bold</b>" } };

            string result = WordML.CreateWordDocument(CopyTemplate(), new Dictionary<string, string>(), new Dictionary<string, string>(), chunks);

            using (Package pkg = Package.Open(result, FileMode.Open, FileAccess.Read))
            {
                PackagePart part = pkg.GetPart(new Uri("/word/S_Teste.html", UriKind.Relative));
                Assert.Equal("text/html", part.ContentType);
                using (StreamReader reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read)))
                    Assert.EndsWith("<html><head><title></title></head><body><b>bold</b></body></html>", reader.ReadToEnd());
                PackageRelationship chunk = pkg.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetRelationship("S_Teste");
                Assert.Equal("http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk", chunk.RelationshipType);
                Assert.Equal("/word/S_Teste.html", PackUriHelper.ResolvePartUri(chunk.SourceUri, chunk.TargetUri).ToString());
            }
        }

        [Fact]
        public void WritesBackAPartThatComesOutShorterAsWellFormedXml()
        {
            string template = CopyTemplate();
            foreach (string part in new[] { "/word/document.xml", "/word/header1.xml", "/word/footer1.xml" })
                EditPart(template, part, "<w:p>", new string(' ', 400) + "<w:p>");

            string result = WordML.CreateWordDocument(template, new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<string, string>());

            using (Package pkg = Package.Open(result, FileMode.Open, FileAccess.Read))
            {
                // With every dictionary empty the text is unchanged: an empty body, and the header
                // and footer labels alone.
                Assert.Equal("", ReadPart(pkg, "/word/document.xml").DocumentElement.InnerText);
                Assert.Equal("Header: ", ReadPart(pkg, "/word/header1.xml").DocumentElement.InnerText);
                Assert.Equal("Footer:  | Code: ", ReadPart(pkg, "/word/footer1.xml").DocumentElement.InnerText);
            }
        }
    }
}
