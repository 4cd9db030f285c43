using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO.Packaging;
using System.IO;

namespace WordTemplate
{
    public class _Default
    {
        protected HtmlForm form1;
    }
}

/// <summary>
/// Response.Close ends the connection abruptly, so it runs before the file is deleted; any failure
/// while writing is swallowed and the finally block still removes the file when DeleteFileAfter is
/// true.
/// </summary>
public class _Default : System.Web.UI.Page
{   
    private void ReturnStream(string filepath, bool DeleteFileAfter)
    {
        string filename = System.IO.Path.GetFileName(filepath);
        try
        {
            Response.Clear();
            Response.ContentType = "application/vnd.ms-word.document.12";
            // The header carries the file name unquoted, which holds up only because the generated
            // name is digits plus ".docx" with no spaces.
            Response.AddHeader("Content-Disposition", "attachment; filename=" + filename);
            Response.WriteFile(filepath);
            Response.Flush();
            Response.Close();
        }
        catch (Exception)
        { }
        finally
        {
            // Deletion happens whether or not streaming succeeded, so a failed download leaves no
            // copy behind when the flag is set.
            if (DeleteFileAfter)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(filepath);
                fi.Delete();
            }
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        //WordML bookmarks
        Dictionary<string, string> bookmarks = new Dictionary<string, string>();
        
        //WordML bookmarks in headers and footers
        Dictionary<string, string> bookmarksHeaderFooter = new Dictionary<string, string>();

        //Html bookmarks
        Dictionary<string, string> htmlchunks = new System.Collections.Generic.Dictionary<string, string>();

        //add Html which should be added at the insert location
        htmlchunks.Add("S_Teste", "" +
            "<b>Text HTML</b>" +
            "<br />simple html text after br" +
            "<br /> " +
            "<table style=\"width:250px;\">" +
                "<tr>" +
                    "<td>html table cell 1</td>" +
                    "<td>html table cell 2</td>" +
                "</tr>" +
                "<tr>" +
                    "<td>html table cell 3</td>" +
                    "<td>html table cell 4</td>" +
                "</tr>" +
            "</table>");
        
        //add bookmark texts which should be added at the insert locations
        bookmarks.Add("S_ADDRESS_V1", "Adress line 1");
        // Keys must match bookmark names in the template body exactly; a name missing from the
        // template is ignored, and adding the same key twice throws.
        bookmarks.Add("S_ADDRESS_V2", "Adress line 2");
        
        //add bookmark texts which should be added at the insert locations inside header and footers
        bookmarksHeaderFooter.Add("FOOTER_1_1", "Inserted Footer Text");
        bookmarksHeaderFooter.Add("FOOTER_1_2", "123");
        // Headers and footers share this one dictionary, so a name used in both gets the same text
        // in each.
        bookmarksHeaderFooter.Add("HEADER5", "Inserted Header Text");

        //create the file
        string filename = MyWordMLHTMLClasses.WordML.CreateWordDocument(Server.MapPath("~/_Documents/MyTemplate.docx"), bookmarks, bookmarksHeaderFooter, htmlchunks);

        //stream the file to client
        ReturnStream(filename, true);
    }

}
