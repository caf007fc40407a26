using System;
using System.Web.UI;

namespace SelraNia.Server.WebApp
{
    public class AttachmentsView : Page
    {
        /// <summary>
        /// Keeps the old URL working by sending a permanent redirect to the new view with the same
        /// query string.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Status = "301 Moved Permanently";
            // Only the path is replaced. The host and the query string in the request URL stay as
            // they are.
            Response.AddHeader("Location", Request.Url.ToString().Replace("/WebPages/AttachmentsView.aspx", "/Views/AttachmentView.aspx"));
        }
    }
}
