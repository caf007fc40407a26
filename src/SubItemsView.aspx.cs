/*
 * Permanently redirects any request for this page to SubItemView.aspx under Views, keeping the
 * host and the rest of the URL unchanged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNia.Server.WebApp
{
    public partial class SubItemsView : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Status = "301 Moved Permanently";
            Response.AddHeader("Location", Request.Url.ToString().Replace("/WebPages/SubItemsView.aspx", "/Views/SubItemView.aspx"));
        }
    }
}
