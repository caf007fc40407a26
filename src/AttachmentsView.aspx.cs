/*
 * Answers every request with a 301 permanent redirect to the same URL, with
 * /WebPages/AttachmentsView.aspx replaced case-insensitively by /Views/AttachmentView.aspx.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace SelraNia.Server.WebApp
{
    public class AttachmentsView : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Status = "301 Moved Permanently";
            Response.AddHeader("Location", Regex.Replace(Request.Url.ToString(), "/WebPages/AttachmentsView\\.aspx", "/Views/AttachmentView.aspx", RegexOptions.IgnoreCase));
        }
    }
}
