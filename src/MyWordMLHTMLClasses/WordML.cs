using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.IO.Packaging;

namespace MyWordMLHTMLClasses
{
    static public class WordML
    {
        private static XmlNamespaceManager nsManager;

        private static string documentRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private static string headerContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml";
        private static string footerContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.footer+xml";

        //this function creates a Word document from a word template containing the bookmarks and header and footer bookmarks where the replacement text should be inserted
        //second string parameter is the name of the bookmark
        //third string is the text which should be inserted
        public static string CreateWordDocument(string templatePath, Dictionary<string, string> Bookmarks, Dictionary<string, string> BookmarksHeaderFooter, Dictionary<string, string> HtmlChunks)
        {
            //create word document name
            // The tick count makes each name unique in practice, but two requests within the same
            // tick would both copy to one name, and the overwrite flag lets the second replace the
            // first.
            string docname = DateTime.Now.Ticks.ToString() + ".docx";
            string docfullname = Path.GetDirectoryName(templatePath) + "\\" + docname;
            // The template itself is never opened for writing; only this copy, saved beside it, is
            // edited and returned.
            File.Copy(templatePath, docfullname, true);

            //reference document.xml inside package
            PackagePart pkgPartDocument = null;

            //open word document file as a package
            Package pkg = Package.Open(docfullname, FileMode.Open, FileAccess.ReadWrite);

            //create html chunks as in the package word document
            CreateHtmlChunks(pkg, HtmlChunks);
            
            //iterate through the relations inside the document as a package
            foreach (PackageRelationship relDocument in
                    pkg.GetRelationshipsByType(documentRelationshipType))
            {
                // The namespace manager is static and rebuilt for each document relationship, and
                // filled before it is shared.
                XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                manager.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                nsManager = manager;

                //get the document.xml stream 
                Uri uriDocument = PackUriHelper.ResolvePartUri(new Uri("/",UriKind.Relative), relDocument.TargetUri);
                pkgPartDocument = pkg.GetPart(uriDocument);

                XmlDocument xdocPart = new XmlDocument();
                xdocPart.XmlResolver = null;
                xdocPart.Load(pkgPartDocument.GetStream(FileMode.Open, FileAccess.Read));
                
                //iterate through the nodes and replace the dictionary values
                XmlNodeList nodes = xdocPart.SelectNodes("//w:bookmarkStart", nsManager);
                // Only bookmarks whose start is immediately followed by their end are filled; a
                // bookmark that already wraps text is skipped and left as it was.
                foreach (XmlNode node in nodes)
                                      
                    if (SetBookmarkText(xdocPart, node, Bookmarks))
                    {
                        //add action when bookmark has been found and replaced with the text
                    }


                //iterate through parts and find header footer content type and replace the header and footer bookmarks
                PackagePartCollection parts = pkg.GetParts();
                // Every header and footer part in the package is scanned, whichever section refers
                // to it, and this runs once per document relationship.
                foreach (PackagePart part in parts)
                {
                    if (part.ContentType == headerContentType)
                    {
                        
                        XmlDocument headDocument = new XmlDocument();
                        headDocument.XmlResolver = null;
                        headDocument.Load(part.GetStream(FileMode.Open, FileAccess.Read));
                       
                        nodes = headDocument.SelectNodes("//w:bookmarkStart", nsManager);
                        foreach (XmlNode node in nodes)
                            if (SetBookmarkText(headDocument, node, BookmarksHeaderFooter))
                            {
                                //add action when bookmark has been found and replaced with the text
                            }

                        // A part is written back only if it had any bookmark at all, even when
                        // none of its names matched the dictionary.
                        if (nodes.Count > 0)
                        {
                            StreamWriter xdocWriter = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write));
                            headDocument.Save(xdocWriter);
                            xdocWriter.Close();
                        }
                    }

                    if (part.ContentType == footerContentType)
                    {
                        XmlDocument footDocument = new XmlDocument();
                        footDocument.XmlResolver = null;
                        footDocument.Load(part.GetStream(FileMode.Open, FileAccess.Read));
                        
                        nodes = footDocument.SelectNodes("//w:bookmarkStart", nsManager);
                        foreach (XmlNode node in nodes)
                            if (SetBookmarkText(footDocument, node, BookmarksHeaderFooter, true))
                            {
                                //add action when bookmark has been found and replaced with the text
                            }
                        
                        if (nodes.Count > 0)
                        {
                            StreamWriter xdocWriter = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write));
                            footDocument.Save(xdocWriter);
                            xdocWriter.Close();
                        }
                    }

                }

                //save the document.xml back to the package word file
                StreamWriter xdoc = new StreamWriter(pkgPartDocument.GetStream(FileMode.Create, FileAccess.Write));
                xdocPart.Save(xdoc);
                xdoc.Close();
            }

            
            // Parts written through their streams reach the file only once the package is flushed
            // and closed.
            pkg.Flush();
            pkg.Close();
            
            return docfullname;
        }

        //replace the bookmark text
        private static bool SetBookmarkText(XmlDocument xdoc, XmlNode node, Dictionary<string, string> bookmarks)
        {
            //msword saves the text inside the bookmark in the previous sibling so we need to create a clone before adding the element after the bookmark
            //reference: http://word.mvps.org/FAQs/MacrosVBA/ReplaceBookmarkText.htm
            if (node.NextSibling?.Name == "w:bookmarkEnd")
            {
                if (bookmarks.ContainsKey(node.Attributes["w:name"].Value))
                {
                    XmlNode nodeClone = node.PreviousSibling?.CloneNode(true);

                    //add the new text inside the bookmark
                    XmlNode parentNode = node.ParentNode;

                    //reference to word/openxml www.microsoft.com/downloads/details.aspx?FamilyID=100d6309-b933-4e86-8106-c37b6e189ec1&displaylang=en
                    //create new run element
                    XmlElement newRun = xdoc.CreateElement("w:r", nsManager.LookupNamespace("w"));
                    parentNode.InsertAfter(newRun, node);

                    //copy the clone run properties to the new run
                    if (nodeClone?.SelectSingleNode("//w:rPr", nsManager) != null)
                        newRun.AppendChild(nodeClone.SelectSingleNode("//w:rPr", nsManager));

                    //create text element
                    XmlElement newText = xdoc.CreateElement("w:t", nsManager.LookupNamespace("w"));
                    newRun.AppendChild(newText);

                    //add text
                    XmlNode newTextNode = xdoc.CreateNode(XmlNodeType.Text, "w:t", nsManager.LookupNamespace("w"));
                    // The value goes in as a text node, so characters such as "<" or "&" are
                    // escaped on save instead of being read as markup.
                    newTextNode.Value = bookmarks[node.Attributes["w:name"].Value].ToString();
                    newText.AppendChild(newTextNode);

                    return true;
                }
            }

            return false;
        }

        //replace the bookmark text within a header or footer
        private static bool SetBookmarkText(XmlDocument xdoc, XmlNode node, Dictionary<string, string> bookmarks, bool IsFooter)
        {
            //msword saves the text inside the bookmark in the previous sibling so we need to create a clone before adding the element after the bookmark
            //reference: http://word.mvps.org/FAQs/MacrosVBA/ReplaceBookmarkText.htm
            if (node.NextSibling?.Name == "w:bookmarkEnd")
            {
                // The IsFooter flag does not alter behaviour; this overload does the same work as
                // the body version.
                if (bookmarks.ContainsKey(node.Attributes["w:name"].Value))
                {
                    XmlNode nodeClone = node.PreviousSibling?.CloneNode(true);

                    //add the new text inside the bookmark
                    XmlNode parentNode = node.ParentNode;
                    

                    //reference to word/openxml www.microsoft.com/downloads/details.aspx?FamilyID=100d6309-b933-4e86-8106-c37b6e189ec1&displaylang=en
                    //create new run element
                    XmlElement newRun = xdoc.CreateElement("w:r", nsManager.LookupNamespace("w"));
                    parentNode.InsertAfter(newRun, node);

                    //copy the clone run properties to the new run
                    if (nodeClone?.SelectSingleNode("//w:rPr", nsManager) != null)
                        newRun.AppendChild(nodeClone.SelectSingleNode("//w:rPr", nsManager));

                    //create text element
                    XmlElement newText = xdoc.CreateElement("w:t", nsManager.LookupNamespace("w"));
                    newRun.AppendChild(newText);

                    //add text
                    XmlNode newTextNode = xdoc.CreateNode(XmlNodeType.Text, "w:t", nsManager.LookupNamespace("w"));
                    newTextNode.Value = bookmarks[node.Attributes["w:name"].Value].ToString();
                    newText.AppendChild(newTextNode);

                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Each key becomes a part "/word/{key}.html" holding the fragment wrapped in a full HTML
        /// page, for example "S_Teste" gives "/word/S_Teste.html".
        /// </summary>
        private static void CreateHtmlChunks(Package pkg, Dictionary<string, string> htmlChunks)
        {
            //reference document part
            Uri uriDocument = new Uri(@"/word/document.xml", UriKind.Relative);
            // The main part is reached by its fixed name here, while CreateWordDocument finds it
            // through the package relationship.
            PackagePart pkgPartDocument = pkg.GetPart(uriDocument);
            
            // CreatePart throws if a part of that name already exists, so a template that already
            // holds a chunk with the same key makes the whole call fail.
            foreach (string key in htmlChunks.Keys)
            {
                //new html part name
                Uri htmlPart = new Uri("/word/" +key + ".html", UriKind.Relative);

                //string with the full html
                string html = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN""><html><head><title></title></head><body>" + htmlChunks[key] + "</body></html>";
                
                //convert to byte array
                byte[] htmlContentInByte = Encoding.UTF8.GetBytes(html);
                
                //create the html part
                PackagePart packagePartHTML = pkg.CreatePart(htmlPart, "text/html");

                //write the html to the part
                using (Stream stream = packagePartHTML.GetStream())
                {
                    // The fragment is written as UTF-8 with no charset declared in the HTML.
                    stream.Write(htmlContentInByte, 0, htmlContentInByte.Length);
                }

                //relationtag id in document.xml
                Uri uriRelationship = PackUriHelper.GetRelativeUri(uriDocument, htmlPart);

                //add the html part as chunk to the document
                pkgPartDocument.CreateRelationship(uriRelationship, TargetMode.Internal, @"http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk", key);
            }

            // The key is also the relationship id, so it must be a valid XML id, unique among the
            // main part's relationships, which the document refers to in order to place the chunk.
            pkg.Flush();

        }
    }
}
