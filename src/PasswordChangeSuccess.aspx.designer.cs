namespace SelraNia.Server.WebApp
{
    public partial class PasswordChangeSuccess
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divPageTitle;
    }
}
