/*
 * Page code-behind whose empty load handler leaves rendering to the markup.
 */
using System;
using System.Web.UI;

namespace SelraNia.Server.WebApp
{
    public partial class PasswordChangeSuccess : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
